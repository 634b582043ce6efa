/*
 * Navigation parameter keys carrying job and vendor names for Rhino cut-list export.
 */
namespace FendeVio.Modules.Main.UI.CutList;

public static class RhinoCutListExportNavigation
{
    public const string JobNameKey = "jobName";
    public const string VendorNameKey = "vendorName";
}
