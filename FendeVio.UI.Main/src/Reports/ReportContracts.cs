using System.Collections.Generic;

namespace FendeVio.Print
{
    /// <summary>The report kinds the print viewer opens.</summary>
    public enum ReportType
    {
        CutsLinealReport,
        OptimizedCutListReport,
        FinalPartsReport,
        MarkupSummaryReport,
        CustomerMarkupSummaryReport,
        FinalGlassReport,
        GlassToOrderReport,
        LaborReport,
        LabelReportSmall,
        LabelReportLarge,
        LabelReportLargeB,
        PerElevationSummariesReport,
        FinalSummary,
        PartsPerElevation,
        PartsPerElevationWithoutCost,
        GlassPerElevation,
        LinealPartsReport,
        FinalMetalRecapReport,
        OperableWindowReport,
    }
}


namespace FendeVio.Reports
{
    /// <summary>A report data service: takes the rows and opens the viewer on them.</summary>
    public interface IReportsService
    {
        void PrintReport(IEnumerable<object> dataSource);
    }

    /// <summary>A report that can be shown with its data.</summary>
    public interface IReport
    {
    }

    public interface IReportService
    {
        void ShowReport(IReport report, object reportData);
    }
}

namespace FendeVio.Reports.DataObjects
{
    /// <summary>One line of the markup summary: a caption and its amount.</summary>
    public class MarkupSummaryReportRow
    {
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
    }

    /// <summary>One cut-list label.</summary>
    public class CutListLabelReportRow
    {
        /// <summary>Small1, Small2, Large1 or Large2: the label layout.</summary>
        public string LabelFormat { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string Length { get; set; }
        public string ElevationName { get; set; }
        public string JobName { get; set; }
    }

    /// <summary>A stock part of the metal recap with the cuts taken from it.</summary>
    public class FinalMetalRecapReportRow
    {
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public double StockLength { get; set; }
        public int StockQuantity { get; set; }
        public List<FinalMetalRecapCut> MetalCuts { get; set; } = new();
    }

    public class FinalMetalRecapCut
    {
        public int Quantity { get; set; }
        public double NumericLength { get; set; }
    }
}
