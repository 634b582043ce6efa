using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    /// <summary>
    /// Class for serializing, transfering and storing Parts
    /// </summary>
    public class Part : MongoModel, IVendorObject, ISupportInitialize
    {
        /// <summary>
        /// NormalizeSeries rejects any trimmed series entry longer than this with an
        /// ArgumentException.
        /// </summary>
        public const int MaxSeriesLength = 16;

        /// <summary>
        /// UnitsPerPackage starts at 1 so a new part passes its [Range(1, 5000)] check;
        /// GetUnitPrice still copes with 0.
        /// </summary>
        public Part(string id, string vendorId)
        {
            Id = id;
            VendorId = vendorId;

            // Set default value
            UnitsPerPackage = 1;
        }

        /// <summary>
        /// Unique id for this part.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        /// <summary>
        /// The Id of the vendor that this part belongs to
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string VendorId { get; set; }

        /// <summary>
        /// Database compound key used when a vendor references a catalog through <see cref="Vendor.CatalogDatasetId"/>.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string DatasetId { get; set; }

        /// <summary>
        /// Store the Part Number in the database, but Handle the Json differently
        /// </summary>
        [JsonProperty]
        [BsonElement("partNumber")]
        public string PartNumber { get; protected set; }

        /// <summary>
        /// Removes every run of characters other than ASCII letters and digits and keeps case, so
        /// "ab-12 3" becomes "ab123".
        /// </summary>
        static public readonly Regex InvalidPartNumberRe = new Regex(@"[^a-zA-Z0-9]+");

        private string _displayPartNumber;

        /// <summary>
        /// Get or set only the display part number
        /// </summary>
        public string DisplayPartNumber
        {
            get => _displayPartNumber;
            set
            {
                _displayPartNumber = value;
                // PartNumber is derived only while it or Id is still unset, so changing the
                // display text of a stored part leaves its stored key alone. A null value never
                // touches PartNumber.
                if (PartNumber == null || Id == null)
                    if (value != null)
                        PartNumber = InvalidPartNumberRe.Replace(value, string.Empty);
            }
        }

        /// <summary>
        /// Throws on null or blank input. The value is trimmed and upper-cased, so " ab-12 " gives
        /// display "AB-12" and, when allowed or not yet set, PartNumber "AB12".
        /// </summary>
        public void ApplyDisplayPartNumber(string displayPartNumber, bool allowPartNumberChange)
        {
            if (string.IsNullOrWhiteSpace(displayPartNumber))
            {
                throw new ArgumentException("A display part number is required.", nameof(displayPartNumber));
            }

            string normalized = displayPartNumber.Trim().ToUpperInvariant();
            // Writes the field directly so the setter's own derivation cannot change PartNumber;
            // only the flag below decides.
            _displayPartNumber = normalized;
            if (allowPartNumberChange || PartNumber == null)
            {
                PartNumber = InvalidPartNumberRe.Replace(normalized, string.Empty);
            }
        }

        public PartHandling Handling { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessage = "A Description is required.")]
        [MaxLength(200)]
        public string Description { get; set; }

        [Range(0.0, 9.0)]
        public float Multiplier { get; set; }

        [Range(0.0, 360_000.0)]
        public float Length { get; set; }

        public bool AllowBreaksAnywhere { get; set; }

        /// <summary>
        /// Skips the regular cleanup tolerance for this part, preserving every cut the user supplies.
        /// </summary>
        [BsonIgnoreIfDefault]
        public bool DoNotCleanupEnds { get; set; }

        /// <summary>
        /// The clean-up cut at the start and end of a stock length of this part: the job finish's
        /// values, else the vendor's defaults; none when the part keeps its ends.
        /// </summary>
        public (double start, double end) GetCleanUpCuts(Job job)
        {
            if (DoNotCleanupEnds)
                return (0, 0);
            var start = job?.Finish?.CleanUpCutStart ?? job?.Vendor?.DefaultCleanUpCutStart ?? 0;
            var end = job?.Finish?.CleanUpCutEnd ?? job?.Vendor?.DefaultCleanUpCutEnd ?? 0;
            return (start, end);
        }

        [Range(0.0, 1000.0)]
        public float Weight { get; set; }

        [Range(1, 5000)]
        public int UnitsPerPackage { get; set; }

        /// <summary>
        /// Internal catalog code for the front of the catalog page.
        /// e.g. WCF20
        /// </summary>
        [MaxLength(20)]
        [BsonIgnoreIfDefault]
        public string CatalogCode { get; set; }

        /// <summary>
        /// Customer printed catalog page number.
        /// e.g. 128
        /// </summary>
        [MaxLength(20)]
        [BsonIgnoreIfDefault]
        public string CatalogPage { get; set; }

        /// <summary>
        /// Free-form notes entered for internal use.
        /// Not publicly displayed.
        /// </summary>
        [MaxLength(500)]
        [BsonIgnoreIfDefault]
        public string Notes { get; set; }

        public DateTime? LastModified { get; set; }
        public DateTime? LastModifiedPrices { get; set; }

        public List<PartFinish> Prices { get; set; }

        /// <summary>
        /// Marks a part whose price is computed by a pricing equation at job
        /// level rather than looked up from a per-finish Prices list.
        /// </summary>
        [BsonIgnoreIfDefault]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool PriceByQuoteOnly { get; set; }

        /// <summary>
        /// Returns true when at least one per-finish Prices entry carries a
        /// positive price.
        /// </summary>
        public bool HasPositivePrice()
        {
            List<PartFinish> prices = Prices;
            if (prices is null)
            {
                return false;
            }

            // A null Price counts as unpriced, as does zero or a negative amount.
            return prices.Any(p => p.Price is decimal amount && amount > 0m);
        }

        public string Type { get; set; }

        [BsonIgnoreIfNull]
        public List<string> Series { get; set; }

        /// <summary>
        /// Drops blank entries, trims the rest and removes duplicates ignoring case, keeping the
        /// first spelling: [" A", "a", "", "B"] gives ["A", "B"].
        /// </summary>
        public static List<string> NormalizeSeries(IReadOnlyList<string> series)
        {
            if (series is null)
            {
                return null;
            }

            List<string> normalized = new();
            HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
            foreach (string item in series)
            {
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }

                string normalizedItem = item.Trim();
                if (normalizedItem.Length > MaxSeriesLength)
                {
                    throw new ArgumentException($"Series \"{normalizedItem}\" must be {MaxSeriesLength} characters or fewer.");
                }

                if (seen.Add(normalizedItem))
                {
                    normalized.Add(normalizedItem);
                }
            }

            // An empty result becomes null so [BsonIgnoreIfNull] omits the field rather than
            // storing an empty array.
            return normalized.Count is 0 ? null : normalized;
        }

        public static string SeriesToText(IReadOnlyList<string> series)
        {
            return series is null || series.Count is 0 ? string.Empty : string.Join(", ", series);
        }

        public static List<string> SeriesFromText(string text)
        {
            // "A, B ,a" gives ["A", "B"]; SeriesToText joins with ", ", so the two round-trip.
            return text is null ? null : NormalizeSeries(text.Split(','));
        }

        [BsonIgnoreIfDefault]
        public bool IsObsolete { get; set; }

        [BsonIgnoreIfDefault]
        public string ReplaceWith { get; set; }

        [BsonIgnoreIfDefault]
        public FendeVioResourceName Thumbnail { get; set; }

        /// <summary>
        /// Current engineering detail (axial load rating, etc.) for this part. Null when the part has no engineering data.
        /// </summary>
        [BsonIgnoreIfDefault]
        public EngineeringDetail EngineeringDetail { get; set; }

        /// <summary>
        /// Every prior <see cref="EngineeringDetail"/> value, oldest first.
        /// </summary>
        [BsonIgnoreIfDefault]
        public List<EngineeringDetail> EngineeringDetailHistory { get; set; }

        /// <summary>
        /// Measure parts are priced per Length / 12 (feet, by the ComputeFullPartNumber comments)
        /// per unit: package 120, Length 240, 2 units gives 120 / 20 / 2 = 3. Zero Length returns 0
        /// instead of dividing by zero.
        /// </summary>
        public decimal GetUnitPrice(decimal PackagePrice)
        {
            if (Handling == PartHandling.Measure)
            {
                if (Length == 0.0)
                    return 0M;
                if (UnitsPerPackage == 0)
                    return PackagePrice / ((decimal)Length / 12.0M);
                else
                    return ((PackagePrice / ((decimal)Length / 12.0M)) / UnitsPerPackage);
            }

            // Other handlings divide by the units: 50 for 10 units gives 5.
            if (UnitsPerPackage == 0)
                return PackagePrice;
            else
                return PackagePrice / UnitsPerPackage;
        }

        /// <summary>
        /// Prices, Series and engineering details are copied element by element, so editing the
        /// copy leaves the original unchanged. PartNumber is assigned before DisplayPartNumber so
        /// the setter sees it set and does not derive a new one.
        /// </summary>
        public Part DeepCopy()
        {
            Part copy = new Part(Id, VendorId)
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
                Prices = Prices is null ? null : new(Prices.Count),
                PriceByQuoteOnly = PriceByQuoteOnly,
                Type = Type,
                Series = Series is null ? null : [.. Series],
                IsObsolete = IsObsolete,
                ReplaceWith = ReplaceWith,
                Thumbnail = Thumbnail,
                EngineeringDetail = EngineeringDetail?.DeepCopy(),
                EngineeringDetailHistory = EngineeringDetailHistory == null ? null : new(EngineeringDetailHistory.Count)
            };

            // The initializer only creates empty lists of the right capacity; they are filled
            // here.
            if (Prices != null)
                foreach (var price in Prices)
                    copy.Prices.Add(price.DeepCopy());

            if (EngineeringDetailHistory != null && copy.EngineeringDetailHistory != null)
                foreach (EngineeringDetail entry in EngineeringDetailHistory)
                    copy.EngineeringDetailHistory.Add(entry.DeepCopy());

            return copy;
        }

        public void BeginInit() { }

        /// <summary>
        /// Runs after deserialization. A document holding only a part number gets that text as the
        /// display form and a stripped key: "AB-12" gives display "AB-12" and PartNumber "AB12".
        /// </summary>
        public void EndInit()
        {
            if (DisplayPartNumber == null && PartNumber != null)
            {
                DisplayPartNumber = PartNumber;
                PartNumber = InvalidPartNumberRe.Replace(PartNumber, string.Empty);
            }
        }

        /// <summary>
        /// Computes the full part number for a wall model based on the configured suffix style and finish suffix character
        /// </summary>
        public static string ComputeFullPartNumber(PartSuffixStyle partSuffixStyle, Part part, string finishSuffix)
        {
            // Optimize parts get the finish suffix plus two-digit feet and unpadded inches: Length
            // 150 gives "12" and "6", so "X" + suffix + "126". Length 291 gets only the suffix.
            if (partSuffixStyle == PartSuffixStyle.ObeFinishAndLength)
            {
                if (part.Handling == PartHandling.Optimize)
                {
                    if (part.Length != 291f)
                    {
                        string feet = ((int)Math.Floor(part.Length / 12.0)).ToString("00"); // Getting the feet
                        // Fractional inches are rounded by the "0" format, so 125.6 gives feet
                        // "10" and inches "6".
                        string inches = (part.Length % 12.0).ToString("0"); // Getting the leftover inches
                        return part.DisplayPartNumber + finishSuffix + feet + inches;
                    }

                    return part.DisplayPartNumber + finishSuffix;
                }

                return part.DisplayPartNumber;
            }
            else if (partSuffixStyle == PartSuffixStyle.SazFinishOnlyAfterNumeric)
            {
                // Only Optimize parts get the finish suffix. Every other handling or style returns
                // DisplayPartNumber unchanged.
                if (part.Handling == PartHandling.Optimize)
                    return part.DisplayPartNumber + finishSuffix;
                
                return part.DisplayPartNumber;
            }

            return part.DisplayPartNumber;
        }
    }
}
