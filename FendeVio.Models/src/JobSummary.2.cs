/*
 * Holds a flattened job record in which the vendor is reduced to its id, name and metric flag,
 * with the archive and delete state stored beside it. BsonIgnoreExtraElements lets documents with
 * more fields than these deserialize, and the extra fields are dropped.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

[BsonIgnoreExtraElements]
public class JobSummary
{
    /// <summary>
    /// Stored as the document _id in ObjectId form, so it must be a valid ObjectId string when the
    /// record is written.
    /// </summary>
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId { get; set; }

    public string VendorName { get; set; }
    public bool VendorIsMetric { get; set; }

    public string Name { get; set; }
    public string Status { get; set; }
    public string Estimator { get; set; }
    public string FinishName { get; set; }
    public int ElevationsCount { get; set; }
    public DateTime LastModified { get; set; }
    public DateTime LastOpened { get; set; }
    public DateTime? BidDate { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsArchived { get; set; }

    public bool Deleted { get; set; }
    public DateTime? DeletedAt { get; set; }

    public string Owner { get; set; }
}
