/*
 * Holds a company's name, owner, address, contact and licence details as plain settable properties
 * for COM and .NET callers.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// With no class interface generated, COM clients reach these members only through ICompany,
    /// and the fixed GUID keeps the registered class identity stable.
    /// </summary>
    [ComVisible(true)]
    [Guid("2E38F42C-932F-4ADA-A4A4-A869F77FFA49")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Company : ICompany
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string OwnerName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public string ContractorLicenseNumber { get; set; }
    }
}
