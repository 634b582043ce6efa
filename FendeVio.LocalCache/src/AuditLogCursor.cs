namespace FendeVio.LocalCache
{
    /// <summary>A position in a dataset's audit log: UTC ticks, with ties broken by ordinal record id.</summary>
    public readonly record struct AuditLogCursor(long TimestampUtcTicks, string Id);
}
