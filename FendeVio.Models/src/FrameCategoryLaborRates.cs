/*
 * Holds one LaborRateCategory's fabrication, install, glazing and misc rates, each defaulting to
 * 40, plus an optional default labor configuration id stored as a MongoDB ObjectId.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class FrameCategoryLaborRates
    {
        public LaborRateCategory Category { get; set; }
        
        public decimal FabLaborRate { get; set; } = 40m;
        public decimal InstallLaborRate { get; set; } = 40m;
        public decimal GlazingLaborRate { get; set; } = 40m;
        public decimal MiscLaborRate { get; set; } = 40m;

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string? DefaultLaborConfigurationId { get; set; }

        /// <summary>
        /// MemberwiseClone copies fields as is, so the rates are independent but a reference-type
        /// Category would be shared.
        /// </summary>
        public FrameCategoryLaborRates DeepCopy()
        {
            // Create a new FrameCategoryLaborRates instance with the same primary properties
            var copy = (FrameCategoryLaborRates)this.MemberwiseClone();
            return copy;
        }
    }
}
