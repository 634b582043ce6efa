using FendeVio.Models;
using FendeVio.UI.Common.UI;
namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Implements a request class used to create or edit elevation views.
    /// </summary>
    public sealed class CreateEditElevationRequest
    {
        /// <summary>
        /// Gets the elevation being edited, if any.
        /// </summary>
        public Elevation Elevation { get; }

        /// <summary>
        /// Gets the modification mode being applied.
        /// </summary>
        public ModificationMode Mode { get; }

        /// <summary>
        /// Initializes an instance of the <see cref="CreateEditElevationRequest"/> class.
        /// </summary>
        public CreateEditElevationRequest(Elevation? elevation = null, ModificationMode mode = default)
        {
            // Both arguments are optional, so a request with no elevation and the default mode is
            // valid.
            Elevation = elevation;
            Mode = mode;
        }
    }
}
