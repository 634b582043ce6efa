/*
 * Base model for a note-like mark placed on an elevation at an x, y origin, with a color and a
 * kind.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using System.Drawing;

namespace FendeVio.Models;

public class Annotation
{
    public Annotation()
    {
    }

    public Annotation(string elevationId, double originX, double originY, Color? color)
    {
        this.ElevationId = elevationId;
        this.OriginX = originX;
        this.OriginY = originY;
        // Each annotation built through this constructor gets a new ObjectId string as its Id; the
        // parameterless constructor leaves Id null.
        this.Id = ObjectId.GenerateNewId().ToString();
        // A null color falls back to white.
        this.Color = color ?? Color.White;
    }

    /// <summary>
    /// It is for database access
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    /// <summary>
    /// It is for database access
    /// </summary>
    public string ElevationId { get; set; }

    // x coordinate
    public double OriginX { get; set; }

    // y coordinate
    public double OriginY { get; set; }

    public Color Color { get; set; }

    /// <summary>
    /// The kind is written as its enum name, not its number, in both JSON and BSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [BsonRepresentation(BsonType.String)]
    public AnnotationType Type { get; set; }
}
