using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    /// <summary>
    /// Per-elevation working data. Generated cut, glass and window lists start empty and are
    /// cleared in place rather than replaced, so references held elsewhere see the clears.
    /// </summary>
    public class ElevationDataCache
    {
        public ElevationDataCache(Elevation elevation)
        {
            // An elevation is required because ElevationId reads Model.Id.
            if (elevation == null)
                throw new ArgumentNullException();
            Model = elevation;
        }
        public Elevation Model { get; }
        public string ElevationId { get { return Model.Id; } }
        /// <summary>The elevation's mark (its code), as the reports name it.</summary>
        public string Mark => Model.Code;
        public ElevationMetadata Metadata { get; set; }
        public List<CutListItem> CutList { get; internal set; } = new List<CutListItem>();
        public List<GlassCut> GlassCuts { get; internal set; } = new List<GlassCut>();
        public List<GlassCut> GeneratedGlassCuts { get; internal set; } = new List<GlassCut>();
        public List<OperableWindowItem> GeneratedOperableWindows { get; internal set; } = new List<OperableWindowItem>();
        public List<CutListItem> GeneratedCutListItems { get; internal set; } = new List<CutListItem>();
        public List<MiscPartListItem> GeneratedMiscPartListItems { get; internal set; } = new List<MiscPartListItem>();

        /// <summary>
        /// The cut list for one unit of the elevation: generated lines carry their quantity before
        /// the generator multiplied it by the elevation quantity; modified, added and excluded
        /// lines keep their own quantity, as the generator leaves them.
        /// </summary>
        public List<CutListItem> UnexpandedCutList => CutList
            .Select(c =>
            {
                if (c.IsModified || c.IsAddedByUser || c.IsExcluded || Model.Quantity <= 1)
                    return c;
                var unit = c.DeepCopy();
                unit.Quantity = c.Quantity / Model.Quantity;
                return unit;
            })
            .ToList();

        /// <summary>
        /// Called when either the framing system or calculation algorithm changes. Clears everything
        /// rendered by the engine.
        /// </summary>
        public void ClearMetadata()
        {
            // Clearing metadata clears every generated list and the labour summary. Joints is kept
            // as it is.
            this.Metadata = null;
            ClearCutsAndMiscParts();
            ClearGlassCuts();
            ClearOperableWindows();
        }
        /// <summary>
        /// Called when an edit occurs to the cut and miscs lists but not the glass or windows
        /// </summary>
        public void ClearCutsAndMiscParts()
        {
            this.GeneratedCutListItems.Clear();
            this.GeneratedMiscPartListItems.Clear();
            this.CutList.Clear();

            // Any change to cuts, glass or windows invalidates labour, so each Clear method resets
            // it.
            ClearLabor();
        }
        /// <summary>
        /// Called when the listing IGU command is set
        /// </summary>
        public void ClearGlassCuts()
        {
            this.GeneratedGlassCuts.Clear();
            this.GlassCuts.Clear();

            ClearLabor();
        }
        /// <summary>
        /// Called when a Add or Remove Window message is received
        /// </summary>
        public void ClearOperableWindows()
        {
            this.GeneratedOperableWindows.Clear();
            ClearLabor();
        }

        // Labor calculation related properties
        public int Joints { get; set; } 

        public ElevationLaborSummary LaborSummary { get; set; } = new ElevationLaborSummary();

        /// <summary>Each labor line item applied to the elevation, with its minutes and how they were worked out.</summary>
        public List<LaborLineItemResult> LaborListItems { get; internal set; } = new List<LaborLineItemResult>();

        /// <summary>
        /// Note that this does not clear the joints since the joints cannot be calculated and set during
        /// the first part of the calculation engine run(s). They are calculated afterwards.
        /// </summary>
        private void ClearLabor()
        {
            // A new summary is assigned rather than each field being zeroed, so a summary object a
            // caller already holds keeps its old totals.
            this.LaborSummary = new ElevationLaborSummary();
            this.LaborListItems = new List<LaborLineItemResult>();
        }

        /// <summary>
        /// The outline of each cut-list item in the drawing, by the item's key: the rectangle of the
        /// item's box. Items without a box have no outline.
        /// </summary>
        public Dictionary<string, devDept.Eyeshot.Entities.Region> CutListRegionMap => CutList
            .Where(item => item.BoxMin != null && item.BoxMax != null)
            .GroupBy(item => item.Key)
            .ToDictionary(group => group.Key, group =>
            {
                var item = group.First();
                return new devDept.Eyeshot.Entities.Region(new devDept.Eyeshot.Entities.LinearPath(
                    item.BoxMin.X, item.BoxMin.Y, item.BoxMax.X - item.BoxMin.X, item.BoxMax.Y - item.BoxMin.Y));
            });
    }

    public class ElevationLaborSummary
    {
        public double InstallMinutes { get; set; }
        public double FabMinutes { get; set; }
        /// <summary>
        /// MiscMinutes counts towards fab time, so take care not to add it to FabMinutes twice in
        /// totals.
        /// </summary>
        public double MiscMinutes { get; set; } // This is part of fab time
        public double GlazingMinutes { get; set; }
        public double EntranceInstallMinutes { get; set; }
        public double EntranceFabMinutes { get; set; }

        /// <summary>
        /// True once the engine has set this elevation's hourly rates from the job's labor
        /// settings for its frame category (<see cref="AppliedLaborRateCategory"/>).
        /// </summary>
        public bool HourlyRatesResolved { get; set; }
        public LaborRateCategory? AppliedLaborRateCategory { get; set; }
        public decimal FabLaborRate { get; set; }
        public decimal InstallLaborRate { get; set; }
        public decimal GlazingLaborRate { get; set; }
        public decimal MiscLaborRate { get; set; }

        /// <summary>The resolved hourly rate of a labor category.</summary>
        public decimal RateFor(LaborCategory category)
        {
            return category switch
            {
                LaborCategory.Fabrication => FabLaborRate,
                LaborCategory.Installation => InstallLaborRate,
                LaborCategory.Glazing => GlazingLaborRate,
                LaborCategory.Misc => MiscLaborRate,
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, "Unknown labor category")
            };
        }

        /// <summary>Sets the four rates from the job's labor settings for the frame category.</summary>
        public void ResolveHourlyRates(LaborSettings settings, LaborRateCategory rateCategory)
        {
            FabLaborRate = settings.GetHourlyRate(LaborCategory.Fabrication, rateCategory);
            InstallLaborRate = settings.GetHourlyRate(LaborCategory.Installation, rateCategory);
            GlazingLaborRate = settings.GetHourlyRate(LaborCategory.Glazing, rateCategory);
            MiscLaborRate = settings.GetHourlyRate(LaborCategory.Misc, rateCategory);
            AppliedLaborRateCategory = rateCategory;
            HourlyRatesResolved = true;
        }

        /// <summary>Fabrication cost of <paramref name="quantity"/> of the elevation: standard and entrance minutes at the resolved rate.</summary>
        public decimal FabricationCost(int quantity) => (decimal)(FabMinutes + EntranceFabMinutes) * quantity / 60M * RateFor(LaborCategory.Fabrication);

        /// <summary>Installation cost of <paramref name="quantity"/> of the elevation: standard and entrance minutes at the resolved rate.</summary>
        public decimal InstallationCost(int quantity) => (decimal)(InstallMinutes + EntranceInstallMinutes) * quantity / 60M * RateFor(LaborCategory.Installation);

        /// <summary>Glazing cost of <paramref name="quantity"/> of the elevation at the resolved rate.</summary>
        public decimal GlazingCost(int quantity) => (decimal)GlazingMinutes * quantity / 60M * RateFor(LaborCategory.Glazing);

        /// <summary>Misc cost of <paramref name="quantity"/> of the elevation at the resolved rate.</summary>
        public decimal MiscCost(int quantity) => (decimal)MiscMinutes * quantity / 60M * RateFor(LaborCategory.Misc);
    }

    /// <summary>
    /// One labor line item as applied to an elevation: the item, the minutes it came to, and the
    /// working (e.g. "5 min x 3 panels").
    /// </summary>
    public class LaborLineItemResult
    {
        public LaborLineItemResult(LaborRuleModification lineItem, double minutes, string calculation)
        {
            LineItem = lineItem;
            Minutes = minutes;
            Calculation = calculation;
        }

        public LaborRuleModification LineItem { get; }
        public double Minutes { get; set; }
        public string Calculation { get; set; }
        /// <summary>The user changed or added this line item for the job.</summary>
        public bool IsModified => LineItem.State == LaborLineItemState.Modified || LineItem.State == LaborLineItemState.Added;
    }
}
