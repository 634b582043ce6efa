/*
 * Vertical mullion assembly with optional left and right part flags and flags for how it meets the
 * head and sill. It copies itself by a JSON round trip.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

[BsonIgnoreExtraElements]
public class VerticalAssembly: FramingSystemAssembly
{
	public VerticalAssembly() : base()
	{
		this.AssemblyParts = new List<AssemblyPart>();
	}
	
    /// <summary>
    /// Nullable, so an unset value stays distinct from false.
    /// </summary>
    public bool? VerticalLeftPart { get; set; }
    public bool? VerticalRightPart { get; set; }
    public bool DoesNotInterruptHead { get; set; }
    /// <summary>When set, the sill runs on past this vertical instead of stopping at it.</summary>
    public bool ShouldVerticalNotInterruptSill { get; set; }
    /// <summary>
    /// A separate flag from ShouldVerticalNotInterruptSill; nothing in this class links the two.
    /// </summary>
    public bool DoesNotInterruptSill { get; set; }

    /// <summary>
    /// The declared return type is FramingSystemAssembly, but the object returned is a
    /// VerticalAssembly.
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
        return JsonConvert.DeserializeObject<VerticalAssembly>(json, settings);
    }
}
