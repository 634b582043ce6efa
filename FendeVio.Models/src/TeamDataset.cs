/*
 * Links a dataset id to a company and team by id and name, ignoring unknown stored elements.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class TeamDataset
    {
        public TeamDataset(string id, string companyId, string companyName, string teamId, string teamName)
        {
            Id = id;
            CompanyId = companyId;
            CompanyName = companyName;
            TeamId = teamId;
            TeamName = teamName;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string CompanyId { get; set; }

        public string CompanyName { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string TeamId { get; set; }

        public string TeamName { get; set; }

        /// <summary>
        /// Computed from Id and excluded from both BSON and JSON; true only when Id is null.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public bool IsPredefined => Id == null;

        /// <summary>
        /// Written to BSON only when true; a missing element loads as false.
        /// </summary>
        [BsonIgnoreIfDefault]
        public bool ForStaging { get; set; }
    }
}
