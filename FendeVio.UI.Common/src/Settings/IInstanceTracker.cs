namespace FendeVio.UI.Common.Settings;

/// <summary>
/// Represents an instance tracker that tracks instancing events.
/// </summary>
public interface IInstanceTracker
{
    /// <summary>
    /// Retrieves the instance index. The index value is zero based and issued on a first-come first-served basis.
    /// </summary>
    /// <returns>The current instance index.</returns>
    int InstanceIndex { get; }

    /// <summary>
    /// Returns True if this is the first instance.
    /// </summary>
    bool IsFirstInstance { get; }
}
