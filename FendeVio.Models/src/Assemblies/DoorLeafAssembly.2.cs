/*
 * Door leaf assembly carrying a profile depth and an optional glass bite.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies {
    public class DoorLeafAssembly : AssemblyBase {
        public double Profile { get; set; }
        public double? GlassBite { get; set; }

        /// <summary>
        /// Copies through a camel-case JSON round trip with the three converters, so nested objects
        /// are rebuilt and anything the serializer skips is absent from the copy.
        /// </summary>
        public override AssemblyBase DeepCopy() {
            var jsonSerializerSettings = new JsonSerializerSettings() {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            jsonSerializerSettings.Converters.Add(new AssemblyPartConverter());
            jsonSerializerSettings.Converters.Add(new AssemblyBaseConverter());
            jsonSerializerSettings.Converters.Add(new FabricationBaseConverter());
            var json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
            return JsonConvert.DeserializeObject<DoorLeafAssembly>(json, jsonSerializerSettings);
        }
    }
}
