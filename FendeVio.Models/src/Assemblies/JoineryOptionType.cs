using System.ComponentModel;

namespace FendeVio.Models.Assemblies;

/// <summary>
/// The joinery connection options for attaching verticals to horizontals.
/// </summary>
public enum JoineryOptionType
{
    /// <summary>
    /// None is zero, so a default assembly has no joinery.
    /// </summary>
    [Description("None")]
    None,
    [Description("Screw Spline")]
    ScrewSpline,
    [Description("Shear Block")]
    ShearBlock,
    [Description("Custom")]
    Custom
}
