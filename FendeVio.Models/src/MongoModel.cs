/*
 * Base for stored models: an optional version number and a bag that keeps unmapped JSON and BSON
 * elements.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
public abstract class MongoModel
{
	[BsonIgnoreIfDefault]
	public int? Version { get; set; }

	[JsonExtensionData]
	[BsonExtraElements]
	public IDictionary<string, object> ExData
	{
		get;
		set;
	}
}
}
