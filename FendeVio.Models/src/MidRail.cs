/*
 * A stored mid rail row: an optional assembly reference kept as an ObjectId, and its height.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models
{
public class MidRail
{
	[BsonRepresentation(BsonType.ObjectId)]
	[BsonIgnoreIfNull]
	public string AssemblyId
	{
		get;
		set;
	}

	public double Height
	{
		get;
		set;
	}
}
}
