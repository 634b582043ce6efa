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

    public static IFendeVioReportDataSource Create(JobReportDataItem job, List<ElevationReportDataItem> elevations)
    {
        var source = DispatchProxy.Create<IFendeVioReportDataSource, ReportSource>();
        var proxy = (ReportSource)(object)source;
        proxy._job = job;
        proxy._elevations = elevations;
        return source;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
    {
        nameof(IFendeVioReportDataSource.GetJobSummaryData) => new List<JobReportDataItem> { _job },
        nameof(IFendeVioReportDataSource.GetElevations) => _elevations,
        _ => throw new NotSupportedException(targetMethod.Name),
    };
}
