using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Models.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    public class Finish : MongoModel,IVendorObject
    {
        public Finish(string id, string vendorId, string name)
        {
            Id = id;
            VendorId = vendorId;
            Name = name;
        }

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string VendorId { get; set; }

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string? DatasetId { get; set; }

        public string Name { get; set; }

        [BsonIgnoreIfDefault]
        public string? PartSuffix { get; set; }

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string? ParentId { get; set; } //If rolled-up finish, and then affected by finish price multiplier

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string? PriceSourceFinishId { get; set; } //Is checked on to use that finishes prices
        [BsonRepresentation(MongoDB.Bson.BsonType.Decimal128)]
        [BsonIgnoreIfDefault]
        public decimal? PriceMultiplier { get; set; }
        [BsonIgnoreIfDefault]
        [JsonConverter(typeof(NullableHexToDrawingColorJsonConverter))]
        public Color? DisplayColor { get; set; } //How the finish will show in the app
        [BsonIgnoreIfDefault]
        public double? CleanUpCutStart { get; set; } //Defines the impact of the finish on the cut parts
        [BsonIgnoreIfDefault]
        public double? CleanUpCutEnd { get; set; } //Defines the impact of the finish on the cut parts

        //The version of this Finish getting edited by the user
        public const int LATEST_USER_VERSION = 1;
        //The minimum version of a Finish that exists in the database
        public const int MINIMUM_USER_VERSION = 1;

        //In case we want newly created Finish added to the databaes when the user logs in with the latest version
        public const int LATEST_PREDEFINED_VERSION = 0;

        // Finds the library finish that corresponds to a CALVOBEX finish: a single
        // linked finish (or the one linked finish with the same name), otherwise
        // a single unlinked finish with the same name, ignoring case.
        public static CalvobexCounterpart FindCalvobexCounterpart(string calvobexFinishId,
            string calvobexFinishName, IEnumerable<Finish> catalogFinishes, string? excludeId)
        {
            // The catalog is listed once because it is scanned twice, for linked finishes and then
            // for same-name finishes.
            var catalog = catalogFinishes.ToList();

            // A linked finish is one whose ParentId is the CALVOBEX finish id; the finish being edited
            // (excludeId) never counts as its own counterpart.
            var linked = catalog
                .Where(f => f.ParentId == calvobexFinishId && f.Id != excludeId)
                .ToList();

            if (linked.Count == 1) return new CalvobexCounterpart(CalvobexCounterpartMatch.Linked, linked[0]);
            if (linked.Count > 1)
            {
                // With several linked finishes, the name comparison here is case-sensitive, unlike
                // the same-name search below.
                var byName = linked.Where(f => f.Name == calvobexFinishName).ToList();
                return byName.Count == 1
                    ? new CalvobexCounterpart(CalvobexCounterpartMatch.Linked, byName[0])
                    : new CalvobexCounterpart(CalvobexCounterpartMatch.SeveralLinked, null, linked);
            }

            // An empty CALVOBEX name never matches by name, so the result is None rather than every
            // nameless finish.
            var sameName = string.IsNullOrEmpty(calvobexFinishName)
                ? new List<Finish>()
                : catalog.Where(f => string.Equals(f.Name, calvobexFinishName, StringComparison.OrdinalIgnoreCase)).ToList();

            if (sameName.Count == 0) return new CalvobexCounterpart(CalvobexCounterpartMatch.None);
            // A lone same-name finish only counts when it is not the excluded finish and is
            // unlinked; otherwise the name is reported as taken, with the matches listed.
            return sameName.Count == 1 && sameName[0].Id != excludeId && string.IsNullOrEmpty(sameName[0].ParentId)
                ? new CalvobexCounterpart(CalvobexCounterpartMatch.SameName, sameName[0])
                : new CalvobexCounterpart(CalvobexCounterpartMatch.NameTaken, null, sameName);
        }

        // Why PriceSourceFinishId ("Use this finish's prices") can't be
        // used as is (null when it can): a finish cannot use its own prices, the
        // chosen finish must exist and not itself take another finish's prices,
        // and a finish whose prices other finishes use must keep its own prices.
        public static string? GetPriceSourceError(Finish finish, IEnumerable<Finish> finishes)
        {
            if (string.IsNullOrEmpty(finish.PriceSourceFinishId))
            {
                return null;
            }

            // The order matters: self-reference is reported before looking the source up, since
            // the finish would find itself in the list.
            if (finish.PriceSourceFinishId == finish.Id)
            {
                return "A finish cannot use its own prices.";
            }

            var source = finishes.FirstOrDefault(f => f.Id == finish.PriceSourceFinishId);
            if (source == null)
            {
                return "Choose a finish from this list.";
            }

            // Only one level of borrowing is allowed, so chains such as A using B using C never
            // form.
            if (!string.IsNullOrEmpty(source.PriceSourceFinishId))
            {
                return $"{source.Name} already uses another finish's prices. Pick a finish that has its own prices.";
            }

            // A finish without an Id (not yet saved) cannot already be used by others, so the
            // check below is skipped.
            if (string.IsNullOrEmpty(finish.Id))
            {
                return null;
            }

            // Any finish that takes this finish's prices blocks it from borrowing in turn; for
            // example, if Bronze and Black use Clear, Clear cannot pick a source.
            var users = finishes
                .Where(f => f.Id != finish.Id && f.PriceSourceFinishId == finish.Id)
                .Select(f => f.Name)
                .ToList();

            return users.Count == 0
                ? null
                : $"{string.Join(", ", users)} {(users.Count == 1 ? "uses" : "use")} {finish.Name}'s prices, so {finish.Name} has to keep its own prices.";
        }

        // Reason a finish can't be deleted (null when it can): another finish
        // still uses its prices.
        public static string? GetDeleteBlockedReason(Finish finish, IEnumerable<Finish> finishes)
        {
            // An unsaved finish cannot be referenced by PriceSourceFinishId, so deletion is never
            // blocked.
            if (string.IsNullOrEmpty(finish.Id))
            {
                return null;
            }

            // The finish itself is excluded so a self-reference never blocks its own deletion.
            var users = finishes
                .Where(f => f.Id != finish.Id && f.PriceSourceFinishId == finish.Id)
                .Select(f => f.Name)
                .ToList();

            if (users.Count == 0)
            {
                return null;
            }

            return users.Count == 1
                ? $"{users[0]} uses {finish.Name}'s prices. Delete {users[0]} or uncheck its finish price multiplier first."
                : $"{string.Join(", ", users)} use {finish.Name}'s prices. Delete them or uncheck their finish price multiplier first.";
        }

        public Finish DeepCopy()
        {
            // Create a new Finish instance with the same primary properties.
            var copy = new Finish(this.Id, this.VendorId, this.Name);

            // Copy all other properties.
            copy.CopyValuesFrom(this);

            return copy;
        }

        /// <summary>
        /// Every stored field is copied, including Id and Version; a new field must be added here
        /// and in HasSameValuesAs.
        /// </summary>
        public void CopyValuesFrom(Finish other)
        {
            this.Id = other.Id;
            this.VendorId = other.VendorId;
            this.Name = other.Name;
            this.DatasetId = other.DatasetId;
            this.ParentId = other.ParentId;
            this.PriceSourceFinishId = other.PriceSourceFinishId;
            this.PriceMultiplier = other.PriceMultiplier;
            this.DisplayColor = other.DisplayColor;
            this.PartSuffix = other.PartSuffix;
            this.CleanUpCutStart = other.CleanUpCutStart;
            this.CleanUpCutEnd = other.CleanUpCutEnd;
            this.Version = other.Version;
        }

        public bool HasSameValuesAs(Finish other)
        {
            // Colors are compared by ARGB value so a named color and an equal unnamed color count
            // as the same.
            return this.Id == other.Id &&
                   this.VendorId == other.VendorId &&
                   this.Name == other.Name &&
                   this.DatasetId == other.DatasetId &&
                   this.ParentId == other.ParentId &&
                   this.PriceSourceFinishId == other.PriceSourceFinishId &&
                   this.PriceMultiplier == other.PriceMultiplier &&
                   (this.DisplayColor?.ToArgb() ?? null) == (other.DisplayColor?.ToArgb() ?? null) &&
                   this.PartSuffix == other.PartSuffix &&
                   this.CleanUpCutStart == other.CleanUpCutStart &&
                   this.CleanUpCutEnd == other.CleanUpCutEnd &&
                   this.Version == other.Version;
        }
    }
}
