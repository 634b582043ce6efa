using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the pivot point of a door.
    /// </summary>
    public enum Pivot
    {
        /// <summary>
        /// Other pivot point
        /// </summary>
        [Description("Other")]
        Other,

        /// <summary>
        /// Offset Pivot
        /// </summary>
        [Description("Offset")]
        Offset,

        /// <summary>
        /// Center Pivot
        /// </summary>
        [Description("Center")]
        Center,

        /// <summary>
        /// Butt hung
        /// </summary>
        [Description("Butt Hung")]
        ButtHung,

        /// <summary>
        /// Continuous gear
        /// </summary>
        [Description("Continuous Gear")]
        ContinuousGear,
        /// <summary>No pivot given.</summary>
        None,
    }
}
