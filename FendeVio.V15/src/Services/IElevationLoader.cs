/*
 * Loads one Elevation by id; both extra arguments default to null, so callers may pass only the
 * id.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("C24419DD-F802-4163-BBAC-DEDF1BCC135A")]
    [ComVisible(true)]
    public interface IElevationLoader
    {
        Elevation Load(int elevationId, UserDefaults userDefaults = null, bool? horizontalStopsRunFullLength = null);
    }
}
