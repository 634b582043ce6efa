namespace FendeVio.UI.Common.UI;

/// <summary>
/// Defines the mode of the command window when it is
/// opened to copy doors/frames to another vendor.
/// </summary>
public enum CopyToVendorMode
{
    /// <summary>
    /// Copying frames to a new vendor.
    /// </summary>
    Frames,

    /// <summary>
    /// Copying doors to a new vendor.
    /// </summary>
    Doors,
}
