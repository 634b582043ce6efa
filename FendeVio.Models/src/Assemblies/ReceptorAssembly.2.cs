/*
 * Receptor framing assembly with optional vertical trim, caulk overlap and end dam length,
 * deep-copied through a JSON round trip.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies
{
	[BsonIgnoreExtraElements]
	public class ReceptorAssembly : FramingSystemAssembly
	{
		/// <summary>
		/// Sets the splice back member gap to zero. This needs SpliceConfigurationModel to already
		/// exist when the constructor runs, or the assignment throws.
		/// </summary>
		public ReceptorAssembly() {
			SpliceConfigurationModel.BackMemberGap = 0;
		}
		public double? VerticalTrim { get; set; }
		public double? CaulkOverlap { get; set; }
		public double? AddLengthForEndDams { get; set; }

		/// <summary>
		/// Deserializes into ReceptorAssembly so the three receptor settings survive the copy.
		/// </summary>
		public override FramingSystemAssembly DeepCopy() {
			var jsonSerializerSettings = new JsonSerializerSettings() {
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			};
			jsonSerializerSettings.Converters.Add(new AssemblyPartConverter());
			jsonSerializerSettings.Converters.Add(new AssemblyBaseConverter());
			jsonSerializerSettings.Converters.Add(new FabricationBaseConverter());
			var json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
			return JsonConvert.DeserializeObject<ReceptorAssembly>(json, jsonSerializerSettings);
		}
	}
}
