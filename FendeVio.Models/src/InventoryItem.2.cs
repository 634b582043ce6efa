/*
 * Records a stock item by part number, length, unit count and optional note as a MongoDB model
 * with validation attributes.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class InventoryItem : MongoModel
    {
        /// <summary>
        /// Leaves PartNumber empty rather than null and Units at 1.
        /// </summary>
        public InventoryItem()
        {
            PartNumber = string.Empty;
        }

        public InventoryItem(string partNumber, float length,
            int units = 1, string? note = null)
        {
            this.PartNumber = partNumber;
            this.Length = length;
            Units = units;
            Note = note;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string PartNumber { get; set; }

        /// <summary>
        /// Validation accepts lengths from 0 to 360000.
        /// </summary>
        [Range(0, 360000)]
        public float Length { get; set; }

        public int Units { get; set; } = 1;

        public string? Note { get; set; }

        /// <summary>
        /// Shallow copy: any reference-type fields, base-class ones included, point to the same
        /// objects in both items.
        /// </summary>
        public InventoryItem DeepCopy() => (InventoryItem)this.MemberwiseClone();
    }
}
