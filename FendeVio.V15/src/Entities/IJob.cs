/*
 * COM-visible contract for a job. It holds estimator and contact text, markup, tax and surcharge
 * rates as floats, and money totals and costs as decimals. It also holds the job's elevations,
 * labor line items, parts, manually added lites and modified cut list items and misc parts. The
 * bid date is reachable both as a nullable property and through HasBidDate with get and set
 * methods that use a plain DateTime.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities
{
    [Guid("B9B4A9BC-7BB6-45B5-B29C-905C4DFA4093")]
    [ComVisible(true)]
    public interface IJob
    {
        /// <summary>
        /// Each decimal money property is marshaled to COM as Currency, a 64-bit fixed-point type
        /// with four decimal places, on both the getter's return and the setter's parameter.
        /// </summary>
        decimal AddToLabor
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        decimal AddToMaterial
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        int ArchitectId { get; set; }

        /// <summary>
        /// A nullable DateTime is a generic type that COM cannot marshal, so COM clients have to
        /// use HasBidDate, GetBidDate and SetBidDate instead.
        /// </summary>
        DateTime? BidDate { get; set; }

        int ContractorId { get; set; }

        CoverPageData CoverPageData { get; set; }

        int CustomerId { get; set; }

        string DefaultFinish { get; set; }

        /// <summary>
        /// Rates are float, unlike the decimal totals, so they cross to COM as single-precision
        /// values with no Currency marshaling.
        /// </summary>
        float DoorMarkupRate { get; set; }

        float DoorTaxRate { get; set; }

        decimal DoorTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        ElevationList Elevations { get; set; }

        string Estimator { get; set; }

        string EstimatorEmail { get; set; }

        string EstimatorPhone { get; set; }

        string Exclusions { get; set; }

        /// <summary>
        /// Generic List types cannot be exposed to COM, so Finishes is hidden from COM and
        /// reachable only from .NET.
        /// </summary>
        [ComVisible(false)]
        List<Finish> Finishes { get; set; }

        float GlassMarkupRate { get; set; }

        float GlassSurchargeRate { get; set; }

        float GlassTaxRate { get; set; }

        decimal GlassTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        bool HasBidDate { get; }

        int Id { get; set; }

        float JobArea { get; set; }

        float JobPerimeter { get; set; }

        LaborLineItemList LaborLineItems { get; set; }

        float LaborMarkupRate { get; set; }

        float LaborTaxRate { get; set; }

        decimal LaborTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        LiteList ManuallyAddedLites { get; set; }

        float MetalSurchargeRate { get; set; }

        decimal MiscPartsTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        CutListItems ModifiedCutListItems { get; set; }

        MiscPartList ModifiedMiscParts { get; set; }

        string Name { get; set; }

        string Notes { get; set; }

        decimal OtherCosts
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        float OtherMarkupRate { get; set; }

        float OtherTaxRate { get; set; }

        PartDictionary Parts { get; set; }

        decimal RentalCosts
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        string SectionBid { get; set; }

        JobSettings Settings { get; set; }

        string Status { get; set; }

        float StockMarkupRate { get; set; }

        float StockTaxRate { get; set; }

        decimal StockTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        decimal SubcontractorCosts
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        float SurchargeTaxRate { get; set; }

        int TotalCuts { get; set; }

        int TotalJoints { get; set; }

        float TotalManHours { get; set; }

        string VendorPath { get; set; }

        XAttributes XAttributes { get; set; }

        DateTime GetBidDate();

        void SetBidDate(DateTime d);
    }
}
