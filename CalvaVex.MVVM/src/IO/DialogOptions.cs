namespace CalvaVex.MVVM.IO
{
    /// <summary>What the open-file dialog shows and whether it takes more than one file.</summary>
    public class OpenFileDialogOptions
    {
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
    }

    /// <summary>What the open-folder dialog shows and whether it takes more than one folder.</summary>
    public class OpenFolderDialogOptions
    {
        public string Title { get; set; }
        public bool Multiselect { get; set; }
        public string InitialDirectory { get; set; }
    }
}
