/*
 * Stores a job as a sample under a vendor parent with its creator and UTC timestamps, plus a small
 * request type naming a job to copy and an optional description.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class SampleJobModel
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        public Job Job { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string VendorParentId { get; set; }

        public string? VendorName { get; set; }

        public string? Description { get; set; }

        public bool IsActive { get; set; } = true;

        public string CreatedByUserId { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime LastModifiedAt { get; set; }

        public SampleJobModel()
        {
            Job = new Job();
        }

        /// <summary>
        /// Both timestamps read DateTime.UtcNow separately, so they can differ by a tick.
        /// </summary>
        public SampleJobModel(Job job, string vendorParentId, string createdByUserId)
        {
            Job = job;
            VendorParentId = vendorParentId;
            CreatedByUserId = createdByUserId;
            CreatedAt = DateTime.UtcNow;
            LastModifiedAt = DateTime.UtcNow;
        }
    }

    public class CopyToSampleJobsRequest
    {
        /// <summary>
        /// The null-forgiving initializer leaves the value null until a caller or deserializer sets
        /// it.
        /// </summary>
        public string JobId { get; set; } = null!;
        public string? Description { get; set; }
    }
}
