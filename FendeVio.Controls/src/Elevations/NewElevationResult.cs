/*
 * Carries a new-elevation dialog's outcome, cancelled or the elevation id, exposed to COM through
 * a dual interface.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Controls.Elevations
{
    [ComVisible(true)]
    [Guid("f840cc33-a542-4730-ab54-882f76cdaabc")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class NewElevationResult
    {
        public bool Cancelled { get; set; }
        public int ElevationId { get; set; }
    }
}
