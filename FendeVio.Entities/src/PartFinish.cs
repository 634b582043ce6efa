using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents a finish which can be applied to a part
    /// </summary>
    [Guid("8A0DBCE3-09D6-42B4-9B98-8B1246A8E9B7")]
    public class PartFinish
    {
        public string FinishName { get; set; }

        /// <summary>
        /// Finish slot number that HardwarePart.GetPrice matches on.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Default: no price. No such thing as $0.00.
        /// </summary>
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// Shallow copy, which is enough because every field is a value type or a string.
        /// </summary>
        public PartFinish DeepCopy()
        {
            var copy = (PartFinish) MemberwiseClone();
            return copy;
        }
    }
}
