/*
 * Contact records stored over a settable ADODB connection: insert, update and fetch one by id.
 * Exposed to COM.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("625E6F29-200F-4F14-9B39-A4EC5FBD9902")]
    public interface IContactService
    {
        void Insert(Contact contact);

        void Update(Contact contact);
        
        Connection Connection { get; set; }

        Contact FindOne(int custId);
    }
}
