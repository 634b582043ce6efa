using System.Collections.Generic;
using System.Drawing;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;

 
namespace FendeVio.Models;

/// <summary>
/// Fields in stored data that have no matching property are skipped instead of failing the read.
/// </summary>
[BsonIgnoreExtraElements]
public class GlassType
{
    public GlassType(string glassTypeName)
    {
        GlassTypeName = glassTypeName;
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

    [Required]
    public string GlassTypeName { get; set; } 

    [BsonIgnoreIfNull]
    public Color? DisplayColor { get; set; }
}

/// <summary>
/// Equality is by Id only; names and colors are not compared.
/// </summary>
public class GlassTypeEqualityComparer : IEqualityComparer<GlassType>
{
    public bool Equals(GlassType? x, GlassType? y)
    {
        if (x == null && y == null)
            return true;
        else if (x == null || y == null)
            return false;

        return (x.Id == y.Id);
    }

    public int GetHashCode(GlassType obj)
    {
        // Throws on a null Id, so only types with an Id belong in hashed collections.
        return obj.Id.GetHashCode();
    }
} // Class GlassTypeEqualityComparer

public static class GlassTypes
{
    public static List<GlassType> GetPredefinedTypes()
    {
        // Predefined types use their name as Id; a fresh list is built on every call so callers
        // can add to it.
        return new List<GlassType>
        {
            new GlassType("Annealed") { Id = "Annealed" },
            new GlassType("Heat Strengthened") { Id = "Heat Strengthened" },
            new GlassType("Laminated") { Id = "Laminated" },
            new GlassType("Spandrel") { Id = "Spandrel" },
            new GlassType("Tempered") { Id = "Tempered" },
            new GlassType("Miscellaneous") { Id = "Miscellaneous" }
        };
    } // Method GetPredefinedTypes
} // class GlassTypes
