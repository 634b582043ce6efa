using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace FendeVio.UI.Common.Settings
{
    /// <summary>
    /// Remembers a form's size and position across runs.
    /// </summary>
    public class FormPosition
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// The window state to restore.
        /// </summary>
        public WindowState WindowState { get; set; }

        /// <summary>
        /// The window's raw show state.
        /// </summary>
        public int? ShowCmd { get; set; }

        /// <summary>
        /// The window's normal (restore) rectangle.
        /// </summary>
        public int? NormalLeft { get; set; }
        public int? NormalTop { get; set; }
        public int? NormalRight { get; set; }
        public int? NormalBottom { get; set; }

        /// <summary>
        /// The update version most recently applied to this remembered position, or
        /// null when none has been applied.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? AppliedUpdateVersion { get; set; }
    }
}
