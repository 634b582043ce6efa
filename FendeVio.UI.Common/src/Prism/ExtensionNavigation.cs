namespace FendeVio.UI.Common.Prism;

/// <summary>
/// Presentation contract for the Fabricate from 3D hosted view.
/// </summary>
public static class ElevationFabrication3DNavigation
{
    /// <summary>
    /// First-party extension identifier allowed to render the hosted view.
    /// </summary>
    public const string ExtensionId = "fendevio.fabricate";

    /// <summary>
    /// Prism region navigation target name for the hosted view.
    /// </summary>
    public const string ViewName = "ElevationFabrication3DView";

    /// <summary>
    /// Shell command key used by extensions to request the hosted window.
    /// </summary>
    public const string HostCommand = "OpenElevationFabrication3D";
}

/// <summary>
/// Presentation contract for the separate fabrication export window.
/// </summary>
/// <remarks>
/// Exports are machine-oriented and intentionally independent of the old Fab App
/// associative-tag bridge.
/// </remarks>
public static class MachineExportsNavigation
{
    /// <summary>
    /// First-party extension identifier allowed to open the host.
    /// </summary>
    public const string ExtensionId = "fendevio.machine.exports";

    /// <summary>
    /// Prism region navigation target name for the hosted view.
    /// </summary>
    public const string ViewName = "FabricationExportView";

    /// <summary>
    /// Parameter key containing the cut-list items shown in the host.
    /// </summary>
    public const string CutListItemsKey = "cutListItems";

    /// <summary>
    /// Parameter key containing the source job name for export filenames.
    /// </summary>
    public const string JobNameKey = "jobName";

    /// <summary>
    /// Parameter key containing the source vendor name for export filenames.
    /// </summary>
    public const string VendorNameKey = "vendorName";

    /// <summary>
    /// Parameter key containing the source elevation code for export filenames.
    /// </summary>
    public const string ElevationCodeKey = "elevationCode";

    /// <summary>
    /// Parameter key containing the current elevation length unit.
    /// </summary>
    public const string LengthsAreMillimetresKey = "lengthsAreMillimetres";

    /// <summary>
    /// Parameter key containing the profile API Items needed by Mill Tooling.
    /// </summary>
    public const string ProfilesKey = "profiles";

    /// <summary>
    /// Parameter key containing the source aluminum series for profile resolution.
    /// </summary>
    public const string SeriesKey = "series";
}

/// <summary>
/// Presentation contracts for the No-BIM profile import host.
/// </summary>
public static class ProfileImportNavigation
{
    /// <summary>
    /// First-party extension identifier allowed to open the import host.
    /// </summary>
    public const string ExtensionId = "fendevio.fabricate";

    /// <summary>
    /// Prism region navigation target name for the hosted import view.
    /// </summary>
    public const string ViewName = "ProfileImportView";

    /// <summary>
    /// Navigation parameter key used to preselect the target vendor.
    /// </summary>
    public const string VendorIdParameter = "profileImportVendorId";

    /// <summary>
    /// Navigation parameter key used to pass the PDF bytes to the hosted window.
    /// </summary>
    public const string DocumentBytesParameter = "profileImportDocumentBytes";

    /// <summary>
    /// Navigation parameter key used to pass the source PDF filename.
    /// </summary>
    public const string DocumentFileNameParameter = "profileImportDocumentFileName";
}

/// <summary>
/// Presentation contracts for the Smart Config configurator host.
/// </summary>
public static class SmartConfigNavigation
{
    /// <summary>
    /// First-party extension identifier allowed to open the configurator host.
    /// </summary>
    public const string ExtensionId = "fendevio.fabricate";

    /// <summary>
    /// Prism region navigation target name for the hosted configurator view.
    /// </summary>
    public const string ViewName = "SmartConfigView";

    /// <summary>
    /// Navigation parameter key used to preselect the vendor.
    /// </summary>
    public const string VendorIdParameter = "smartConfigVendorId";

    /// <summary>
    /// Navigation parameter key used to preselect the framing system.
    /// </summary>
    public const string FramingSystemIdParameter = "smartConfigFramingSystemId";

    /// <summary>
    /// Navigation parameter key containing an optional live job Vendor.
    /// </summary>
    public const string VendorParameter = "smartConfigVendor";

    /// <summary>
    /// Navigation parameter key containing an optional live job FramingSystem.
    /// </summary>
    public const string FramingSystemParameter = "smartConfigFramingSystem";
}
