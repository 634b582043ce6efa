/*
 * Door frame assembly whose IsSsg is always false. DeepCopy serializes the instance to camel-case
 * JSON with the part, assembly and fabrication converters, then deserializes it back as a
 * DoorFrameAssembly, so the copy shares no object references with the source.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies {
    public class DoorFrameAssembly : AssemblyBaseWithProfile, IAssembly {

        public bool IsSsg => false;

        public override AssemblyBase DeepCopy() {
            var jsonSerializerSettings = new JsonSerializerSettings() {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            jsonSerializerSettings.Converters.Add(new AssemblyPartConverter());
            jsonSerializerSettings.Converters.Add(new AssemblyBaseConverter());
            jsonSerializerSettings.Converters.Add(new FabricationBaseConverter());
            var json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
            return JsonConvert.DeserializeObject<DoorFrameAssembly>(json, jsonSerializerSettings);
        }
    }
}
