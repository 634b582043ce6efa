using System.Windows;
using System.Windows.Forms;

using Newtonsoft.Json;

using Prism.Events;

using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Common.Settings
{
    /// <summary>
    /// Defines the enumeration modes of how local settings can be updated.
    /// </summary>
    public enum FormPositionUpdateMode
    {
        /// <summary>
        /// Resets the size, but keeps the position.
        /// </summary>
        ResetSize,

        /// <summary>
        /// Resets the size and position.
        /// </summary>
        ResetAll,
    }

    /// <summary>
    /// Defines a contract for a catalog that stores available <see cref="FormPositionUpdate"/> instances.
    /// </summary>
    public interface IFormPositionUpdateCatalog
    {
        /// <summary>
        /// Returns the latest update instance matching the provided form key.
        /// </summary>
        FormPositionUpdate GetLatestFor(string formKey);

        /// <summary>
        /// Returns the latest version instance matching the provided form key.
        /// </summary>
        int? GetLatestVersionFor(string formKey);
    }
}
