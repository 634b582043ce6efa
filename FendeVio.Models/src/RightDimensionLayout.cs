using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Right hand dimension layout
    /// </summary>
    public enum RightDimensionLayout
    {
        /// <summary>
        /// IxbeFen 15.0. Default.
        /// </summary>
        [Description("Default")]
        Default,

        /// <summary>
        /// Compact single row style
        /// </summary>
        [Description("Compact")]
        Compact
    }
}
