/*
 * Exposes to COM the maintenance of Finish records keyed by name, with the ADO connection supplied
 * through SetConnection rather than a property.
 */
using ADODB;
using FendeVio.Entities;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("8A64BFA7-A9D2-4CF9-84F5-851BFFECCAD5")]
    public interface IFinishService
    {
        Finishes Find();
        void Insert(Finish finish);
        void UpdateByName(string oldName, Finish finish);
        void Delete(string name);
        
        void SetConnection(Connection connection);
        
        /// <summary>
        /// ReplaceAll takes a generic IEnumerable, which COM can't marshal, so it stays hidden from
        /// COM clients.
        /// </summary>
        [ComVisible(false)]
        void ReplaceAll(IEnumerable<Finish> finishes);
    }
}
