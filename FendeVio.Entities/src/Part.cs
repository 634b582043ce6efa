/*
 * Describes a catalog part with its number, type, stock length, packaging and per-finish prices
 * held in Finishes. Prices are read and written by finish Index through GetPrice and SetPrice, and
 * GetPriceOrDefault gives COM callers 0 when a finish or its price is absent. Copy shares the
 * Finishes list with its source, while DeepCopy gives the copy its own list of copied finishes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    public class Part
    {
        public Part()
        {
            // Finishes starts empty, so GetPrice on a new part returns null instead of failing on
            // the collection.
            this.Finishes = new List<PartFinish>();
        }

        [JsonIgnore]
        public int UserID { get; set; }
        public int JobID { get; set; }

        public int PartID { get; set; }
        public string PartNumber { get; set; }
        public string PartType { get; set; }
        public string Description { get; set; }
        public float Multiplier { get; set; }
        /// <summary>
        /// These fixed price slots are hidden from COM and marked obsolete; GetPrice and SetPrice
        /// read and write prices through the finishes.
        /// </summary>
        [ComVisible(false), Obsolete]
        public decimal? Price0 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price1 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price2 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price3 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price4 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price5 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price6 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price7 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price8 { get; set; }
        [ComVisible(false), Obsolete]
        public decimal? Price9 { get; set; }
        public virtual List<PartFinish> Finishes { get; set; }
        public float StockLength { get; set; }
        public float Weight { get; set; }
        public int PackageQuantity { get; set; }
        public string CatalogCode { get; set; }
        public string CatalogPage { get; set; }
        public bool DoesNotNeedCleanupCuts { get; set; }

        [ComVisible(false)]
        public DateTime? LastModified { get; set; }
        public string Supplier { get; set; }
        public bool IsObsolete { get; set; }

        [JsonIgnore]
        public string DetailName { get; set; }
        [Obsolete]
        [JsonIgnore]
        public string ChargeType { get; set; }
        [Obsolete]
        [JsonIgnore]
        public float Profile { get; set; }
        [Obsolete]
        [JsonIgnore]
        public float Depth { get; set; }

        [ComVisible(false)]
        public decimal? GetPrice(int finishNumber)
        {
            var finish = this.Finishes.FirstOrDefault(f => f.Index == finishNumber);
            // Null both when no finish has that index and when that finish has no price.
            return finish?.UnitPrice;
        }

        [ComVisible(false)]
        public void SetPrice(int finishNumber, decimal? price)
        {
            // First throws InvalidOperationException when no finish has that index; this method
            // never adds one.
            var finish = this.Finishes.First(f => f.Index == finishNumber);
            finish.UnitPrice = price;
        }

        [return: MarshalAs(UnmanagedType.Currency)]
        public decimal GetPriceOrDefault(int finishIndex)
        {
            // Maps a missing finish or price to 0 so the result can cross to COM as a currency
            // value.
            return this.GetPrice(finishIndex)?? 0;
        }

        public Part Copy()
        {
            // Shallow copy: the copy and the source share one Finishes list, so adding or
            // repricing a finish shows in both.
            return (Part)this.MemberwiseClone();
        }

        public Part DeepCopy()
        {
            var copy = (Part)this.MemberwiseClone();

            //Finish collection must be a seperate collection from the original
            copy.Finishes = new List<PartFinish>();
            foreach (var finish in this.Finishes)
            {
                copy.Finishes.Add(finish.DeepCopy());
            }

            return copy;
        }
    }
}
