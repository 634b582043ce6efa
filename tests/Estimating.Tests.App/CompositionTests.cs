/*
 * Builds the program's service container over a fresh temporary folder and adds the API client
 * that sign-in would register. It then checks that each service the jobs depend on resolves to its
 * expected concrete class. Services that draw through GDI+ are only checked for a registration,
 * and the app service is checked to be one shared instance.
 */
using Xunit;
using FendeVio.App;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Processing;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Reports.Data.Markup;
using Microsoft.Extensions.Caching.Memory;
using Prism.Ioc;

namespace Estimating.Tests.App;

/// <summary>
/// The program's composition on the DryIoc stand-in (<see cref="ProgramServices"/>) with what sign-in
/// adds at run time (the API client).
/// </summary>
public class CompositionTests : IDisposable
{
    /// <summary>
    /// A folder unique to each test instance, so parallel runs never share the container's files;
    /// Dispose removes it and ignores an IOException, such as a file still held open.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "composition-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { }
    }

    [Fact]
    public void Registered_services_the_jobs_use_resolve()
    {
        // Nothing is resolved before the API client below is registered, since services built over
        // it need it in place first.
        var container = ProgramServices.Build(_folder);

        var api = new ApiClient("http://127.0.0.1:9", new HttpClient(), container.Resolve<IMemoryCache>());
        // Registered under the interface and again under its own class, so a constructor asking
        // for either one gets this same client.
        container.RegisterInstance<IApiClient>(api);
        container.RegisterInstance(api);

        // Each IsType needs the resolve to succeed, which builds the service's whole dependency
        // chain, and it pins the exact class, not just one that fits the interface.
        Assert.IsType<AppService>(container.Resolve<IAppService>());
        Assert.IsType<JobOperationsService>(container.Resolve<IJobOperationsService>());
        Assert.IsType<UserSettingsService>(container.Resolve<IUserSettingsService>());
        Assert.IsType<LocalUserSettingsService>(container.Resolve<ILocalUserSettingsService>());
        Assert.IsType<DataCacheClient>(container.Resolve<IDataCacheClient>());
        Assert.IsType<ErrorLogger>(container.Resolve<IErrorLogger>());
        Assert.IsType<ErrorListService>(container.Resolve<IErrorListService>());
        Assert.IsType<RemoteJobSyncService>(container.Resolve<IRemoteJobSyncService>());
        Assert.IsType<ReportReadinessService>(container.Resolve<IReportReadinessService>());
        Assert.IsType<FinalPartsService>(container.Resolve<IFinalPartsService>());
        Assert.IsType<FinalGlassService>(container.Resolve<IFinalGlassService>());
        Assert.IsType<MarkupCalculator>(container.Resolve<IMarkupCalculator>());
        Assert.IsType<JobReportBuilder>(container.Resolve<IJobReportBuilder>());
        // The report and export services draw elevation pictures through GDI+, which this machine lacks:
        // their registrations are checked, not built.
        Assert.True(((IContainerRegistry)container).IsRegistered<FendeVio.UI.Main.Reports.IReportService>());
        Assert.True(((IContainerRegistry)container).IsRegistered<FendeVio.UI.Main.Services.IExportService>());
        Assert.True(((IContainerRegistry)container).IsRegistered<FendeVio.UI.Main.Services.IElevationImageCacheService>());
        Assert.IsType<JobProcessingScheduler>(container.Resolve<IJobProcessingScheduler>());
        Assert.IsType<LaborRulesetOptionService>(container.Resolve<ILaborRulesetOptionService>());
        Assert.IsType<StoredResourceFileCache>(container.Resolve<IStoredResourceFileCache>());
        // Two resolves giving the same object shows the app service is registered as a singleton,
        // which the jobs rely on to share its state.
        Assert.Same(container.Resolve<IAppService>(), container.Resolve<IAppService>());
    }
}
