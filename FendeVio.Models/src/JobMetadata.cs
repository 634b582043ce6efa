/*
 * Builds the list-view metadata of a job in one of two ways: the constructor takes it from a full
 * JobModel, and FromSummary takes it from a JobSummary row. Both fill the same properties. Neither
 * sets IsPinned, so it stays false until a caller sets it.
 */
using System;
using MongoDB.Bson;

namespace FendeVio.Models;

public class JobMetadata
{
    public JobMetadata(JobModel jobModel)
    {
        // A null model leaves every property at its default. FromSummary relies on this to get an
        // empty instance before its initializer sets the fields.
        if (jobModel == null)
            return;

        IsArchived = jobModel.IsArchived;

        var job = jobModel.Job;
        Id = job.Id;
        DatasetId = job.DatasetId;
        Name = job.Name;
        Status = job.Status;
        Estimator = job.Estimator;
        Vendor = job.Vendor;
        FinishName = job.FinishName;
        // Zero when the job has no elevation list.
        ElevationsCount = job.Elevations?.Count ?? 0;
        LastModified = job.LastModified;
        LastOpened = job.LastOpened;
        BidDate = job.BidDate;
        // When no creation time is stored, the timestamp embedded in the job's id, read as an
        // ObjectId, is used instead.
        CreatedAt = job.CreatedAt ?? new ObjectId(job.Id).CreationTime;
        IsReadOnly = job.IsReadOnly;
        Owner = job.Owner;
    }

    /// <summary>
    /// Builds metadata straight from a lightweight summary row, sharing the
    /// result shape of the full-model path without hydrating the elevations.
    /// </summary>
    public static JobMetadata FromSummary(JobSummary summary)
    {
        if (summary == null)
            throw new System.ArgumentNullException(nameof(summary));

        // Vendor is rebuilt from the summary's separate vendor fields, not copied as an object.
        return new JobMetadata(null)
        {
            Id = summary.Id,
            DatasetId = summary.DatasetId,
            Name = summary.Name,
            Status = summary.Status,
            Estimator = summary.Estimator,
            Vendor = BuildVendor(summary),
            FinishName = summary.FinishName,
            ElevationsCount = summary.ElevationsCount,
            LastModified = summary.LastModified,
            LastOpened = summary.LastOpened,
            BidDate = summary.BidDate,
            CreatedAt = summary.CreatedAt,
            IsReadOnly = summary.IsReadOnly,
            IsArchived = summary.IsArchived,
            Owner = summary.Owner
        };
    }

    /// <summary>
    /// Null when the summary has no vendor name. Otherwise a missing vendor id becomes an empty
    /// string.
    /// </summary>
    private static Vendor BuildVendor(JobSummary summary)
    {
        if (summary.VendorName == null)
            return null;

        return new Vendor(summary.VendorId ?? string.Empty, summary.VendorName)
        {
            IsMetric = summary.VendorIsMetric
        };
    }

    /// <summary>
    /// True when the requesting user has pinned this job.
    /// </summary>
    public bool IsPinned { get; set; }

    public bool IsArchived { get; set; }
    public string Id { get; set; }
    public Vendor Vendor { get; set; }
    public string DatasetId { get; set; }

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
    public string Owner { get; set; }
}
