/*
 * Non-COM record of migrations over a settable ADO connection: list all as Migration objects, or
 * insert one by string id.
 */
using System.Collections.Generic;
using ADODB;
using System.Runtime.InteropServices;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess.Migration
{
    [ComVisible(false)]
    public interface IMigrationService
    {
        Connection Connection { get; set; }

        IEnumerable<Migration> FindAll();

        void Insert(string id);
    }
}
