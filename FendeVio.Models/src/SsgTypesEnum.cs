using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the options possible for SSG items.
    /// </summary>
    public enum SsgTypesEnum
    {
        /// <summary>
        /// No options selected
        /// </summary>
        [Description("None")]
        None,

        /// <summary>
        /// Indicates that only the two verticals are structurally glazed.
        /// </summary>
        [Description("Vertical SSG")]
        VerticalSsg,

        /// <summary>
        /// Indicates that only the two horizontals are structurally glazed.
        /// </summary>
        [Description("Horizontal SSG")]
        HorizontalSsg,

        /// <summary>
        /// Indicates that all four sides of the panel are structurally glazed.
        /// </summary>
        [Description("4-Sided SSG")]
        FullSsg
    }
}
