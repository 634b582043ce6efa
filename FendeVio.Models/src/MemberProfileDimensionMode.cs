using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Specifies how intermediate vertical member profile dimensions are displayed.
    /// </summary>
    public enum MemberProfileDimensionMode
    {
        /// <summary>
        /// Profile dimensions are hidden entirely.
        /// </summary>
        [Description("Off")]
        None = 0,

        /// <summary>
        /// Profile dimensions are shown on all intermediate verticals.
        /// </summary>
        [Description("All")]
        All,

        /// <summary>
        /// Profile dimensions are shown only when operating thickness differs from glass;
        /// otherwise the display falls back to the same behavior as All.
        /// </summary>
        [Description("Changes Only")]
        ChangesOnly
    }
}
