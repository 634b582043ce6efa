using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models.Assemblies
{
	/// <summary>
	/// Unknown stored fields are skipped on load, so documents with extra fields still deserialize.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class AssemblyPart
	{
		/// <summary>
		/// New parts start with a quantity of one.
		/// </summary>
		public AssemblyPart(AssemblyType assemblyType) {
			Quantity = 1;
			AssemblyType = assemblyType;
		}
		public int Order { get; set; }
		public string PartNumber { get; set; }

		/// <summary>
		/// Number to show on a label. This number should never be used to fabricate a part, reference a part from Tx Model etc., only to show to a user. Prefer to use PartNumber in other uses. AltPartNumber is used when PartNo shown should be different, keeping the actual part number references consistent. 
		/// </summary>
		[BsonIgnore, JsonIgnore]
		public string DisplayPartNumber { get; set; }
		public int Quantity { get; set; }
		/// <summary>
		/// When null, this is left out of the stored document.
		/// </summary>
		[BsonIgnoreIfDefault]
		public double? LengthAdjustment { get; set; }
		public bool AddGasketAllowances { get; set; }
		public MemberType Member { get; set; }
		public AssemblyType AssemblyType { get; set; }

		/// <summary>
		/// If specified, this part will be repeated through an entity's length every specified increment. If 
		/// center distance half of part is greater or equal to specified distance, then part is repeated.
		/// </summary>
		[BsonIgnoreIfDefault]
		public double SpacingPartEveryDistance { get; set; }
		
		/// <summary>
		/// Defines the minimum distance from an edge that any spacing parts should be kept away from. Typicall to cover screw locations.
		/// </summary>
		[BsonIgnoreIfDefault]
		public double EdgeMinDistance { get; set; }

		/// <summary>
		/// world transformation in plane space
		/// </summary>
		public float[] Transformation { get; set; }
		[BsonIgnoreIfDefault]
		public double? ExactLength { get; set; }

		[BsonIgnoreIfDefault]
		public string Id { get; set; }

		/// <summary>
		/// Assigns a new ObjectId string only when Id is null, empty or whitespace. Otherwise it
		/// keeps the current id, so repeated calls return the same value.
		/// </summary>
		public string EnsureId() {
			if (string.IsNullOrWhiteSpace(Id))
				Id = ObjectId.GenerateNewId().ToString();
			return Id;
		}

		/// <summary>
		/// The copy keeps the same Id and DisplayPartNumber, so a copy and its source share an
		/// identity.
		/// </summary>
		public virtual AssemblyPart DeepCopy() {
			var f = new AssemblyPart(AssemblyType) {
				Order = Order,
				PartNumber = PartNumber,
				DisplayPartNumber = DisplayPartNumber,
				Quantity = Quantity,
				LengthAdjustment = LengthAdjustment,
				Member = Member,
				AssemblyType = AssemblyType,
				SpacingPartEveryDistance = SpacingPartEveryDistance,
				EdgeMinDistance = EdgeMinDistance,
				ExactLength = ExactLength,
				AddGasketAllowances = AddGasketAllowances,
				Id = Id,
			};
			return f;
		}
	}
}
