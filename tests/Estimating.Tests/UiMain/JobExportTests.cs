/*
 * Builds whole-job exports from a processed job: the JSON file ExportService writes for a
 * third-party app, the glass block area JobExportBuilder gives a metric job, and the report
 * JobReportBuilder makes for the server. OpenApp gives the services an IAppService that answers
 * only for the open job and its cache. OpenGate lets a test turn report saving off. The
 * constructor arguments left null are ones these paths run without.
 */
using System.Reflection;
using Estimating.Tests.Core;
using FendeVio.Core;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;
using FendeVio.UI.Main.Services;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// The whole-job exports built on JobExportBuilder: the third-party (Smart Builder) JSON file the export
/// service writes, and the job report the server keeps.
/// </summary>
public class JobExportTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("uimain-jobexport").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>The open job and its processed cache, as the app service holds them.</summary>
    public class OpenApp : DispatchProxy
    {
        public Job Job;
        public JobDataCache Cache;

        public static IAppService Create(Job job, JobDataCache cache)
        {
            // DispatchProxy.Create returns an object that both implements IAppService and is an
            // OpenApp, so the cast through object can set its fields.
            var app = DispatchProxy.Create<IAppService, OpenApp>();
            ((OpenApp)(object)app).Job = job;
            ((OpenApp)(object)app).Cache = cache;
            return app;
        }

        /// <summary>
        /// Only the two getters answer. Any other member throws, so an export that reached for more
        /// of the app service would fail the test.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
        {
            "get_Job" => Job,
            "get_JobDataCache" => Cache,
            _ => throw new NotSupportedException(targetMethod.Name),
        };
    }

    private sealed class OpenGate : IJobReportSaveGate
    {
        /// <summary>
        /// Public so a test can turn saving off after the report builder holds the gate.
        /// </summary>
        public bool Enabled = true;
        public bool IsSavingEnabled() => Enabled;
    }

    [Fact]
    public async Task ThirdPartyExportWritesThePartsGlassAndEachElevationWithItsCosts()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var parts = new FinalPartsService(null);
        // The app service and both report services are real, and the other arguments are null.
        var export = new ExportService(OpenApp.Create(job, cache), null, null, null, parts,
            new FinalGlassService(null, new MemoryLocalSettings()), null, null, null, null);
        var path = Path.Combine(_dir, "job.json");

        await export.ExportToThirdPartyAppAsync(path);

        var root = JObject.Parse(File.ReadAllText(path));
        // The file's root names the job and marks it as not metric.
        Assert.Equal(job.Name, (string)root["job"]);
        Assert.False((bool)root["isMetric"]);
        Assert.Equal(parts.PrepareReportData(cache, parts.CreateFinalPartsList(cache)).Count, ((JArray)root["parts"]).Count);
        var elevation = (JObject)Assert.Single((JArray)root["elevations"]);
        Assert.Equal("e1", (string)elevation["id"]);
        // The cut count is taken from the elevation's unexpanded cut list.
        Assert.Equal(cache.Elevations["e1"].UnexpandedCutList.Count, (int)elevation["cutCount"]);
        // The metal cost is the sum of the part rows, and material adds the glass to it.
        var metal = ((JArray)elevation["parts"]).Sum(p => (decimal)p["costEach"]);
        Assert.Equal(metal, (decimal)elevation["costs"]["metal"]);
        Assert.True(metal > 0);
        Assert.Equal(metal + (decimal)elevation["costs"]["glass"], (decimal)elevation["costs"]["material"]);
    }

    [Fact]
    public async Task AMetricJobsGlassBlockAreaIsExportedInSquareMetres()
    {
        // A metric vendor, a price on every part and one glass product placed by a GlassCommand
        // give the processed job glass to export.
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Vendor = new Vendor("v1", "Storefront Supply") { IsMetric = true };
        job.Finishes.Add(job.Finish);
        foreach (var part in job.Parts)
            part.Prices = new List<PartFinish> { new PartFinish(job.Finish.Id) { Price = 10m } };
        job.GlassProducts.Add(new GlassProduct("6mm Clear", "t1", true) { Id = "g1", TotalMaterialThickness = 6 });
        job.Elevations[0].Commands.Add(new GlassCommand(0, 0, "g1", true, false));
        var app = await AppServiceProcessingTests.Processed(job);

        var export = new JobExportBuilder(new FinalPartsService(null), new FinalGlassService(null, new MemoryLocalSettings())).Build(app.JobDataCache, false);

        // Metric blocks are whole millimetres; a million square millimetres make a square metre, as for the lites.
        Assert.NotEmpty(export.Glass);
        // Each side is rounded up to a whole millimetre before multiplying. For example, 1000.2 by
        // 500 gives 1001 × 500 = 500500 mm², or 0.5005 m², compared to nine places.
        Assert.All(export.Glass, g => Assert.Equal(Math.Ceiling(g.Width) * Math.Ceiling(g.Height) / 1_000_000, g.BlockArea, 9));
    }

    [Fact]
    public async Task ThirdPartyExportNeedsAnOpenJob()
    {
        // Both the job and the cache are null, as when no job is open.
        var export = new ExportService(OpenApp.Create(null, null), null, null, null, null, null, null, null, null, null);

        var error = await Assert.ThrowsAsync<Exception>(() => export.ExportToThirdPartyAppAsync(Path.Combine(_dir, "x.json")));

        Assert.Contains("No job is currently open", error.Message);
    }

    [Fact]
    public async Task JobReportCarriesTheSortedExportAndNamesWhatIsMissing()
    {
        var (job, cache, _, _) = await ReportDataTests.ProcessedJob();
        var errors = new ErrorListService(new EventAggregator(), new RecordingMessageDialog());
        var gate = new OpenGate();
        var builder = new JobReportBuilder(new MarkupCalculator(), null, errors, new FinalPartsService(null),
            new FinalGlassService(null, new MemoryLocalSettings()), gate);

        var report = builder.Build(job, cache);

        // With no markup summary on the job, the report names that reason and carries no totals.
        Assert.Equal("NoMarkupSummary", report.ReasonCode);
        Assert.Equal(job.Name, report.Details.Name);
        Assert.Single(report.Export.Elevations);
        var numbers = report.Export.Parts.Select(p => p.FullPartNumber).ToList();
        // The export's parts are sorted by full part number in ordinal order.
        Assert.Equal(numbers.OrderBy(n => n, StringComparer.Ordinal), numbers);
        Assert.Null(report.Totals);

        gate.Enabled = false;
        // With the gate closed, Build returns null instead of a report.
        Assert.Null(builder.Build(job, cache));
    }
}
