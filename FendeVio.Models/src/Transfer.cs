/*
 * Records a transfer from one team to another, keeping both team ids and company and team names,
 * creation and expiry times, and separate accepted and canceled states with time and user id.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace FendeVio.Models
{
    public class Transfer
    {
        public Transfer(
            string id, string toTeamId, string toCompanyName, string toTeamName, 
            string fromTeamId, string fromCompanyName, string fromTeamName, 
            DateTime createdAt, DateTime expiresAt, string description, string vendorName) 
        {
            Id = id;
            ToTeamId = toTeamId;
            ToCompanyName = toCompanyName;
            ToTeamName = toTeamName;
            FromTeamId = fromTeamId;
            FromCompanyName = fromCompanyName;
            FromTeamName = fromTeamName;
            CreatedAt = createdAt;
            ExpiresAt = expiresAt;
            Description = description;
            VendorName = vendorName;
        }

        /// <summary>
        /// Identity, parties and creation time are init-only, so they are fixed after construction
        /// or deserialization; ExpiresAt and the status fields stay settable.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; init; }

        /// <summary>
        /// If we only record team names and not company names, and the company changes its name, things get confusing.
        /// </summary>

        [BsonRepresentation(BsonType.ObjectId)]
        public string ToTeamId { get; init; }

        public string ToCompanyName { get; init; }

        public string ToTeamName { get; init; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string FromTeamId { get; init; }

        public string FromCompanyName { get; init; }

        public string FromTeamName { get; init; }

        public DateTime CreatedAt { get; init; }
        public DateTime ExpiresAt { get; set; }
        /// <summary>
        /// Canceled, CanceledAt and CanceledBy are separate properties and nothing here keeps them
        /// in step; the same holds for the accepted trio.
        /// </summary>
        public DateTime? CanceledAt { get; set; }
        public bool Canceled { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? CanceledBy { get; set; }

        public DateTime? AcceptedAt { get; set; }
        public bool Accepted { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? AcceptedBy { get; set; }
        public string Description { get; set; }
        public string VendorName { get; set; }
    }
}
