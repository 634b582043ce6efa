/*
 * Company records stored over a settable ADODB connection: insert, update, fetch one by id or the
 * first one. Exposed to COM under a fixed GUID.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("568bd639-2cfa-44ea-9bf7-6b7fb469474b")]
    public interface ICompanyService
    {
        Connection Connection { get; set; }
        void Insert(Company company);

        Company FindOne(int company);

        Company FindFirst();

        void Update(Company company);
    }
}
