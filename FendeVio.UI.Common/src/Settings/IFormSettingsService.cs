using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Serialization;

using FendeVio.UI.Common.Prism;

using Screen = System.Windows.Forms.Screen;

namespace FendeVio.UI.Common.Settings
{
    /// <summary>
    /// Defines a service for loading and saving form position sizes, locations, and state.
    /// </summary>
    public interface IFormSettingsService
    {
        /// <summary>
        /// Returns a fully qualified file path to the form positions file.
        /// </summary>
        string FormPositionsFilePath { get; }

        /// <summary>
        /// Load form position settings from file.
        /// </summary>
        FormPosition Load(string formName);

        /// <summary>
        /// Save the current form position settings to a file.
        /// </summary>
        void Save(FormPosition formPosition, string formName);

        /// <summary>
        /// Delete all current form position settings. This will be same as fresh installation.
        /// </summary>
        void ResetFormPositions();
    }
}
