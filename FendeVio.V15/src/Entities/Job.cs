/*
 * Carries a job's estimate data: contact details, money totals, markup and tax rates, counts,
 * child elevations, parts and settings, marshalled to COM and serialized with Json.NET. Decimal
 * amounts are exposed to COM as CURRENCY values. Nullable and generic members are hidden from COM,
 * and the bid date is instead reached through HasBidDate, GetBidDate and SetBidDate. Properties
 * marked JsonIgnore are left out of serialized output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities {
    [ComVisible(true)]
    [Guid("ABF73900-A017-41FD-BCCC-79ABF51715B8")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Job : IJob {
        /// <summary>
        /// Only Elevations is created here; Parts, the other lists, Settings and CoverPageData stay
        /// null until assigned, while XAttributes gets its own initializer.
        /// </summary>
        public Job() {
            Elevations = new ElevationList();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Estimator { get; set; }
        public string EstimatorPhone { get; set; }
        public string EstimatorEmail { get; set; }
        /// <summary>
        /// MarshalAs Currency makes COM see each decimal as a 64-bit fixed-point CURRENCY value
        /// with four decimal places, so finer fractions are rounded when passed through COM.
        /// </summary>
        public decimal GlassTotal { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal StockTotal { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal DoorTotal { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal MiscPartsTotal { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }

        /// <summary>
        /// The nullable overrides are hidden from COM because Nullable&lt;T&gt; is a generic type
        /// and cannot be exposed through a COM interface.
        /// </summary>
        [ComVisible(false)]
        public decimal? GlassTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? StockTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? MiscPartsTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? DoorTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? JobLaborOverride { get; set; }

        public decimal AddToMaterial { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal LaborTotal { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal SubcontractorCosts { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal OtherCosts { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal RentalCosts { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        public decimal AddToLabor { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }

        public float JobArea { get; set; }
        public float JobPerimeter { get; set; }
        public int TotalJoints { get; set; }
        public int TotalCuts { get; set; }
        public float TotalManHours { get; set; }
        /// <summary>
        /// Hidden from COM for the same reason; COM callers use HasBidDate, GetBidDate and
        /// SetBidDate instead.
        /// </summary>
        [ComVisible(false)]
        public DateTime? BidDate { get; set; }
        public string SectionBid { get; set; }
        public string Exclusions { get; set; }
        public string Notes { get; set; }
        public float MetalSurchargeRate { get; set; }
        public float GlassSurchargeRate { get; set; }
        public float SurchargeTaxRate { get; set; }
        public float StockMarkupRate { get; set; }
        public float StockTaxRate { get; set; }
        /// <summary>
        /// Still readable in .NET but skipped by Json.NET, so it is neither written to nor read
        /// from serialized jobs.
        /// </summary>
        [Obsolete]
        [JsonIgnore]
        public float MiscPartsMarkupRate { get; set; }
        [Obsolete]
        [JsonIgnore]
        public float MiscPartsTaxRate { get; set; }
        public float DoorMarkupRate { get; set; }
        public float DoorTaxRate { get; set; }
        public float GlassMarkupRate { get; set; }
        public float GlassTaxRate { get; set; }
        public float OtherMarkupRate { get; set; }
        public float OtherTaxRate { get; set; }
        public float LaborMarkupRate { get; set; }
        public float LaborTaxRate { get; set; }
        public ElevationList Elevations { get; set; }
        public PartDictionary Parts { get; set; }
        public MiscPartList ModifiedMiscParts { get; set; }
        public CutListItems ModifiedCutListItems { get; set; }
        public LiteList ManuallyAddedLites { get; set; }
        public LaborLineItemList LaborLineItems { get; set; }
        public CoverPageData CoverPageData { get; set; }
        [ComVisible(false)]
        public List<Finish> Finishes { get; set; }

        /// <summary>
        /// Not serialized, so after deserialization it holds 0 until code sets it.
        /// </summary>
        [ComVisible(false)]
        [JsonIgnore]
        public int DefaultFinishIndex { get; set; }

        [ComVisible(false)]
        public List<LaborFrameType> LaborFrameTypes { get; set; }

        /// <summary>
        /// Not serialized, so it comes back null after deserialization unless rebuilt.
        /// </summary>
        [ComVisible(false)]
        [JsonIgnore]
        public Dictionary<string, Part> HardwareParts { get; set; }

        [ComVisible(false)]
        public List<LaborFrameTypeGlazingTime> LaborFrameTypesGlazingTime { get; set; }

        [ComVisible(false)]
        public DateTime? LastModified { get; set; }
        public string VendorPath { get; set; }

        public int CustomerId { get; set; }
        public int ContractorId { get; set; }

        public int ArchitectId { get; set; }

        public string Status { get; set; }
        public string DefaultFinish { get; set; }
        public JobSettings Settings { get; set; }
        /// <summary>
        /// JsonIgnore keeps this computed flag out of the serialized output.
        /// </summary>
        [JsonIgnore]
        public bool HasBidDate => BidDate != null;


        /// <summary>
        /// Returns DateTime.MinValue, whose Ticks is 0, when no bid date is set.
        /// </summary>
        public DateTime GetBidDate() {
            return BidDate.GetValueOrDefault();
        }
        /// <summary>
        /// A date with zero Ticks is DateTime.MinValue and clears the bid date, so passing back
        /// what GetBidDate returned for a missing date leaves it missing.
        /// </summary>
        public void SetBidDate(DateTime d) {
            if (d.Ticks == 0) {
                BidDate = null;
            }
            else {
                BidDate = d;
            }
        }

        /// <summary>
        /// Initialized inline, so it is non-null after construction unlike the other reference
        /// properties.
        /// </summary>
        [ComVisible(false)]
        public XAttributes XAttributes { get; set; } = new XAttributes();

    }
}
