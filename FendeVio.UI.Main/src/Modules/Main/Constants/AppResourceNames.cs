namespace FendeVio.Core.Constants
{
    /// <summary>Keys of the application-wide resources the screens set and read.</summary>
    public static class AppResourceNames
    {
        /// <summary>True while the editor requests its document panes at startup.</summary>
        public const string EditorInitializingDocumentRegions = "EditorInitializingDocumentRegions";
    }
}
