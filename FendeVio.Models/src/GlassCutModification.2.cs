using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    public class GlassCutModification
    {
        public GlassCutModification(string id, string productId, string elevationId, int quantity, double width, double height, GlassCutState state)
        {
            // A null id gets a new ObjectId string, so every modification has an Id that Key can
            // use for Added cuts.
            Id = id ?? ObjectId.GenerateNewId().ToString();
            ProductId = productId;
            ElevationId = elevationId;
            Quantity = quantity;
            Width = width;
            Height = height;
            State = state;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        public string ProductId { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        public string ElevationId { get; set; }
        public int Quantity { get; set; }
        public Double Width { get; set; }
        public Double Height { get; set; }

        [BsonIgnoreIfDefault]
        public int? RowIndex { get; set; }
        [BsonIgnoreIfDefault]
        public int? PanelIndex { get; set; }
        /// <summary>
        /// Lite slot (0 = leading, 1 = trailing) for door-leaf lites; null for every
        /// other product. Added with a default so pre-existing CGO ledger documents
        /// deserialize unchanged.
        /// </summary>
        public int? DoorLeafLiteIndex { get; set; }
        public GlassCutState State { get; set; }

        /// <summary>
        /// Uniquely identify a glass cut dimension.  Used to lookup the GlassCutModification, if any, for a given dimension
        /// when re-displaying an elevation. Also useful for un-transmitted GCDs, which all have RowIndex/PanelIndex=0, to
        /// key off the ID
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public String Key => State == GlassCutState.Added ? Id : $"{ElevationId}:{PanelIndex}:{RowIndex}{(DoorLeafLiteIndex.HasValue ? $".{DoorLeafLiteIndex}" : "")}";
    }
}
