namespace FendeVio.Modules.Main.UI.CutList
{
    /// <summary>
    /// Navigation query keys for the cut list export.
    /// </summary>
    public static class RhinoCutListExportNavigation
    {
        /// <summary>
        /// Query keys shared by sender and receiver; renaming one side breaks the export
        /// navigation.
        /// </summary>
        public const string JobNameKey = "jobName";
        public const string VendorNameKey = "vendorName";
    }
}
