/*
 * Wraps System.IO file and folder calls and the Microsoft.Win32 open and save dialogs behind
 * IFileService, so COM callers can reach them. Most members pass straight through to File,
 * Directory or Path, and the dialogs give back the chosen path. The class keeps no state, so each
 * call stands alone. Two helpers clean names in different ways: CoerceValidFileName swaps each
 * forbidden character for "_", while MakeFileSafeName deletes a fixed set of characters and tidies
 * the dots.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FendeVio.Services
{
    /// <summary>
    /// IFileService over System.IO and the common file dialogs. A dialog returns null on cancel.
    /// </summary>
    [ComVisible(true)]
    [Guid("CA67D6E4-3533-4D88-BA6F-F88F082BC348")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFileService))]
    public class FileService : IFileService
    {
        public string SaveFileDialog(string filter, string defaultFilename, string initialDirectory = null)
        {
            if (initialDirectory == null)
            {
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            // The folder is created before the dialog opens so InitialDirectory names a real
            // place. CreateDirectory does nothing if the folder already exists and builds any
            // missing parent folders.
            Directory.CreateDirectory(initialDirectory);

            var dialog = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                RestoreDirectory = true,
                InitialDirectory = initialDirectory,
                FileName = defaultFilename
            };
            // ShowDialog returns bool?, and only true counts as a choice. Both false and null give
            // null.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public void WriteAllText(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        public bool Exists(string filename)
        {
            return File.Exists(filename);
        }

        public void Delete(string filename)
        {
            File.Delete(filename);
        }

        public string ReadAllText(string filename)
        {
            return File.ReadAllText(filename);
        }

        public byte[] ReadAllBytes(string filename)
        {
            return File.ReadAllBytes(filename);
        }

        public void AppendAllText(string filename, string content)
        {
            File.AppendAllText(filename, content);
        }

        public void Copy(string source, string destination, bool overwrite = false)
        {
            File.Copy(source, destination, overwrite);
        }

        public void CopyIfNotExists(string source, string destination)
        {
            // The copy runs only when the destination is absent, so the copy without overwrite
            // does not fail on an existing file.
            if (!File.Exists(destination))
            {
                // For a bare file name GetDirectoryName gives an empty string, which
                // EnsureDirectoryExists skips. The copy then goes to the current directory.
                EnsureDirectoryExists(Path.GetDirectoryName(destination));
                File.Copy(source, destination);
            }
        }

        public string OpenFileDialog()
        {
            // The parameterless overload chains to the full one with an all-files filter and no
            // initial directory.
            return OpenFileDialog("All files (*.*)|*.*");
        }

        public string OpenFileDialog(string filter)
        {
            return OpenFileDialog(filter, null);
        }

        public string OpenFileDialog(string filter, string initialDirectory)
        {
            var dialog = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                RestoreDirectory = true
            };
            // A missing initial directory is ignored here rather than created as SaveFileDialog
            // does, and the dialog then picks its own start folder.
            if (initialDirectory != null && Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public void EnsureDirectoryExists(string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Replaces each character a file name may not hold with "_": "Series 400 1/4" becomes
        /// "Series 400 1_4".
        /// </summary>
        public string CoerceValidFileName(string filePath)
        {
            // The added characters are replaced even where GetInvalidFileNameChars does not list
            // them, such as "*" or "?" on some platforms.
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            // The whole input counts as one name, separators included: "C:\a.txt" becomes
            // "C__a.txt".
            return new string(filePath.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The per-user, per-machine settings folder of this version:
        /// %localappdata%\CALVOBEX Estimating\FendeVio\15.0.
        /// </summary>
        public string GetLocalUserSettingsLocation()
        {
            // Only the path is built here. Nothing creates the folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CALVOBEX Estimating", "FendeVio", "15.0");
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// The folder part of a path, or an empty string for a bare file name.
        /// </summary>
        public string GetParentDirectoryPath(string path)
        {
            // GetDirectoryName returns null for a root such as "C:\" or for a null path, and "??"
            // turns that into an empty string.
            return Path.GetDirectoryName(path) ?? string.Empty;
        }

        public void Move(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        public void OpenFileLocation(string fileOrFolderPath)
        {
            // A folder is opened as itself. Any other path goes to /select, which opens the folder
            // that holds it with the item highlighted. The quotes keep paths with spaces whole.
            if (Directory.Exists(fileOrFolderPath))
            {
                System.Diagnostics.Process.Start("explorer.exe", $"\"{fileOrFolderPath}\"");
            }
            else
            {
                System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{fileOrFolderPath}\"");
            }
        }

        public string[] GetFiles(string directory)
        {
            return Directory.GetFiles(directory);
        }

        public string MakeFileSafeName(string name)
        {
            // Characters are deleted, not replaced, and "=", "," and "'" go too. For example,
            // "A/B: 1..2." becomes "AB 1..2.", then "AB 1.2." and then "AB 1.2". Replace runs
            // once, so "..." shrinks only to "..".
            return name.Replace("/", "").Replace("\\", "").Replace("\"", "").Replace(":", "").Replace("<", "").Replace("=", "").Replace(">", "").Replace(",", "").Replace("|", "").Replace("?", "").Replace("*", "").Replace("'", "").Replace("..", ".").TrimEnd('.');
        }
    }
}
