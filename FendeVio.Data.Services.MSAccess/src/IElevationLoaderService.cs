/*
 * Exposes to COM a loader that builds an ElevationModel from its id, the caller's UserDefaults and
 * a horizontal-stops flag.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("8BE35C16-33C1-4AC3-BA12-BEF4CC961CCF")]
    public interface IElevationLoaderService
    {
        ElevationModel Load(int elevationId, UserDefaults userDefaults, bool horizontalStopsRunFullLength);
    }
}
