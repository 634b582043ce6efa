namespace FendeVio.LocalCache.Entities
{
    /// <summary>How far a dataset's audit log has been downloaded: the newest row seen (head), the
    /// oldest row kept (tail), and whether the server has nothing older.</summary>
    public class AuditLogSyncState
    {
        public string DatasetId { get; set; } = string.Empty;
        public long HeadTicks { get; set; }
        public string HeadId { get; set; } = string.Empty;
        public long TailTicks { get; set; }
        public string TailId { get; set; } = string.Empty;
        public bool HistoryComplete { get; set; }
    }
}
