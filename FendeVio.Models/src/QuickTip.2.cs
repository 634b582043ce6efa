using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
	/// <summary>
	/// A tip that tells users how to best use certain functions and may also link to an informational resource.
	/// These tips can be shown to users in various forms as needed.
	/// </summary>
	public class QuickTip : MongoModel
	{
		#region Basic Info

		/// <summary>
		/// ID of the quick tip.
		/// </summary>
		[BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)] public string Id { get; set; }

		/// <summary>
		/// Title of the quick tip.
		/// </summary>
		public string? Title { get; set; }

		/// <summary>
		/// Text of the quick tip.
		/// </summary>
		public string? Body { get; set; }

		/// <summary>
		/// Image element to contain visual data.  This is a byte array of the data of the image.
		/// </summary>
		public byte[]? Media { get; set; }

		/// <summary>
		/// List containing tags as strings that should correspond with the subject of the tip.
		/// </summary>
		public List<string>? Tags { get; set; }

		/// <summary>
		/// Link to the image if the tip references an image.
		/// </summary>
		public string? MediaLink { get; set; }
		#endregion
	}
}
