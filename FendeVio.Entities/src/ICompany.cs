/*
 * Declares the COM-visible contact and licence details of a company: its three address lines,
 * phone, fax, email, web address, owner name, contractor licence number and id.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("60F09C39-519C-4E7B-BA57-FB155921CBB3")]
    public interface ICompany
    {
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string AddressLine3 { get; set; }
        string ContractorLicenseNumber { get; set; }
        string Email { get; set; }
        string Fax { get; set; }
        int Id { get; set; }
        string Name { get; set; }
        string OwnerName { get; set; }
        string Phone { get; set; }
        string Url { get; set; }
    }
}
