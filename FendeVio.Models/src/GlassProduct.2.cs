/*
 * Describes one glass product record that is stored in MongoDB and serialized to JSON, with its
 * layers and optional muntin grid. DeepCopy builds a separate copy, and nested layers and muntin
 * settings copy themselves through their own DeepCopy methods.
 */
using System.Collections.Generic;
using System.Drawing;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using MongoDB.Bson;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace FendeVio.Models;

public class GlassProduct : MongoModel
{
    public GlassProduct(
        string description,
        string glassTypeId,
        bool isMetric)
    {
        Description = description;
        GlassTypeId = glassTypeId;
        IsMetric = isMetric;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; } 
    /// <summary>
    /// Foreign key to the GlassDataset that owns this record.
    /// Null only for records not yet persisted after migration;
    /// all persisted records will have this populated by Step 6.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string? DatasetId { get; set; }

    public string Description { get; set; }

    public string? ShowLabel { get; set; }

    public string Color { get; set; }

    public Color? DisplayColor { get; set; }

    public string GlassTypeId { get; set; }

    public int Panes { get; set; }

    public double Thickness { get; set; } = 0;

    public double TotalMaterialThickness { get; set; }

    /// <summary>
    /// Stored under the name PricePerSquareFoot in both JSON and BSON whatever the unit, so
    /// existing documents keep using that field name for the price.
    /// </summary>
    [JsonProperty("PricePerSquareFoot")]
    [BsonElement("PricePerSquareFoot")]
    public decimal PricePerSquareMeterOrFoot { get; set; } = 0;

    public double MinimumBlockArea { get; set; } = 0;

    public string Supplier { get; set; }


    public FillPatterns FillPattern { get; set; }

    /// <summary>
    /// Left out of BSON when false, so a missing field reads back as non-metric.
    /// </summary>
    [BsonIgnoreIfDefault]
    public bool IsMetric { get; set;}

    public List<GlassProductLayer> Layers { get; set; }

    /// <summary>
    /// Null means no muntin settings; the field is then omitted from BSON.
    /// </summary>
    [BsonIgnoreIfNull]
    public GlassMuntinSettings? Muntins { get; set; } = null;

    public GlassProduct DeepCopy()
    {
        // Description, glass type id and metric flag go through the constructor and the rest
        // through the initializer; ExData gets a new dictionary, but its values are the same
        // objects as in the source.
        var copy = new GlassProduct(
            Description, 
            GlassTypeId,
            IsMetric)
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
            ExData = ExData != null ? new Dictionary<string, object>(ExData) : null,
            Muntins = Muntins?.DeepCopy()
        };
        // A null Layers list stays null in the copy rather than becoming empty; each layer is
        // copied by its own subtype's DeepCopy, so the copy keeps the concrete layer type.
        if (Layers != null)
        {
            copy.Layers = new List<GlassProductLayer>();
            foreach (var layer in Layers)
            {
                copy.Layers.Add(layer.DeepCopy());
            }
        }
        return copy;
    }

}
