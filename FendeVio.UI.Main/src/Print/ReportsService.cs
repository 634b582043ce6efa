/*
 * Keeps one shared instance of each report service in static properties, so callers anywhere reach
 * the same service objects through ReportsService. The static constructor creates all eleven
 * before any member of the class is first used. Because every setter is public, any caller can
 * replace an instance, and later readers then see the replacement.
 */
using FendeVio.Print.ReportServices;

namespace FendeVio.Print;

public static class ReportsService
{
    static ReportsService()
    {
        CutsLinealReportService = new CutsLinealReportService();
        OptimizedCustListReportService = new OptimizedCustListReportService();
        // Typed as FinalPartsReportService; FinalPartsWithPricesReportService is the property name
        // callers use to reach it.
        FinalPartsWithPricesReportService = new FinalPartsReportService();
        MarkupSummaryReportService = new MarkupSummaryReportService();
        CustomerMarkupSummaryReportService = new CustomerMarkupSummaryReportService();
        FinalGlassReportService = new FinalGlassReportService();
        GlassToOrderReportService = new GlassToOrderReportService();
        LinealPartsReportService = new LinealPartsReportService();
        LabelReportService = new LabelReportService();
        FinalMetalRecapReportService = new FinalMetalRecapReportService();
        OperableWindowReportService = new OperableWindowReportService();
    }

    public static CutsLinealReportService CutsLinealReportService { get; set; }
    public static OptimizedCustListReportService OptimizedCustListReportService { get; set; }
    public static FinalPartsReportService FinalPartsWithPricesReportService { get; set; }
    public static MarkupSummaryReportService MarkupSummaryReportService { get; set; }
    public static CustomerMarkupSummaryReportService CustomerMarkupSummaryReportService { get; set; }
    public static FinalGlassReportService FinalGlassReportService { get; set; }
    public static GlassToOrderReportService GlassToOrderReportService { get; set; }
    public static LinealPartsReportService LinealPartsReportService { get; set; }
    public static LabelReportService LabelReportService { get; set; }
    public static FinalMetalRecapReportService FinalMetalRecapReportService { get; set; }
    public static OperableWindowReportService OperableWindowReportService { get; set; }
}
