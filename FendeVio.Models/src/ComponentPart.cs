/*
 * ComponentPart records how many of a part a component uses, with its position and length
 * adjustment. DeepCopy is a memberwise clone.
 */
using Newtonsoft.Json;

namespace FendeVio.Models
{
    public class ComponentPart
    {
        /// <summary>
        /// Id is left out of JSON output, so copies made through JSON lose it.
        /// </summary>
        [JsonIgnore]
        public int Id { get; set; }

        public int PartId { get; set; }

        public int ComponentId { get; set; }

        public int Quantity { get; set; }

        public int Index { get; set; }

        public double LengthAdjustment { get; set; }

        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Every field is a value type, so a memberwise clone is a full copy.
        /// </summary>
        public ComponentPart DeepCopy()
        {
            return (ComponentPart)MemberwiseClone();
        }
    }
}
