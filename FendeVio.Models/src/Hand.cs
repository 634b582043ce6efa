using System.ComponentModel;

namespace FendeVio.Models;

/// <summary>Door swing handing.</summary>
public enum Hand
{
    /// <summary>
    /// Explicit numbers fix the stored values, and Left is the unset default.
    /// </summary>
    [Description("Left")]
    Left = 0,
    [Description("Right")]
    Right = 1,
    [Description("Pair")]
    Pair = 2,
    [Description("Other")]
    Other = 3,
    // Members the v16 engine (FendeVio.Core) uses.
    LH,
    LHR,
    RH,
    /// <summary>No hand given.</summary>
    None,
}
