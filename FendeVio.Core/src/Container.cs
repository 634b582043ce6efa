/*
 * Builds one process-wide Ninject kernel and hands it to COM and managed callers through Get and
 * Create methods. The first call to Instance or Initialize runs _initialize. It sets up a
 * synchronization context and registers bindings for services, view models, mappers and
 * validators. It also registers dialogs on the navigation service and merges the shared WPF
 * resource dictionary into the running Application. The Set*Connection methods replace
 * connection-provider bindings at runtime and pass the new connections to a shared keep-alive
 * service, which Shutdown stops. Getters that go through Instance build the kernel on first use,
 * while those that read the kernel field need it built already.
 */
using ADODB;
using AutoMapper;
using ValvoTec.FendeVio.Licensing;
using ValvoTec.FendeVio.Licensing.Interop;
using ValvoTec.FendeVio.Licensing.Services;
using ValvoTec.FendeVio.Licensing.Storage.Sqlite;
using ValvoTec.FendeVio.Licensing.Web;
using log4net;
using Ninject;
using Ninject.Activation;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using FendeVio.App.Services.ShopDrawings;
using FendeVio.Controls;
using FendeVio.Controls.CatalogFinishes;
using FendeVio.Controls.CopyToCatalogService;
using FendeVio.Controls.CutList;
using FendeVio.Controls.Doors;
using FendeVio.Controls.DoorFrames;
using FendeVio.Controls.Elevations;
using FendeVio.Controls.Errors;
using FendeVio.Controls.FinalParts;
using FendeVio.Controls.FramingSystems;
using FendeVio.Controls.Components;
using FendeVio.Controls.Hardware;
using FendeVio.Controls.Jobs;
using FendeVio.Controls.Messages;
using FendeVio.Controls.Parts;
using FendeVio.Controls.Print;
using FendeVio.Controls.Services;
using FendeVio.Controls.Settings;
using FendeVio.Controls.Vendors;
using FendeVio.Core.Legacy;
using FendeVio.Core.Services;
using FendeVio.UI.Forms;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Data.Services.MSAccess.Migration;
using FendeVio.Data.Validation;
using FendeVio.Entities;
using FendeVio.Entities.Cloning;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.API;
using FendeVio.Services.Data;
using FendeVio.Services.Data.Validation;
using FendeVio.Services.Drawing;
using FendeVio.Services.Exports;
using FendeVio.Services.Exports.CutLists;
using FendeVio.Services.IO;
using FendeVio.Services.Mappers;
using FendeVio.Services.Migration;
using FendeVio.Services.Processing;
using FendeVio.Services.Reports.ElevationGlass;
using FendeVio.Services.Reports.ElevationPartList;
using FendeVio.Services.Reports.FinalGlass;
using FendeVio.Services.Reports.FinalParts;
using FendeVio.Services.Reports.JobPartList;
using FendeVio.Services.Reports.LinealReport;
using FendeVio.Services.Reports.MetalRecap;
using FendeVio.Services.Settings;
using FendeVio.UI;
using FendeVio.UI.Controls;
using FendeVio.UIFramework.Dialogs;
using FendeVio.ViewModels;

namespace FendeVio.Core
{
    /// <summary>
    /// Central class that instantiates / injects all services and dependencies
    /// </summary>
    [ComVisible(true)]
    [Guid("2ADE4373-5D95-4EBD-AAED-86D43422023C")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Container : IContainer, IConnectionManager
    {
        /// <summary>
        /// Static, so every Container object a COM client creates shares this one kernel; it stays
        /// null until _initialize assigns it.
        /// </summary>
        private static IKernel kernel;
        /// <summary>
        /// Assigned at the start of _initialize, and used there for the dispatcher debug message.
        /// </summary>
        private static ILog logger;
        /// <summary>
        /// Holds whichever context _initialize found or created for the thread that first built the
        /// kernel.
        /// </summary>
        private static SynchronizationContext _synchronizationContext;

        /// <summary>
        /// Public access to the <see cref="IKernel"/> instance
        /// </summary>
        public static IKernel Instance
        {
            // Every getter that goes through Instance passes here, so whichever getter runs first
            // triggers the whole binding setup.
            get
            {
                // Unlocked check; after the first complete build this is just a field read.
                if (kernel == null)
                {
                    // Runs the full registration, including the dialog registrations and the
                    // resource merge, before returning the kernel.
                    _initialize();
                }

                // Returns the same kernel object on every call once it has been built.
                return kernel;
            }
        }

        /// <summary>
        /// Builds the kernel once per process. The kernel null check is the only guard, so two
        /// threads calling this at the same time could each build a kernel; keep first use on one
        /// thread.
        /// </summary>
        private static void _initialize()
        {
            // Lets Initialize be called after Instance, or more than once, without rebuilding or
            // rebinding anything.
            if (kernel != null)
                return;

            // Named logger for the container itself; injected loggers elsewhere get per-class
            // names from the ILog binding further down.
            logger = LogManager.GetLogger("Container");
            // Binds a dispatcher context for the current thread when none is set, for example when
            // a COM host calls in. Work posted through this context then runs on the thread that
            // made the first call, so that thread has to pump messages.
            if (SynchronizationContext.Current == null)
            {
                // Logs both the operating-system thread id and the managed thread id, so the
                // thread that became the dispatcher thread can be matched in logs.
                logger.Debug($"Getting dispatcher for thread {AppDomain.GetCurrentThreadId()} ({Thread.CurrentThread.ManagedThreadId})");
                // Dispatcher.CurrentDispatcher creates a dispatcher for the calling thread if it
                // has none, so this thread becomes the UI thread for anything that uses this
                // context.
                _synchronizationContext = new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher);
                // SetSynchronizationContext affects only the calling thread; other threads keep
                // whatever context they had.
                SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            }
            else
            {
                // When a WPF application already runs on this thread, its existing context is kept
                // rather than replaced.
                _synchronizationContext = SynchronizationContext.Current;
            }
            
            // StandardKernel can also build unbound concrete classes by self-binding, which the
            // many Get<ConcreteType>() calls below rely on.
            kernel = new StandardKernel();

            // Bindings without a scope use Ninject's transient default, so each resolve builds a
            // new instance.
            kernel.Bind<IFileService>().To<FileService>();
            // Transient, like the file service above.
            kernel.Bind<IRegistryService>().To<RegistryService>();
            // Transient; a new ApiService is built for each resolve.
            kernel.Bind<IApiService>().To<ApiService>();

            // The license service is resolved once here and bound as a constant under both the COM
            // interface and the managed interface. Both callers then share one instance and one
            // license state, and the casts in GetLicenseService and GetLicenseManager stay valid.
            var licenseService = kernel.Get<LicenseService>();
            // ToConstant returns this exact object on every request for IComLicenseService,
            // without building a new one.
            kernel.Bind<IComLicenseService>().ToConstant(licenseService);
            // Same object as the COM binding above, so license state seen through either interface
            // is identical.
            kernel.Bind<ILicenseService>().ToConstant(licenseService);

            // Resolved after the license service bindings so that any license interface it takes
            // in its constructor resolves to the shared instance.
            var licenseManager = kernel.Get<LicenseManager>();
            // Same shared-constant pattern as the license service: one LicenseManager for both
            // interfaces.
            kernel.Bind<IComLicenseManager>().ToConstant(licenseManager);
            // GetLicenseManager casts this constant back to LicenseManager.
            kernel.Bind<ILicenseManager>().ToConstant(licenseManager);

            // Services
            kernel.Bind<ICutListGenerator>().To<CutListGenerator>();

            // Services
            kernel.Bind<IJobManagerService>().To<JobManagerService>();

            // Entity services
            kernel.Bind<IUserService>().To<UserService>();
            // The entity and report services from here down are transient, so holders of one
            // instance do not share in-memory state with holders of another.
            kernel.Bind<IUserSettingsStore>().To<UserSettingsStore>();
            // Transient; each consumer gets its own UserSettingsService.
            kernel.Bind<IUserSettingsService>().To<UserSettingsService>();
            // Also returned as a concrete type by GetFramingSystemExportService, through
            // self-binding rather than this interface binding.
            kernel.Bind<IFramingSystemExportService>().To<FramingSystemExportService>();
            kernel.Bind<IVendorSettingsService>().To<VendorSettingsService>();
            // GetFramingSystemService resolves the concrete class, so it also gets a fresh
            // instance each call.
            kernel.Bind<IFramingSystemService>().To<FramingSystemService>();
            // Interface binding for direct consumers; requests for the abstract
            // ComponentPartService go through the conditional bindings further down instead.
            kernel.Bind<IFramingComponentPartService>().To<FramingComponentPartService>();
            // Interface binding; the abstract-type request from DoorFrameConfiguratorViewModel is
            // handled by the conditional binding below.
            kernel.Bind<IDoorFrameComponentPartService>().To<DoorFrameComponentPartService>();
            // Interface binding; DoorConfiguratorViewModel's abstract-type request is handled by
            // the conditional binding below.
            kernel.Bind<IDoorComponentPartService>().To<DoorComponentPartService>();
            // Transient; GetPartService resolves the concrete PartService directly.
            kernel.Bind<IPartService>().To<PartService>();
            kernel.Bind<IJobPartService>().To<JobPartService>();
            kernel.Bind<IFinishService>().To<FinishService>();
            kernel.Bind<IHardwareFinishService>().To<HardwareFinishService>();
            // Transient; a new ElevationService is built per resolve.
            kernel.Bind<IElevationService>().To<ElevationService>();
            // Transient, like the other entity services.
            kernel.Bind<IJobService>().To<JobService>();
            kernel.Bind<ICutListItemService>().To<CutListItemService>();
            kernel.Bind<IElevationPartsReportService>().To<ElevationPartsReportService>();
            kernel.Bind<IMiscJobPartService>().To<MiscJobPartService>();
            kernel.Bind<ICompanyService>().To<CompanyService>();
            kernel.Bind<IVendorService>().To<VendorService>();
            kernel.Bind<IJobLaborService>().To<JobLaborService>();
            kernel.Bind<IFrameLaborService>().To<FrameLaborService>();
            kernel.Bind<IGlazingLaborLineItemService>().To<GlazingLaborLineItemService>();
            kernel.Bind<ICoverPageService>().To<CoverPageService>();
            kernel.Bind<IJobExportService>().To<JobExportService>();
            kernel.Bind<IJobImportService>().To<JobImportService>();
            // Transient binding for the door service.
            kernel.Bind<IDoorService>().To<DoorService>();
            // Transient binding for the door frame service.
            kernel.Bind<IDoorFrameService>().To<DoorFrameService>();

            // Transient; each consumer receives its own MasterInfoService.
            kernel.Bind<IMasterInfoService>().To<MasterInfoService>();
            // GetElevationCommandService resolves the concrete class rather than this interface.
            kernel.Bind<IElevationCommandService>().To<ElevationCommandService>();
            // GetSelectedPanelService resolves the concrete class rather than this interface.
            kernel.Bind<ISelectedPanelService>().To<SelectedPanelService>();
            kernel.Bind<ILiteService>().To<LiteService>();
            kernel.Bind<ILaborFrameTypeService>().To<LaborFrameTypeService>();
            kernel.Bind<ILaborFrameTypeGlazingTimeService>().To<LaborFrameTypeGlazingTimeService>();
            // GetElevationCreationService resolves this interface and casts to
            // ElevationFramingSystemService, so the getter depends on this exact target type.
            kernel.Bind<IElevationFramingSystemService>().To<ElevationFramingSystemService>();
            kernel.Bind<ILinealReportService>().To<LinealReportService>();
            kernel.Bind<IMetalRecapReportService>().To<MetalRecapReportService>();
            // Both GetOptimizationService and CreateOptimizationService resolve this interface,
            // each getting a new instance.
            kernel.Bind<IOptimizationService>().To<OptimizationService>();
            kernel.Bind<IStockListItemService>().To<StockListItemService>();
            kernel.Bind<IMiscPartListGenerator>().To<MiscPartListGenerator>();
            kernel.Bind<IJobPartsReportService>().To<JobPartsReportService>();
            kernel.Bind<IFinalGlassReportService>().To<FinalGlassReportService>();
            kernel.Bind<IFinalPartsReportService>().To<FinalPartsReportService>();
            kernel.Bind<IMigrationService>().To<MigrationService>();
            kernel.Bind<IFramingSystemCopyService>().To<FramingSystemCopyService>();
            kernel.Bind<IGlassTypeService>().To<GlassTypeService>();
            kernel.Bind<IElevationDrawingService>().To<ElevationDrawingService>();
            kernel.Bind<IHardwarePartService>().To<HardwarePartService>();
            kernel.Bind<IPartTypeService>().To<PartTypeService>();
            kernel.Bind<IFinalPartsService>().To<FinalPartsService>();
            kernel.Bind<IJobRepairService>().To<JobRepairService>();
            kernel.Bind<IElevationCopyService>().To<ElevationCopyService>();
            // The implementation name differs from the interface name; callers of
            // IVendorTransactionService receive AdodbVendorTransactionService.
            kernel.Bind<IVendorTransactionService>().To<AdodbVendorTransactionService>();
            kernel.Bind<IUserDefaultsService>().To<UserDefaultsService>();
            // GetJobUpdater casts the resolved interface back to JobUpdater.
            kernel.Bind<IJobUpdater>().To<JobUpdater>();
            kernel.Bind<IContactService>().To<ContactService>();
            // Transient; GetHardwareSupplierService casts the result to HardwareSupplierService.
            kernel.Bind<IHardwareSupplierService>().To<HardwareSupplierService>();
            // View Model
            kernel.Bind<IFramingSystemConfiguratorViewModel>().To<FramingSystemConfiguratorViewModel>();
            // GetElevationLoaderService casts to ElevationLoaderService, so this target must stay
            // that class.
            kernel.Bind<IElevationLoaderService>().To<ElevationLoaderService>();
            // Transient binding for the elevation loader.
            kernel.Bind<IElevationLoader>().To<ElevationLoader>();
            // GetJobLoaderService casts the result to JobLoaderService.
            kernel.Bind<IJobLoaderService>().To<JobLoaderService>();

            // GetCopyJobToVendorService casts the resolved interface to CopyJobToVendorService.
            kernel.Bind<ICopyJobToVendorService>().To<CopyJobToVendorService>();

            // Singletons
            kernel.Bind<IAppService>().ToConstant(new AppService());
            // One ElevationCommandHelpers object is created here and handed to every consumer and
            // to GetElevationCommandHelpers.
            kernel.Bind<IElevationCommandHelpers>().ToConstant(new ElevationCommandHelpers());
            // Bound transient, unlike the two constants above; CreateFormSettingsService resolves
            // the concrete class and so also gets a new instance per call.
            kernel.Bind<IFormSettingService>().To<FormSettingsService>();

            // Transient binding for catalog downloads.
            kernel.Bind<ICatalogDownloadService>().To<CatalogDownloadService>();
            // GetCatalogService resolves the concrete CatalogService, not this interface.
            kernel.Bind<ICatalogService>().To<CatalogService>();
            // Transient binding for shop drawings.
            kernel.Bind<IShopDrawingService>().To<ShopDrawingService>();

            // GetPartCopyService casts the resolved interface to PartCopyService.
            kernel.Bind<IPartCopyService>().To<PartCopyService>();
            // GetCompactingService casts the resolved interface to CompactingService.
            kernel.Bind<ICompactingService>().To<CompactingService>();
            // GetOpenFileDialogService casts the resolved interface to OpenFileDialogService.
            kernel.Bind<IOpenFileDialogService>().To<OpenFileDialogService>();
            // GetStartupService casts the resolved interface to StartupService.
            kernel.Bind<IStartupService>().To<StartupService>();
            // NOTE: There are other singletons bound near the bottom that cannot be set here


            /* SETTINGS */
            kernel.Bind<IRecentJobsStore>().To<RecentJobsStore>();

            /* NAVIGATION */
            kernel.Bind<NavigationWrapper>().To<NavigationWrapper>();

            /* DIALOGS */
            kernel.Bind<IDialogLayoutStore>().To<DialogLayoutStore>();

            // GetCatalogUpdateService casts the resolved interface to CatalogUpdateService.
            kernel.Bind<ICatalogUpdateService>().To<CatalogUpdateService>();
            // Transient binding for job part synchronization.
            kernel.Bind<IJobPartSyncService>().To<JobPartSyncService>();
            // Transient; every request for IMessageDialog builds a new MessageDialog.
            kernel.Bind<IMessageDialog>().To<MessageDialog>();
            // GetLicenseAgreementService casts this interface back to LicenseAgreementService.
            kernel.Bind<ILicenseAgreementService>().To<LicenseAgreementService>();

            // Singleton scope is needed because dialogs are registered on the instance resolved
            // below. A transient binding would give later callers a service with no registered
            // dialogs.
            kernel.Bind<IFormNavigationService>().To<FormNavigationService>().InSingletonScope();

            // Created once and shared so the Set*Connection methods and Shutdown all start and
            // stop the same keep-alive service.
            kernel.Bind<ConnectionKeepAliveService>().ToConstant(new ConnectionKeepAliveService());
            // The lambda runs on every resolve and reads AppService.HardwareConnection at that
            // moment, so a value set later is picked up; it stays in place until
            // SetHardwareConnection unbinds it.
            kernel.Bind<IHardwareConnectionProvider>().ToMethod(p =>
            {
                // Uses the static kernel, and the IAppService constant, so every resolve reads the
                // same AppService object.
                return new HardwareConnectionProvider(kernel.Get<IAppService>().HardwareConnection);
            });

            // Names each injected logger after the type that declares the injected member, so log
            // lines show which class wrote them. Only works for constructor or property injection,
            // where Request.Target is set.
            kernel.Bind<ILog>().ToMethod(context => LogManager.GetLogger(context.Request.Target.Member.ReflectedType));

            // CreateNortetro resolves this interface and casts it back to the class.
            kernel.Bind<INortetroService>().To<Nortetro>();

            // Three bindings of the same abstract service. The ancestor condition picks the
            // implementation from the configurator view model that is being built. If a request
            // matches none of these, resolution fails. If it matches more than one, Ninject
            // reports it as ambiguous.
            kernel.Bind<ComponentPartService>().To<FramingComponentPartService>().WhenAnyAncestorMatches(ctx =>
            ctx.Request.Service == typeof(FramingSystemConfiguratorViewModel));

            // Matches when the door configurator view model is an ancestor of the request.
            kernel.Bind<ComponentPartService>().To<DoorComponentPartService>().WhenAnyAncestorMatches(ctx =>
            ctx.Request.Service == typeof(DoorConfiguratorViewModel));

            // Matches when the door frame configurator view model is an ancestor of the request.
            kernel.Bind<ComponentPartService>().To<DoorFrameComponentPartService>().WhenAnyAncestorMatches(ctx =>
            ctx.Request.Service == typeof(DoorFrameConfiguratorViewModel));

            // Explicit self-binding, transient; CreateUpdater resolves it.
            kernel.Bind<Updater>().ToSelf();
            // Explicit self-binding, transient, for the hardware database updater.
            kernel.Bind<HardwareDbUpdater>().ToSelf();

            // Explicit self-binding, transient.
            kernel.Bind<MasterLocatorService>().ToSelf();
            // Explicit self-binding, transient.
            kernel.Bind<MasterOpenerService>().ToSelf();
            // GetMachineToolCampExporter resolves this self-binding through the kernel field.
            kernel.Bind<MachineToolCampExporter>().ToSelf();
            // CreateCatalogOpenerService casts this interface to CatalogOpenerService.
            kernel.Bind<ICatalogOpenerService>().To<CatalogOpenerService>();

            // Singleton scope lets a running update keep its state across every resolve, including
            // GetUpdateService.
            kernel.Bind<IUpdateService>().To<UpdateService>().InSingletonScope();
            // Transient binding for drawing settings.
            kernel.Bind<IDrawingSettingsService>().To<DrawingSettingsService>();

            // GetJobCopyService resolves the concrete JobCopyService rather than this interface.
            kernel.Bind<IJobCopyService>().To<JobCopyService>();
            // GetJobLockService resolves the concrete JobLockService rather than this interface.
            kernel.Bind<IJobLockService>().To<JobLockService>();

            // GetElevationFramingSystemSwapAction resolves the concrete class, so it does not go
            // through this binding.
            kernel.Bind<IElevationFramingSystemSwapAction>().To<ElevationFramingSystemSwapAction>();

            // Needs singleton scope: publishers and subscribers only meet if they share one
            // aggregator.
            kernel.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();

            // GetElevationDoorFrameService resolves the concrete class, not this interface.
            kernel.Bind<IElevationDoorFrameService>().To<ElevationDoorFrameService>();
            // GetElevationDoorService resolves this interface and casts the result.
            kernel.Bind<IElevationDoorService>().To<ElevationDoorService>();
            // Transient binding for door exports.
            kernel.Bind<IDoorExportService>().To<DoorExportService>();
            // Transient binding for door copying.
            kernel.Bind<IDoorCopyService>().To<DoorCopyService>();
            // Transient binding for door frame exports.
            kernel.Bind<IDoorFrameExportService>().To<DoorFrameExportService>();
            // Transient binding for door frame copying.
            kernel.Bind<IDoorFrameCopyService>().To<DoorFrameCopyService>();

            // MigrationLogger takes the logger's name: the class it is injected into, as its other users name it.
            kernel.Bind<Data.Services.MSAccess.ILogger>().ToMethod(context => new MigrationLogger(context.Request.Target.Member.ReflectedType.Name));

            /* Dialog Navigation */
            var navigationService = kernel.Get<IFormNavigationService>();
            // Resolved from the singleton binding above, so this registration and every dialog
            // below are kept on the instance all later callers receive.
            navigationService.RegisterForm<DialogWindow>();
            // Each RegisterDialog call pairs a view type with its view model type on the shared
            // navigation service.
            navigationService.RegisterDialog<HardwareDetails, HardwareDetailsViewModel>();
            navigationService.RegisterDialog<HardwareFinishesView, HardwareFinishesViewModel>();
            navigationService.RegisterDialog<FinishesView, FinishesViewModel>();
            navigationService.RegisterDialog<FinalPartDetailsView, FinalPartDetailsViewModel>();
            navigationService.RegisterDialog<PartsBulkEditView, PartsBulkEditViewModel>();
            navigationService.RegisterDialog<PartDetailsView, PartDetailsViewModel>();
            navigationService.RegisterDialog<PartTypesView, PartTypesViewModel>();
            navigationService.RegisterDialog<PartsListView, PartsListViewModel>();
            navigationService.RegisterDialog<UpdaterView, UpdaterViewModel>();
            navigationService.RegisterDialog<RunningTaskMessage, RunningTaskMessageViewModel>();
            navigationService.RegisterDialog<ChangeMultipliersView, ChangeMultipliersViewModel>();
            navigationService.RegisterDialog<HardwareBulkEditView, HardwareBulkEditViewModel>();
            navigationService.RegisterDialog<ErrorMessageView, ErrorMessageViewModel>();
            navigationService.RegisterDialog<JobsView, JobsViewModel>();
            navigationService.RegisterDialog<NewJobView, NewJobViewModel>();
            // VendorDownloaderViewModel also backs DownloaderWindow, which calls OnDialogOpening
            // when loaded, closes on RequestClose and refuses to close while CanCloseDialog is
            // false.
            navigationService.RegisterDialog<VendorDownloaderView, VendorDownloaderViewModel>();
            navigationService.RegisterDialog<JobFinishView, JobFinishViewModel>();
            navigationService.RegisterDialog<PrintOptionsView, PrintOptionsViewModel>();
            // DoorConfiguratorViewModel is the type the conditional ComponentPartService binding
            // for DoorComponentPartService checks for.
            navigationService.RegisterDialog<DoorConfiguratorView, DoorConfiguratorViewModel>();
            navigationService.RegisterDialog<CadViewer, CadViewerViewModel>();
            // The view model paired here is the type the first conditional ComponentPartService
            // binding checks for.
            navigationService.RegisterDialog<FramingSystemView, FramingSystemConfiguratorViewModel>();
            navigationService.RegisterDialog<ElevationCutListView, ElevationCutListViewModel>();
            navigationService.RegisterDialog<NewElevationView, NewElevationViewModel>();
            navigationService.RegisterDialog<EulaView, EulaViewModel>();
            // Fully qualified because the licensing view and view model live in their own
            // namespace.
            navigationService.RegisterDialog<ValvoTec.FendeVio.Licensing.LicenseManagerView, ValvoTec.FendeVio.Licensing.LicenseManagerViewModel>();
            navigationService.RegisterDialog<UpdateCatalogPartsView, UpdateCatalogPartsViewModel>();
            navigationService.RegisterDialog<VendorListView, VendorListViewModel>();
            navigationService.RegisterDialog<CopyJobToVendorView, CopyJobToVendorViewModel>();
            navigationService.RegisterDialog<CopyToPhaseView, CopyToPhaseViewModel>();
            navigationService.RegisterDialog<RestoreBackupView, RestoreBackupViewModel>();
            navigationService.RegisterDialog<SelectElevationsView, SelectElevationsViewModel>();
            navigationService.RegisterDialog<FramingSystemsView, FramingSystemsViewModel>();
            navigationService.RegisterDialog<SuppliersView, SuppliersViewModel>();
            navigationService.RegisterDialog<HardwareListView, HardwareListViewModel>();
            navigationService.RegisterDialog<VendorSettingsView, VendorSettingsViewModel>();
            navigationService.RegisterDialog<ElevationsView, ElevationsViewModel>();
            // DoorFrameConfiguratorViewModel is the type the conditional binding for
            // DoorFrameComponentPartService checks for.
            navigationService.RegisterDialog<DoorFrameConfiguratorView, DoorFrameConfiguratorViewModel>();
            navigationService.RegisterDialog<DoorFramesView, DoorFramesViewModel>();
            navigationService.RegisterDialog<DoorsView, DoorsViewModel>();

            // Mapper bindings are added before the validation provider and the resource load.
            // Anything resolved after this point can take IJobMapper, IElevationMapper or IMapper.
            InitializeMapperBindings();

            /* Validation */

            Func<Type, IValidator> validatorResolver = type =>
            {
                // The generic type is closed at call time: for User this requests Validator<User>,
                // which the binding below maps to UserValidator.
                var o = kernel.Get(typeof(Validator<>).MakeGenericType(type));
                // The cast throws InvalidCastException if the resolved object does not implement
                // IValidator.
                return (IValidator)o;
            };
            // The resolver closes over the static kernel and runs only when validation asks, so
            // the UserValidator binding added after this line still applies.
            kernel.Bind<IValidationProvider>().ToConstant(new ValidationProvider(validatorResolver));
            
            // Validators //

            kernel.Bind<Validator<User>>().To<UserValidator>();

            // Multi-tenant (DI singleton abuse)
            kernel.Bind<IConnectionManager>().To<Container>();

            /* Register embedded resource WPF assets */
            ResourceDictionary globalResourceDictionary =
                (ResourceDictionary)Application.LoadComponent(
                    new Uri("/FendeVio.Controls;component/Resources/Global.xaml", UriKind.Relative));
            // Application.Current must be set on this path; the kernel field is already assigned
            // at this point, so a throw here is not retried by later Instance calls.
            Application.Current.Resources.MergedDictionaries.Add(globalResourceDictionary);
        }

        /// <summary>
        /// The full and no-navigation mappers are each built once and shared by every JobMapper and
        /// ElevationMapper. Building a MapperConfiguration validates and compiles the profile, so
        /// doing it per resolve would be costly.
        /// </summary>
        private static void InitializeMapperBindings()
        {
            // Profile with navigation properties; shared by every JobMapper and ElevationMapper
            // built below.
            var fullMapper = new MapperConfiguration(cfg => { cfg.AddProfile<FullMappingsProfile>(); }).CreateMapper();
            // Profile without navigation properties; passed as the second argument to both mapper
            // wrappers.
            var simpleMapper = new MapperConfiguration(cfg => { cfg.AddProfile<NoNavigationPropertiesProfile>(); }).CreateMapper();

            // A new JobMapper is created on every resolve, but each one wraps the same two shared
            // mappers.
            kernel.Bind<IJobMapper>()
                 .ToMethod(ctx => new JobMapper(fullMapper, simpleMapper));

            // Same shape as the job mapper binding: a new ElevationMapper per resolve around the
            // two shared mappers.
            kernel.Bind<IElevationMapper>()
                .ToMethod(ctx => new ElevationMapper(fullMapper, simpleMapper));

            // The controls profile gets its own mapper, separate from the entity mappers above.
            // Code asking for plain IMapper only receives the ControlsMappingProfile maps.
            var mapper = new MapperConfiguration(cfg => { cfg.AddProfile<ControlsMappingProfile>(); }).CreateMapper();
            // Constant, so every IMapper consumer shares the one controls mapper.
            kernel.Bind<IMapper>().ToConstant(mapper);
        }

        /// <summary>
        /// COM entry point for building the kernel up front; calling it again has no effect once
        /// the kernel exists.
        /// </summary>
        [ComVisible(true)]
        public void Initialize()
        {
            // Goes straight to _initialize, so the null guard inside it is what makes repeated
            // calls safe.
            _initialize();
        }

        /// <summary>
        /// Uses the kernel field directly, so it throws NullReferenceException if called before
        /// initialization.
        /// </summary>
        public void Shutdown()
        {
            // Resolves the constant keep-alive service, the same object the Set*Connection methods
            // started.
            var service = kernel.Get<ConnectionKeepAliveService>();
            // Stops the keep-alive service only; the kernel and its bindings remain usable
            // afterwards.
            service.Stop();
        }

        /// <summary>
        /// Replaces the existing <see cref="IMasterConnectionProvider"/> via <see cref="Container.Instance"/>
        /// </summary>
        public void SetMasterConnection(Connection connection)
        {
            // Since the master connection may not have been created yet (e.g. a new Access file),
            // we expose the ability to (unbind and) rebind to accomodate the creation of the connection.
            Instance.Unbind<IMasterConnectionProvider>();
            // A fresh provider wraps the given connection, and ToConstant makes every later
            // resolve return it; objects built earlier keep the provider they already received.
            Instance.Bind<IMasterConnectionProvider>().ToConstant(new MasterConnectionProvider(connection));

            // The keep-alive service is told about the new master connection and started on every
            // call, so it should tolerate Start being called while already running.
            var keepAliveService = kernel.Get<ConnectionKeepAliveService>();
            // Set before Start so the keep-alive service works with the new connection.
            keepAliveService.MasterConnection = connection;
            // Runs after the rebinding, so the keep-alive service starts only once the new
            // provider is in place.
            keepAliveService.Start();
        }

        /// <summary>
        /// Simple overload for supplying a path rather than the entire connection string
        /// <para>Note: yes we're trusting this to be an Access file</para>
        /// </summary>
        /// <param name="dbFilePath"></param>
        public void SetVendorConnection(string dbFilePath)
        {
            // The path is inserted verbatim between "Data Source=" and ";Persist Security
            // Info=False", using the Jet 4.0 OLE DB provider.
            var connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbFilePath + ";Persist Security Info=False";
            Connection connection = new Connection();
            // Opened with empty user and password; if Open throws, the rebinding below never runs
            // and the previous vendor provider stays bound.
            connection.Open(connectionString, "", "", (int)ConnectOptionEnum.adConnectUnspecified);
            // Hands the open connection to the overload below, which does the rebinding and the
            // keep-alive work.
            SetVendorConnection(connection);
        }

        public void SetVendorConnection(Connection connection)
        {
            // Since the vendor connection may not have been created yet (e.g. a new vendor), we expose the ability to 
            // (unbind and) rebind to accomodate the creation of the connection.
            Instance.Unbind<IVendorConnectionProvider>();
            // Replaces the provider for later resolves only; services already built keep the
            // provider they received.
            Instance.Bind<IVendorConnectionProvider>().ToConstant(new VendorConnectionProvider(connection));
            // The services that read the open catalog's file (final parts, lineal report) read it here.
            kernel.Get<IAppService>().CatalogConnection = connection;

            // The same constant keep-alive service used by SetMasterConnection, so both
            // connections are tracked by one service.
            var keepAliveService = kernel.Get<ConnectionKeepAliveService>();
            // Set before Start so the keep-alive service works with the new vendor connection.
            keepAliveService.VendorConnection = connection;
            // Called on every vendor change, right after the master-connection path may have
            // started it too.
            keepAliveService.Start();
        }

        public void SetHardwareConnection(Connection connection)
        {
            // Hardware connection, however, should always exist
            Instance.Unbind<IHardwareConnectionProvider>();
            // Replaces the ToMethod binding from _initialize with a fixed provider; unlike the
            // other two connections, this one is not handed to the keep-alive service.
            Instance.Bind<IHardwareConnectionProvider>().ToConstant(new HardwareConnectionProvider(connection));
        }

        [ComVisible(true)]
        public LicenseAgreementService GetLicenseAgreementService()
        {
            // These casts assume the bindings above. Binding another implementation to any of
            // these interfaces makes the matching getter throw InvalidCastException.
            return (LicenseAgreementService)Instance.Get<ILicenseAgreementService>();
        }

        [ComVisible(true)]
        public UserService GetUserService()
        {
            // Resolves the concrete class instead of the interface, so each call gets a new
            // instance built by Ninject's self-binding, not the interface binding.
            return Instance.Get<UserService>();
        }

        [ComVisible(true)]
        public RecentJobsStore GetRecentJobsStore()
        {
            // No explicit binding for the concrete RecentJobsStore exists, so Ninject self-binds
            // it and builds a new store each call.
            return Instance.Get<RecentJobsStore>();
        }

        [ComVisible(true)]
        public FramingSystemExportService GetFramingSystemExportService()
        {
            return Instance.Get<FramingSystemExportService>();
        }

        [ComVisible(true)]
        public FramingSystemService GetFramingSystemService()
        {
            return Instance.Get<FramingSystemService>();
        }

        [ComVisible(true)]
        public PartService GetPartService()
        {
            return Instance.Get<PartService>();
        }

        [ComVisible(true)]
        public FramingComponentPartService GetFramingComponentPartService()
        {
            // Resolving the concrete class skips the ancestor-conditional ComponentPartService
            // bindings entirely.
            return Instance.Get<FramingComponentPartService>();
        }

        [ComVisible(true)]
        public ElevationService GetElevationService()
        {
            return Instance.Get<ElevationService>();
        }

        [ComVisible(true)]
        public JobService GetJobService()
        {
            return Instance.Get<JobService>();
        }

        [ComVisible(true)]
        public CutListItemService GetCutListItemService()
        {
            return Instance.Get<CutListItemService>();
        }

        [ComVisible(true)]
        public JobPartService GetJobPartService()
        {
            return Instance.Get<JobPartService>();
        }

        [ComVisible(true)]
        public ElevationPartsReportService GetElevationPartsReportService()
        {
            return Instance.Get<ElevationPartsReportService>();
        }

        [ComVisible(true)]
        public MiscJobPartService GetMiscJobPartService()
        {
            return Instance.Get<MiscJobPartService>();
        }

        [ComVisible(true)]
        public VendorSettingsService GetVendorSettingsService()
        {
            return Instance.Get<VendorSettingsService>();
        }

        [ComVisible(true)]
        public VendorService GetVendorService()
        {
            return Instance.Get<VendorService>();
        }

        [ComVisible(true)]
        public CompanyService GetCompanyService()
        {
            return Instance.Get<CompanyService>();
        }

        [ComVisible(true)]
        public FileService GetFileService()
        {
            // Concrete self-binding, so a new FileService per call rather than the IFileService
            // binding.
            return Instance.Get<FileService>();
        }

        [ComVisible(true)]
        public CoverPageService GetCoverPageService()
        {
            return Instance.Get<CoverPageService>();
        }

        [ComVisible(true)]
        public LiteService GetLiteService()
        {
            return Instance.Get<LiteService>();
        }

        [ComVisible(true)]
        public FrameLaborService GetFrameLaborService()
        {
            return Instance.Get<FrameLaborService>();
        }

        [ComVisible(true)]
        public JobLaborService GetJobLaborService()
        {
            return Instance.Get<JobLaborService>();
        }

        [ComVisible(true)]
        public JobExportService GetJobExportService()
        {
            return Instance.Get<JobExportService>();
        }

        [ComVisible(true)]
        public JobImportService GetJobImportService()
        {
            return Instance.Get<JobImportService>();
        }

        [ComVisible(true)]
        public GlazingLaborLineItemService GetGlazingLaborLineItemService()
        {
            return Instance.Get<GlazingLaborLineItemService>();
        }

        [ComVisible(true)]
        public DoorService GetDoorService()
        {
            return Instance.Get<DoorService>();
        }

        [ComVisible(true)]
        public Catalog CreateCatalog()
        {
            // Created directly, not through the kernel, so it gets no injected dependencies.
            return new Catalog();
        }

        [ComVisible(true)]
        public DoorComponentPartService GetDoorComponentPartService()
        {
            // Concrete self-binding, independent of the conditional ComponentPartService bindings.
            return Instance.Get<DoorComponentPartService>();
        }

        [ComVisible(true)]
        public DoorFrameService GetDoorFrameService()
        {
            return Instance.Get<DoorFrameService>();
        }

        [ComVisible(true)]
        public DoorFrameComponentPartService GetDoorFrameComponentPartService()
        {
            return Instance.Get<DoorFrameComponentPartService>();
        }

        [ComVisible(true)]
        public ElevationCommandService GetElevationCommandService()
        {
            return Instance.Get<ElevationCommandService>();
        }

        [ComVisible(true)]
        public SelectedPanelService GetSelectedPanelService()
        {
            return Instance.Get<SelectedPanelService>();
        }

        [ComVisible(true)]
        public LicenseManager GetLicenseManager()
        {
            // The cast is valid because the constant bound at startup is the LicenseManager
            // instance.
            return (LicenseManager)Instance.Get<ILicenseManager>();
        }

        [ComVisible(true)]
        public LicenseService GetLicenseService()
        {
            // Returns the constant bound at startup, the same object GetLicenseManager's manager
            // was built alongside.
            return (LicenseService)Instance.Get<ILicenseService>();
        }

        [ComVisible(true)]
        public ElevationFramingSystemService GetElevationCreationService()
        {
            // Resolves through the interface, so the cast relies on the
            // IElevationFramingSystemService binding target.
            return (ElevationFramingSystemService)Instance.Get<IElevationFramingSystemService>();
        }

        [ComVisible(true)]
        public FinishService GetFinishService()
        {
            return (FinishService)Instance.Get<IFinishService>();
        }

        public HardwareFinishService GetHardwareFinishService()
        {
            return (HardwareFinishService)Instance.Get<IHardwareFinishService>();
        }

        [ComVisible(true)]
        public CutListGenerator GetCutListGenerator()
        {
            return (CutListGenerator)Instance.Get<ICutListGenerator>();
        }

        [ComVisible(true)]
        public MiscPartListGenerator GetMiscPartListGenerator()
        {
            return (MiscPartListGenerator)Instance.Get<IMiscPartListGenerator>();
        }

        [ComVisible(true)]
        public LinealReportService GetLinealReportService()
        {
            return (LinealReportService)Instance.Get<ILinealReportService>();
        }

        [ComVisible(true)]
        public MetalRecapReportService GetMetalRecapReportService()
        {
            return (MetalRecapReportService)Instance.Get<IMetalRecapReportService>();
        }

        [ComVisible(true)]
        public StockListItemService GetStockListItemService()
        {
            return (StockListItemService)Instance.Get<IStockListItemService>();
        }

        [ComVisible(true)]
        public JobPartsReportService GetJobPartsReportService()
        {
            return (JobPartsReportService)Instance.Get<IJobPartsReportService>();
        }

        [ComVisible(true)]
        public FinalGlassReportService GetFinalGlassReportService()
        {
            return (FinalGlassReportService)Instance.Get<IFinalGlassReportService>();
        }

        [ComVisible(true)]
        public FinalPartsReportService GetFinalPartsReportService()
        {
            return (FinalPartsReportService)Instance.Get<IFinalPartsReportService>();
        }

        [ComVisible(true)]
        public OptimizationService GetOptimizationService()
        {
            return (OptimizationService)Instance.Get<IOptimizationService>();
        }

        [ComVisible(true)]
        public FramingSystemCopyService GetFramingSystemCopyService()
        {
            return (FramingSystemCopyService)Instance.Get<IFramingSystemCopyService>();
        }

        [ComVisible(true)]
        public Interop.GlassTypesForm GetGlassTypesForm()
        {
            // Concrete self-binding for the interop form; each call builds a new instance.
            return Instance.Get<Interop.GlassTypesForm>();
        }

        [ComVisible(true)]
        public ElevationDrawingService GetElevationDrawingService()
        {
            return (ElevationDrawingService)Instance.Get<IElevationDrawingService>();
        }

        public JobLoaderService GetJobLoaderService()
        {
            return (JobLoaderService)Instance.Get<IJobLoaderService>();
        }

        public ElevationLoaderService GetElevationLoaderService()
        {
            return (ElevationLoaderService)Instance.Get<IElevationLoaderService>();
        }

        public HardwarePartService GetHardwarePartService()
        {
            return (HardwarePartService)Instance.Get<IHardwarePartService>();
        }

        public PartTypeService GetPartTypeService()
        {
            return (PartTypeService)Instance.Get<IPartTypeService>();
        }

        public JobRepairService GetJobRepairService()
        {
            return (JobRepairService)Instance.Get<IJobRepairService>();
        }

        /// <summary>
        /// Returns the service bound to IUserDefaultsService; the method name differs from the
        /// class name.
        /// </summary>
        public UserDefaultsService GetSystemDefaultsService()
        {
            return (UserDefaultsService)Instance.Get<IUserDefaultsService>();
        }

        public ContactService GetCustomerService()
        {
            // Returns the service bound to IContactService; the method name differs from the class
            // name.
            return (ContactService)Instance.Get<IContactService>();
        }

        public FinalPartsService GetFinalPartsService()
        {
            return (FinalPartsService)Instance.Get<IFinalPartsService>();
        }

        public JobUpdater GetJobUpdater()
        {
            return (JobUpdater)Instance.Get<IJobUpdater>();
        }

        public HardwareSupplierService GetHardwareSupplierService()
        {
            return (HardwareSupplierService)Instance.Get<IHardwareSupplierService>();
        }

        public JobMapper GetJobMapper()
        {
            // Each call builds a new JobMapper wrapping the two shared AutoMapper instances.
            return (JobMapper)Instance.Get<IJobMapper>();
        }

        public ElevationMapper GetElevationMapper()
        {
            // Same pattern as GetJobMapper: a new wrapper around the shared mappers.
            return (ElevationMapper)Instance.Get<IElevationMapper>();
        }

        public AddCutListItemsViewModel GetAddCutListItemsViewModel()
        {
            return Instance.Get<AddCutListItemsViewModel>();
        }

        public FramingSystemConfiguratorViewModel GetFramingSystemConfiguratorViewModel()
        {
            // The root request's service is the concrete view model type, which the first
            // conditional binding compares against, so its ComponentPartService dependency
            // resolves to FramingComponentPartService.
            return Instance.Get<FramingSystemConfiguratorViewModel>();
        }

        public JobLockService GetJobLockService()
        {
            return Instance.Get<JobLockService>();
        }

        public CopyJobToVendorService GetCopyJobToVendorService()
        {
            return (CopyJobToVendorService)Instance.Get<ICopyJobToVendorService>();
        }

        public JobCopyService GetJobCopyService()
        {
            return Instance.Get<JobCopyService>();
        }

        public AppService GetAppService()
        {
            // Always the same AppService object, since IAppService is bound to a constant.
            return (AppService)Instance.Get<IAppService>();
        }

        public StartupService GetStartupService()
        {
            return (StartupService)Instance.Get<IStartupService>();
        }

        public ElevationCommandHelpers GetElevationCommandHelpers()
        {
            return (ElevationCommandHelpers)Instance.Get<IElevationCommandHelpers>();
        }

        public WindowManager GetWindowManager()
        {
            return Instance.Get<WindowManager>();
        }

        public PartCopyService GetPartCopyService()
        {
            return (PartCopyService)Instance.Get<IPartCopyService>();
        }

        public CompactingService GetCompactingService()
        {
            return (CompactingService)Instance.Get<ICompactingService>();
        }

        public OpenFileDialogService GetOpenFileDialogService()
        {
            return (OpenFileDialogService)Instance.Get<IOpenFileDialogService>();
        }

        public PartsListViewModel GetPartsListViewModel()
        {
            return Instance.Get<PartsListViewModel>();
        }

        public VendorListViewModel GetVendorListViewModel()
        {
            return Instance.Get<VendorListViewModel>();
        }

        public HardwareListViewModel GetHardwareListViewModel()
        {
            return Instance.Get<HardwareListViewModel>();
        }

        public CatalogService GetCatalogService()
        {
            return Instance.Get<CatalogService>();
        }

        public FormNavigationService GetFormNavigationService()
        {
            // Returns the singleton with all dialogs registered during initialization.
            return (FormNavigationService)Instance.Get<IFormNavigationService>();
        }

        public NavigationWrapper GetNavigationWrapper()
        {
            return Instance.Get<NavigationWrapper>();
        }

        public CatalogUpdateService GetCatalogUpdateService()
        {
            return (CatalogUpdateService)Instance.Get<ICatalogUpdateService>();
        }

        public UpdateService GetUpdateService()
        {
            // Singleton scope, so every call returns the same UpdateService and any update it
            // tracks.
            return (UpdateService)Instance.Get<IUpdateService>();
        }

        public ElevationGlassReportService GetElevationGlassReportService()
        {
            // No explicit binding exists for this report service, so it comes from self-binding.
            return Instance.Get<ElevationGlassReportService>();
        }

        /// <summary>
        /// Creates the viewer experience for a FormControl user control.
        /// </summary>
        /// <returns>A new <see cref="CutListViewInjectionProxy"/> instance.</returns>
        public CutListViewInjectionProxy GetCutListViewInjectionProxy()
        {
            return Instance.Get<CutListViewInjectionProxy>();
        }

        public Nortetro CreateNortetro()
        {
            // Resolves the interface binding and casts back to Nortetro.
            return (Nortetro)Instance.Get<INortetroService>();
        }

        public FramingSystemCloner CreateFramingSystemCloner()
        {
            // Created directly, so it gets no injected dependencies.
            return new FramingSystemCloner();
        }

        public CutListExportService CreateCutListExportService()
        {
            return Instance.Get<CutListExportService>();
        }

        public VbHelper CreateVbHelper()
        {
            return Instance.Get<VbHelper>();
        }

        public OptimizationService CreateOptimizationService()
        {
            // Same resolution as GetOptimizationService; each call returns a new instance.
            return (OptimizationService)Instance.Get<IOptimizationService>();
        }

        public FormSettingsService CreateFormSettingsService()
        {
            // Concrete self-binding; a new FormSettingsService per call.
            return Instance.Get<FormSettingsService>();
        }

        public AssemblyCutList CreateAssemblyCutList()
        {
            return Instance.Get<AssemblyCutList>();
        }

        public LiteList CreateLiteList()
        {
            return Instance.Get<LiteList>();
        }

        public VendorBackupService CreateVendorBackupService()
        {
            return Instance.Get<VendorBackupService>();
        }

        public Updater CreateUpdater()
        {
            // Uses the explicit ToSelf binding; transient, so each call returns a new Updater.
            return Instance.Get<Updater>();
        }

        /// <summary>
        /// Creates an <see cref="ElevationList"/>, a binding-ready proxy to <see cref="List{T}"/> of <see cref="ElevationModel"/> objects
        /// </summary>
        /// <returns></returns>
        public ElevationList CreateElevationList()
        {
            // Self-bound and transient, so each call returns a new, separate list.
            return Instance.Get<ElevationList>();
        }

        public CutListItem CreateCutListItem()
        {
            // Each call builds a new CutListItem through self-binding.
            return Instance.Get<CutListItem>();
        }

        public StockListItem CreateStockListItem(float length, double cleanupFromStart, double cleanupFromEnd, double sawBladeKerf)
        {
            // Built directly with the given cut values, because Ninject cannot supply the four
            // primitive constructor arguments.
            return new StockListItem(length, cleanupFromStart, cleanupFromEnd, sawBladeKerf);
        }

        public LinealReportData CreateLinealReportData()
        {
            return Instance.Get<LinealReportData>();
        }

        public CutListItems CreateCutListItems()
        {
            return Instance.Get<CutListItems>();
        }

        public StockListItems CreateStockListItems()
        {
            return Instance.Get<StockListItems>();
        }

        public MiscPart CreateMiscPart()
        {
            // Each call builds a new MiscPart through self-binding.
            return Instance.Get<MiscPart>();
        }

        public UserDefaults CreateSystemDefaults()
        {
            // Returns a new UserDefaults; the method name differs from the class name.
            return Instance.Get<UserDefaults>();
        }

        public Contact CreateCustomer()
        {
            // Returns a new Contact; the method name differs from the class name.
            return Instance.Get<Contact>();
        }

        /// <summary>
        /// The job is passed straight to the constructor; nothing here goes through the kernel.
        /// </summary>
        public MarkupViewModel CreateMarkupViewModel(Job job)
        {
            // This old bridge is a bit messy
            return new MarkupViewModel(job);
        }

        public IntList CreateIntList()
        {
            // Created directly, so it gets no injected dependencies.
            return new IntList();
        }

        public ElevationModel CreateElevation()
        {
            // Returns the concrete Elevation typed as ElevationModel, for callers that only use
            // the model surface.
            return new Elevation();
        }

        public NewElevationResult CreateNewElevationResult()
        {
            // Created directly, so it gets no injected dependencies.
            return new NewElevationResult();
        }

        public FramingSystemValidator CreateNewFramingSystemValidator()
        {
            // Created directly, separate from the Validator<T> bindings used by the validation
            // provider.
            return new FramingSystemValidator();
        }

        public FormPosition CreateFormPosition()
        {
            return new FormPosition();
        }

        public ElevationCopyService GetElevationCopyService()
        {
            // Resolves the interface binding and casts back to ElevationCopyService.
            return (ElevationCopyService)Instance.Get<IElevationCopyService>();
        }

        public Part CreatePart()
        {
            // Created directly, so it gets no injected dependencies.
            return new Part();
        }

        public FramingSystemConfiguratorResult CreateFramingSystemConfiguratorResult()
        {
            return new FramingSystemConfiguratorResult();
        }

        public CopyToVendorParameters CreateCopyToVendorParameters()
        {
            return new CopyToVendorParameters();
        }

        public ArcCut CreateArc()
        {
            return new ArcCut();
        }

        public CatalogOpenerService CreateCatalogOpenerService()
        {
            // Uses the kernel field directly, so calling before initialization throws instead of
            // initializing.
            return (CatalogOpenerService)kernel.Get<ICatalogOpenerService>();
        }

        public FinalGlassReportData CreateFinalGlassReportData()
        {
            // Created directly, so it gets no injected dependencies.
            return new FinalGlassReportData();
        }

        public Connection GetVendorConnection()
        {
            // Throws if neither SetVendorConnection overload has run, since no provider is bound
            // until then.
            return kernel.Get<IVendorConnectionProvider>().Connection;
        }

        public EventAggregator GetEventAggregator()
        {
            // The interface is singleton-scoped, so every call returns the one aggregator all
            // publishers and subscribers share; it needs the kernel built already.
            return (EventAggregator)(kernel.Get<IEventAggregator>());
        }

        public JobManagerService GetJobManagerService()
        {
            // Uses the kernel field, so it needs prior initialization; the concrete class is
            // resolved through self-binding.
            return kernel.Get<JobManagerService>();
        }

        public ElevationFramingSystemSwapAction GetElevationFramingSystemSwapAction()
        {
            // Resolves the concrete class through the kernel field, bypassing the interface
            // binding; needs prior initialization.
            return kernel.Get<ElevationFramingSystemSwapAction>();
        }

        public ElevationDoorFrameService GetElevationDoorFrameService()
        {
            // Resolves the concrete class through the kernel field; needs prior initialization.
            return kernel.Get<ElevationDoorFrameService>();
        }

        public ElevationDoorService GetElevationDoorService()
        {
            // Goes through the interface binding and casts; the kernel must already be built.
            return (ElevationDoorService)kernel.Get<IElevationDoorService>();
        }

        public MachineToolCampExporter GetMachineToolCampExporter()
        {
            // Uses the explicit ToSelf binding through the kernel field; needs prior
            // initialization.
            return kernel.Get<MachineToolCampExporter>();
        }

        public KernelProxy GetKernelProxy()
        {
            // Built by self-binding through the kernel field, so it needs prior initialization.
            return kernel.Get<KernelProxy>();
        }
    }
}
