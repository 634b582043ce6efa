/*
 * Flattens a JobModel into a JobSummary, taking job fields from the inner Job and the archive and
 * delete state from the model itself.
 */
using MongoDB.Bson;

namespace FendeVio.Models;

public static class JobSummaryFactory
{
    public static JobSummary Create(JobModel jobModel)
    {
        if (jobModel == null)
        {
            throw new ArgumentNullException(nameof(jobModel));
        }

        // A missing Job is replaced by an empty one, so the summary gets default values and the
        // method does not throw.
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
            Owner = job.Owner,
        };
    }

    /// <summary>
    /// Uses the stored creation time first, then the time encoded in the id when it parses as an
    /// ObjectId, and finally the current UTC time. For example, a null or non-hex Id fails
    /// TryParse, so the result changes on every call.
    /// </summary>
    private static DateTime ResolveCreatedAt(Job job)
    {
        if (job.CreatedAt.HasValue)
        {
            return job.CreatedAt.Value;
        }

        if (ObjectId.TryParse(job.Id, out var objectId))
        {
            return objectId.CreationTime;
        }

        return DateTime.UtcNow;
    }
}
