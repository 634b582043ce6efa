using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// The types of adapters and accessories that can be connected in a frame.
    /// </summary>
    public enum StopAdapterType
    {
        /// <summary>
        /// Standard glass or door stop profiles
        /// </summary>
        [Description("Glass Stops")]
        Stop, 
        /// <summary>
        /// Doorstops and adapters for connecting doors to elevations
        /// </summary>
        [Description("Operable Window Adaptors")]
        OperableWindowAdapter
    }
}
