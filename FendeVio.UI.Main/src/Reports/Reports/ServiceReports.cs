/*
 * Defines the report types the viewer opens by type, each fixing only its name and where its data
 * comes from. ServiceRowsReport subclasses bind one detail table to an ObjectDataSource that calls
 * GetRows on a given service type. JsonReport subclasses read the JsonString the caller sets and
 * bind it when the report is processed. Several subclasses share one service type, as the three
 * label layouts do, and differ only by report name.
 */
using System;
using Telerik.Reporting;

namespace FendeVio.Reports.Reports
{
    /// <summary>
    /// A report whose rows come from a report data service's GetRows (an ObjectDataSource over the
    /// service type), as the viewer opens these reports by type.
    /// </summary>
    public abstract class ServiceRowsReport : Telerik.Reporting.Report
    {
        /// <summary>
        /// Builds one detail section holding one table. The data source is named from the report
        /// name, for example MarkupSummaryReportDataSource. GetRows is looked up on serviceType by
        /// name, so every service passed here needs a method of that name.
        /// </summary>
        protected ServiceRowsReport(Type serviceType, string name)
        {
            Name = name;
            var detail = new DetailSection { Name = "detail" };
            var table = new Table { Name = "rows", DataSource = new ObjectDataSource(serviceType, "GetRows") { Name = name + "DataSource" } };
            detail.Items.Add(table);
            Items.Add(detail);
        }
    }

    /// <summary>A report bound to the JSON the caller sets before it is processed.</summary>
    public abstract class JsonReport : Telerik.Reporting.Report
    {
        protected JsonReport(string name)
        {
            Name = name;
            // The handler binds the data at processing time, not in the constructor, so a
            // JsonString set after construction is the one used. It sets the DataSource of the
            // processing report and leaves the definition unbound, so NeedDataSource fires again
            // each time the report is processed.
            NeedDataSource += (sender, _) =>
            {
                var jsonSource = new JsonDataSource { Source = JsonString };
                (sender as Telerik.Reporting.Processing.Report).DataSource = jsonSource;
            };
        }

        /// <summary>
        /// Defaults to an empty JSON object, so a report processed before the caller sets it binds
        /// to that object rather than to a null source.
        /// </summary>
        public string JsonString { get; set; } = "{}";
    }

    public class MarkupSummaryReport : ServiceRowsReport
    {
        public MarkupSummaryReport() : base(typeof(FendeVio.Print.ReportServices.MarkupSummaryReportService), nameof(MarkupSummaryReport)) { }
    }

    public class CustomerMarkupSummaryReport : ServiceRowsReport
    {
        public CustomerMarkupSummaryReport() : base(typeof(FendeVio.Print.ReportServices.CustomerMarkupSummaryReportService), nameof(CustomerMarkupSummaryReport)) { }
    }

    public class FinalGlassReport : ServiceRowsReport
    {
        public FinalGlassReport() : base(typeof(FendeVio.Print.ReportServices.FinalGlassReportService), nameof(FinalGlassReport)) { }
    }

    public class ElevationLaborReport : JsonReport
    {
        public ElevationLaborReport() : base(nameof(ElevationLaborReport)) { }
    }

    public class LabelReportSmall : ServiceRowsReport
    {
        public LabelReportSmall() : base(typeof(FendeVio.Print.ReportServices.LabelReportService), nameof(LabelReportSmall)) { }
    }

    public class LabelReportLarge : ServiceRowsReport
    {
        public LabelReportLarge() : base(typeof(FendeVio.Print.ReportServices.LabelReportService), nameof(LabelReportLarge)) { }
    }

    public class LabelReportLargeB : ServiceRowsReport
    {
        public LabelReportLargeB() : base(typeof(FendeVio.Print.ReportServices.LabelReportService), nameof(LabelReportLargeB)) { }
    }
}

namespace FendeVio.Print.Reports
{
    using FendeVio.Reports.Reports;

    public class CutsLinealReport : ServiceRowsReport
    {
        public CutsLinealReport() : base(typeof(FendeVio.Print.ReportServices.CutsLinealReportService), nameof(CutsLinealReport)) { }
    }

    public class OptimizedCutList : ServiceRowsReport
    {
        public OptimizedCutList() : base(typeof(FendeVio.Print.ReportServices.OptimizedCustListReportService), nameof(OptimizedCutList)) { }
    }

    /// <summary>The final parts report (with prices, by package, landscape: the viewer's parameters).</summary>
    public class W : ServiceRowsReport
    {
        /// <summary>
        /// Unlike its siblings, this class passes FinalParts as the report name instead of its
        /// class name.
        /// </summary>
        public W() : base(typeof(FendeVio.Print.ReportServices.FinalPartsReportService), "FinalParts") { }
    }

    public class OperableWindowReport : ServiceRowsReport
    {
        public OperableWindowReport() : base(typeof(FendeVio.Print.ReportServices.OperableWindowReportService), nameof(OperableWindowReport)) { }
    }

    public class FinalMetalRecapReport : JsonReport
    {
        public FinalMetalRecapReport() : base(nameof(FinalMetalRecapReport)) { }
    }

    public class CostPerElevationReport : JsonReport
    {
        public CostPerElevationReport() : base(nameof(CostPerElevationReport)) { }
    }

    public class PartsPerElevationReport : JsonReport
    {
        public PartsPerElevationReport() : base(nameof(PartsPerElevationReport)) { }
    }

    public class PartsPerElevationReportWithoutCost : JsonReport
    {
        public PartsPerElevationReportWithoutCost() : base(nameof(PartsPerElevationReportWithoutCost)) { }
    }

    public class GlassPerElevationReport : JsonReport
    {
        public GlassPerElevationReport() : base(nameof(GlassPerElevationReport)) { }
    }
}
