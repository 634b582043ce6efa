/*
 * Vertical framing assembly that starts with an empty parts list. It records optional left and
 * right part flags and whether it interrupts the head and the sill.
 */
using Newtonsoft.Json;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies
{
	[BsonIgnoreExtraElements]
	public class VerticalAssembly : FramingSystemAssembly
	{
		public VerticalAssembly() {
			AssemblyParts = new List<AssemblyPart>();
		}
		/// <summary>
		/// Nullable, so an unset side can be told apart from an explicit false.
		/// </summary>
		public bool? VerticalLeftPart { get; set; }
		public bool? VerticalRightPart { get; set; }
		public bool DoesNotInterruptHead { get; set; }
		public bool DoesNotInterruptSill { get; set; }

		/// <summary>
		/// Deserializes as VerticalAssembly so these flags and the concrete type are kept in the
		/// copy.
		/// </summary>
		public override FramingSystemAssembly DeepCopy() {
			var jsonSerializerSettings = new JsonSerializerSettings() {
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			};
			jsonSerializerSettings.Converters.Add(new AssemblyPartConverter());
			jsonSerializerSettings.Converters.Add(new AssemblyBaseConverter());
			jsonSerializerSettings.Converters.Add(new FabricationBaseConverter());
			var json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
			return JsonConvert.DeserializeObject<VerticalAssembly>(json, jsonSerializerSettings);
		}
	}
}
