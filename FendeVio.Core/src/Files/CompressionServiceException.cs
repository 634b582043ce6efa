using System;

namespace FendeVio.Core.Files
{
    /// <summary>
    /// An exception for use in <see cref="CompressionService"/>.
    /// </summary>
    public sealed class CompressionServiceException : Exception
    {
        /// <summary>
        /// Initializes an instance of <see cref="CompressionServiceException"/>.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        private CompressionServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Returns an instance of <see cref="CompressionServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static CompressionServiceException Unknown(Exception innerException)
        {
            // Fallback for any failure not matched by a more specific factory, including invalid
            // archives and existing target files.
            return new CompressionServiceException("Cannot perform operation. An unknown error occurred.", innerException);
        }

        /// <summary>
        /// Returns an instance of <see cref="CompressionServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static CompressionServiceException FileNotFound(Exception innerException)
        {
            // Built from a FileNotFoundException raised while opening the archive. The message
            // blames the source file.
            return new CompressionServiceException("Cannot perform operation. Source file cannot be found.", innerException);
        }

        /// <summary>
        /// Returns an instance of <see cref="CompressionServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static CompressionServiceException DirectoryNotFound(Exception innerException)
        {
            // Built from a DirectoryNotFoundException. The message blames the destination, though
            // the missing part of the path may not be the destination.
            return new CompressionServiceException("Cannot perform operation. Destination directory cannot be found.", innerException);
        }

        /// <summary>
        /// Returns an instance of <see cref="CompressionServiceException"/>.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <returns>A new instance with an user-readable message.</returns>
        public static CompressionServiceException UnauthorizedAccess(Exception innerException)
        {
            // Built from UnauthorizedAccessException, which may come from reading the archive or
            // from writing the extracted files.
            return new CompressionServiceException("Cannot perform operation. Access is denied.", innerException);
        }
    }
}
