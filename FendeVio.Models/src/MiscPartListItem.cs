/*
 * Holds one miscellaneous part entry with ObjectId references to its part, finish and owning
 * elevation, plus a quantity, optional length and reason. The Finish object and the Component and
 * IsEntranceRelated values stay in memory only and are neither stored nor serialized.
 */
using Newtonsoft.Json;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
	public class MiscPartListItem
	{
		[BsonIgnore]
		[JsonIgnore]
		private Finish _finish;

		[BsonRepresentation(BsonType.ObjectId)]
		public string Id
		{
			get;
			set;
		}

		[BsonRepresentation(BsonType.ObjectId)]
		public string PartId
		{
			get;
			set;
		}

		[BsonRepresentation(BsonType.ObjectId)]
		public string FinishId
		{
			get;
			set;
		}

		[BsonIgnore]
		[JsonIgnore]
		public Finish Finish
		{
			get
			{
				return _finish;
			}
			set
			{
				_finish = value;
				// A null finish leaves FinishId unchanged, so clearing Finish keeps the stored
				// reference.
				if(_finish != null)
				{
					FinishId = _finish.Id;
				}
			}
		}

		/// <summary>
		/// Reference to the Elevation that owns this Misc Part.
		/// Nullable for back-compat with un-migrated data and for items not owned by an elevation.
		/// </summary>
		[BsonRepresentation(BsonType.ObjectId)]
		public string ElevationId
		{
			get;
			set;
		}

		public string PartNumber
		{
			get;
			set;
		}

		public double Quantity
		{
			get;
			set;
		}

		public double? Length
		{
			get;
			set;
		}

		public string Reason
		{
			get;
			set;
		}

		[JsonIgnore]
		[BsonIgnore]
		public string Component
		{
			get;
			set;
		}

		[JsonIgnore]
		[BsonIgnore]
		public bool IsEntranceRelated
		{
			get;
			set;
		}

		/// <summary>
		/// Shallow copy: the cached Finish object is shared with the original.
		/// </summary>
		public MiscPartListItem DeepCopy()
		{
			return MemberwiseClone() as MiscPartListItem;
		}
	}
}
