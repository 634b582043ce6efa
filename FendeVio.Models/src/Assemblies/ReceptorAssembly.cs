/*
 * Assembly for the receptor, Sloan channel, continuous head, continuous sill and fin head jamb
 * types, with optional trim, caulk overlap and end-dam length. It copies itself by a JSON round
 * trip.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

[BsonIgnoreExtraElements]
public class ReceptorAssembly: FramingSystemAssembly
{
	public ReceptorAssembly() : base()
	{
		// This runs after the base constructors have created the splice model, so a new receptor
		// always starts with a back member gap of 0.
		this.SpliceConfigurationModel.BackMemberGap = 0;
    }
	public double? VerticalTrim { get; set; }
	public double? CaulkOverlap { get; set; }
	public double? AddLengthForEndDams { get; set; }

    /// <summary>
    /// The declared return type is FramingSystemAssembly, but the object returned is a
    /// ReceptorAssembly.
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
        return JsonConvert.DeserializeObject<ReceptorAssembly>(json, settings);
    }
}
