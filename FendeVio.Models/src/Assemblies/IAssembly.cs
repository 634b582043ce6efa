namespace FendeVio.Models.Assemblies;

/// <summary>
/// An Interface for anything that has members and/or corners.
/// </summary>
public interface IAssembly
{
    /// <summary>
    /// Whether this assembly type has SSG calculations enabled.
    /// </summary>
    bool IsSsg { get; }

    /// <summary>
    /// The depth of this assembly's frame from glass to back in imperial dimensions.
    /// </summary>
    double Profile { get; }
}
