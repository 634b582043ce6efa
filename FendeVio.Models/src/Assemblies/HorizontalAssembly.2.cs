/*
 * Horizontal framing assembly that starts with an empty parts list and adds two splice flags named
 * for pressure plates and face covers.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies
{
	[BsonIgnoreExtraElements]
	public class HorizontalAssembly : FramingSystemAssembly
	{
		public HorizontalAssembly() {
			AssemblyParts = new List<AssemblyPart>();
		}
		public bool SplicePressurePlateAtEverySsg { get; set; }
		public bool SpliceFaceCoverAtEverySsg { get; set; }

		/// <summary>
		/// Deserializes into HorizontalAssembly, so the splice flags and the concrete type survive
		/// even when called through a FramingSystemAssembly reference.
		/// </summary>
		public override FramingSystemAssembly DeepCopy() {
			var jsonSerializerSettings = new JsonSerializerSettings() {
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			};
			jsonSerializerSettings.Converters.Add(new AssemblyPartConverter());
			jsonSerializerSettings.Converters.Add(new AssemblyBaseConverter());
			jsonSerializerSettings.Converters.Add(new FabricationBaseConverter());
			var json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
			return JsonConvert.DeserializeObject<HorizontalAssembly>(json, jsonSerializerSettings);
		}
	}
}
