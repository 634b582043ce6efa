/*
 * Represents stock pieces held in a job's inventory, with validation limits and a shallow copy.
 */
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class InventoryItem : MongoModel
    {
        public int Units { get; set; } = 1;

        public InventoryItem()
        {
            // An empty part number fails the Required check, so set PartNumber before validating.
            PartNumber = string.Empty;
        }

        public InventoryItem(string partNumber, float length, int units = 1, string? note = null)
        {
            PartNumber = partNumber;
            Length = length;
            Units = units;
            Note = note;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [Required(AllowEmptyStrings = false)] public string PartNumber { get; set; }

        [Range(0, 360000)] public float Length { get; set; }

        public string? Note { get; set; }

        /// <summary>
        /// Memberwise copy; the properties declared here are strings and numbers, so editing them
        /// on the copy leaves the original unchanged.
        /// </summary>
        public InventoryItem DeepCopy() =>(InventoryItem)this.MemberwiseClone();
    }
}
