using System.Reflection;
using FendeVio.Reports.Data;

namespace Estimating.Tests.UiMain;

/// <summary>
/// A report data source holding given rows: the job summary and elevations the exports read; any
/// other data member throws. (The designer's FendeVioDataSource needs System.Drawing, which this
/// test project does not load.)
/// </summary>
public class ReportSource : DispatchProxy
{
    private JobReportDataItem _job;
    private List<ElevationReportDataItem> _elevations;
    private List<ElevationPartReportDataItem> _parts;
    private List<OptimizedCutReportListItem> _cuts;

    public static IFendeVioReportDataSource Create(JobReportDataItem job = null, List<ElevationReportDataItem> elevations = null,
        List<ElevationPartReportDataItem> parts = null, List<OptimizedCutReportListItem> cuts = null)
    {
        var source = DispatchProxy.Create<IFendeVioReportDataSource, ReportSource>();
        var proxy = (ReportSource)(object)source;
        proxy._job = job;
        proxy._elevations = elevations;
        proxy._parts = parts;
        proxy._cuts = cuts;
        return source;
    }

    /// <summary>The data members the reports asked for, in order.</summary>
    public List<string> Calls { get; } = new();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        Calls.Add(targetMethod.Name);
        return Answer(targetMethod, args);
    }

    private object Answer(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
    {
        nameof(IFendeVioReportDataSource.GetJobSummaryData) => new List<JobReportDataItem> { _job },
        nameof(IFendeVioReportDataSource.GetElevations) => _elevations,
        nameof(IFendeVioReportDataSource.GetElevationParts) when args.Length == 0 => _parts,
        nameof(IFendeVioReportDataSource.GetOptimizedCuts) => _cuts,
        nameof(IFendeVioReportDataSource.GetFinalParts) => new List<FinalPartsReportDataItem>(),
        nameof(IFendeVioReportDataSource.GetHeaderData) => new List<ReportHeaderData>(),
        _ when targetMethod.Name.StartsWith("set_") || targetMethod.Name.StartsWith("get_") => null,
        _ => throw new NotSupportedException(targetMethod.Name),
    };
}
