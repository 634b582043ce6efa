using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Entities.Lists;
using FendeVio.Entities.Serialization;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents a job.
    /// </summary>
    public class JobModel
    {

        /// <summary>
        /// Gets or sets unique Id (pk) of the job
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the job.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the estimator who wrote the job.
        /// </summary>
        public string Estimator
        {
            get;
            set;
        }

        /// <summary>
        /// Gets number of elevations in the job.
        /// </summary>
        public int ElevationCount { get; set; }

        /// <summary>
        /// Gets or sets estimator's (office) phone number.
        /// </summary>
        public string EstimatorPhone { get; set; }

        /// <summary>
        /// Gets or sets estimator's email address.
        /// </summary>
        public string EstimatorEmail { get; set; }


        /// <summary>
        /// Gets or sets total price of all glass in the job (sum total of all glass panes in the job w/o any markups and taxes).
        /// </summary>
        public decimal GlassTotal
        {
            // The Currency marshaling makes COM callers see this decimal as an OLE CURRENCY value,
            // which keeps four decimal places.
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        /// <summary>
        /// Gets or sets total price of all stock (sum total of cutlist items in the job w/o any markups and taxes).
        /// </summary>
        public decimal StockTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        /// <summary>
        /// Gets or sets the total price of all door hardware.
        /// </summary>
        public decimal DoorTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        /// <summary>
        /// Gets or sets total of all miscellaneous parts (hardware) in the job, such as stops, weatherstripping, screws, silicon, etc.
        /// </summary>
        public decimal MiscPartsTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        /// <summary>
        /// The override totals are nullable and hidden from COM; null means no override, which COM
        /// could not express.
        /// </summary>
        [ComVisible(false)]
        public decimal? GlassTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? StockTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? MiscPartsTotalOverride { get; set; }
        [ComVisible(false)]
        public decimal? DoorTotalOverride { get; set; }

        /// <summary>
        /// Null means no labor override has been set.
        /// </summary>
        [ComVisible(false)]
        public decimal? JobLaborOverride { get; set; }
        

        /// <summary>
        /// Marshaled as CURRENCY for COM like the other money totals; the cost fields below follow
        /// the same rule.
        /// </summary>
        public decimal AddToMaterial
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal LaborTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal SubcontractorCosts
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal OtherCosts
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal RentalCosts
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal AddToLabor
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }





        /// <summary>
        /// Gets or sets floating-point value indicating the total area of all glass in the job.
        /// </summary>
        public float JobArea
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets floating-point value indicating total perimeter length of all glass in the job.
        /// </summary>
        public float JobPerimeter
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets total number of joints in the job (extruded, horizontal joints only).
        /// </summary>
        public int TotalJoints
        {
            get;
            set;
        }

        /// <summary>
        /// Gets total number of cuts in the job (count of cut parts and glass panes in the cutlists).
        /// </summary>
        public int TotalCuts
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets total labor hours (man hours) in this job.
        /// </summary>
        public float TotalManHours
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from COM because a nullable date cannot cross it; COM callers use HasBidDate,
        /// GetBidDate and SetBidDate.
        /// </summary>
        [ComVisible(false)]
        public DateTime? BidDate { get; set; }


        /// <summary>
        /// Gets or sets the bid specifications name.
        /// </summary>
        public string SectionBid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets description of exclusions in the bid.
        /// </summary>
        public string Exclusions
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets any additional notes.
        /// </summary>
        public string Notes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets rate of metal surcharge.
        /// </summary>
        public float MetalSurchargeRate
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets rate of glass surcharge.
        /// </summary>
        public float GlassSurchargeRate
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets sales tax rate on all sheet metal surcharge materials.
        /// </summary>
        public float SurchargeTaxRate
        {
            get;
            set;
        }

                
        /// <summary>
        /// Gets or sets general material (stock) markup rate.
        /// </summary>
        public float StockMarkupRate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets tax rate on all general materials (stock)
        /// </summary>
        public float StockTaxRate
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized and kept only for older callers; misc parts have no markup or tax rate of
        /// their own here.
        /// </summary>
        [Obsolete]
        [JsonIgnore]
        public float MiscPartsMarkupRate { get; set; }

        [Obsolete]
        [JsonIgnore]
        public float MiscPartsTaxRate { get; set; }

               
        
        /// <summary>
        /// Gets or sets door hardware markup rate.
        /// </summary>
        public float DoorMarkupRate { get; set; }


        /// <summary>
        /// Gets or sets tax rate for door hardware.
        /// </summary>
        public float DoorTaxRate { get; set; }


        /// <summary>
        /// Gets or sets glass materials markup rate.
        /// </summary>
        public float GlassMarkupRate { get; set; }


        /// <summary>
        /// Gets tax rate on glass materials.
        /// </summary>
        public float GlassTaxRate { get; set; }


        /// <summary>
        /// Gets or sets other costs markup rate.
        /// </summary>
        public float OtherMarkupRate { get; set; }
        

        /// <summary>
        /// Gets tax rate on all other costs.
        /// </summary>
        public float OtherTaxRate { get; set; }


        /// <summary>
        /// Gets or sets labor costs markup rate.
        /// </summary>
        public float LaborMarkupRate { get; set; }


        /// <summary>
        /// Gets tax rate for all labor costs.
        /// </summary>
        public float LaborTaxRate { get; set; }
        
        
        


        /// <summary>
        /// Gets collection of elevations contained within this job.
        /// </summary>
        [ComVisible(false)]
        public List<ElevationModel> Elevations
        {
            get;
            set;
        }

        
        /// <summary>
        /// Gets or sets collection of parts contained in this job.
        /// </summary>
        public PartDictionary Parts
        {
            get;
            set;
        }

        

        /// <summary>
        /// Gets or sets list of miscellaneous parts (hardware and cut/mill-finished stock) that have user-defined quantities that need to be saved.
        /// </summary>
        public MiscPartList ModifiedMiscParts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets list of cutlist items that have been manually modified (added) and need to be saved.
        /// </summary>
        public CutListItems ModifiedCutListItems
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets list of lites (jobwide, not per elevation) that have been manually added and need to be saved.
        /// </summary>
        public LiteList ManuallyAddedLites { get; set; }


        /// <summary>
        /// Gets or sets list of manually-added labor line items.
        /// </summary>
        public LaborLineItemList LaborLineItems { get; set; }
        

        /// <summary>
        /// Gets or sets extra parameters for the cover page report.
        /// </summary>
        public CoverPageData CoverPageData
        {
            get;
            set;
        }
                
                
        /// <summary>
        /// Gets or sets list of finishes installed for this job, or available to this job.
        /// </summary>
        [ComVisible(false)]
        [JsonConverter(typeof(FinishesDeserializer))]
        public List<Finish> Finishes
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets list of labor frame types and the "units per hour" value assigned to each.
        /// </summary>
        [ComVisible(false)]
        public List<LaborFrameType> LaborFrameTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Not saved with the job, so it is null after loading until filled in again.
        /// </summary>
        [ComVisible(false)]
        [JsonIgnore]
        public Dictionary<string, Part> HardwareParts { get; set; }


        [ComVisible(false)]
        public List<LaborFrameTypeGlazingTime> LaborFrameTypesGlazingTime { get; set; }


        
        /// <summary>
        /// Gets or sets the date that the job file was last updated (saved).
        /// </summary>
        [ComVisible(false)]
        public DateTime? LastModified
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets path to the running vendor file.
        /// </summary>
        public string VendorPath { get; set; }

        /// <summary>
        /// The constructor creates no collections, so Elevations, Parts and the other lists stay
        /// null unless a deserializer or caller sets them.
        /// </summary>
        public JobModel()
        {
        }

        /// <summary>
        /// Gets or sets id number of the customer.
        /// </summary>
        public int CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ID of the contractor for this job.
        /// </summary>
        public int ContractorId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets id of the job's architect.
        /// </summary>
        public int ArchitectId
        {
            get;
            set;
        }

        /// <summary>
        /// Derived from BidDate, so it is not serialized.
        /// </summary>
        [JsonIgnore]
        public bool HasBidDate => BidDate.HasValue;
        /// <summary>
        /// Returns DateTime.MinValue (tick 0) when no bid date is set, which SetBidDate reads back
        /// as "clear".
        /// </summary>
        public DateTime GetBidDate() => BidDate.GetValueOrDefault();
        /// <summary>
        /// Lets COM callers, which cannot pass a nullable date, set or clear the bid date.
        /// </summary>
        public void SetBidDate(DateTime d)
        {
            // A zero-tick date (DateTime.MinValue, the default value) means "no date" and clears
            // BidDate, so GetBidDate and SetBidDate are exact inverses.
            if (d.Ticks == 0)
            {
                BidDate = null;

            }
            else
            {
                BidDate = d;
            }
        }

        

        /// <summary>
        /// Gets or sets Status Column
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Default Finish Column
        /// </summary>
        public string DefaultFinish
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Default Finish Index
        /// </summary>
        public int DefaultFinishIndex
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets job settings.  This is where our plugin data goes in the Job file (we can add custom properties to the JobModel class)
        /// </summary>
        public JobSettings Settings { get; set; }


        
        /// <summary>
        /// Gets or sets extended attributes.
        /// </summary>
        public XAttributes XAttributes { get; set; } = new XAttributes();

    }


    /// <summary>
    /// Fields for the cover page report; both dates are nullable and hidden from COM, as in
    /// JobModel.
    /// </summary>
    public class CoverPageData
    {
        public int JobId { get; set; }
        public string ProjectNameHeader1 { get; set; }
        public bool Is11x17 { get; set; }
        public string ProjectNameHeader2 { get; set; }
        public string ProjectAddrHeader { get; set; }
        public string GlassShopHeader { get; set; }
        public string DrawnBy { get; set; }
        public string GlazingContractor { get; set; }
        public string Project { get; set; }

        [ComVisible(false)]
        public DateTime? Date { get; set; }

        [ComVisible(false)]
        public DateTime? RevisionDate { get; set; }
        public string ProjectNumber { get; set; }
        public string GeneralContractor { get; set; }
        public string Architect { get; set; }
        public string NumberOfSheets { get; set; }
        public string FrameScheduleHeader { get; set; }
        public string FrameSchedule { get; set; }
        public string GlassScheduleHeader { get; set; }
        public string GlassSchedule { get; set; }
        public string LegendsHeader { get; set; }
        public string Legends { get; set; }
        public string GeneralNotesHeader { get; set; }
        public string GeneralNotes { get; set; }
        public string ContractNotesHeader { get; set; }
        public string ContractNotes { get; set; }
        public string MiscNotesHeader { get; set; }
        public string MiscNotes { get; set; }
        public string IndexHeader { get; set; }
        public string Index { get; set; }
        public string DoorHardwareHeader { get; set; }
        public string DoorHardware { get; set; }
    }



    /// <summary>
    /// Represents the vendor settings associated with the running job.
    /// </summary>
    public class Vendor
    {

        public short Id
        {
            get;
            set;
        }


        public string VendorName
        {
            get;
            set;
        }

        public string Phone
        {
            get;
            set;
        }

        public string Fax
        {
            get;
            set;
        }

        public string Contact
        {
            get;
            set;
        }

        public string Address1
        {
            get;
            set;
        }

        public string Address2
        {
            get;
            set;
        }

        public string Address3
        {
            get;
            set;
        }

        public string Email
        {
            get;
            set;
        }

        public string WebSite
        {
            get;
            set;
        }


        public string AddToStock
        {
            get;
            set;
        }

        /// <summary>
        /// Kept for older callers; AppVersion holds the version as a Version object.
        /// </summary>
        [Obsolete]
        public int AppVersionNumber
        {
            get;
            set;
        }

        public Version AppVersion { get; set; }


    }
    
    public class VendorSettings
    {
        public double StockCleanupCutLengthAtStart { get; set; }

        public double StockCleanupCutLengthAtEnd { get; set; }
    }
}
