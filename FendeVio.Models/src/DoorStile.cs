namespace FendeVio.Models;

/// <summary>
/// Door stile width selection.
/// </summary>
public enum DoorStile
{
    /// <summary>
    /// Explicit numbers fix the stored values, and Narrow is the unset default.
    /// </summary>
    Narrow = 0,
    Medium = 1,
    Wide = 2
}
