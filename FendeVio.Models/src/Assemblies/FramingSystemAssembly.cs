/*
 * General framing-system assembly holding glass bite defaults, optional daylight values, the SSG
 * flag, silicone width, and end-gap and add values for pressure plates and face covers.
 * Horizontal, vertical, receptor, filler and basic assemblies derive from it. DeepCopy narrows its
 * return type from AssemblyBase, so callers get a FramingSystemAssembly without a cast.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

[BsonIgnoreExtraElements]
public class FramingSystemAssembly: AssemblyBaseWithProfile, IAssembly
{
	public double DefaultHorizontalGlassBite { get; set; }
	public double DefaultVerticalGlassBite { get; set; }

	public double? DaylightTop { get; set; }
	public double? DaylightBottom { get; set; }
	public double? DaylightLeft { get; set; }
	public double? DaylightRight { get; set; }
	
	public bool Default { get; set; }
	public bool IsSsg { get; set; }
	public double SiliconeWidth { get; set; }
	public double PressurePlateGapAtEnds { get; set; }
	public double FaceCoverGapAtEnds { get; set; }
	public double? HorizontalPressurePlateAdd { get; set; }
	public double? HorizontalFaceCoverAdd { get; set; }

    public override FramingSystemAssembly DeepCopy()
    {
        var resolver = new CamelCasePropertyNamesContractResolver();
        var settings = new JsonSerializerSettings();

        settings.Converters.Add(new AssemblyPartConverter());
        settings.Converters.Add(new AssemblyBaseConverter());
        settings.Converters.Add(new FabricationBaseConverter());
        settings.ContractResolver = resolver;
            
        var json = JsonConvert.SerializeObject(this, settings);
        // The JSON is read back as this exact class. Subclasses override DeepCopy so that their
        // own type and properties survive the copy.
        return JsonConvert.DeserializeObject<FramingSystemAssembly>(json, settings);
    }
}
