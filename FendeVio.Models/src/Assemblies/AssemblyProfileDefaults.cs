namespace FendeVio.Models.Assemblies;

/// <summary>
/// Stop assemblies use a fixed profile size based on the project's unit
/// of measure. Imperial jobs use <c>1in</c>, metric jobs use
/// <c>25.4mm</c> (an exact 1in in SI).
/// </summary>
public static class AssemblyProfileDefaults
{
    public const double StopProfileInches = 1.0;
    public const double StopProfileMillimetres = 25.4;  // exact 1in in SI

    /// <summary>
    /// Stop assembly types whose profile is fixed by convention.
    /// </summary>
    public static bool IsStop(AssemblyType type) => type switch
    {
        AssemblyType.Stop
            or AssemblyType.DoorStop
            or AssemblyType.LiteStop
            or AssemblyType.ExteriorLiteStop
            or AssemblyType.SsgDoorGlassStop
            or AssemblyType.SsgLiteGlassStop
            or AssemblyType.DoorGlassStabilizing
            or AssemblyType.LeafStop
            or AssemblyType.SillReplacementStop => true,
        _ => false,
    };

    /// <summary>
    /// Resolve the canonical profile for the given assembly type. Stops
    /// return the unit-of-measure specific value (1 in inches, 25.4 in
    /// millimetres); all other types return the component default unchanged.
    /// </summary>
    /// <param name="type">The assembly's <see cref="AssemblyType"/>.</param>
    /// <param name="componentDefaultProfile">The component's own
    /// default profile, used for non-stop components.</param>
    /// <param name="isMetric">Whether the project's unit of measure is
    /// metric.</param>
    public static double For(AssemblyType type, double componentDefaultProfile, bool isMetric)
    {
        if (!IsStop(type))
            return componentDefaultProfile;

        return isMetric
            ? AssemblyProfileDefaults.StopProfileMillimetres
            : AssemblyProfileDefaults.StopProfileInches;
    }
}
