/*
 * Binds every service interface the program resolves to one implementation in a Prism container
 * registry. Nearly all bindings are singletons, so every view model and service that asks for an
 * interface shares one instance, built the first time it is resolved. The window manager is the
 * one transient binding, and the memory cache is the one object built here rather than by the
 * container. Because the singletons are created on first resolution, the order of the calls below
 * does not set the order in which services are constructed; each constructor's own parameters do.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using FendeVio.App.Logging;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Processing;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.Markup;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Prism.Ioc;

namespace FendeVio.App
{
    /// <summary>
    /// The program's services (no windows or views), as App.RegisterTypes registers them. Kept apart from
    /// App (a WPF Application) so the composition loads without WPF.
    /// </summary>
    public static class AppServices
    {
        /// <summary>
        /// Only records type mappings in the registry it is given and returns nothing. No service
        /// constructor runs during the call, except for the memory cache created below.
        /// </summary>
        public static void Register(IContainerRegistry containerRegistry)
        {
            // Logging, caching, dialogs and files
            containerRegistry.RegisterSingleton<ILoggerFactory, Log4NetLoggerFactory>();
            // An open-generic binding: a request for ILogger<T> for any T is served by Logger<T>,
            // which takes the ILoggerFactory singleton above. Every category's logger therefore
            // writes through the Log4Net factory, and singleton here means one logger per closed
            // type T.
            containerRegistry.RegisterSingleton(typeof(ILogger<>), typeof(Logger<>));
            // The cache is constructed now and registered as an instance, so every consumer shares
            // this one object. With MemoryCacheOptions left at their defaults it has no size
            // limit.
            containerRegistry.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions()));
            containerRegistry.RegisterSingleton<IMessageDialog, MessageDialog>();
            containerRegistry.RegisterSingleton<IFileService, FileService>();

            // Errors and diagnostics
            containerRegistry.RegisterSingleton<IErrorLogger, ErrorLogger>();
            containerRegistry.RegisterSingleton<IErrorListService, ErrorListService>();
            containerRegistry.RegisterSingleton<IErrorContext, ErrorContext>();

            // Settings and windows
            containerRegistry.RegisterSingleton<ILocalUserSettingsService, LocalUserSettingsService>();
            containerRegistry.RegisterSingleton<IUserSettingsService, UserSettingsService>();
            containerRegistry.RegisterSingleton<IFormSettingsService, FormSettingsService>();
            containerRegistry.RegisterSingleton<IWindowNavigationService, WindowNavigationService>();
            // A view model that takes its window manager in its constructor (the vendor manager) gets one
            // over the window navigation service.
            containerRegistry.Register<IWindowManager, WindowManager>();
            containerRegistry.RegisterSingleton<IGridSortService, GridSortService>();

            // The open job, its session and its processing
            containerRegistry.RegisterSingleton<IAppService, AppService>();
            containerRegistry.RegisterSingleton<IAppUpdateCheckService, AppUpdateCheckService>();
            containerRegistry.RegisterSingleton<INavigationTelemetryTracker, NavigationTelemetryTracker>();
            containerRegistry.RegisterSingleton<IDataCacheClient, DataCacheClient>();
            containerRegistry.RegisterSingleton<IEditorPermissionContext, EditorPermissionContext>();
            containerRegistry.RegisterSingleton<IUserPermissionsService, UserPermissionsService>();
            containerRegistry.RegisterSingleton<IRemoteJobSyncService, RemoteJobSyncService>();
            containerRegistry.RegisterSingleton<IJobOperationsService, JobOperationsService>();
            containerRegistry.RegisterSingleton<IJobUpdateService, JobUpdateService>();
            containerRegistry.RegisterSingleton<IEditorJobGate, EditorJobGate>();
            containerRegistry.RegisterSingleton<IJobReportSaveGate, JobReportSaveGate>();
            containerRegistry.RegisterSingleton<ILaborRulesetOptionService, LaborRulesetOptionService>();
            containerRegistry.RegisterSingleton<IAssemblyDetailCompiler, AssemblyDetailCompiler>();
            containerRegistry.RegisterSingleton<IJobProcessingScheduler, JobProcessingScheduler>();
            // Scheduler, pipeline and engine are all singletons, so every consumer that schedules
            // or runs job processing works with the same three instances.
            containerRegistry.RegisterSingleton<IJobProcessingPipeline, JobProcessingPipeline>();
            containerRegistry.RegisterSingleton<IJobProcessingEngine, JobProcessingEngine>();
            containerRegistry.RegisterSingleton<ICutListGenerator, CutListGenerator>();
            containerRegistry.RegisterSingleton<IOptimizerService, OptimizerService>();
            // Written with its full namespace, so this binding names that exact implementation
            // type whatever the using list brings in.
            containerRegistry.RegisterSingleton<ITeamWbpSettingsService, FendeVio.Modules.Main.Services.TeamWbpSettingsService>();
            containerRegistry.RegisterSingleton<ILocalPublicApiService, LocalPublicApiServiceImpl>();
            containerRegistry.RegisterSingleton<FendeVio.Core.Extensions.IAppInstallInfo, AppInstallInfo>();

            // Reports, exports and images
            containerRegistry.RegisterSingleton<IReportReadinessService, ReportReadinessService>();
            containerRegistry.RegisterSingleton<IReportService, ReportService>();
            containerRegistry.RegisterSingleton<IFinalPartsService, FinalPartsService>();
            containerRegistry.RegisterSingleton<IFinalGlassService, FinalGlassService>();
            containerRegistry.RegisterSingleton<IMarkupCalculator, MarkupCalculator>();
            // The report data source is bound to the runtime data source type in
            // FendeVioReportingDemo, so any component that resolves IFendeVioReportDataSource gets
            // that one shared instance.
            containerRegistry.RegisterSingleton<IFendeVioReportDataSource, FendeVioReportingDemo.FendeVioRuntimeDataSource>();
            containerRegistry.RegisterSingleton<IExportService, ExportService>();
            containerRegistry.RegisterSingleton<IElevationImageService, ElevationImageService>();
            containerRegistry.RegisterSingleton<IElevationImageCacheService, ElevationImageCacheService>();
            containerRegistry.RegisterSingleton<IGlassProductImageService, GlassProductImageService>();
            containerRegistry.RegisterSingleton<IJobReportBuilder, JobReportBuilder>();
            // Both the interface and the implementation are named with their full namespaces, so
            // the binding does not depend on the using list above.
            containerRegistry.RegisterSingleton<FendeVio.Modules.Main.UI.Markup.IMarkupInputBuilder, FendeVio.Modules.Main.UI.Markup.MarkupSnapshotService>();
            containerRegistry.RegisterSingleton<IFontService, FontService>();
        }
    }
}
