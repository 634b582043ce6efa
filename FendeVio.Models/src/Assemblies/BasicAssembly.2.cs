/*
 * A framing system assembly whose constructor starts it with empty part and splice lists and a new
 * splice configuration.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies
{
	[BsonIgnoreExtraElements]
	public class BasicAssembly : FramingSystemAssembly
	{
		public BasicAssembly()
		{
			AssemblyParts = new List<AssemblyPart>();
			SpliceParts = new List<AssemblyPart>();
			SpliceConfigurationModel = new SpliceConfigurationModel();
		}
	}
}
