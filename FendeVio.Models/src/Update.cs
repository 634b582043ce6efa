/*
 * Pairs a vendor, dataset and collection name with a last-updated time, all ids stored as
 * ObjectIds.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace FendeVio.Models
{
    public class Update
    {
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public DateTime LastUpdated { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string VendorId { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string DatasetId { get; set; }

        public string CollectionName { get; set; }

        public Update() { }
    }
}
