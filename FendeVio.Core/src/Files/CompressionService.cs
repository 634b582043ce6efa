/*
 * Extracts a zip archive into a directory on a long-running background task. The paths are checked
 * before the task starts. Failures are turned into CompressionServiceException with readable
 * messages.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace FendeVio.Core.Files
{
    /// <summary>
    /// An implementation of <see cref="ICompressionService"/>.
    /// </summary>
    public sealed class CompressionService : ICompressionService
    {
        Task ICompressionService.Decompress(string filePath, string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentNullException(nameof(filePath));
            if (string.IsNullOrWhiteSpace(directoryPath)) throw new ArgumentNullException(nameof(directoryPath));

            // The checks above run on the caller's thread, so blank paths throw at once instead of
            // faulting the returned task. Extraction errors only surface when the task is awaited.
            return Task.Factory.StartNew(() => Decompress(filePath, directoryPath), TaskCreationOptions.LongRunning);
        }

        private static void Decompress(string filePath, string directoryPath)
        {
            try
            {
                ZipFile.ExtractToDirectory(filePath, directoryPath);
            }
            catch (FileNotFoundException ex)
            {
                throw CompressionServiceException.FileNotFound(ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw CompressionServiceException.DirectoryNotFound(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw CompressionServiceException.UnauthorizedAccess(ex);
            }
            catch (Exception ex)
            {
                // This handler comes last so the specific handlers above take precedence. Any
                // other failure, such as an invalid archive, is wrapped as unknown.
                throw CompressionServiceException.Unknown(ex);
            }
        }
    }
}
