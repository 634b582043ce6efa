/*
 * Describes a glass product as stored in MongoDB and serialized with Json.NET: its description,
 * type, panes, thicknesses, area price, supplier, fill pattern, layers and optional muntin grid.
 * The constructor sets only the description, glass type and unit flag, and everything else is
 * assigned afterwards. DeepCopy builds a new instance in which the layers, the muntin settings and
 * the ExData dictionary are copied rather than shared with the original.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace FendeVio.Models
{
    public class GlassProduct: MongoModel
    {
        public GlassProduct(string? description, string? glassTypeId, bool isMetric)
        {
            Description = description;
            GlassTypeId = glassTypeId;
            IsMetric = isMetric;
        }

        /// <summary>
        /// The ids are held as strings in code but stored as ObjectIds in BSON, so a value that is
        /// not a valid ObjectId cannot be stored.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        public string? DatasetId { get; set; }
        public string? Description { get; set; }
        public string? ShowLabel { get; set; }
        public string? Color { get; set; }
        public Color? DisplayColor { get; set; }
        public string? GlassTypeId { get; set; }
        public int Panes { get; set; }
        public double Thickness { get; set; }
        public double TotalMaterialThickness { get; set; }
        /// <summary>
        /// The stored and JSON name stays PricePerSquareFoot even when IsMetric makes the price per
        /// square metre. Renaming this attribute would stop existing data from loading into the
        /// property.
        /// </summary>
        [JsonProperty(PropertyName = "PricePerSquareFoot")]
        [BsonElement("PricePerSquareFoot")]
        public decimal PricePerSquareMeterOrFoot { get; set; }
        public double MinimumBlockArea { get; set; }
        public string? Supplier { get; set; }
        public FillPatterns FillPattern { get; set; }
        /// <summary>
        /// True when <see cref="PricePerSquareMeterOrFoot"/> is per square metre; false when
        /// it's per square foot.
        /// </summary>
        [BsonIgnoreIfDefault]
        public bool IsMetric { get; set; }
        public List<GlassProductLayer>? Layers { get; set; }
        /// <summary>
        /// The muntin bars drawn on this glass product.
        /// </summary>
        [BsonIgnoreIfNull]
        public GlassMuntinSettings? Muntins { get; set; }

        /// <summary>
        /// The copy starts from the three constructor values and then assigns the rest.
        /// </summary>
        public GlassProduct DeepCopy()
        {
            // ExData gets a new dictionary, so adding or removing keys does not touch the
            // original, but the values inside it are the same objects.
            var copy = new GlassProduct(Description, GlassTypeId, IsMetric)
            {
                Id = Id,
                DatasetId = DatasetId,
                ShowLabel = ShowLabel,
                Color = Color,
                DisplayColor = DisplayColor,
                Panes = Panes,
                Thickness = Thickness,
                TotalMaterialThickness = TotalMaterialThickness,
                PricePerSquareMeterOrFoot = PricePerSquareMeterOrFoot,
                MinimumBlockArea = MinimumBlockArea,
                Supplier = Supplier,
                FillPattern = FillPattern,
                Version = Version,
                ExData = ExData != null ? new Dictionary<string, object?>(ExData) : null,
                Muntins = Muntins?.DeepCopy(),
            };

            // A null layer list stays null in the copy rather than becoming empty, and each layer
            // is copied through its own DeepCopy.
            if (Layers != null)
            {
                copy.Layers = new List<GlassProductLayer>();

                foreach (var glassLayer in Layers)
                {
                    copy.Layers.Add(glassLayer.DeepCopy());
                }
            }

            return copy;
        }
    }
}
