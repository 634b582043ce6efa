/*
 * Models a catalog part stored in MongoDB and serialized as JSON, together with its per-finish
 * prices and a helper that matches block assemblies by part number. The part number is kept in two
 * forms: DisplayPartNumber as shown, and PartNumber with runs of non-alphanumeric characters
 * removed. The DisplayPartNumber setter derives PartNumber only while PartNumber or Id is null,
 * and EndInit does the same derivation when only PartNumber was filled. GetUnitPrice and
 * ComputeFullPartNumber branch on Handling and Length, and DeepCopy copies prices and engineering
 * details item by item.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace FendeVio.Models;

/// <summary>
/// A part from a catalog.
/// </summary>
public class Part : MongoModel, IVendorObject, ISupportInitialize
{
	/// <summary>
	/// Matches runs of characters outside ASCII letters and digits; replacing them with empty text
	/// turns "AB-12 3" into "AB123".
	/// </summary>
	public static readonly Regex InvalidPartNumberRe = new Regex(@"[^a-zA-Z0-9]+");

	private string _displayPartNumber;

	public Part(string id, string vendorId)
	{
		Id = id;
		VendorId = vendorId;
		// Starts at one so a new part divides its package price by one.
		UnitsPerPackage = 1;
	}

	/// <inheritdoc/>
	[BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)] public string Id { get; set; }
	[BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)] public string VendorId { get; set; }
	[BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)][BsonIgnoreIfDefault] public string DatasetId { get; set; } = null;


	/// <summary>
	/// Part number stripped of punctuation and spaces.
	/// </summary>
	[JsonProperty]
	[BsonElement("partNumber")]
	public string PartNumber { get; protected set; }

	/// <summary>
	/// Part number as it should be displayed.
	/// </summary>
	public string DisplayPartNumber
	{
		get => _displayPartNumber;
		set
		{
			_displayPartNumber = value;
			// Once PartNumber and Id are both set, later changes to DisplayPartNumber no longer
			// touch PartNumber; a null value leaves PartNumber unchanged.
			if (PartNumber == null || Id == null)
				if (value != null)
					PartNumber = InvalidPartNumberRe.Replace(value, String.Empty);
		}
	}

	public PartHandling Handling { get; set; }

	[Required(AllowEmptyStrings = false, ErrorMessage = "A Description is required.")]
	[MaxLength(200)]
	public string Description { get; set; }

	[Range(0, 9)]
	public float Multiplier { get; set; }

	/// <summary>
	/// Package length in inches
	/// </summary>
	[Range(0, 360000)]
	public float Length { get; set; }

	public bool AllowBreaksAnywhere { get; set; } = false;

	/// <summary>
	/// Some parts like blocks and foams do not require a cutoff when a piece is cut short.
	/// This flag disables the adding of cutoffs.
	/// </summary>
	[BsonIgnoreIfDefault]
	public bool DoNotCleanupEnds { get; set; } = false;

	[Range(0, 1000)]
	public float Weight { get; set; }

	[Range(1, 5000)]
	public int UnitsPerPackage { get; set; }

	[MaxLength(20)]
	[BsonIgnoreIfDefault]
	public string CatalogCode { get; set; }

	[MaxLength(20)]
	[BsonIgnoreIfDefault]
	public string CatalogPage { get; set; }

	[MaxLength(500)]
	[BsonIgnoreIfDefault]
	public string Notes { get; set; }

	/// <summary>
	/// Populated from the dataset, but don't count on it always being here.
	/// </summary>
	public DateTime? LastModified { get; set; }

	public DateTime? LastModifiedPrices { get; set; }

	public List<PartFinish> Prices { get; set; }

	[BsonIgnoreIfDefault]
	[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
	public bool PriceByQuoteOnly { get; set; } = false;

	/// <summary>
	/// Null Prices gives false, and a null price counts as zero.
	/// </summary>
	public bool HasPositivePrice()
		=> Prices?.Any(p => (p.Price ?? 0) > 0) ?? false;

	/// <summary>
	/// Part type for filtering in a list of parts.
	/// </summary>
	public string Type { get; set; }

	[BsonIgnoreIfDefault] public bool IsObsolete { get; set; }
	[BsonIgnoreIfDefault] public string ReplaceWith { get; set; }

	[BsonIgnoreIfDefault] public FendeVioResourceName Thumbnail { get; set; }

	[BsonIgnoreIfDefault] public EngineeringDetail EngineeringDetail { get; set; }
	[BsonIgnoreIfDefault] public List<EngineeringDetail> EngineeringDetailHistory { get; set; }

	public decimal GetUnitPrice(decimal PackagePrice)
	{
		if (this.Handling == PartHandling.Measure)
		{
			// A zero length returns 0 instead of dividing by zero.
			if (this.Length == 0) return 0;
			if (this.UnitsPerPackage == 0) return PackagePrice / ((decimal) this.Length / 12);
			// Length is in inches, so dividing by 12 gives feet: price 24, Length 144 (12 ft) and
			// 2 units give 24 / 12 / 2 = 1 per foot per unit.
			return PackagePrice / ((decimal) this.Length / 12) / this.UnitsPerPackage;
		}

		// For any other handling a zero unit count returns the package price unchanged instead of
		// dividing by zero.
		if (this.UnitsPerPackage == 0) return PackagePrice;
		return PackagePrice / this.UnitsPerPackage;
	}

	public Part DeepCopy()
	{
		// PartNumber is set before DisplayPartNumber, so when Id and PartNumber are non-null the
		// setter keeps the copied PartNumber. Prices and EngineeringDetailHistory start as empty
		// lists sized to the source and are filled below.
		var newPart = new Part(Id, VendorId)
		{
			DatasetId = DatasetId,
			PartNumber = PartNumber,
			DisplayPartNumber = DisplayPartNumber,
			Handling = Handling,
			Description = Description,
			Multiplier = Multiplier,
			Length = Length,
			AllowBreaksAnywhere = AllowBreaksAnywhere,
			DoNotCleanupEnds = DoNotCleanupEnds,
			Weight = Weight,
			UnitsPerPackage = UnitsPerPackage,
			CatalogCode = CatalogCode,
			CatalogPage = CatalogPage,
			Notes = Notes,
			LastModified = LastModified,
			LastModifiedPrices = LastModifiedPrices,
			Prices = Prices != null ? new(Prices.Count) : null,
			PriceByQuoteOnly = PriceByQuoteOnly,
			Type = Type,
			IsObsolete = IsObsolete,
			ReplaceWith = ReplaceWith,
			Thumbnail = Thumbnail,

			EngineeringDetail = EngineeringDetail?.DeepCopy(),
			EngineeringDetailHistory = EngineeringDetailHistory != null ? new(EngineeringDetailHistory.Count) : null
		};
		// Each price is cloned through PartFinish.DeepCopy, so edits to the copy's prices do not
		// reach this part.
		if (Prices != null)
			foreach (var i in Prices) newPart.Prices.Add(i.DeepCopy());

		// Each history entry is cloned separately, for the same reason as the prices.
		if (EngineeringDetailHistory != null && newPart.EngineeringDetailHistory != null)
		{
			foreach (var ed in EngineeringDetailHistory)
			{
				newPart.EngineeringDetailHistory.Add(ed.DeepCopy());
			}
		}

		return newPart;
	}

	/// <inheritdoc/>
	public void BeginInit()
	{
	}

	/// <inheritdoc/>
	public void EndInit()
	{
		// The raw text moves to DisplayPartNumber first. The setter does not strip PartNumber when
		// PartNumber and Id are already set, which is why PartNumber is stripped explicitly on the
		// next line.
		if (DisplayPartNumber == null && PartNumber != null) // So it was unmarshalled directly from JSON
		{
			DisplayPartNumber = PartNumber;
			PartNumber = InvalidPartNumberRe.Replace(PartNumber, String.Empty);
		}
	}

	public static string ComputeFullPartNumber(PartSuffixStyle partSuffixStyle, Part part, string finishSuffix)
	{
		if (partSuffixStyle == PartSuffixStyle.ObeFinishAndLength)
		{
			if (part.Handling == PartHandling.Optimize)
			{
				// Appends two-digit feet and then the leftover inches: Length 154 gives "12" and
				// "10", so the number becomes display number + suffix + "1210". A length of
				// exactly 291 gets only the suffix.
				if (part.Length != 291)
				{
					var nn = Math.Floor(part.Length / 12).ToString("00");
					var rr = (part.Length % 12).ToString("0");
					return part.DisplayPartNumber + finishSuffix + nn + rr;
				}
				else
				{
					return part.DisplayPartNumber + finishSuffix;
				}
			}
			else
				return part.DisplayPartNumber;
		}
		else if (partSuffixStyle == PartSuffixStyle.ObeFinishOnly)
		{
			// Only Optimize parts get the finish suffix; other handling uses the display number
			// alone.
			if (part.Handling == PartHandling.Optimize)
				return part.DisplayPartNumber + finishSuffix;
			else
				return part.DisplayPartNumber;
		}
		else
		{
			// Any other suffix style ignores the finish and the length.
			return part.DisplayPartNumber;
		}
	}
}

/// <summary>
/// Stored fields with no matching property are skipped on read instead of failing.
/// </summary>
[BsonIgnoreExtraElements]
public class PartFinish
{
	public PartFinish(string finishId)
	{
		this.FinishId = finishId;
	}

	[BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
	public string FinishId { get; set; }

	[BsonRepresentation(MongoDB.Bson.BsonType.Decimal128)]
	public decimal? Price { get; set; }

	[BsonIgnoreIfDefault]
	public string PartNumber { get; set; }

	public PartFinish DeepCopy()
	{
		return new(this.FinishId)
		{
			FinishId = this.FinishId,
			Price = this.Price,
			PartNumber = this.PartNumber,
		};
	}
}

public class PartBlockAssemblyResource
{
	public string Wrn { get; set; } = "";

	public string Name { get; set; } = "";

	public List<string> PartNumbers { get; set; } = new();

	public string Thumbnail { get; set; } = "";
}

public static class PartBlockAssemblyTagMatcher
{
	/// <summary>
	/// The number of distinct shared part numbers that Matches needs before it returns true.
	/// </summary>
	public const int MinimumTagCount = 2;

	/// <summary>
	/// Keeps the first spelling seen and drops null, blank or whitespace-containing entries and
	/// case-insensitive repeats: ["ab1", "AB1", " ", "a b"] gives ["ab1"].
	/// </summary>
	public static IReadOnlyList<string> DistinctPartNumbers(IEnumerable<string> partNumbers)
	{
		var distinct = new List<string>();
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var partNumber in partNumbers)
		{
			if (string.IsNullOrWhiteSpace(partNumber)) continue;
			if (partNumber.Any(char.IsWhiteSpace)) continue;
			if (!seen.Add(partNumber)) continue;
			distinct.Add(partNumber);
		}
		return distinct;
	}

	/// <summary>
	/// Both lists are normalized first, so a part number repeated in the assembly counts once. For
	/// example, assembly [A, B, C] with selection [b, c] returns true on C, while a single overlap
	/// returns false.
	/// </summary>
	public static bool Matches(IEnumerable<string> assemblyPartNumbers, IEnumerable<string> selectedPartNumbers)
	{
		var normalizedAssemblyParts = DistinctPartNumbers(assemblyPartNumbers);
		var selected = new HashSet<string>(DistinctPartNumbers(selectedPartNumbers), StringComparer.OrdinalIgnoreCase);

		var matchedCount = 0;
		foreach (var partNumber in normalizedAssemblyParts)
		{
			if (!selected.Contains(partNumber)) continue;
			matchedCount++;
			if (matchedCount >= MinimumTagCount) return true;
		}
		return false;
	}
}
