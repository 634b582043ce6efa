/*
 * Exposes to COM the maintenance of GlassType records, deletable by numeric id or by type name.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;
using System.Collections.Generic;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("15AA6217-4A44-4255-B315-17A8D7289F2C")]
    public interface IGlassTypeService
    {
        /// <summary>
        /// Find returns a generic IEnumerable, so it is kept off the COM interface.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<GlassType> Find();

        void Update(GlassType glassType);

        void DeleteOne(int id);

        void DeleteOne(string typeName);

        void Insert(GlassType dataBoundItem);
    }
}
