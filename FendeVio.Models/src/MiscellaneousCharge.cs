/*
 * A named charge whose Total adds the rate as a fraction of the price; for example, price 100 at
 * rate 0.15 gives 115.
 */
using Newtonsoft.Json;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
[BsonIgnoreExtraElements]
public class MiscellaneousCharge
{
	public string Name
	{
		get;
		set;
	}

	public decimal Price
	{
		get;
		set;
	}

	public decimal Rate
	{
		get;
		set;
	}

	[BsonIgnore]
	public decimal Total
	{
		get
		{
			return Price + (Price * Rate);
		}
	}

	internal MiscellaneousCharge DeepCopy()
	{
		return MemberwiseClone() as MiscellaneousCharge;
	}
}
}
