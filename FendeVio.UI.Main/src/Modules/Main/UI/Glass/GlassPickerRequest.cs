using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// container delivers enough context
    /// to let glass picker know
    /// whether it should 
    /// show allow selecting
    /// </summary>
    public class GlassPickerRequest
    {
        public GlassPickerMode PickerMode { get; set; }
        /// <summary>
        /// The mode tells the picker whether to offer selection back to the caller or only browse
        /// the library.
        /// </summary>
        public GlassPickerRequest(GlassPickerMode mode)
        {
            this.PickerMode = mode;
        }
    }
}
