using Microsoft.Win32;
using System.IO;

namespace CalvaVex.MVVM.IO
{
    /// <summary>
    /// File and folder access and the common file dialogs, behind an interface so view models can
    /// be given another implementation.
    /// </summary>
    public interface IFileService
    {
        string SaveFileDialog();
        SaveFileDialog SaveFileDialogFull(string filter, string defaultFilename, string initialDirectory = null);
        string SaveFileDialog(string filter, string defaultFilename, string initialDirectory = null);
        void AppendAllText(string filename, string content);
        void Delete(string filename);
        bool Exists(string filename);
        bool DirectoryExists(string dirname);
        string ReadAllText(string filename);
        void WriteAllText(string filename, string content);
        void WriteAllTextThrottled(string filename, string content);
        string OpenFileDialog();
        string OpenFileDialog(string filter);
        string OpenFileDialog(string filter, string initialDirectory);
        string OpenDirectoryDialog(string title, string startingDirectory = null);
        byte[] ReadAllBytes(string filename);
        void EnsureDirectoryExists(string directory);
        void OpenFileLocation(string filePath);
        string MakeFileSafeName(string name);
        FileStream OpenRead(string file);
        /// <summary>The chosen files, or null when the dialog is cancelled.</summary>
        string[] OpenFileDialog(OpenFileDialogOptions options);
        /// <summary>The chosen folders, or null when the dialog is cancelled.</summary>
        string[] OpenDirectoryDialog(OpenFolderDialogOptions options);
    }
}
