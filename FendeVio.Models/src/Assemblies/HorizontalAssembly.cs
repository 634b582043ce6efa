/*
 * Horizontal mullion assembly with SSG splicing flags for the pressure plate and face cover. It
 * copies itself by a JSON round trip.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

[BsonIgnoreExtraElements]
public class HorizontalAssembly: FramingSystemAssembly
{
	public HorizontalAssembly() : base()
	{
		// The base constructor has already made an empty list; this replaces it with another empty
		// list.
		this.AssemblyParts = new List<AssemblyPart>();
	}

	public bool SplicePressurePlateAtEverySsg { get; set; }
	public bool SpliceFaceCoverAtEverySsg { get; set; }

    /// <summary>
    /// The declared return type is FramingSystemAssembly, but the object returned is a
    /// HorizontalAssembly.
    /// </summary>
    public override FramingSystemAssembly DeepCopy()
    {
        var resolver = new CamelCasePropertyNamesContractResolver();
        var settings = new JsonSerializerSettings();

        settings.Converters.Add(new AssemblyPartConverter());
        settings.Converters.Add(new AssemblyBaseConverter());
        settings.Converters.Add(new FabricationBaseConverter());
        settings.ContractResolver = resolver;
            
        var json = JsonConvert.SerializeObject(this, settings);
        return JsonConvert.DeserializeObject<HorizontalAssembly>(json, settings);
    }
}
