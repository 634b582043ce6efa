/*
 * Wraps file and directory operations behind IFileSystemService. Path queries run inline, while
 * search, move and delete check their arguments on the caller's thread and then work on a
 * long-running task. Move handles files, same-root directory moves and cross-root directory moves;
 * the last copies recursively, then tries a best-effort delete. Path-query, move and delete
 * failures become FileSystemServiceException, but search swallows errors and returns an empty
 * array.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace FendeVio.Core.Files
{
    /// <summary>
    /// An implementation of <see cref="IFileSystemService"/>.
    /// </summary>
    public sealed class FileSystemService : IFileSystemService
    {
        /// <inheritdoc />
        string IFileSystemService.BaseDirectoryPath()
        {
            try
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            catch (Exception ex)
            {
                throw FileSystemServiceException.BaseDirectoryPathFailure(ex);
            }
        }

        /// <inheritdoc />
        string IFileSystemService.TemporaryFilePath()
        {
            try
            {
                // No file is created here; the random name is only joined to the temp folder,
                // giving a path unlikely to exist yet.
                return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }
            catch (Exception ex)
            {
                throw FileSystemServiceException.TemporaryFilePathFailure(ex);
            }
        }

        /// <inheritdoc />
        Task<string[]> IFileSystemService.Search(string path, string searchPattern)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
            if (string.IsNullOrWhiteSpace(searchPattern)) throw new ArgumentNullException(nameof(searchPattern));

            return Task.Factory.StartNew(() => Search(path, searchPattern), TaskCreationOptions.LongRunning);
        }

        /// <inheritdoc />
        bool IFileSystemService.Exists(string path)
        {
            // Unlike the other members, a blank path is not an error here; it just reports false.
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            return File.Exists(path) || Directory.Exists(path);
        }

        /// <inheritdoc />
        Task IFileSystemService.Move(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source)) throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrWhiteSpace(destination)) throw new ArgumentNullException(nameof(destination));

            return Task.Factory.StartNew(() => Move(source, destination), TaskCreationOptions.LongRunning);
        }

        /// <inheritdoc />
        Task IFileSystemService.Delete(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));

            return Task.Factory.StartNew(() => Delete(path), TaskCreationOptions.LongRunning);
        }

        private static string[] Search(string path, string searchPattern)
        {
            try
            {
                // The search recurses into every subdirectory, so the result holds full paths of
                // all matches below path.
                return Directory.GetFiles(path, searchPattern, SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                // Any failure, including a missing directory or one unreadable subfolder, yields
                // an empty array, so callers see the same result as no matches.
                return Array.Empty<string>();
            }
        }

        private static void Move(string source, string destination)
        {
            // Only an exact string match short-circuits; differently written paths to the same
            // place still reach the move calls.
            if (source == destination)
            {
                return;
            }

            try
            {
                // A source that is neither file nor directory falls through both branches, and the
                // move completes without error.
                if (File.Exists(source))
                {
                    // Creates the destination's parent folder first, because File.Move fails when
                    // that folder is missing.
                    CreateAllDirectories(destination);
                    File.Move(source, destination);
                }
                else if (Directory.Exists(source))
                {
                    // Compares roots, for example C:\ against D:\, because Directory.Move cannot
                    // cross volumes.
                    if (Directory.GetDirectoryRoot(source) == Directory.GetDirectoryRoot(destination))
                    {
                        // The paths are on the same drive, so we can just move the directory

                        CreateAllDirectories(destination);
                        Directory.Move(source, destination);
                    }
                    else
                    {
                        // The paths are on different drives, so we have to copy the directory and then delete the original

                        CopyDirectory(source, destination);

                        // The copy has already succeeded, so a failed delete is ignored and the
                        // data stays in both places.
                        try
                        {
                            Directory.Delete(source, recursive: true);
                        }
                        catch
                        {
                            // Some directories can't be deleted so just ignore the error
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw FileSystemServiceException.MoveFailure(ex);
            }
        }

        /// <summary>
        /// Mirrors source into destination, files first and then each subfolder. File.Copy does not
        /// overwrite, so an existing target file throws into Move's handler.
        /// </summary>
        private static void CopyDirectory(string source, string destination)
        {
            Directory.CreateDirectory(destination);

            foreach (var file in Directory.GetFiles(source))
            {
                var fileName = Path.GetFileName(file);

                if (string.IsNullOrWhiteSpace(fileName))
                {
                    continue;
                }

                var destinationPath = Path.Combine(destination, fileName);

                File.Copy(file, destinationPath);
            }

            foreach (var subdirectory in Directory.GetDirectories(source))
            {
                var subdirectoryName = Path.GetFileName(subdirectory);

                if (string.IsNullOrWhiteSpace(subdirectoryName))
                {
                    continue;
                }

                var destinationPath = Path.Combine(destination, subdirectoryName);

                CopyDirectory(subdirectory, destinationPath);
            }
        }

        /// <summary>
        /// Ensures the parent folder of path exists; a bare file name has no parent part, so
        /// nothing is created.
        /// </summary>
        private static void CreateAllDirectories(string path)
        {
            var directoryName = Path.GetDirectoryName(path);

            if (string.IsNullOrWhiteSpace(directoryName))
            {
                return;
            }

            Directory.CreateDirectory(directoryName);
        }

        private static void Delete(string path)
        {
            try
            {
                // A missing path matches neither branch, so deleting something already gone
                // succeeds silently.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    // Delete all directories and subdirectories
                    Directory.Delete(path, recursive: true);
                }
            }
            catch (Exception ex)
            {
                throw FileSystemServiceException.DeleteFailure(ex);
            }
        }
    }
}
