/*
 * Implements IFileService with WPF file and folder dialogs and thin wrappers over System.IO, so
 * callers reach the file system through an interface. The dialog methods return a path, the dialog
 * object or an array of names, and return null when the user cancels. Several of them create their
 * starting folder before showing the dialog, falling back to a FendeVio folder or the Desktop.
 */
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.IO;

namespace CalvaVex.MVVM.IO
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Shows a save dialog that starts in the FendeVio folder under Documents, creating that
        /// folder first. It returns null on cancel. The path always ends in ".json": "job1" becomes
        /// "job1.json" and "job1.wbpj" becomes "job1.wbpj.json".
        /// </summary>
        public string SaveFileDialog()
        {
            SaveFileDialog saveFileDialog = new();
            var fendevioDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FendeVio");
            Directory.CreateDirectory(fendevioDir);

            saveFileDialog.Filter = "FendeVio Job Backup Files (*.wbpj)|*.json|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 1 selects the first description/pattern pair.
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = fendevioDir;

            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns bool?, and only an explicit true counts as accepted.
            if (result != null && (bool)result)
            {
                var filePath = saveFileDialog.FileName;
                if (Path.GetExtension(filePath) != ".json")
                {
                    filePath = filePath + ".json";
                }

                return filePath;
            }
            return null;
        }
        /// <summary>
        /// Returns the accepted dialog itself, so the caller can read more than the file name. Any
        /// failure, including one from creating the folder, is rethrown wrapped, with the original
        /// as the inner exception.
        /// </summary>
        public SaveFileDialog SaveFileDialogFull(string filter, string defaultFilename, string initialDirectory = null)
        {
            try
            {
                SaveFileDialog saveFileDialog = new();

                if (initialDirectory == null)
                {
                    // Path.Combine with a single argument returns that path unchanged.
                    initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                }

                Directory.CreateDirectory(initialDirectory);

                saveFileDialog.Filter = filter;
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.InitialDirectory = initialDirectory;
                saveFileDialog.FileName = defaultFilename;

                var result = saveFileDialog.ShowDialog();
                if (result != null && (bool)result)
                {
                    return saveFileDialog;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Unexpected error while prompting for a save location.", exc);
            }
        }

        /// <summary>
        /// Works the same as SaveFileDialogFull, but returns only the chosen file name.
        /// </summary>
        public string SaveFileDialog(string filter, string defaultFilename, string initialDirectory = null)
        {
            try
            {
                SaveFileDialog saveFileDialog = new();

                if (initialDirectory == null)
                {
                    initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                }

                Directory.CreateDirectory(initialDirectory);

                saveFileDialog.Filter = filter;
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.InitialDirectory = initialDirectory;
                saveFileDialog.FileName = defaultFilename;

                var result = saveFileDialog.ShowDialog();
                if (result != null && (bool)result)
                {
                    return saveFileDialog.FileName;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Unexpected error while prompting for a save location.", exc);
            }
        }

        public void AppendAllText(string filename, string content)
        {
            File.AppendAllText(filename, content);
        }
        public void Delete(string filename)
        {
            File.Delete(filename);
        }
        public bool Exists(string filename)
        {
            return File.Exists(filename);
        }
        public bool DirectoryExists(string dirname)
        {
            return Directory.Exists(dirname);
        }
        public string ReadAllText(string filename)
        {
            return File.ReadAllText(filename);
        }
        public void WriteAllText(string filename, string content)
        {
            File.WriteAllText(filename, content);
        }
        public void WriteAllTextThrottled(string filename, string content)
        {
            // Writes only if the file was last written more than 5 seconds ago; otherwise the
            // content is dropped, not queued. A write 3 s after the last one is skipped, while one
            // at 6 s goes through. A missing file reports a very old write time, so it is written.
            var age = File.GetLastWriteTime(filename);

            if ((DateTime.Now - age).TotalSeconds > 5)
            {
                File.WriteAllText(filename, content);
            }
        }
        public string OpenFileDialog()
        {
            // Uses the same filter as the parameterless SaveFileDialog and no starting folder, so
            // the fallback folder below applies.
            var filter = "FendeVio Job Backup Files (*.wbpj)|*.json|All files (*.*)|*.*";
            return OpenFileDialog(filter);
        }

        public string OpenFileDialog(string filter)
        {
            return OpenFileDialog(filter, null);
        }

        public string OpenFileDialog(string filter, string initialDirectory)
        {
            // This fallback is FendeVio under the user profile, not under Documents as in the
            // parameterless SaveFileDialog.
            if (initialDirectory == null || !Directory.Exists(initialDirectory))
            {
                // A null or missing folder both fall back here, and the fallback is created so the
                // dialog can open in it.
                initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "FendeVio");
                Directory.CreateDirectory(initialDirectory);
            }

            OpenFileDialog openFileDialog = new();

            openFileDialog.Filter = filter;
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.InitialDirectory = initialDirectory;

            var results = openFileDialog.ShowDialog();


            if (results != null && (bool)results)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }

        public string OpenDirectoryDialog(string title, string startingDirectory = null)
        {
            VistaFolderBrowserDialog f = new VistaFolderBrowserDialog();
            // The dialog preselects startingDirectory when one is given.
            f.SelectedPath = startingDirectory;

            string result = null;

            if (f.ShowDialog().GetValueOrDefault() == true)
            {
                result = f.SelectedPath;
            }
            // This check turns a cancel, where result is still null, into null, and also rejects a
            // chosen path that no longer exists.
            if (Directory.Exists(result))
                return result;
            return null;
        }
        public byte[] ReadAllBytes(string filename)
        {
            return File.ReadAllBytes(filename);
        }

        public void EnsureDirectoryExists(string directory)
        {
            Directory.CreateDirectory(directory); // creates the directory if it doesn't already exist
        }

        public void OpenFileLocation(string filePath)
        {
            // /select makes Explorer open the containing folder with the file highlighted, and the
            // quotes keep paths with spaces intact.
            System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{filePath}\"");
        }

        public string MakeFileSafeName(string name)
        {
            // Strips the characters Windows forbids in file names, plus '=', ',' and the
            // apostrophe. It then collapses each ".." pair to "." and trims trailing dots. For
            // example, "a:b..c." becomes "ab..c.", then "ab.c.", then "ab.c".
            return name.Replace("/", "").Replace("\\", "").Replace("\"", "").Replace("\"", "").Replace(":", "").Replace("<", "").Replace("=", "").Replace(">", "").Replace(",", "").Replace("|", "").Replace("?", "").Replace("*", "").Replace("\"", "").Replace("'", "").Replace("..", ".").TrimEnd('.');
        }

        public FileStream OpenRead(string file)
        {
            return File.OpenRead(file);
        }

        public string[] OpenFileDialog(OpenFileDialogOptions options)
        {
            // Multiselect decides whether FileNames can hold more than one path.
            var dialog = new OpenFileDialog
            {
                Filter = options.Filter,
                Multiselect = options.Multiselect,
                RestoreDirectory = true,
            };
            // A null Title or InitialDirectory leaves the dialog's own default in place.
            if (options.Title != null) dialog.Title = options.Title;
            if (options.InitialDirectory != null) dialog.InitialDirectory = options.InitialDirectory;
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        public string[] OpenDirectoryDialog(OpenFolderDialogOptions options)
        {
            var dialog = new OpenFolderDialog { Multiselect = options.Multiselect };
            if (options.Title != null) dialog.Title = options.Title;
            if (options.InitialDirectory != null) dialog.InitialDirectory = options.InitialDirectory;
            // FolderNames holds the chosen folders, a single one when Multiselect is off.
            return dialog.ShowDialog() == true ? dialog.FolderNames : null;
        }
    }
}
