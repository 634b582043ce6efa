using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace FendeVio.Models;

/// <summary>
/// Audit entry for a write performed on a dataset's entities (jobs, quotes, doors, etc.).
/// </summary>
public class AuditRecord
{
    /// <summary>
    /// Stored as BSON ObjectId, so the string must be valid ObjectId hex.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }
    public DateTime Timestamp { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }
    /// <summary>
    /// Unlike the other ids, UserId is stored as a plain string.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Tenant identifier. Left absent (BsonIgnoreIfNull) when not set.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfNull]
    public string VendorId { get; set; }

    public string CollectionName { get; set; }

    /// <summary>
    /// ID of the single affected entity. Null when the write does not target a single entity.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfNull]
    public string EntityId { get; set; }

    [BsonRepresentation(BsonType.String)]
    public AuditAction Action { get; set; }

    /// <summary>
    /// Wire-level diff. Null when the action itself is the record of intent.
    /// </summary>
    [BsonIgnoreIfNull]
    public JToken Delta { get; set; }

    /// <summary>
    /// Count of items in the request payload for bulk operations; null for per-entity writes.
    /// </summary>
    public int? ItemCount { get; set; }

    /// <summary>
    /// Origin tag the client stamped on this request. Null for callers that predate origin tagging.
    /// </summary>
    public string Origin { get; set; }

    /// <summary>
    /// True when the delta for this entry was not stored in full.
    /// </summary>
    public bool DeltaTruncated { get; set; }

    #region domain objects

    /// <summary>
    /// Parameterless constructor for deserializers.
    /// </summary>
    public AuditRecord()
    {

    }

    #endregion
}
