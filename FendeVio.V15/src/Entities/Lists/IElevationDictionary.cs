/*
 * COM-visible int-indexed collection of Elevation objects, with a count and a ContainsKey check by
 * elevation id.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    [Guid("915412FA-ECB5-4D02-AD18-171D5A716342")]
    [ComVisible(true)]
    public interface IElevationDictionary
    {
        bool ContainsKey(int elevationId);

        Elevation this[int index] { get; set; }

        int Count { get; }
    }
}
