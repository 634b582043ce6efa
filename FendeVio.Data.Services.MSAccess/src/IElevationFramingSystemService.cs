/*
 * Exposes to COM the insert or update of an elevation together with a master FramingSystem and the
 * job's PartDictionary, plus deleting an elevation by id.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("dda86f8f-f24f-47d4-aab1-25bad07cfa42")]
    public interface IElevationFramingSystemService
    {
        void InsertElevationWithMasterFrame(ElevationModel elevation, FramingSystem masterSystemToCopy, PartDictionary jobParts);

        void UpdateElevationWithMasterFrame(ElevationModel elevation, FramingSystem masterSystemToCopy, PartDictionary jobParts);

        void DeleteElevation(int elevationId);
    }
}
