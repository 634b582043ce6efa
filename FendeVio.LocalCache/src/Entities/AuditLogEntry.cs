namespace FendeVio.LocalCache.Entities
{
    /// <summary>One audit record of a dataset as this computer keeps it: the (timestamp, id) cursor pair,
    /// the filter columns, and the whole record as JSON.</summary>
    public class AuditLogEntry
    {
        public string DatasetId { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;
        public long TimestampUtcTicks { get; set; }
        public string? CollectionName { get; set; }
        public string? EntityId { get; set; }
        public string Json { get; set; } = string.Empty;
    }
}
