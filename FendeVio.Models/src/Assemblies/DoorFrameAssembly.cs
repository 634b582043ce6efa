/*
 * Door frame member assembly. Its DeepCopy round-trips the instance through camelCase JSON with
 * the project's converters and returns a new DoorFrameAssembly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

public class DoorFrameAssembly : AssemblyBaseWithProfile, IAssembly
{
    /// <summary>
    /// Always false here, while in FramingSystemAssembly the flag can be set.
    /// </summary>
    public bool IsSsg => false;

    public override AssemblyBase DeepCopy()
    {
        var resolver = new CamelCasePropertyNamesContractResolver();
        var settings = new JsonSerializerSettings();

        settings.Converters.Add(new AssemblyPartConverter());
        settings.Converters.Add(new AssemblyBaseConverter());
        settings.Converters.Add(new FabricationBaseConverter());
        settings.ContractResolver = resolver;
            
        var json = JsonConvert.SerializeObject(this, settings);
        return JsonConvert.DeserializeObject<DoorFrameAssembly>(json, settings);
    }
}
