using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the door swing direction
    /// </summary>
    public enum Swing
    {
        /// <summary>
        /// Dorr will open outside of the entrance
        /// </summary>
        [Description("Out")]
        Out,

        /// <summary>
        /// Door will open within the entrance
        /// </summary>
        [Description("In")]
        In,

        /// <summary>
        /// Door swing in both directions
        /// </summary>
        [Description("Both")]
        Both,
        /// <summary>No swing given.</summary>
        None,
    }
}
