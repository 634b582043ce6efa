/*
 * Door leaf member assembly that copies itself by a JSON round trip with the project's converters.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

public class DoorLeafAssembly: AssemblyBase
{
    /// <summary>
    /// Declared here because this class derives from AssemblyBase directly, so it has no Reveal.
    /// </summary>
    public double Profile { get; set; }
    public double? GlassBite { get; set; }
    
    public override AssemblyBase DeepCopy()
    {
        var resolver = new CamelCasePropertyNamesContractResolver();
        var settings = new JsonSerializerSettings();

        settings.Converters.Add(new AssemblyPartConverter());
        settings.Converters.Add(new AssemblyBaseConverter());
        settings.Converters.Add(new FabricationBaseConverter());
        settings.ContractResolver = resolver;
            
        var json = JsonConvert.SerializeObject(this, settings);
        return JsonConvert.DeserializeObject<DoorLeafAssembly>(json, settings);
    }
}
