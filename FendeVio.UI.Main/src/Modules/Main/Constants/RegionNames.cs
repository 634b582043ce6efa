namespace FendeVio.Core.Constants
{
    /// <summary>The names of the shell's and the editor's Prism regions the code navigates in.</summary>
    public static class RegionNames
    {
        public const string WindowContentRegion = "WindowContentRegion";
        public const string DocumentsRegion = "DocumentsRegion";
        public const string EditorPopUpRegion = "EditorPopUpRegion";
        public const string SetupWizardRegion = "SetupWizardRegion";
        public const string TestToolTabRegion = "TestToolTabRegion";
        public const string EntranceToolTabRegion = "EntranceToolTabRegion";
    }
}
