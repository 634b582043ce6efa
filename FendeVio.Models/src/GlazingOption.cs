/*
 * Records the glazing hardware choices (gaskets, adaptors, setting parts and fastener spacing) for
 * one glass thickness, stored as a MongoDB document.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class GlazingOption
    {
        /// <summary>
        /// Fields marked BsonIgnoreIfDefault are left out of the stored document when false or 0,
        /// and read back as those defaults.
        /// </summary>
        [BsonIgnoreIfDefault]
        public bool ForSsg { get; set; }

        public double GlassThickness { get; set; }
        public string? InteriorGasket { get; set; }
        public string? InteriorAdaptor { get; set; }
        public string? ExteriorGasket { get; set; }
        public string? ExteriorAdaptor { get; set; }
        public string? SettingBlock { get; set; }
        public string? SettingChair { get; set; }
        public string? Label { get; set; }
        public string? Fastener { get; set; }
        [BsonIgnoreIfDefault]
        public double FastenerSpacing { get; set; }
        [BsonIgnoreIfDefault]
        public double FastenerDistanceFromEnds { get; set; }
    }
}
