/*
 * Shared position, tool, depth and surface data for the fabrication shapes, stored in MongoDB with
 * a discriminator. The five subclasses are listed so the driver can rebuild the right type, and
 * ToolNumber is named "tool" in both BSON and JSON.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Fabricate.Models
{
	[BsonIgnoreExtraElements]
	[BsonKnownTypes(typeof(HoleFabrication), typeof(CircleFabrication), typeof(RectangleFabrication), typeof(SlotFabrication), typeof(CountersinkFabrication))]
	public abstract class FabricationBase
	{
		public abstract string FabricationType { get; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; } = 0.0;
		public double ToolDiameter { get; set; }
		
		public double Depth { get; set; }

		[BsonElement("tool")]
		[JsonProperty("tool")]
		public string ToolNumber { get; set; } = string.Empty;

		public string Surface { get; set; } = string.Empty;
	}

}
