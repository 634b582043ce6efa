/*
 * Framing system assembly holding glass bite, daylight, silicone and cover-gap settings; the
 * horizontal, vertical, receptor and basic assemblies extend it. Its DeepCopy returns
 * FramingSystemAssembly, and each subclass overrides it again to deserialize into its own type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies
{
	[BsonIgnoreExtraElements]
	public class FramingSystemAssembly : AssemblyBaseWithProfile, IAssembly
	{
		public double DefaultHorizontalGlassBite { get; set; }
		public double DefaultVerticalGlassBite { get; set; }
		/// <summary>
		/// These daylight values are nullable, so an unset side stays null rather than reading as
		/// zero.
		/// </summary>
		public double? DaylightTop { get; set; }
		public double? DaylightBottom { get; set; }
		public double? DaylightLeft { get; set; }
		public double? DaylightRight { get; set; }
		public bool Default { get; set; }
		public bool IsSsg { get; set; }
		public double SiliconeWidth { get; set; }
		public double PressurePlateGapAtEnds { get; set; }
		public double FaceCoverGapAtEnds { get; set; }
		public double? HorizontalPressurePlateAdd { get; set; }
		public double? HorizontalFaceCoverAdd { get; set; }

		/// <summary>
		/// The JSON round trip builds new nested objects, so edits to the copy's parts do not reach
		/// the original.
		/// </summary>
		public override FramingSystemAssembly DeepCopy() {
			var jsonSerializerSettings = new JsonSerializerSettings() {
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			};
			jsonSerializerSettings.Converters.Add(new AssemblyPartConverter());
			jsonSerializerSettings.Converters.Add(new AssemblyBaseConverter());
			jsonSerializerSettings.Converters.Add(new FabricationBaseConverter());
			var json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
			return JsonConvert.DeserializeObject<FramingSystemAssembly>(json, jsonSerializerSettings);
		}
	}
}
