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
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Caching.Memory;
using Mindscape.Raygun4Net;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;

namespace Estimating.Tests.App;

/// <summary>
/// The program's composition on the DryIoc stand-in: what App.RegisterTypes registers through
/// AppServices.Register, with what Prism registers first (the event aggregator), what RegisterTypes adds
/// beside it (the Raygun client; the local cache as RegisterLocalCacheServices does, over a temporary
/// file) and what sign-in adds at run time (the API client). App itself is a WPF Application and does
/// not load without WPF, so its RegisterTypes is not called here.
/// </summary>
public class CompositionTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "composition-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { }
    }

    [Fact]
    public void Registered_services_the_jobs_use_resolve()
    {
        var container = new DryIocContainerExtension();
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        container.RegisterInstance(new RaygunClient("test"));
        AppServices.Register(container);

        var options = new LocalCacheOptions { DatabasePath = Path.Combine(_folder, "LocalCache.db") };
        var factory = new PooledDbContextFactory<LocalCacheDbContext>(
            new DbContextOptionsBuilder<LocalCacheDbContext>().UseSqlite($"Data Source={options.DatabasePath};Pooling=False").Options);
        LocalCacheInitializer.EnsureReady(factory, options);
        container.RegisterInstance(options);
        container.RegisterInstance<IDbContextFactory<LocalCacheDbContext>>(factory);
        container.RegisterSingleton<CacheEvictionService>();
        container.RegisterSingleton<IAuditLogCache, AuditLogCache>();
        container.RegisterSingleton<ILocalBlobCache, EfLocalBlobCache>();
        container.RegisterSingleton<IStoredResourceFileCache, StoredResourceFileCache>();
        container.RegisterSingleton<IThumbnailRequestCoordinator, ThumbnailRequestCoordinator>();

        var api = new ApiClient("http://127.0.0.1:9", new HttpClient(), container.Resolve<IMemoryCache>());
        container.RegisterInstance<IApiClient>(api);
        container.RegisterInstance(api);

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
        Assert.Same(container.Resolve<IAppService>(), container.Resolve<IAppService>());
    }
}
