/*
 * String constants that name UI regions.
 */
namespace FendeVio.UI.Common
{
    public static class KnownRegionNames
    {
        public const string WindowContentRegion = "WindowContentRegion";

        public const string DocumentsRegion = "DocumentsRegion";

        public const string SelectFrameAndDoorRegion = "SelectFrameAndDoorRegion";
        public const string PartsPickerForVendorCatalog = "PartsPickerForVendorCatalog";
        /// <summary>
        /// Unlike the other constants, this value differs from the constant's name, so lookups by
        /// literal must use "SetupWizardRegion".
        /// </summary>
        public const string SetupWizardPageRegion = "SetupWizardRegion";
        public const string EditorPopUpRegion = "EditorPopUpRegion";

        public const string EntranceFramePanelRegion = "EntranceFramePanelRegion";
        public const string EntranceLeafPanelRegion = "EntranceLeafPanelRegion";
    }
}
