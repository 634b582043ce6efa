/*
 * Records one change to a glass cut, namely a quantity and a size for a product on an elevation,
 * with a state and optional panel, row and door leaf lite positions, and derives a key naming the
 * cut it applies to.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    public class GlassCutModification
    {
        public GlassCutModification(string? id, string? productId, string? elevationId, int quantity, double width, double height, GlassCutState state)
        {
            // A null id gets a freshly generated ObjectId string, so every modification carries an
            // Id.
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
        public double Width { get; set; }
        public double Height { get; set; }
        [BsonIgnoreIfDefault]
        public int? RowIndex { get; set; }
        [BsonIgnoreIfDefault]
        public int? PanelIndex { get; set; }
        public int? DoorLeafLiteIndex { get; set; }
        public GlassCutState State { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public string Key
        {
            get
            {
                // Added cuts are keyed by their own Id and the others by position. For example,
                // elevation E, panel 2, row 0 and lite 1 give "E:2:0.1", and without a lite
                // "E:2:0". Null indexes print as nothing, as in "E::".
                return State == GlassCutState.Added ? Id : $"{ElevationId}:{PanelIndex}:{RowIndex}{(DoorLeafLiteIndex.HasValue ? $".{DoorLeafLiteIndex}" : "")}";
            }
        }
    }
}
