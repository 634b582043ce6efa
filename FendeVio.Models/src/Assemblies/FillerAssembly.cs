/*
 * Filler assembly with a deep-filler flag. It copies itself by a JSON round trip.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

[BsonIgnoreExtraElements]
public class FillerAssembly : FramingSystemAssembly
{
    /// <summary>
    /// A false value is left out of the stored document.
    /// </summary>
    [BsonIgnoreIfDefault]
    public bool IsDeep { get; set; }

    /// <summary>
    /// The covariant return type narrows FramingSystemAssembly to FillerAssembly.
    /// </summary>
    public override FillerAssembly DeepCopy()
    {
        var resolver = new CamelCasePropertyNamesContractResolver();
        var settings = new JsonSerializerSettings();

        settings.Converters.Add(new AssemblyPartConverter());
        settings.Converters.Add(new AssemblyBaseConverter());
        settings.Converters.Add(new FabricationBaseConverter());
        settings.ContractResolver = resolver;

        var json = JsonConvert.SerializeObject(this, settings);
        // A null deserialization result raises an exception instead of being returned.
        return JsonConvert.DeserializeObject<FillerAssembly>(json, settings) ?? throw new InvalidOperationException("Deep copy produced a null filler assembly.");
    }
}
