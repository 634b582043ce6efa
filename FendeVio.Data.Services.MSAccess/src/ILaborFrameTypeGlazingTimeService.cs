/*
 * Exposes to COM the lookup and insert of LaborFrameTypeGlazingTime entries; listings, whole or by
 * a frame type string, return generic enumerables and so are hidden from COM.
 */
using System.Collections.Generic;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("bc000ab7-ef1a-4a69-8b91-d60b0de7c066")]
    public interface ILaborFrameTypeGlazingTimeService
    {
        LaborFrameTypeGlazingTime FindOne(int id);

        [ComVisible(false)]
        IEnumerable<LaborFrameTypeGlazingTime> FindAll();

        [ComVisible(false)]
        IEnumerable<LaborFrameTypeGlazingTime> FindByFrameType(string frameType);

        void Insert(LaborFrameTypeGlazingTime glazingTime);
    }
}
