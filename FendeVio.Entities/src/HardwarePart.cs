/*
 * Describes a hardware part, with data-annotation rules on its fields and per-finish prices kept
 * in the Finishes list. GetPrice finds a finish by its Index and returns its UnitPrice, or null
 * when no finish matches. Price0 through Price9 and GetPriceOrDefault all read through GetPrice,
 * while SetPrice writes the matching finish. DeepCopy gives the copy its own finish objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Entities
{

    [Guid("A81AB608-4242-4859-8599-8400836BBC6E")]
    public class HardwarePart
    {
        /// <summary>
        /// Finishes starts empty, so GetPrice returns null and SetPrice throws until finishes are
        /// added.
        /// </summary>
        public HardwarePart()
        {
            Finishes = new List<HardwarePartFinish>();
        }

        [Key]
        public int PartID { get; set; }

        /// <summary>
        /// The range starts at 1, so a SupplierId left at the int default of 0 fails validation.
        /// </summary>
        [Required]
        [Range(minimum: 1, maximum: int.MaxValue)]
        public int SupplierId { get; set; }

        [Required, MaxLength(50)]
        public string PartNumber { get; set; }

        [Required, MaxLength(200)]
        public string Description { get; set; }

        [Required]
        public float Multiplier { get; set; }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price0
        {
            // Each PriceN reads the finish whose Index is N through GetPrice, so Price3 is null
            // when no finish has Index 3.
            get { return GetPrice(0); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price1
        {
            get { return GetPrice(1); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price2
        {
            get { return GetPrice(2); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price3
        {
            get { return GetPrice(3); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price4
        {
            get { return GetPrice(4); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price5
        {
            get { return GetPrice(5); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price6
        {
            get { return GetPrice(6); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price7
        {
            get { return GetPrice(7); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price8
        {
            get { return GetPrice(8); }
        }

        [ComVisible(false)]
        [Obsolete]
        public decimal? Price9
        {
            get { return GetPrice(9); }
        }

        /// <summary>
        /// These ranges are checked only when data-annotation validation runs; assigning an
        /// out-of-range value does not throw.
        /// </summary>
        [Required]
        [Range(0, 1000)]
        public float StockLength { get; set; }

        [Required]
        [Range(0, 100000)]
        public float Weight { get; set; }

        [Required]
        [Range(0, 100000)]
        public int PackageQuantity { get; set; }

        public string CatalogCode { get; set; }
        public string CatalogPage { get; set; }

        [Required]
        public string PartType { get; set; }

        [JsonIgnore]
        [Obsolete]
        public int UserID { get; set; }

        [ComVisible(false)]
        public DateTime? LastModified { get; set; }

        public virtual List<HardwarePartFinish> Finishes { get; set; }

        #region To be removed
        [JsonIgnore] [Obsolete]
        public string DetailName { get; set; }

        [JsonIgnore]
        [Obsolete]
        public string ChargeType { get; set; }

        [JsonIgnore]
        [Obsolete]
        public float Profile { get; set; }

        [JsonIgnore]
        [Obsolete]
        public float Depth { get; set; }
        #endregion

        [ComVisible(false)]
        public decimal? GetPrice(int finishNumber)
        {
            // FirstOrDefault takes the first finish with that Index, so later finishes with the
            // same Index are never read; no match gives null through the ?. operator.
            var matchingFinish = Finishes.FirstOrDefault(f => f.Index == finishNumber);
            var price = matchingFinish?.UnitPrice;
            return price;
        }

        [ComVisible(false)]
        public void SetPrice(int finishNumber, decimal? price)
        {
            // First throws InvalidOperationException when no finish has this Index, so SetPrice
            // cannot create a finish; passing null clears the price.
            Finishes.First(f => f.Index == finishNumber).UnitPrice = price;
        }

        /// <summary>
        /// The decimal is marshalled as a COM currency value; a missing finish and a missing price
        /// both become 0m, the same as a real zero price.
        /// </summary>
        [return:MarshalAs(UnmanagedType.Currency)]
        public decimal GetPriceOrDefault(int finishIndex)
        {
            return GetPrice(finishIndex) ?? 0m;
        }

        /// <summary>
        /// The copy gets its own Finishes list and finish objects, so price edits on either one do
        /// not show in the other.
        /// </summary>
        public HardwarePart DeepCopy()
        {
            var copy = (HardwarePart)MemberwiseClone();
            copy.Finishes = new List<HardwarePartFinish>();
            foreach (var finish in this.Finishes)
            {
                copy.Finishes.Add(finish.DeepCopy());
            }
            return copy;
        }
    }
}
