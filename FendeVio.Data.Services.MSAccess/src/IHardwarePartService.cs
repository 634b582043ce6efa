/*
 * Exposes to COM storage of HardwarePart records, found by numeric id or part number and deleted
 * by part number, with a full listing for .NET callers only.
 */
using FendeVio.Entities;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("5BBAE32C-A789-42F1-98BA-942526A5AF5B")]
    public interface IHardwarePartService
    {
        void Insert(HardwarePart part);

        HardwarePart FindOne(int partId);

        HardwarePart FindOne(string partNumber);

        [ComVisible(false)]
        IEnumerable<HardwarePart> FindAll();

        void Update(HardwarePart part);

        void DeleteOne(string partNumber);
    }
}
