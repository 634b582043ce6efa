/*
 * One part line within an assembly, stored in MongoDB with unknown fields ignored. Quantity starts
 * at 1, an Id is stamped only on demand by EnsureId, and DeepCopy copies the listed fields into a
 * new part.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models.Assemblies
{
    [BsonIgnoreExtraElements]
    public class AssemblyPart
    {
        public AssemblyPart(AssemblyType assemblyType)
        {
            this.Quantity = 1;
            this.AssemblyType = assemblyType;
        }
        
        public int Order { get; set; }
        public string PartNumber { get; set; }
        /// <summary>
        /// Neither MongoDB nor Json.NET persists this value, yet DeepCopy still copies it in
        /// memory.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public string DisplayPartNumber { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Null or zero values of the properties marked like this are left out of the stored
        /// document.
        /// </summary>
        [BsonIgnoreIfDefault]
        public double? LengthAdjustment { get; set; }
	    public bool AddGasketAllowances { get; set; }

        public MemberType Member { get; set; }
        public AssemblyType AssemblyType { get; set; }
        [BsonIgnoreIfDefault]
        public double SpacingPartEveryDistance { get; set; }
        [BsonIgnoreIfDefault]
        public double EdgeMinDistance { get; set; }
        public float[] Transformation { get; set; }
        [BsonIgnoreIfDefault]
        public double? ExactLength { get; set; }

        [BsonIgnoreIfDefault]
        public string? Id { get; set; }

        // If the part has no stable ID, stamp one. Returns the ID.
        public string EnsureId()
        {
            // A whitespace-only Id counts as missing and is replaced. An existing Id is kept, so
            // repeated calls return the same value.
            if (string.IsNullOrWhiteSpace(Id))
                Id = ObjectId.GenerateNewId().ToString();
            return Id;
        }

        /// <summary>
        /// The copy keeps the same Id, so the copy and the original share one identity.
        /// </summary>
        public virtual AssemblyPart DeepCopy()
        {
            return new AssemblyPart(this.AssemblyType)
            {
                Order = Order,
                PartNumber = PartNumber,
                DisplayPartNumber = DisplayPartNumber,
                Quantity = Quantity,
                LengthAdjustment = LengthAdjustment,
                Member = Member,
                AssemblyType = this.AssemblyType,
                SpacingPartEveryDistance = this.SpacingPartEveryDistance,
                EdgeMinDistance = this.EdgeMinDistance,
                ExactLength = this.ExactLength,
                AddGasketAllowances = AddGasketAllowances,
                Id = this.Id,
            };
        }
    }

}
