/*
 * COM-visible service for file and directory operations, open and save dialogs, and file-name
 * helpers.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("B624FBDE-DF3B-4818-90CC-21C7F9C0B718")]
    [ComVisible(true)]
    public interface IFileService
    {
        string SaveFileDialog(string filter, string defaultFilename, string initialDirectory = null);
        void WriteAllText(string path, string content);
        bool Exists(string filename);
        void Delete(string filename);
        string ReadAllText(string filename);
        byte[] ReadAllBytes(string filename);
        void AppendAllText(string filename, string content);
        /// <summary>
        /// overwrite defaults to false, so a call without it passes false for the overwrite flag.
        /// </summary>
        void Copy(string source, string destination, bool overwrite = false);
        void CopyIfNotExists(string source, string destination);
        /// <summary>
        /// COM has no overloading, so in the exported type library the second and third overloads
        /// get decorated names such as OpenFileDialog_2.
        /// </summary>
        string OpenFileDialog();
        string OpenFileDialog(string filter);
        string OpenFileDialog(string filter, string initialDirectory);
        void EnsureDirectoryExists(string directory);
        /// <summary>
        /// Both this and MakeFileSafeName map a string to a string; this one takes a path, the
        /// other a name.
        /// </summary>
        string CoerceValidFileName(string filePath);
        string GetLocalUserSettingsLocation();
        bool DirectoryExists(string path);
        string GetParentDirectoryPath(string path);
        void Move(string sourceFileName, string destFileName);
        void OpenFileLocation(string fileOrFolderPath);
        string[] GetFiles(string directory);
        string MakeFileSafeName(string name);
    }
}
