/*
 * Framing-system assembly whose constructor replaces the part and splice lists and the splice
 * model with new empty instances.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies
{
    [BsonIgnoreExtraElements]
    public class BasicAssembly: FramingSystemAssembly
    {
	    public BasicAssembly() : base()
        {
			this.AssemblyParts = new List<AssemblyPart>();
            this.SpliceParts = new List<AssemblyPart>();
			this.SpliceConfigurationModel = new SpliceConfigurationModel();
		}
	}
}
