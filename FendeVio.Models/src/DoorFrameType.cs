using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Values follow declaration order, and FrameWithoutTransom is the unset default.
    /// </summary>
    public enum DoorFrameType {
        [Description("Up & Over (No Transom)")]
        FrameWithoutTransom,
        [Description("H Frame (w/o Transom Header)")]
        FrameWithoutTransomHeader,
        [Description("Transom (w/ Transom Header)")]
        FrameWithTransomHeader,
        Subframe,
        // Members the v16 engine (FendeVio.Core) uses.
        Matted,
        NORMAL,
        None,
        OHeavyDuty,
        TransomSidelite,
        /// <summary>No frame type given.</summary>
        Undefined,
        // Members the screens use.
        FourCornerTuboflex,
        Tuboflex,
    }
}
