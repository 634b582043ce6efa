/*
 * Holds glass type records keyed by object id and a comparer that matches them by Id alone. Also
 * holds the fixed built-in types, which Job.GetGlassTypes extends with a job's custom ones.
 */
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class GlassType
    {
        public GlassType(string glassTypeName)
        {
            this.GlassTypeName = glassTypeName;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? DatasetId { get; set; }

        [Required]
        public string GlassTypeName { get; set; }
        [BsonIgnoreIfNull]
        public Color? DisplayColor { get; set; }
    }

    public class GlassTypeEqualityComparer : System.Collections.Generic.IEqualityComparer<GlassType>
    {
        /// <summary>
        /// Two nulls are equal and null never equals an instance; otherwise only Id counts, so
        /// types with different names but the same Id match, as do two with null Ids.
        /// </summary>
        public bool Equals(GlassType? x, GlassType? y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            return x.Id == y.Id;
        }

        public int GetHashCode(GlassType obj)
        {
            return obj.Id?.GetHashCode() ?? 0;
        }
    }

    public static class GlassTypes
    {
        public static System.Collections.Generic.List<GlassType> GetPredefinedTypes()
        {
            // Builds a new list on every call so callers can append to it; each built-in type uses
            // its name as its Id, e.g. Id "Tempered".
            return
            [
                new GlassType("Annealed") { Id = "Annealed" },
                new GlassType("Heat Strengthened") { Id = "Heat Strengthened" },
                new GlassType("Laminated") { Id = "Laminated" },
                new GlassType("Spandrel") { Id = "Spandrel" },
                new GlassType("Tempered") { Id = "Tempered" },
                new GlassType("Miscellaneous") { Id = "Miscellaneous" }
            ];
        }
    }
}
