/*
 * A joint part referenced by part number, with an optional exact length and entity reference.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies
{
    [BsonIgnoreExtraElements]
    public class JointPart
    {
        public string PartNumber { get; set; }

        [BsonIgnoreIfDefault]
        public double? ExactLength { get; set; }

        /// <summary>
        /// Optional reference to another entity.
        /// </summary>
        [BsonIgnoreIfDefault]
        public string EntityRef { get; set; }

        /// <summary>
        /// Copies all three fields, which are strings or a nullable double.
        /// </summary>
        public JointPart DeepCopy()
        {
            return new JointPart
            {
                PartNumber  = PartNumber,
                ExactLength = ExactLength,
                EntityRef   = EntityRef,
            };
        }
    }
}
