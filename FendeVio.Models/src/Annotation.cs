/*
 * Defines annotations drawn on an elevation, stored in MongoDB and serialized with Newtonsoft
 * JSON. The base type holds the id, elevation, origin, color and a type tag. The text and leader
 * subtypes each declare their own note and font size, and their constructors set the tag that
 * tells them apart.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Drawing;

namespace FendeVio.Models;

using MongoDB.Bson;

/// <summary>
/// Annotation drawn on an elevation drawing.
/// </summary>
public class Annotation
{
    public Annotation() { }

    /// <summary>
    /// Each call generates a fresh ObjectId string for Id. A null color falls back to white, while
    /// the parameterless constructor leaves Color at its default empty value and Id null.
    /// </summary>
    public Annotation(string elevationId, double originX, double originY, Color? color)
    {
        ElevationId = elevationId;
        OriginX = originX;
        OriginY = originY;
        this.Id = ObjectId.GenerateNewId().ToString();
        Color = color ?? Color.White;
    }
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }
    public string ElevationId { get; set; }
    public double OriginX { get; set; }
    public double OriginY { get; set; }
    public Color Color { get; set; }
    /// <summary>
    /// Stored by enum name in both BSON and JSON. The base constructor never sets it, so only the
    /// subclass constructors give a real tag.
    /// </summary>
    [BsonRepresentation(BsonType.String)]
    [JsonConverter(typeof(StringEnumConverter))]
    public AnnotationType Type { get; set; }
}

public class TextAnnotation : Annotation
{
    public TextAnnotation() { }
    public TextAnnotation(string elevationId, double originX, double originY, string note, int fontSize, System.Drawing.Color color)
        : base(elevationId, originX, originY, color)
    {
        Note = note;
        FontSize = fontSize;
        Type = AnnotationType.TextAnnotation;
    }

    public string Note { get; set; }
    public int FontSize { get; set; }
    [Obsolete("Use Color instead")]
    public bool? IsRed { get; set; }
}

public class LeaderAnnotation : Annotation
{
    public List<Tuple<double, double>> LeaderPoints { get; set; } = new List<Tuple<double, double>>();
    public LeaderAnnotation() { }
    public LeaderAnnotation(string elevationId, double originX, double originY, string note, int fontSize,
        System.Drawing.Color color)
        : base(elevationId, originX, originY, color)
    {
        Note = note;
        FontSize = fontSize;
        Type = AnnotationType.LeaderAnnotation;
    }

    public string Note { get; set; }
    public int FontSize { get; set; }
    [Obsolete("Use Color instead")]
    public bool? IsRed { get; set; }
}
