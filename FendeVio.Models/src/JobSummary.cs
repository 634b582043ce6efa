using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace FendeVio.Models;

/// <summary>
/// Lightweight projection of a job row — the fields a list view renders,
/// and nothing else.
///
/// This is deliberately a different shape from <see cref="JobModel"/>: the
/// elevation tree is not carried, only its count.
/// </summary>
[BsonIgnoreExtraElements]
public class JobSummary
{
    /// <summary>
    /// The persisted job id.
    /// </summary>
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    /// <summary>
    /// The owning vendor's id.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId { get; set; }

    /// <summary>Vendor name, paired with <see cref="VendorId"/>.</summary>
    public string VendorName { get; set; }

    /// <summary>Vendor unit system, paired with <see cref="VendorId"/>.</summary>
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

/// <summary>
/// Builds <see cref="JobSummary"/> rows from hydrated <see cref="JobModel"/>s.
/// </summary>
public static class JobSummaryFactory
{
    /// <summary>
    /// Projects a summary row from a hydrated job; the elevations are only
    /// counted.
    /// </summary>
    public static JobSummary Create(JobModel jobModel)
    {
        if (jobModel == null)
            throw new ArgumentNullException(nameof(jobModel));

        // A model with no Job projects as an empty job, so every field takes its default instead
        // of throwing.
        var job = jobModel.Job ?? new Job();

        return new JobSummary
        {
            Id = job.Id,
            DatasetId = job.DatasetId,
            VendorId = job.VendorId,
            VendorName = job.Vendor?.Name,
            VendorIsMetric = job.Vendor?.IsMetric ?? false,
            Name = job.Name,
            Status = job.Status,
            Estimator = job.Estimator,
            FinishName = job.FinishName,
            ElevationsCount = job.Elevations?.Count ?? 0,
            LastModified = job.LastModified,
            LastOpened = job.LastOpened,
            BidDate = job.BidDate,
            CreatedAt = ResolveCreatedAt(job),
            IsReadOnly = job.IsReadOnly,
            IsArchived = jobModel.IsArchived,
            Deleted = jobModel.Deleted,
            DeletedAt = jobModel.DeletedAt,
            Owner = job.Owner
        };
    }

    private static DateTime ResolveCreatedAt(Job job)
    {
        if (job.CreatedAt.HasValue)
            return job.CreatedAt.Value;

        // TryParse lets an id that is not an ObjectId fall through instead of throwing.
        if (ObjectId.TryParse(job.Id, out var objectId))
            return objectId.CreationTime;

        // As a last resort this uses the current time, so repeated projections of the same job can
        // give different CreatedAt values.
        return DateTime.UtcNow;
    }
}
