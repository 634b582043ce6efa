namespace FendeVio.LocalCache.Entities
{
    /// <summary>One cached file, keyed by the resource name it was stored under.</summary>
    public class LocalBlob
    {
        public string Key { get; set; } = string.Empty;
        public byte[] Data { get; set; } = [];
        public string? ContentType { get; set; }
        public long Size { get; set; }
        public long CreatedUtcTicks { get; set; }

        /// <summary>Read or written last; eviction drops the oldest first.</summary>
        public long LastAccessUtcTicks { get; set; }
    }
}
