/*
 * A joint part with part number, optional exact length and entity reference, and a field-by-field
 * copy.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies
{
    [BsonIgnoreExtraElements]
    public class JointPart
    {
        public string PartNumber { get; set; }
        /// <summary>
        /// Null values of these properties are left out of the stored document.
        /// </summary>
        [BsonIgnoreIfDefault]
        public double? ExactLength { get; set; }
        [BsonIgnoreIfDefault]
        public string? EntityRef { get; set; }     // e.g. "Jamb", "Meet Stile"
        
        public JointPart DeepCopy()
        {
            return new JointPart()
            {
                PartNumber = this.PartNumber,
                ExactLength = this.ExactLength,
                EntityRef = this.EntityRef
            };
        }
    }

}
