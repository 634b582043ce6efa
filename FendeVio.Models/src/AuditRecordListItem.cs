using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendeVio.Models;

/// <summary>
/// Flattened, display-ready view of an AuditRecord; Delta is replaced by Changes.
/// </summary>
public class AuditRecordListItem
{
    public string Id { get; set; }
    public DateTime Timestamp { get; set; }
    public string CollectionName { get; set; }
    public string EntityId { get; set; }
    public string UserId { get; set; }

    public AuditAction Action { get; set; }

    /// <summary>
    /// Origin tag from the AuditRecord. Null for callers that predate origin
    /// tagging.
    /// </summary>
    public string Origin { get; set; }

    /// <summary>
    /// Count of items in the request payload, when present. Null for
    /// per-entity writes.
    /// </summary>
    public int? ItemCount { get; set; }

    /// <summary>
    /// Pass-through of AuditRecord.DeltaTruncated.
    /// </summary>
    public bool DeltaTruncated { get; set; }

    /// <summary>
    /// True when the delta could not be flattened.
    /// </summary>
    public bool FlattenFailed { get; set; }

    /// <summary>
    /// Flat list of field changes extracted from the delta.
    /// </summary>
    public List<AuditFieldChange> Changes { get; set; } = new();

    public AuditRecordListItem()
    {

    }
}
