using System.ComponentModel;

namespace FendeVio.Models;

/// <summary>
/// Door handing convention used for display and breakouts.
/// Values specify which of three conventions to use when outputting door hand codes.
/// </summary>
public enum HandingConvention
{
    /// <summary>
    /// Legacy is zero, so an unset setting uses hand and swing codes.
    /// </summary>
    [Description("Hand & Swing (LHO/RHO/LHI/RHI)")]
    Legacy = 0,
    [Description("Door Handing (LHR/RHR/LH/RH)")]
    DoorHanding = 1,
    [Description("Hinge Handing (HLSO/HRSO/HLSI/HRSI)")]
    HingeHanding = 2,
    // Members the screens use.
    ADAND,
    Absolute,
}
