using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Models;

public class JobModel : IVendorObject
{
    public JobModel()
    {
        // A parameterless model keeps Token at 0. Only the Job constructor assigns a random one.
        Job = new Job();
    }

    public JobModel(Job job)
    {
        Job = job;
        // The upper bound is exclusive, so int.MaxValue is never produced.
        Token = new Random().Next(int.MinValue, int.MaxValue);
    }

    /// <summary>
    /// Id, DatasetId and VendorId read and write through Job, so they throw if Job is null.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id
    {
        get
        {
            return Job.Id;
        }
        set
        {
            Job.Id = value;
        }
    }
    public Job Job { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId
    {
        get
        {
            return Job.DatasetId;
        }
        set
        {
            Job.DatasetId = value;
        }
    }

    /// <summary>
    /// Random integer assigned when a JobModel is constructed from a job.
    /// </summary>
    public int Token { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId
    {
        get
        {
            return Job.VendorId;
        }
        set
        {
            Job.VendorId = value;
        }
    }

    /// <summary>
    /// The source job's identity, recorded when this job is created from
    /// another job.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string SourceJobId { get; set; }

    /// <summary>
    /// True for a job created as a partial copy of another job.
    /// </summary>
    [BsonIgnoreIfDefault]
    public bool IsPartialCopy { get; set; }

    /// <summary>
    /// True when the job has been moved out of the active jobs list into
    /// the archive.
    /// </summary>
    public bool IsArchived { get; set; }

    /// <summary>
    /// When the job was first persisted, delegated to the embedded <see cref="Job"/>.
    /// </summary>
    public DateTime? CreatedAt => Job.CreatedAt;

    /// <summary>
    /// When the job was soft-deleted, or null if it is still live.
    /// </summary>
    [BsonIgnoreIfDefault]
    public DateTime? DeletedAt { get; set; }

    /// <summary>
    /// True while the job sits in recoverable soft-delete.
    /// </summary>
    [BsonIgnoreIfDefault]
    public bool Deleted { get; set; }
}
