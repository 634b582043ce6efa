/*
 * Registers this module's services and named screens with the Prism container when the module
 * catalog loads it. RegisterTypes first runs RegisterServices, which adds each
 * interface-to-implementation pair as a singleton only when nothing has claimed that interface
 * yet, so registrations made earlier by the shell or another module take precedence. It then runs
 * RegisterViews, which records each screen type for navigation so region navigation and dialogs
 * can create it on request. Nothing is constructed here; instances are created later, when
 * navigation or another service first asks the container for them.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;

namespace FendeVio.Modules.Main
{
    /// <summary>
    /// The main module the application's module catalog loads when available: registers every
    /// screen the code opens by name (region navigation and the window manager's dialogs) and the
    /// module's own services, each service only where the application has not registered it already
    /// (the shell resolves some of them before modules load).
    /// </summary>
    public class MainModule : IModule
    {
        /// <summary>
        /// Prism calls this while loading the module and before OnInitialized, so every
        /// registration below is in place by the time initialization and later navigation run.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registration only records types, so services need not exist when views are
            // registered. A view's dependencies are resolved when navigation first creates it, and
            // by then both lists are complete.
            RegisterServices(containerRegistry);
            // Unlike the services, views are registered without any prior IsRegistered check.
            RegisterViews(containerRegistry);
        }

        /// <summary>Views are shown by navigation (the sign-in flow opens the editor), so nothing more runs here.</summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// Each line pairs an interface with an implementation from this module, the wider UI
        /// assembly, or the processing, reports or core namespaces. Every pair goes through
        /// RegisterSingletonIfMissing, and each interface appears only once in this list. The order
        /// of the lines would matter only if an interface were listed twice, in which case the
        /// first entry would win.
        /// </summary>
        private static void RegisterServices(IContainerRegistry containerRegistry)
        {
            // Because this is a singleton, every consumer in this container shares one AppService
            // instance, so any state it keeps is visible to every screen that injects IAppService.
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IAppService, FendeVio.Modules.Main.Services.AppService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IAssemblyDetailCompiler, FendeVio.Modules.Main.Services.AssemblyDetailCompiler>(containerRegistry);
            // As with every entry, if the shell registered IEditorJobGate before modules loaded,
            // that registration is kept and EditorJobGate is never created through this interface.
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IEditorJobGate, FendeVio.Modules.Main.Services.EditorJobGate>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IEditorPermissionContext, FendeVio.Modules.Main.Services.EditorPermissionContext>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IGridSortService, FendeVio.Modules.Main.Services.GridSortService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IJobOperationsService, FendeVio.Modules.Main.Services.JobOperationsService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IJobReportSaveGate, FendeVio.Modules.Main.Services.JobReportSaveGate>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IJobUpdateService, FendeVio.Modules.Main.Services.JobUpdateService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.ILaborRulesetOptionService, FendeVio.Modules.Main.Services.LaborRulesetOptionService>(containerRegistry);
            // The implementation type keeps its Impl suffix as it stands. The generic constraint
            // TTo : TFrom makes the compiler reject any pair whose implementation does not
            // implement or derive from the interface.
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.ILocalPublicApiService, FendeVio.Modules.Main.Services.LocalPublicApiServiceImpl>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.ILocalUserSettingsService, FendeVio.Modules.Main.Services.LocalUserSettingsService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IRemoteJobSyncService, FendeVio.Modules.Main.Services.RemoteJobSyncService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IReportReadinessService, FendeVio.Modules.Main.Services.ReportReadinessService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.ISocketClientService, FendeVio.Modules.Main.Services.SocketClientService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IUserPermissionsService, FendeVio.Modules.Main.Services.UserPermissionsService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.Services.IUserSettingsService, FendeVio.Modules.Main.Services.UserSettingsService>(containerRegistry);
            // The font and report services come from FendeVio.UI.Main namespaces rather than
            // Modules.Main, but they follow the same rule: they are registered here only when the
            // interface has no registration yet.
            RegisterSingletonIfMissing<FendeVio.UI.Main.Services.IFontService, FendeVio.UI.Main.Services.FontService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.UI.Main.Reports.IReportService, FendeVio.UI.Main.Reports.ReportService>(containerRegistry);
            // The scheduler and the pipeline are separate registrations. The shell can therefore
            // supply either one, while the other still falls back to the type named here.
            RegisterSingletonIfMissing<FendeVio.Processing.IJobProcessingScheduler, FendeVio.Processing.JobProcessingScheduler>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Processing.IJobProcessingPipeline, FendeVio.Processing.JobProcessingPipeline>(containerRegistry);
            // The report data services span the FendeVio.Modules.Reports and FendeVio.Reports
            // namespaces. Only the full interface type decides whether an entry is skipped, so an
            // interface with the same short name in the other namespace counts as a different
            // registration.
            RegisterSingletonIfMissing<FendeVio.Modules.Reports.Data.PartsPerElevation.IElevationPartsService, FendeVio.Modules.Reports.Data.PartsPerElevation.ElevationPartsService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Reports.Data.FinalGlass.IFinalGlassService, FendeVio.Modules.Reports.Data.FinalGlass.FinalGlassService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Reports.Data.FinalParts.IFinalPartsService, FendeVio.Reports.Data.FinalParts.FinalPartsService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Reports.Data.FinalSummary.IFinalSummaryReportDataService, FendeVio.Modules.Reports.Data.FinalSummary.FinalSummaryReportDataService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Reports.Data.GlassPerElevation.IGlassPerElevationReportDataService, FendeVio.Reports.Data.GlassPerElevation.GlassPerElevationReportDataService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Reports.Data.Markup.IMarkupCalculator, FendeVio.Reports.Data.Markup.MarkupCalculator>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Reports.Data.OperableWindow.IOperableWindowReportDataService, FendeVio.Reports.Data.OperableWindow.OperableWindowReportDataService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Reports.Data.PartsPerElevation.IPartsPerElevationReportDataService, FendeVio.Modules.Reports.Data.PartsPerElevation.PartsPerElevationReportDataService>(containerRegistry);
            // Telemetry lives directly in FendeVio.Core while its interface is in
            // Core.Infrastructure. The pairing is fixed by these type arguments, not by any naming
            // convention.
            RegisterSingletonIfMissing<FendeVio.Core.Infrastructure.ITelemetry, FendeVio.Core.Telemetry>(containerRegistry);
            // The core services for extensions, interop, action alerts, and job import and export
            // are part of this list too. An application that loads this module therefore gets them
            // even if the shell registered none of them.
            RegisterSingletonIfMissing<FendeVio.Core.Extensions.IExtensionService, FendeVio.Core.Extensions.ExtensionService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Core.Extensions.IExtensionInstaller, FendeVio.Core.Extensions.ExtensionInstaller>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Core.Interop.IInteropService, FendeVio.Core.Interop.InteropService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Core.Processing.ActionAlerts.IActionAlertService, FendeVio.Core.Processing.ActionAlerts.ActionAlertService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Core.Services.IJobExportService, FendeVio.Core.Services.JobExportService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Core.Services.IJobImportService, FendeVio.Core.Services.JobImportService>(containerRegistry);
            // The CAD and change-log window services come from this module's UI namespaces. They
            // are still plain singletons, so a single instance serves every consumer that injects
            // them.
            RegisterSingletonIfMissing<FendeVio.Modules.Main.UI.Cad.IDrawingBehaviorsService, FendeVio.Modules.Main.UI.Cad.DrawingBehaviorsService>(containerRegistry);
            RegisterSingletonIfMissing<FendeVio.Modules.Main.UI.Editor.ChangeLog.IChangeLogWindowService, FendeVio.Modules.Main.UI.Editor.ChangeLog.ChangeLogWindowService>(containerRegistry);
        }

        /// <summary>
        /// Registers TTo as the one shared implementation of TFrom unless TFrom already has a
        /// registration. For example, if the shell registered IFontService with its own type before
        /// modules loaded, the check finds it and FontService is never registered. Resolving
        /// IFontService then returns the shell's type. The where TTo : TFrom constraint turns a
        /// mismatched pair into a compile error rather than a failure at resolve time.
        /// </summary>
        private static void RegisterSingletonIfMissing<TFrom, TTo>(IContainerRegistry containerRegistry) where TTo : TFrom
        {
            // The check looks only at TFrom and does not compare implementations, so an existing
            // registration is kept even if it names a different type than TTo. Calling this twice
            // for the same interface is harmless, because the second call sees the first
            // registration and does nothing.
            if (!containerRegistry.IsRegistered<TFrom>())
                containerRegistry.RegisterSingleton<TFrom, TTo>();
        }

        /// <summary>Every view the code navigates to or opens by name, under its type name.</summary>
        private static void RegisterViews(IContainerRegistry containerRegistry)
        {
            // Each call records the view for navigation under its short class name, without the
            // namespace. Those names must stay unique across FendeVio.Modules.Main and
            // FendeVio.UI.Main, and renaming a view class changes the name callers must pass.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Settings.AboutView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.AddCutView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Glass.AddEditGlassCutsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FinalParts.AddFinalPartView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Glass.AddGlassTypeView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.AddInventoryItemView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Parts.AddPartTypeView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Parts.AddPartView>();
            // Tool tabs come in groups of an add view, a container and the tab view itself. Each
            // is registered separately, so callers can navigate to any one of them by its own
            // name.
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations.AnnotationToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations.AnnotationToolTabContainerView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations.AnnotationToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Arches.ArchesToolTabAddView>();
            // Some containers end in Container and others in ContainerView, as with
            // AnnotationToolTabContainerView above. The navigation name is exactly the class name,
            // so callers must use each form as it stands.
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Arches.ArchesToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Arches.ArchesToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly.AssemblyToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly.AssemblyToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly.AssemblyToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Feedback.BugReportView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Elevations.BulkElevationImportView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Cad.CadDetailsView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Contacts.ContactItemView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Contacts.ContactsListView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.CoverPage.CoverPageView>();
            // Door frames and door leaves each register an assembly detail view, a picker and an
            // edit view, and each of these is reachable by its own name.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.DoorFrames.DoorFrameAssemblyDetailView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.DoorFrames.DoorFramesPickerView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.DoorLeaves.DoorLeafAssemblyDetailView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.DoorLeaves.DoorLeavesPickerView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.DoorsToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.DoorsToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.DoorsToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.DoorFrames.EditDoorFrameView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.DoorLeaves.EditDoorLeafView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Entrances.EditEntranceView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FramingSystems.EditFramingSystemView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Glass.EditGlassCutView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.Explorer.EditJobDetailsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FinalParts.EditMultipliersView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Vendors.EditVendorView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Settings.EditorSettingsView>();
            // EditorView is registered the same way as the dialogs, so its navigation key is the
            // string EditorView.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.EditorView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ElevationDrawingView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.ElevationToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.Totals.ElevationTotalsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Elevations.ElevationsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Entrances.EntrancesListView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Errors.ErrorListView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude.ExcludeToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude.ExcludeToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude.ExcludeToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FinalParts.FinalPartsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Finishes.FinishesView>();
            // Panels such as FramePropertiesPanel, and LeafPropertiesPanel further down, are
            // registered for navigation too. They can be placed into a region by name just like
            // full views.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Entrances.Uber.FramePropertiesPanel>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FramingSystems.FramingSystemAssemblyDetailView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FramingSystems.FramingSystemsPickerView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Glass.GlassCutsTableView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.GlassDrawings.GlassDrawingsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Glass.GlassPickerView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.Glass.GlassProductBuilderView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.GlassToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.HorizontalToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.HorizontalToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.HorizontalToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.Explorer.ImportElevationView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Notifications.InSwingDoorChangeNotificationView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.InventoryView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.ShopDrawings.JobAttributesView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.JobCutListView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Entrances.JobEntrancesView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.Explorer.JobExplorerView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.OperableWindows.JobOperableWindowListView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Jobs.JobsListView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Joints.JointsToolTabContainerView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Joints.JointsToolTabView>();
            // LabelMenu has no View suffix, but its key is still its class name, LabelMenu.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.Explorer.LabelMenu>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Labor.Hub.LaborHubView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Labor.LaborToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Entrances.Uber.LeafPropertiesPanel>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Markup.MarkupView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge.MergeToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge.MergeToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge.MergeToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Elevations.NewElevationView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Jobs.NewJobView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.OperableWindows.OperableWindowTemplateAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.OperableWindows.OperableWindowTemplateListView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows.OperableWindowToolTabContainerView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows.OperableWindowToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel.PanelToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel.PanelToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel.PanelToolTabInsertRemoveView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel.PanelToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Parts.PartSyncView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Parts.PartsPickerView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Parts.PartsWindowView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.PatchNotes.PatchNotesView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.ShopDrawings.PrintElevationsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Parts.ProfileImportView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Proposal.ProposalView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.Rake.RakeToolTabAddView>();
            // RakeToolTabContainerView and RakeToolTabView come from FendeVio.Modules.Main, while
            // RakeToolTabAddView comes from FendeVio.UI.Main. The namespace never enters the key,
            // so the group still navigates by short names alone.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake.RakeToolTabContainerView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake.RakeToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Reporting.ReportOptionsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.QuickReports.ReportsExplorerView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Reporting.ReportsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.RhinoCutListExportView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Settings.SettingsDockView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Settings.Hub.SettingsHubView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Setup.SetupCompleteView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Setup.SetupVendorsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Setup.SetupWelcomeView>();
            // SetupWizardView and the setup step views around it each get their own key, so each
            // step can be reached by navigating to its name.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Setup.SetupWizardView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.ShopDrawings.ShopDrawingsView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.FramingSystems.SpliceConfigurationView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice.SpliceToolTabAddView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice.SpliceToolTabContainer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice.SpliceToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.StockListView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters.StopAdapterToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Feedback.SystemConfigurationIssueReportView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Setup.TermsAndPrivacyView>();
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Editor.ToolTabs.TestToolTab.TestToolTabView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Setup.ThisCloudBasedSoftwareView>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.CutList.TigerStopExportView>();
            // UberEntranceViewer, like the panels, is registered under its bare class name even
            // though that name does not end in View.
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.Entrances.Uber.UberEntranceViewer>();
            containerRegistry.RegisterForNavigation<FendeVio.Modules.Main.UI.VendorManager.VendorManagerView>();
            // Adding a screen means adding one line here. Until a view is registered, navigation
            // by its name cannot create it.
            containerRegistry.RegisterForNavigation<FendeVio.UI.Main.UI.Vendors.VendorUpdateView>();
        }
    }
}
