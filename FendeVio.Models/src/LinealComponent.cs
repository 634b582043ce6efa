/*
 * Holds a lineal component: a string ObjectId, a type and a list of parts, each with a required
 * part number, a quantity and an optional length adjustment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using Newtonsoft.Json;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models
{
public class LinealComponent
{
	public LinealComponent()
	{
		Parts = new List<LinealPart>();
	}

	[BsonRepresentation(BsonType.ObjectId)]
	public string Id { get; set; }

	public LinealComponentType Type { get; set; }

	public IEnumerable<LinealPart> Parts { get; set; }
}

public class LinealPart
{
	public LinealPart()
	{
		// Starts at 1, the lower bound of the Quantity range.
		Quantity = 1;
	}

	[Required]
	public string PartNumber { get; set; }

	[Range(1, 10000)]
	public int Quantity { get; set; }

	[Range(-200.00, 200.00)]
	public double? LengthAdjustment { get; set; }


	public string PartTypeName { get; set; }
}
}
