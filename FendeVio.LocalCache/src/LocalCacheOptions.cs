namespace FendeVio.LocalCache
{
    /// <summary>Where the local cache database lives and how large its stored files may grow.</summary>
    public class LocalCacheOptions
    {
        /// <summary>Full path of the SQLite database file.</summary>
        public string DatabasePath { get; set; } = string.Empty;

        /// <summary>
        /// Total bytes of cached files (stored resources, thumbnails) kept on this computer; past it the
        /// least recently used files are dropped first.
        /// </summary>
        public long MaxBlobBytes { get; set; } = 512L * 1024 * 1024;
    }
}
