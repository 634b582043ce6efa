/*
 * CutListModification records a user change to one cut list item, identified by elevation, part
 * number and label. It is stored in MongoDB and can be cloned in memory.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendeVio.Models
{
    /// <summary>
    /// Fields in a stored document that have no matching property are skipped when it is read.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class CutListModification : MongoModel
    {
        public CutListModification(string partNumber, string elevationId, string label) {
            PartNumber = partNumber;
            ElevationId = elevationId;
            Label = label;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public string PartNumber { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string ElevationId { get; set; }

        public int Quantity { get; set; }

        public double Length { get; set; }

        public string Label { get; set; }

        public string ShowLabel { get; set; }

        public FendeVio.Models.Assemblies.AssemblyType AssemblyType { get; set; }

        /// <summary>
        /// State is written by name rather than number in both BSON and JSON, so renaming an enum
        /// value breaks stored data.
        /// </summary>
        [BsonRepresentation(BsonType.String)]
        [JsonConverter(typeof(StringEnumConverter))]
        public CutListItemState State { get; set; }

        /// <summary>
        /// Key is computed and never stored. For example, ElevationId "e1", PartNumber "P-100" and
        /// Label "A" give "e1:P-100:A".
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public string Key => $"{ElevationId}:{PartNumber}:{Label}";

        /// <summary>
        /// The clone is shallow, but the properties are strings and value types.
        /// </summary>
        public CutListModification DeepCopy()
        {
            return (CutListModification)MemberwiseClone();
        }
    }
}
