namespace FendeVio.Modules.Main.UI.Finishes
{
    /// <summary>
    /// Request passed when opening Finish Management: either a vendor to
    /// select, or whether the screen runs in job mode.
    /// </summary>
    public class FinishListNavigationRequest
    {
        /// <summary>
        /// Sets only VendorId; InJobMode stays false on this path, so a vendor request never opens
        /// the screen in job mode.
        /// </summary>
        public FinishListNavigationRequest(string vendorId) => VendorId = vendorId;
        /// <summary>
        /// Sets only InJobMode; VendorId stays null.
        /// </summary>
        public FinishListNavigationRequest(bool isInJobMode) => InJobMode = isInJobMode;

        /// <summary>Vendor to select, or null when none is named.</summary>
        public string? VendorId { get; }

        /// <summary>
        /// True when Finish Management is opened in job mode.
        /// </summary>
        public bool InJobMode { get; }
    }
}
