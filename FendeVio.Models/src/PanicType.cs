using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the type of panic bar.
    /// </summary>
    public enum PanicType
    {
        /// <summary>
        /// None is zero, so a default door has no panic bar. Mortised is shown as "Mortise Lock",
        /// not by its member name.
        /// </summary>
        [Description("None")]
        None,

        /// <summary>
        /// Rim strike
        /// </summary>
        [Description("Rim Strike")]
        RimStrike,

        /// <summary>
        /// Surface vertical rod
        /// </summary>
        [Description("Surface Vertical Rod")]
        SurfaceVerticalRod,

        /// <summary>
        /// Concealed vertical rod
        /// </summary>
        [Description("Concealed Vertical Rod")]
        ConcealedVerticalRod,

        /// <summary>
        /// Mortised
        /// </summary>
        [Description("Mortise Lock")]
        Mortised
    }
}
