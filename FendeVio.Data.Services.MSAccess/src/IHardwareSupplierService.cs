/*
 * Exposes to COM storage of supplier Contact records, deleted by company name, where Update
 * receives the prior company name beside the edited Contact.
 */
using System.Collections.Generic;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("3F49F30A-F327-4451-A76E-0EFCFA39FD93")]
    public interface IHardwareSupplierService
    {
        void Insert(Contact contact);

        void Update(Contact contact, string oldCompanyName);

        IEnumerable<Contact> Find();

        Contact FindOne(int supplierId);

        void DeleteOne(string companyName);
    }
}
