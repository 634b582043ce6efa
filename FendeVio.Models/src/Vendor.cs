/*
 * Describes a vendor as stored in Mongo, with an optional parent link, contact details, units,
 * currency and part-numbering defaults. Extra stored fields are ignored on load. Two obsolete
 * members remain: a part-type list kept out of storage, and a unit enum computed from IsMetric.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using FendeVio.Models.Enums;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class Vendor
    {
        /// <summary>
        /// Takes only the id and the required name; every other field keeps its initializer or type
        /// default, so CurrencyCode is USD and IsMetric is false.
        /// </summary>
        public Vendor(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        /// <summary>
        /// Parent vendor id (mongodb ObjectId) => null  if the chold table
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfNull]
        public string? ParentId { get; set; }

        [Required]
        public string Name { get; set; }
        public string? ShortName { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfNull]
        public string? DatasetId { get; set; }

        public string? Contact { get; set; }
        [StringLength(30)]
        public string? Phone { get; set; }
        public string? Fax { get; set; }
        public string? Address1 { get; set; }
        public string? Address2 { get; set; }
        [Required]
        /// <summary>
        /// Is in Metric units
        /// </summary>
        public bool IsMetric { get; set; }

        [EmailAddress]
        public string? Email { get; set; }
        public string? Website { get; set; }
        public string CurrencyCode { get; set; } = "USD";

        /// <summary>
        /// List of product type
        /// .ie.: Glass, Storefront System, Aluminum Window, etc.
        /// </summary>
        [BsonIgnore]
        [System.Obsolete("Part types are now stored per Dataset")]
        public List<string>? VendorPartTypes { get; set; }

        public string? Logo { get; set; }
        public byte[]? LogoImage { get; set; }

        public string? Revision { get; set; }
        public bool HasAlternatePartNumbers { get; set; }
        public double DefaultCleanUpCutStart { get; set; }
        public double DefaultCleanUpCutEnd { get; set; }
        public PartSuffixStyle PartSuffixStyle { get; set; }

        /// <summary>
        /// Computed on each read, so it always agrees with IsMetric; BsonIgnore and JsonIgnore keep
        /// it out of both stored and JSON output.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        [System.Obsolete("Use IsMetric instead.")]
        public MeasurementsEnum Measurement => IsMetric ? MeasurementsEnum.Milimeter : MeasurementsEnum.Inch;

        /// <summary>
        /// Returns a shallow copy of the object by using MemberwiseClone.
        /// </summary>
        /// <returns>Clone object.</returns>
        public Vendor DeepCopy()
        {
            // MemberwiseClone copies each field as is, so reference members such as LogoImage and
            // VendorPartTypes point at the same objects as in the original, and changing array
            // contents through one instance shows in both.
            var copyObj = (Vendor)this.MemberwiseClone();
            return copyObj;
        }
    }
}
