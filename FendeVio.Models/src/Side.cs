using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// specifies the side of a part.
    /// </summary>
    public enum Side
    {
        /// <summary>
        /// By default none of the sides are changed
        /// </summary>
        [Description("None")]
        None,

        /// <summary>
        /// Indicates the left side of an object
        /// </summary>
        [Description("Left")]
        Left,

        /// <summary>
        /// Indicates the top of an object
        /// </summary>
        [Description("Top")]
        Top,

        /// <summary>
        /// Indicates the right side of an object
        /// </summary>
        [Description("Right")]
        Right,

        /// <summary>
        /// Indicates the bottom of an object
        /// </summary>
        [Description("Bottom")]
        Bottom,
        // Members the v16 engine (FendeVio.Core) uses.
        East,
        West,
        // Members the screens use.
        Header,
        Threshold,
        TransomLeft,
        TransomRight,
    }
}
