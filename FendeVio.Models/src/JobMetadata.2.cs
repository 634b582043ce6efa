/*
 * Builds a flat metadata view of a job, either from a full JobModel through the constructor or
 * from a stored JobSummary through FromSummary. FromSummary calls the constructor with null, which
 * returns at once and leaves every property at its default, and then fills the properties from the
 * summary in the object initializer. Both paths set the same fields, so a field added to one path
 * needs adding to the other.
 */
namespace FendeVio.Models;

public class JobMetadata
{
    public JobMetadata(JobModel jobModel)
    {
        if (jobModel == null)
        {
            return;
        }

        IsArchived = jobModel.IsArchived;
        var job = jobModel.Job;

        Id = job.Id;
        DatasetId = job.DatasetId;
        Name = job.Name;
        Status = job.Status;
        Estimator = job.Estimator;
        Vendor = job.Vendor;
        FinishName = job.FinishName;
        // A null elevation list counts as zero elevations.
        ElevationsCount = job.Elevations?.Count ?? 0;
        LastModified = job.LastModified;
        LastOpened = job.LastOpened;
        BidDate = job.BidDate;
        // When the job has no stored creation time, the timestamp inside its ObjectId id is used
        // instead, so the id must then parse as an ObjectId, because the ObjectId constructor
        // throws on other strings.
        CreatedAt = job.CreatedAt ?? new MongoDB.Bson.ObjectId(job.Id).CreationTime;
        IsReadOnly = job.IsReadOnly;
        Owner = job.Owner;
    }

    public static JobMetadata FromSummary(JobSummary summary)
    {
        if (summary == null)
        {
            throw new ArgumentNullException(nameof(summary));
        }

        return new JobMetadata(jobModel: null)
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
            Owner = summary.Owner,
        };
    }

    private static Vendor BuildVendor(JobSummary summary)
    {
        // A null vendor name gives no vendor at all, even when a vendor id is present, while a
        // name with a null id gets an empty-string id; the Vendor is always a new instance built
        // from the summary's flat fields.
        if (summary.VendorName == null)
        {
            return null;
        }

        return new Vendor(summary.VendorId ?? string.Empty, summary.VendorName)
        {
            IsMetric = summary.VendorIsMetric,
        };
    }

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
