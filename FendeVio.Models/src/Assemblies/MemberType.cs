using System.ComponentModel;

namespace FendeVio.Models.Assemblies;

/// <summary>
/// Values are positional, and the Description gives each one-letter name its display text.
/// </summary>
public enum MemberType
{
    /// <summary>
    /// Indicates a backmember, or part of the frame on the interior of the building.
    /// </summary>
    [Description("Backmember")]
    B,

    /// <summary>
    /// Indicates a pressure plate, or part of the frame on the exterior of the building.
    /// </summary>
    [Description("Pressure Plate")]
    P,

    /// <summary>
    /// Indicates a face cap, or part of the frame that can't be represented by one of the above groups.
    /// </summary>
    [Description("Face Cap")]
    FC,
    // Members the screens use.
    None,
}
