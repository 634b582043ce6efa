/*
 * Wraps a Job for storage and forwards Id, DatasetId and VendorId to the inner Job, so the model
 * and the job always agree on them, and Job must be non-null before any of them is read or set.
 * Fields marked BsonIgnoreIfDefault are left out of the stored document while they are null or
 * false.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

public class JobModel : IVendorObject
{
    public JobModel()
    {
        Job = new Job();
    }

    public JobModel(Job job)
    {
        Job = job;
        // Only this constructor sets a random Token, between Int32.MinValue and Int32.MaxValue
        // with the maximum excluded; the parameterless constructor leaves Token at 0.
        Token = new Random().Next(Int32.MinValue, Int32.MaxValue);
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id
    {
        get => Job.Id;
        set => Job.Id = value;
    }

    public Job Job { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId
    {
        get => Job.DatasetId;
        set => Job.DatasetId = value;
    }

    public int Token { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId
    {
        get => Job.VendorId;
        set => Job.VendorId = value;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string SourceJobId { get; set; }

    [BsonIgnoreIfDefault]
    public bool IsPartialCopy { get; set; }

    public bool IsArchived { get; set; }

    public DateTime? CreatedAt => Job.CreatedAt;

    [BsonIgnoreIfDefault]
    public DateTime? DeletedAt { get; set; }

    [BsonIgnoreIfDefault]
    public bool Deleted { get; set; }
}
