using System;

namespace FendeVio.Core.Files
{
    /// <summary>
    /// An exception for use in <see cref="FileSystemService"/>.
    /// </summary>
    public sealed class FileSystemServiceException : Exception
    {
        /// <summary>
        /// Initializes an instance of <see cref="FileSystemServiceException"/>.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        private FileSystemServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Returns an instance of <see cref="FileSystemServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static FileSystemServiceException BaseDirectoryPathFailure(Exception innerException)
        {
            // Wraps any failure to read the application domain base directory; the original error
            // stays in InnerException.
            return new FileSystemServiceException("Cannot get base directory path.", innerException);
        }

        /// <summary>
        /// Returns an instance of <see cref="FileSystemServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static FileSystemServiceException TemporaryFilePathFailure(Exception innerException)
        {
            // Wraps failures building a temporary path, for example when the temp folder cannot be
            // resolved.
            return new FileSystemServiceException("Cannot get temporary file path.", innerException);
        }

        /// <summary>
        /// Returns an instance of <see cref="FileSystemServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static FileSystemServiceException MoveFailure(Exception innerException)
        {
            // The message names a file, but this factory is also used when moving or copying
            // directories.
            return new FileSystemServiceException("Cannot move file.", innerException);
        }

        /// <summary>
        /// Returns an instance of <see cref="FileSystemServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static FileSystemServiceException DeleteFailure(Exception innerException)
        {
            // The message names a file, but this factory also covers recursive directory deletion.
            return new FileSystemServiceException("Cannot delete file.", innerException);
        }
    }
}
