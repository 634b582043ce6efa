/*
 * Exposes to COM the lookup of LaborFrameType by id or by frame type string, with insert and a
 * .NET-only full listing.
 */
using System.Collections.Generic;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("615d9a6b-90fd-40d1-8a63-3811433105d6")]
    public interface ILaborFrameTypeService
    {
        LaborFrameType FindOne(int id);

        LaborFrameType FindOne(string frameType);

        [ComVisible(false)]
        IEnumerable<LaborFrameType> FindAll();

        void Insert(LaborFrameType laborFrameType);
    }
}
