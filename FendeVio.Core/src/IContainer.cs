/*
 * Declares the COM-visible service locator that COM clients use to get the application's entities,
 * lists, services, mappers, view models and windows. Three setters take ADODB Connection objects
 * for the hardware, master and vendor databases. Create methods build entities, lists and result
 * objects, and Get methods hand out services, mappers and view models. Apart from the setters,
 * only CreateMarkupViewModel and CreateStockListItem take arguments. Whether a member returns a
 * new or a shared instance is left to the implementing class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ADODB;

using FendeVio.ViewModels;
using FendeVio.Entities;
using FendeVio.Entities.Cloning;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Data.Validation;
using FendeVio.Services.Mappers;
using FendeVio.Services.Processing;
using FendeVio.Core.Legacy;
using FendeVio.Core.Services;
using FendeVio.Controls.Services;
using FendeVio.Controls.Parts;
using FendeVio.Services.Reports.LinealReport;
using FendeVio.Data.Services.MSAccess.Migration;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Controls.Elevations;
using FendeVio.Controls.FramingSystems;
using FendeVio.Controls.Vendors;
using FendeVio.Controls.Hardware;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Services.IO;
using FendeVio.Services.Exports.CutLists;
using FendeVio.Services.Migration;
using FendeVio.Services.Reports.FinalGlass;
using FendeVio.Services.Reports.JobPartList;
using FendeVio.Services.Exports;
using FendeVio.Services.Drawing;
using FendeVio.Services.Settings;
using FendeVio.UI.Controls;
using ValvoTec.FendeVio.Licensing;
using FendeVio.Services.Reports.ElevationGlass;
using FendeVio.Services.Reports.ElevationPartList;
using FendeVio.Services.Reports.FinalParts;
using FendeVio.Services.Reports.MetalRecap;
using FendeVio.UI.Forms;

namespace FendeVio.Core
{
    /// <summary>
    /// The fixed GUID is this interface's COM identity. With the default dual interface type,
    /// members take slots in declaration order, so inserting, removing or reordering members
    /// changes the layout that early-bound clients were compiled against. Adding members at the end
    /// leaves the existing slots in place.
    /// </summary>
    [ComVisible(true)]
    [Guid("F1CA2FD4-9E05-498D-956E-FB7782C8B9AE")]
    public interface IContainer
    {
        void Initialize();

        /// <summary>
        /// Each setter receives an ADODB Connection from the caller, one per database role:
        /// hardware, master and vendor.
        /// </summary>
        void SetHardwareConnection(Connection connection);
        void SetMasterConnection(Connection connection);
        void SetVendorConnection(Connection connection);

        AssemblyCutList CreateAssemblyCutList();
        Contact CreateCustomer();
        Catalog CreateCatalog();
        CutListExportService CreateCutListExportService();
        CutListItem CreateCutListItem();
        CutListItems CreateCutListItems();
        ElevationModel CreateElevation();
        ElevationList CreateElevationList();
        FormPosition CreateFormPosition();
        FormSettingsService CreateFormSettingsService();
        FramingSystemCloner CreateFramingSystemCloner();
        IntList CreateIntList();
        LinealReportData CreateLinealReportData();
        LiteList CreateLiteList();
        /// <summary>
        /// The view model is built for the Job passed in rather than from any stored state.
        /// </summary>
        MarkupViewModel CreateMarkupViewModel(Job job);
        MiscPart CreateMiscPart();
        NewElevationResult CreateNewElevationResult();
        FramingSystemValidator CreateNewFramingSystemValidator();
        /// <summary>
        /// OptimizationService can be reached both here and through GetOptimizationService further
        /// down. The interface does not say whether the two calls give the same instance.
        /// </summary>
        OptimizationService CreateOptimizationService();
        Part CreatePart();
        /// <summary>
        /// Length arrives as float, while the two cleanup allowances and the saw blade kerf arrive
        /// as double. COM callers pass them positionally, so the order of these four values is part
        /// of the contract.
        /// </summary>
        StockListItem CreateStockListItem(float length, double cleanupFromStart, double cleanupFromEnd, double sawBladeKerf);
        StockListItems CreateStockListItems();
        UserDefaults CreateSystemDefaults();
        Updater CreateUpdater();
        /// <summary>
        /// VbHelper, shown in this document, wraps path, process, version and formatting calls for
        /// callers that reach it through this interface.
        /// </summary>
        VbHelper CreateVbHelper();
        VendorBackupService CreateVendorBackupService();
        FramingSystemConfiguratorResult CreateFramingSystemConfiguratorResult();
        ArcCut CreateArc();
        CatalogOpenerService CreateCatalogOpenerService();
        Nortetro CreateNortetro();
        FinalGlassReportData CreateFinalGlassReportData();

        JobManagerService GetJobManagerService();
        ElevationFramingSystemSwapAction GetElevationFramingSystemSwapAction();
        ElevationDoorFrameService GetElevationDoorFrameService();
        LicenseAgreementService GetLicenseAgreementService();
        CompanyService GetCompanyService();
        CoverPageService GetCoverPageService();
        ContactService GetCustomerService();
        CutListGenerator GetCutListGenerator();
        CutListItemService GetCutListItemService();
        DoorComponentPartService GetDoorComponentPartService();
        DoorFrameComponentPartService GetDoorFrameComponentPartService();
        DoorFrameService GetDoorFrameService();
        DoorService GetDoorService();
        ElevationCommandService GetElevationCommandService();
        ElevationCopyService GetElevationCopyService();
        ElevationFramingSystemService GetElevationCreationService();
        ElevationDrawingService GetElevationDrawingService();
        ElevationPartsReportService GetElevationPartsReportService();
        ElevationService GetElevationService();
        FileService GetFileService();
        FinalGlassReportService GetFinalGlassReportService();
        FinalPartsReportService GetFinalPartsReportService();
        FinalPartsService GetFinalPartsService();
        FinishService GetFinishService();
        HardwareFinishService GetHardwareFinishService();
        FrameLaborService GetFrameLaborService();
        FramingComponentPartService GetFramingComponentPartService();
        FramingSystemCopyService GetFramingSystemCopyService();
        FramingSystemExportService GetFramingSystemExportService();
        FramingSystemService GetFramingSystemService();
        /// <summary>
        /// This is the only return type here that is qualified with a namespace prefix, Interop.
        /// </summary>
        Interop.GlassTypesForm GetGlassTypesForm();
        GlazingLaborLineItemService GetGlazingLaborLineItemService();
        HardwarePartService GetHardwarePartService();
        HardwareSupplierService GetHardwareSupplierService();
        JobExportService GetJobExportService();
        JobImportService GetJobImportService();
        JobLaborService GetJobLaborService();
        JobPartService GetJobPartService();
        JobPartsReportService GetJobPartsReportService();
        JobRepairService GetJobRepairService();
        JobService GetJobService();
        JobUpdater GetJobUpdater();
        LicenseManager GetLicenseManager();
        LicenseService GetLicenseService();
        LinealReportService GetLinealReportService();
        LiteService GetLiteService();
        MetalRecapReportService GetMetalRecapReportService();
        MiscJobPartService GetMiscJobPartService();
        MiscPartListGenerator GetMiscPartListGenerator();
        OptimizationService GetOptimizationService();
        PartService GetPartService();
        PartTypeService GetPartTypeService();
        RecentJobsStore GetRecentJobsStore();
        SelectedPanelService GetSelectedPanelService();
        StockListItemService GetStockListItemService();
        UserDefaultsService GetSystemDefaultsService();
        UserService GetUserService();
        VendorService GetVendorService();
        VendorSettingsService GetVendorSettingsService();

        JobMapper GetJobMapper();
        ElevationMapper GetElevationMapper();

        AddCutListItemsViewModel GetAddCutListItemsViewModel();
        AppService GetAppService();
        StartupService GetStartupService();
        ElevationDoorService GetElevationDoorService();
        FramingSystemConfiguratorViewModel GetFramingSystemConfiguratorViewModel();
        JobLockService GetJobLockService();
        JobLoaderService GetJobLoaderService();
        ElevationLoaderService GetElevationLoaderService();
        CopyJobToVendorService GetCopyJobToVendorService();
        /// <summary>
        /// A Create method placed beside GetCopyJobToVendorService among the Get methods. It
        /// returns a fresh parameter object rather than a service.
        /// </summary>
        CopyToVendorParameters CreateCopyToVendorParameters();
        JobCopyService GetJobCopyService();

        ElevationCommandHelpers GetElevationCommandHelpers();

        /// <summary>
        /// WindowManager, shown in this document, forwards window requests to a
        /// WindowNavigationService and traces any failures instead of throwing them.
        /// </summary>
        WindowManager GetWindowManager();

        PartCopyService GetPartCopyService();
        CompactingService GetCompactingService();
        OpenFileDialogService GetOpenFileDialogService();

        PartsListViewModel GetPartsListViewModel();
        VendorListViewModel GetVendorListViewModel();
        HardwareListViewModel GetHardwareListViewModel();

        CatalogService GetCatalogService();

        FormNavigationService GetFormNavigationService();
        /// <summary>
        /// NavigationWrapper, shown in this document, opens dialogs by view name through an
        /// IFormNavigationService and reports errors through a message dialog.
        /// </summary>
        NavigationWrapper GetNavigationWrapper();

        CatalogUpdateService GetCatalogUpdateService();
        UpdateService GetUpdateService();
        ElevationGlassReportService GetElevationGlassReportService();

        CutListViewInjectionProxy GetCutListViewInjectionProxy();

        EventAggregator GetEventAggregator();

        KernelProxy GetKernelProxy();

        MachineToolCampExporter GetMachineToolCampExporter();
    }
}
