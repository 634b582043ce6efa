/*
 * Backs the batch reports panel for the active job: it lists report rows, renders, prints or
 * exports the checked ones into a placeholder-expanded save folder, and edits the job's report
 * header and the team's shared header templates. OnNavigatedTo and OnActiveJobChangedAndLoaded
 * both lead to LoadReportsForJob, which rebuilds the rows, restores the saved order and local
 * output settings, and then starts the template and contact loads without awaiting them. The
 * _isLoading flag is raised around every programmatic assignment so that setters and slot
 * listeners do not write back. User edits patch the job, while template edits mutate
 * _cachedTeamSettings and persist it as a whole.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Core.Services.Exports;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.UI.Main.UI.Contacts;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Reports.Exports;
using ToastNotifications.Messages;
using ContactModel = FendeVio.Models.Contact;
using ContactViewModel = FendeVio.UI.Main.UI.Contacts.ContactViewModel;

namespace FendeVio.Modules.Main.UI.Reporting;

public partial class ReportsViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware, IRegionManagerAware, IJobAwareDocumentPaneModel
{
    /// <summary>
    /// These start as null! and are assigned only after construction, so only code that runs later
    /// (commands, save-error callbacks, toasts after a run) may use them; AddContact alone reaches
    /// QuickToaster through a null-conditional call.
    /// </summary>
    public ToastNotifications.Notifier Toaster { set; get; } = null!;
    public ToastNotifications.Notifier QuickToaster { get; set; } = null!;
    public ToastNotifications.Notifier ToasterQuickTip { get; set; } = null!;
    public IWindowManager WindowManager { get; set; } = null!;
    public Prism.Regions.IRegionManager RegionManager { get; set; } = null!;
    /// <summary>
    /// Read with null-conditional access in EditPersonalHeaderInfo, where its name, phone and email
    /// fill any personal header value that is still blank.
    /// </summary>
    public User User { get; set; } = null!;
    public bool IsFraction { get; private set; }
    /// <summary>
    /// Empty until the first explorer selection event arrives; OnExplorerElevationSelectionChanged
    /// is its only writer.
    /// </summary>
    public string SelectedElevationSummary
    {
        get => _selectedElevationSummary;
        private set => SetProperty(ref _selectedElevationSummary, value);
    }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string PartsReportFilePath
    {
        get => _partsReportFilePath;
        set => SetProperty(ref _partsReportFilePath, value);
    }

    public string ReportBasePath
    {
        get => _reportBasePath;
        set => SetProperty(ref _reportBasePath, value);
    }

    /// <summary>
    /// Reports holds the non-elevation rows that are visible in the batch view, and
    /// ElevationReports holds the elevation rows; LoadReportsForJob clears and refills both, and
    /// RunElevationReports walks them in their displayed order.
    /// </summary>
    public ObservableCollection<BatchReportItemViewModel> Reports { set; get; } = null!;
    public ObservableCollection<BatchReportItemViewModel> ElevationReports { set; get; } = null!;

    private readonly IAppService _appService;
    private readonly IErrorLogger _errorLogger;
    private readonly IEventAggregator EventAggregator;
    private readonly IUserSettingsService _userSettingsService;
    private readonly ILocalUserSettingsService _localUserSettingsService;
    private readonly CalvaVex.MVVM.IO.IFileService _fileService;
    private readonly IFinalGlassService _finalGlassService;
    private readonly IErrorListService _errorListService;
    private readonly IReportReadinessService _reportReadinessService;
    private readonly IMessageDialog _messageDialog;
    private readonly IReportService _reportService;
    private readonly IFendeVioReportDataSource _fendeVioReportDataSource;
    private readonly IRegionManager _regionManager;
    private readonly IFinalPartsService _finalPartsService;
    private readonly IApiClient _apiClient;
    private readonly IEditorPermissionContext _editorPermissionContext;
    /// <summary>
    /// Built once in the constructor from ExecuteDebouncedJobSlotSave, so slot edits, logo changes
    /// and template-to-job syncs all share one debounce state.
    /// </summary>
    private readonly Action _debouncedJobSlotSave;
    /// <summary>
    /// Null until LoadHeaderTemplatesAsync finishes, and every template command or listener returns
    /// early while it is null. Template edits change this same instance in place, and
    /// QueueTeamSettingsSave then persists it.
    /// </summary>
    private TeamWbpSettings? _cachedTeamSettings;
    /// <summary>
    /// Null until the explorer reports a selection; a null or empty list sends no ElevationFilter,
    /// which means all elevations.
    /// </summary>
    private IReadOnlyList<string>? _selectedElevationFilter;
    private string _selectedElevationSummary = string.Empty;
    private string _title = null!;
    private string _partsReportFilePath = null!;
    private string _reportBasePath = null!;
    /// <summary>
    /// The backing field is also written directly by LoadReportsForJob, so restoring the stored
    /// value does not save it again.
    /// </summary>
    private bool _saveReportsAsPdf;
    private ReportOutputOption? _selectedOutputOption;
    private ReportOptionsViewModel _reportOptions = null!;
    private bool _allElevationAreSelected;
    private bool _csvMetalRecap;
    private bool _tigerStopNotOptimized;
    private bool _tigerStopOptimized;
    private bool _cutListCsv;
    /// <summary>
    /// While true, the PO, contact and header setters, the output-option setter, the logo handler
    /// and both slot listeners skip their saves. Every writer sets it inside try/finally, so an
    /// exception during a load cannot leave saving switched off.
    /// </summary>
    private bool _isLoading;
    private string? _glassPONumber;
    private string? _finalPartsPONumber;
    private string? _companyName;
    private string? _phone;
    private string? _email;
    private string? _estimator;
    private bool _isBusy;

    /// <summary>
    /// Logo bytes applied during LoadContactsAsync or SyncJobFromTemplate arrive while _isLoading
    /// is true and are ignored here; SyncJobFromTemplate then queues the save once itself.
    /// </summary>
    private void OnLogoBytesChanged(byte[]? newBytes)
    {
        if (_isLoading) return;
        _debouncedJobSlotSave();
    }

    /// <summary>
    /// Each dependency is null-checked at once, so a missing registration fails here rather than in
    /// a later command. Only empty collections and the logo view model are built; job data waits
    /// for navigation.
    /// </summary>
    public ReportsViewModel(IAppService appService,
                            IErrorLogger errorLogger,
                            IEventAggregator eventAggregator,
                            IUserSettingsService userSettingsService,
                            ILocalUserSettingsService localUserSettingsService,
                            CalvaVex.MVVM.IO.IFileService fileService,
                            IFinalGlassService finalGlassService,
                            IErrorListService errorListService,
                            IReportReadinessService reportReadinessService,
                            IMessageDialog messageDialog,
                            IReportService reportService,
                            IFendeVioReportDataSource fendeVioReportDataSource,
                            IRegionManager regionManager,
                            IFinalPartsService finalPartsService,
                            IApiClient apiClient,
                            IEditorPermissionContext editorPermissionContext)
    {
        _appService = appService ?? throw new ArgumentNullException(nameof(appService));
        _errorLogger = errorLogger ?? throw new ArgumentNullException(nameof(errorLogger));
        EventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        _userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
        _localUserSettingsService = localUserSettingsService ?? throw new ArgumentNullException(nameof(localUserSettingsService));
        _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
        _finalGlassService = finalGlassService ?? throw new ArgumentNullException(nameof(finalGlassService));
        _errorListService = errorListService ?? throw new ArgumentNullException(nameof(errorListService));
        _reportReadinessService = reportReadinessService ?? throw new ArgumentNullException(nameof(reportReadinessService));
        _messageDialog = messageDialog ?? throw new ArgumentNullException(nameof(messageDialog));
        _reportService = reportService ?? throw new ArgumentNullException(nameof(reportService));
        _fendeVioReportDataSource = fendeVioReportDataSource ?? throw new ArgumentNullException(nameof(fendeVioReportDataSource));
        _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
        _finalPartsService = finalPartsService ?? throw new ArgumentNullException(nameof(finalPartsService));
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        _editorPermissionContext = editorPermissionContext ?? throw new ArgumentNullException(nameof(editorPermissionContext));

        // Every caller of _debouncedJobSlotSave goes through this wrapper; nothing calls
        // ExecuteDebouncedJobSlotSave directly.
        _debouncedJobSlotSave = Debouncer.Debounce(ExecuteDebouncedJobSlotSave);

        Logo = new ReportHeaderLogoViewModel();
        Logo.BytesChanged += OnLogoBytesChanged;
        // Built once and shared by every slot view model, so BuildSlotVm and CopySlotValues can
        // hand out the same field item instances.
        AvailableHeaderFields = ReportHeaderFieldItem.BuildAll();
        JobHeaderSlots = new ObservableCollection<ReportHeaderSlotViewModel>();
        JobLeftSlots = new ObservableCollection<ReportHeaderSlotViewModel>();
        JobRightSlots = new ObservableCollection<ReportHeaderSlotViewModel>();
        TemplateHeaderSlots = new ObservableCollection<ReportHeaderSlotViewModel>();
        TemplateLeftSlots = new ObservableCollection<ReportHeaderSlotViewModel>();
        TemplateRightSlots = new ObservableCollection<ReportHeaderSlotViewModel>();
        SavedTemplates = new ObservableCollection<ReportHeaderLayout>();
        OutputOptions = new ObservableCollection<ReportOutputOption>();
    }

    /// <summary>
    /// Shared by ShowOptions, which navigates into the region, Closed, which removes it, and
    /// ClosePrintSettings, which empties it.
    /// </summary>
    public const string ReportOptionsRegionName = "ReportOptionsRegion";

    public ObservableCollection<ReportOutputOption> OutputOptions { get; }

    /// <summary>
    /// Only a real change made outside a load, with a non-null value, is persisted. The kind is
    /// stored as its enum name and the printer as an empty string for the PDF kinds.
    /// PopulateOutputOptionsAndRestoreSelection bypasses this setter by writing the field directly.
    /// </summary>
    public ReportOutputOption? SelectedOutputOption
    {
        get => _selectedOutputOption;
        set
        {
            if (SetProperty(ref _selectedOutputOption, value) && !_isLoading && value != null)
            {
                _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.ReportOutputMode, value.Kind.ToString(), CreateShowErrorAction(Toaster));
                _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.ReportPrinterName, value.PrinterName ?? string.Empty, CreateShowErrorAction(Toaster));
            }
        }
    }

    public ReportOptionsViewModel ReportOptions
    {
        get => _reportOptions;
        set => SetProperty(ref _reportOptions, value);
    }

    /// <summary>
    /// Acts as the skip-preview switch in RunElevationReports. Unlike the job-field setters it does
    /// not check _isLoading, so any change through this setter is written to local settings.
    /// </summary>
    public bool SaveReportsAsPdf
    {
        set
        {
            if (SetProperty(ref _saveReportsAsPdf, value))
            {
                _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.ReportSaveAsPdf, value, CreateShowErrorAction(Toaster));
            }
        }
        get => _saveReportsAsPdf;
    }

    public bool AllElevationAreSelected
    {
        get => _allElevationAreSelected;
        set => SetProperty(ref _allElevationAreSelected, value);
    }

    public bool CsvMetalRecap
    {
        get => _csvMetalRecap;
        set => SetProperty(ref _csvMetalRecap, value);
    }

    public bool TigerStopNotOptimized
    {
        get => _tigerStopNotOptimized;
        set => SetProperty(ref _tigerStopNotOptimized, value);
    }

    public bool TigerStopOptimized
    {
        get => _tigerStopOptimized;
        set => SetProperty(ref _tigerStopOptimized, value);
    }

    public bool CutListCsv
    {
        get => _cutListCsv;
        set => SetProperty(ref _cutListCsv, value);
    }

    /// <summary>
    /// Each change made outside a load starts an unawaited SaveJobFieldsAsync, which sends all nine
    /// job fields rather than only this one; failures are logged inside that method. The five
    /// properties below follow the same pattern.
    /// </summary>
    public string? GlassPONumber
    {
        get => _glassPONumber;
        set
        {
            if (SetProperty(ref _glassPONumber, value) && !_isLoading) _ = SaveJobFieldsAsync();
        }
    }

    public string? FinalPartsPONumber
    {
        get => _finalPartsPONumber;
        set
        {
            if (SetProperty(ref _finalPartsPONumber, value) && !_isLoading) _ = SaveJobFieldsAsync();
        }
    }

    public string? CompanyName
    {
        get => _companyName;
        set
        {
            if (SetProperty(ref _companyName, value) && !_isLoading) _ = SaveJobFieldsAsync();
        }
    }

    public string? Phone
    {
        get => _phone;
        set
        {
            if (SetProperty(ref _phone, value) && !_isLoading) _ = SaveJobFieldsAsync();
        }
    }

    public string? Email
    {
        get => _email;
        set
        {
            if (SetProperty(ref _email, value) && !_isLoading) _ = SaveJobFieldsAsync();
        }
    }

    public string? Estimator
    {
        get => _estimator;
        set
        {
            if (SetProperty(ref _estimator, value) && !_isLoading) _ = SaveJobFieldsAsync();
        }
    }

    /// <summary>
    /// Holds the job-level logo. Its RawBytes go into the job mapping, the new-template snapshot
    /// and SyncTemplateFromJob; the template's own logo is read separately through
    /// SelectedTemplateLogoImage.
    /// </summary>
    public ReportHeaderLogoViewModel Logo { get; }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// Switching to this tab index, either by selection or when a load finds it already selected,
    /// runs the once-per-session My Company prompt check.
    /// </summary>
    private const int HeaderSettingsTabIndex = 1;
    private int _selectedTabIndex;
    /// <summary>
    /// Set before the settle delay in PromptForMyCompanyIfNeeded, and reset only in Closed, so each
    /// open of the panel allows at most one prompt.
    /// </summary>
    private bool _promptedForMyCompanyThisSession;

    /// <summary>
    /// SetProperty returns false when the same index is chosen again, so re-selecting the Header
    /// Settings tab does not re-run the prompt check.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (!SetProperty(ref _selectedTabIndex, value)) return;
            if (value == HeaderSettingsTabIndex) PromptForMyCompanyIfNeeded();
        }
    }

    // ===== My Business tab: job-level header field slots =====
    // Backed by the job's ReportHeaderMapping. JobLeftSlots / JobRightSlots hold the
    // same ViewModel instances as JobHeaderSlots, split into the two columns.
    public ObservableCollection<ReportHeaderSlotViewModel> JobHeaderSlots { get; }
    /// <summary>
    /// For example, slot index 2 sits in JobLeftSlots and slot index 6 in JobRightSlots; editing
    /// either one raises the same instance's PropertyChanged event that OnJobSlotChanged listens
    /// to.
    /// </summary>
    public ObservableCollection<ReportHeaderSlotViewModel> JobLeftSlots { get; }
    public ObservableCollection<ReportHeaderSlotViewModel> JobRightSlots { get; }

    // ===== Header Settings tab: team-level saved templates =====
    public ObservableCollection<ReportHeaderSlotViewModel> TemplateHeaderSlots { get; }
    public ObservableCollection<ReportHeaderSlotViewModel> TemplateLeftSlots { get; }
    public ObservableCollection<ReportHeaderSlotViewModel> TemplateRightSlots { get; }
    public ObservableCollection<ReportHeaderLayout> SavedTemplates { get; }

    private ReportHeaderLayout? _selectedTemplate;

    /// <summary>
    /// A reference check is used here instead of SetProperty, so re-assigning the same template, as
    /// RebuildSavedTemplatesCollection does after a rename, skips the whole rebuild and keeps the
    /// existing slot view models.
    /// </summary>
    public ReportHeaderLayout? SelectedTemplate
    {
        get => _selectedTemplate;
        set
        {
            if (ReferenceEquals(_selectedTemplate, value)) return;
            // This must happen before the rebuild clears TemplateHeaderSlots; afterwards the old
            // view models are no longer reachable and would keep calling OnTemplateSlotChanged.
            UnsubscribeTemplateSlotListeners();
            _selectedTemplate = value;
            // Invalidate the cached BitmapImage so the Template Logo tab binding picks up
            // the newly-selected template's bytes (or null when value==null).
            _cachedSelectedTemplateLogoImage = null;
            _cachedSelectedTemplateLogoSourceBytes = null;
            RaisePropertyChanged(nameof(SelectedTemplate));
            RaisePropertyChanged(nameof(IsTemplateSelected));
            RaisePropertyChanged(nameof(SelectedTemplateName));
            RaisePropertyChanged(nameof(SelectedTemplateLogoImage));
            RaisePropertyChanged(nameof(HasSelectedTemplateLogo));
            RebuildTemplateSlotViewModelsFromSelection();
            // Subscribing only after the rebuild means the values assigned while the new slot view
            // models are built never reach OnTemplateSlotChanged.
            SubscribeTemplateSlotListeners();
        }
    }

    public bool IsTemplateSelected => _selectedTemplate != null;

    /// <summary>
    /// The decoded image is cached against the identity of the byte array, not its contents, so
    /// only a different array instance forces a new decode.
    /// </summary>
    private byte[]? _cachedSelectedTemplateLogoSourceBytes;
    private System.Windows.Media.Imaging.BitmapImage? _cachedSelectedTemplateLogoImage;

    /// <summary>
    /// BitmapImage for the currently-selected template's stored logo. Note this is
    /// the TEMPLATE logo (Mapping.LogoImageBytes), NOT the job-side Logo VM.
    /// </summary>
    public System.Windows.Media.Imaging.BitmapImage? SelectedTemplateLogoImage
    {
        // Each read compares the current LogoImageBytes reference with the cached one. A new
        // Mapping from BuildMappingFromSlots carrying a different array re-decodes it, and a null
        // array returns whatever GetImageFromBytes makes of null.
        get
        {
            var currentBytes = _selectedTemplate?.Mapping?.LogoImageBytes;
            if (!ReferenceEquals(currentBytes, _cachedSelectedTemplateLogoSourceBytes))
            {
                _cachedSelectedTemplateLogoSourceBytes = currentBytes;
                _cachedSelectedTemplateLogoImage = ReportHeaderLogoViewModel.GetImageFromBytes(currentBytes);
            }
            return _cachedSelectedTemplateLogoImage;
        }
    }

    /// <summary>
    /// False when no template is selected, when its Mapping is null, or when the bytes are null or
    /// zero-length.
    /// </summary>
    public bool HasSelectedTemplateLogo
    {
        get
        {
            var bytes = _selectedTemplate?.Mapping?.LogoImageBytes;
            return bytes != null && bytes.Length > 0;
        }
    }

    /// <summary>
    /// The getter returns an empty string when nothing is selected. The setter does nothing without
    /// a selection or team-settings permission; otherwise it trims the input and renames the layout
    /// object in place.
    /// </summary>
    public string SelectedTemplateName
    {
        get => _selectedTemplate?.Name ?? "";
        set
        {
            if (_selectedTemplate == null) return;
            if (!CanManageTeamSettings) return;
            var newName = (value ?? "").Trim();
            // The comparison is ordinal, so a case-only rename such as "main" to "Main" still goes
            // through and is saved.
            if (string.Equals(newName, _selectedTemplate.Name, StringComparison.Ordinal)) return;
            if (string.IsNullOrEmpty(newName)) return; // Don't let the user blank-out a template name.

            var oldName = _selectedTemplate.Name;
            _selectedTemplate.Name = newName;

            // Re-point the default-for-new-jobs pointer if this template was the user's default,
            // otherwise it would keep pointing at the old name.
            var prefs = _userSettingsService.RoamingUserSettings;
            // The default pointer is matched ignoring case, the same way the set-default and
            // delete commands find templates by name.
            if (prefs?.ReportSettings != null
                && string.Equals(prefs.ReportSettings.DefaultHeaderLayoutName, oldName, StringComparison.OrdinalIgnoreCase))
            {
                prefs.ReportSettings.DefaultHeaderLayoutName = newName;
                _userSettingsService.UpdateRoamingUserSettings(prefs);
                RaisePropertyChanged(nameof(DefaultTemplateName));
            }

            // The list is rebuilt so it re-sorts under the new name. Because the selection is the
            // same object, the SelectedTemplate setter returns early and the slot view models stay
            // in place; the context menus are rebuilt with the new name.
            QueueTeamSettingsSave();
            RaisePropertyChanged(nameof(SelectedTemplateName));
            RebuildSavedTemplatesCollection(_selectedTemplate);
        }
    }

    // Per-user: the template the current user has set as their default for NEW jobs (by name).
    // Stored in Roaming UserSettings.ReportSettings.
    public string? DefaultTemplateName => _userSettingsService.RoamingUserSettings?.ReportSettings?.DefaultHeaderLayoutName;

    // Built by RebuildTemplateContextMenus() whenever the templates list mutates.
    // Each MenuItemViewModel carries the template name for the shared command.
    private List<MenuItemViewModel>? _defaultTemplateContextMenuItems;
    /// <summary>
    /// Replaced by a new list on each rebuild rather than edited in place, so SetProperty raises a
    /// change for every bound menu.
    /// </summary>
    public List<MenuItemViewModel>? DefaultTemplateContextMenuItems
    {
        get => _defaultTemplateContextMenuItems;
        set => SetProperty(ref _defaultTemplateContextMenuItems, value);
    }

    private List<MenuItemViewModel>? _deleteTemplateContextMenuItems;
    public List<MenuItemViewModel>? DeleteTemplateContextMenuItems
    {
        get => _deleteTemplateContextMenuItems;
        set => SetProperty(ref _deleteTemplateContextMenuItems, value);
    }

    // ===== Permission-aware read-only state =====
    // The My Business tab edits THIS user's job-level header;
    // the Header Settings tab edits team-level templates.
    public bool CanEditActiveJob => _editorPermissionContext.CanEditActiveJob;
    /// <summary>
    /// CanEditActiveJob is re-announced from OnActiveJobPermissionChanged. This value is read live
    /// by the template command guards, by the name setter and by OnTemplateSlotChanged.
    /// </summary>
    public bool CanManageTeamSettings => _editorPermissionContext.CanManageTeamSettings;

    public bool IsTeamSettingsReadOnly => !CanManageTeamSettings;

    /// <summary>
    /// Null exactly when the user may manage team settings; HasTeamSettingsDisabledReason is
    /// derived from it.
    /// </summary>
    public string? TeamSettingsDisabledReason =>
        CanManageTeamSettings ? null
        : "You don't have permission to edit team settings.";

    public bool HasTeamSettingsDisabledReason => TeamSettingsDisabledReason != null;

    // ===== Header field options: shared across slots =====
    public List<ReportHeaderFieldItem> AvailableHeaderFields { get; }

    // ===== Report Builder =====
    private ContactModel? _architect;
    private ContactModel? _developer;
    private ContactModel? _contractor;
    private List<ContactModel>? _contacts;

    /// <summary>
    /// These follow the same save-on-change pattern as the header fields. LoadContactsAsync assigns
    /// all three while _isLoading is set, so resolving contacts does not patch the job.
    /// </summary>
    public ContactModel? Architect { get => _architect; set { if (SetProperty(ref _architect, value) && !_isLoading) _ = SaveJobFieldsAsync(); } }
    public ContactModel? Developer { get => _developer; set { if (SetProperty(ref _developer, value) && !_isLoading) _ = SaveJobFieldsAsync(); } }
    public ContactModel? Contractor { get => _contractor; set { if (SetProperty(ref _contractor, value) && !_isLoading) _ = SaveJobFieldsAsync(); } }
    /// <summary>
    /// It can end up holding more than the API returned, because ResolveContact appends any job
    /// contact whose Id is missing from the list.
    /// </summary>
    public List<ContactModel>? Contacts { get => _contacts; set => SetProperty(ref _contacts, value); }

    private DelegateCommand? _runElevationReportsCommand;
    public DelegateCommand RunElevationReportsCommand => _runElevationReportsCommand ??= new DelegateCommand(RunElevationReports);

    /// <summary>
    /// Rows are handled in displayed order, traditional reports first and then elevation reports,
    /// and each row prints before it exports. Any exception ends the whole run, shows its full text
    /// and is logged, and finally clears IsBusy.
    /// </summary>
    private async void RunElevationReports()
    {
        try
        {
            // Set before the guards so that even a guard failure passes through finally and clears
            // the busy state.
            IsBusy = true;
            if (_appService.Job == null)
                throw new InvalidOperationException("Job is null");
            // The vendor must be present because isMetric is read from it below for the Final
            // Glass export.
            if (_appService.Job.Vendor == null)
                throw new InvalidOperationException("Job.Vendor is null");
            if (_appService?.JobDataCache == null)
                throw new InvalidOperationException("JobDataCache is null");

            // When JobHasErrorsPrompt returns true, the run produces nothing; finally still clears
            // IsBusy.
            if (_reportReadinessService.JobHasErrorsPrompt()) return;

            var job = _appService.Job;
            bool isMetric = job.Vendor.IsMetric;

            string dirPath = "";
            try
            {
                // CreateBasePath expands the placeholders and creates the folder, and any failure
                // stops the run with a toast before any report is produced.
                dirPath = CreateBasePath();
            }
            catch (Exception e)
            {
                Toaster.ShowError($"Invalid Base Save Location: {e.Message}");
                return;
            }

            // When SaveReportsAsPdf is on, printed reports skip the preview and are routed
            // to the selected output:
            //   • PdfIndividual -> render each, save to {base path}
            //   • PdfOne        -> merge all PDFs into ONE file in {base path}
            //   • Printer       -> send to the picked printer
            bool skipPreview = SaveReportsAsPdf;
            // Falls back to individual PDFs when nothing is selected, even though a restored
            // selection defaults to one combined PDF.
            var outputKind = SelectedOutputOption?.Kind ?? ReportOutputKind.PdfIndividual;
            string? printerName = SelectedOutputOption?.PrinterName;

            // Tallies for the per-kind success/no-content messages.
            var tally = new SkipPreviewTally();

            // Trad Reports
            foreach (var report in Reports)
            {
                // Options are fetched only for checked rows and replace the row's previous options
                // on every run. Elevation rows keep the ReportOptions they were given at load.
                if (report.IsPrintChecked || report.IsExportChecked)
                    report.Options = await _reportService.GetReportPersistedOptionsOrEmpty((int)report.ReportDefinition.ReportId);

                if (report.IsPrintChecked)
                {
                    // Runs before the cut list renders, so a first-time longest or shortest choice
                    // is already saved and pushed to the data source when the report is built.
                    await IfCutListCheckOrderSet(report);
                    if (skipPreview)
                    {
                        await RouteSkipPreviewReportAsync(report.ReportDefinition.ReportId, report.Options,
                            report.ReportDefinition.Name, outputKind, printerName, dirPath, tally);
                    }
                    else if (report.Options.CustomParameters.Contains("_landscape"))
                        _reportService.ShowReport(report.ReportDefinition.ReportId, (bool)report.Options.CustomParameters["_landscape"].Value, report.Options);
                    else
                        _reportService.ShowReport(report.ReportDefinition.ReportId, report.Options);
                }
                if (report.IsExportChecked)
                {
                    // The export is chosen by report id; a checked export on a report that matches
                    // none of these branches writes nothing.
                    if (report.ReportDefinition.ReportId == CalvobexReport.FinalParts)
                    {
                        // Each CSV name ends in a yyyyMMdd-HHmm stamp, so a run at 09:05 ends the
                        // name in "-0905.csv" and two runs of the same export within one minute
                        // produce the same path.
                        var filePath = $"{dirPath}\\FinalParts-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        var parts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache).ToList();
                        _finalPartsService.ExportCsv(_appService.JobDataCache, parts, filePath, Toaster);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.FinalGlassReport)
                    {
                        var filePath = $"{dirPath}\\FinalGlass-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        new GlassExports().ExportFinalGlassCsv(_finalGlassService.GetFinalGlassListItems(_appService.JobDataCache), filePath, Toaster, isMetric);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.GlassToOrderReport)
                    {
                        var filePath = $"{dirPath}\\GlassToOrder-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        var glassReportListItems = _finalGlassService.GetFinalGlassToOrderItems(_appService.JobDataCache, report.Options.GetGlassLocationFormat());
                        new GlassExports().ExportGlassToOrderCsv(glassReportListItems, filePath, Toaster, null);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.FinalSummary)
                    {
                        // A missing Value, or a null from the entry lookup, counts as false; only
                        // an explicit true shows markup values in the CSV.
                        bool showMarkupValues = (bool?)report.Options.CustomParameters["ShowMarkupValues"]?.Value ?? false;
                        var filePath = $"{dirPath}\\FinalSummary-{DateTime.Now:yyyyMMdd-HHmm}.csv";

                        new FinalSummaryExport().ExportCsv(
                            _fendeVioReportDataSource,
                            filePath,
                            Toaster,
                            showMarkupValues);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.MarkupSummaryReport)
                    {
                        var filePath = $"{dirPath}\\Markup-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        new MarkupSummaryExport().ExportCsv(_fendeVioReportDataSource, filePath, Toaster);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.LinealPartsReport)
                    {
                        var filePath = $"{dirPath}\\LinealParts-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        var parts = _finalPartsService.CreateFinalPartsList(_appService.JobDataCache).ToList();
                        var rawParts = _finalPartsService.PrepareReportData(_appService.JobDataCache, parts);
                        new FinalPartsExports().ExportCsv(rawParts, filePath, Toaster);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.FinalMetalRecapReport)
                    {
                        var filePath = $"{dirPath}\\MetalRecap-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        // This return, like the stock-list check further down, leaves the whole
                        // method, so later rows and the summary toasts are skipped.
                        if (_appService.Job == null) return;
                        // The vendor is fetched from the API by VendorId only when the job does
                        // not already carry it.
                        if (_appService.Job.Vendor == null) _appService.Job.Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);

                        new CutListExports().ExportMetalRecapCsv(_fendeVioReportDataSource, filePath, Toaster);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.OptimizedCutListReport)
                    {
                        var stockList = _appService.JobDataCache.StockList;
                        // A null stock list stops the entire run, not just this export, after
                        // showing the message.
                        if (stockList == null)
                        {
                            _messageDialog.ShowMessage("The stock list does not appear to be ready for export", "Not Ready");
                            return;
                        }
                        var filePath = $"{dirPath}\\CutList-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        var service = new GenericCutListCsvExportSerivce();
                        var options = new CutListExportOptions { IncludeDropCut = true };
                        // The team's cut order decides the sequence written to the cut list CSV.
                        var teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();
                        service.ExportOptimizedCutListToFile(_appService.Job, stockList, filePath, options, teamSetting.CutOrder);
                        Toaster.ShowSuccess($"Cut List CSV created: {filePath}\r\nCLICK TO OPEN LOCATION",
                            new ToastNotifications.Core.MessageOptions
                            {
                                UnfreezeOnMouseLeave = true,
                                NotificationClickAction = notification =>
                                {
                                    // Passing /select with the quoted path makes Windows Explorer
                                    // open the folder with the new file highlighted.
                                    Process.Start("explorer.exe", $"/select, \"{filePath}\"");
                                }
                            });
                    }
                }
            }

            // Elevation Reports
            foreach (var report in ElevationReports)
            {
                // Elevation rows have no CSV-by-id special cases for printing; they differ only by
                // taking the explorer's elevation filter.
                if (report.IsPrintChecked)
                {
                    // Rebuilt on every run from the latest explorer selection and copied into a
                    // HashSet. For example, two selected ids give a two-item filter, while an
                    // empty selection sends null and the report covers every elevation.
                    report.Options.ElevationFilter = _selectedElevationFilter?.Count > 0
                        ? _selectedElevationFilter.ToHashSet()
                        : null;
                    if (skipPreview)
                    {
                        await RouteSkipPreviewReportAsync(report.ReportDefinition.ReportId, report.Options,
                            report.ReportDefinition.Name, outputKind, printerName, dirPath, tally);
                    }
                    else
                    {
                        _reportService.ShowReport(report.ReportDefinition.ReportId, report.Options);
                    }
                }
                if (report.IsExportChecked)
                {
                    // Only these three report ids have a CSV export among the elevation rows.
                    if (report.ReportDefinition.ReportId == CalvobexReport.PartsPerElevation)
                    {
                        var filePath = $"{dirPath}\\PartsPerElevation-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        new ElevationExports().ExportPartsPerElevationCsv(_fendeVioReportDataSource, filePath, Toaster);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.PerElevationSummariesReport)
                    {
                        var filePath = $"{dirPath}\\CostPerElevation-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        new ElevationExports().ExportCostPerElevationCsv(_fendeVioReportDataSource, filePath, Toaster);
                    }
                    else if (report.ReportDefinition.ReportId == CalvobexReport.LaborReport)
                    {
                        var filePath = $"{dirPath}\\LaborPerElevation-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                        new ElevationExports().ExportLaborPerElevationCsv(_fendeVioReportDataSource, filePath, Toaster);
                    }
                }
            }

            // PdfOne: now that the loops are done, concatenate everything we
            // rendered into one document and drop it in the save directory.
            if (outputKind == ReportOutputKind.PdfOne && tally.CombinedPdfs.Count > 0)
            {
                // The PDFs are merged in the order they were rendered, which is the displayed row
                // order.
                var combined = PdfMerge.Merge(tally.CombinedPdfs);
                // With no job name the combined file is named after "Reports", and the name ends
                // in the same minute stamp used elsewhere.
                var safeName = _fileService.MakeFileSafeName(_appService.Job?.Name ?? "Reports");
                var combinedFilePath = $"{dirPath}\\{safeName}-Reports-{DateTime.Now:yyyyMMdd-HHmm}.pdf";
                System.IO.File.WriteAllBytes(combinedFilePath, combined);
                Toaster.ShowSuccess($"Saved combined report PDF to:\r\n{combinedFilePath}\r\nCLICK TO OPEN LOCATION",
                    new ToastNotifications.Core.MessageOptions
                    {
                        UnfreezeOnMouseLeave = true,
                        NotificationClickAction = _ => Process.Start("explorer.exe", $"/select, \"{combinedFilePath}\"")
                    });
            }
            else if (tally.PdfCount > 0)
            {
                Toaster.ShowSuccess($"Saved {tally.PdfCount} report PDF(s) to:\r\n{dirPath}\r\nCLICK TO OPEN LOCATION",
                    new ToastNotifications.Core.MessageOptions
                    {
                        UnfreezeOnMouseLeave = true,
                        NotificationClickAction = _ => Process.Start("explorer.exe", $"\"{dirPath}\"")
                    });
            }

            // The printer name is the one captured at the start of the run, the same one the
            // reports were sent to.
            if (tally.PrintedCount > 0)
            {
                Toaster.ShowSuccess($"Sent {tally.PrintedCount} report(s) to {printerName}.");
            }

            // For example, if two reports render to no bytes, both names are joined with commas
            // into a single warning rather than two toasts.
            if (tally.EmptyReports.Count > 0)
            {
                Toaster.ShowWarning(
                    $"No content for: {string.Join(", ", tally.EmptyReports)}.\r\nThese report(s) had no data and were skipped.");
            }
        }
        catch (Exception e)
        {
            Toaster.ShowError(e.ToString());
            _errorLogger.Catch(e, false);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// One instance lives for one run. PdfCount, CombinedPdfs and PrintedCount each belong to one
    /// output kind, and EmptyReports gathers names whose render returned null or no bytes in either
    /// PDF mode.
    /// </summary>
    private sealed class SkipPreviewTally
    {
        public int PdfCount { get; set; }
        public int PrintedCount { get; set; }
        public List<byte[]> CombinedPdfs { get; } = new();
        public List<string> EmptyReports { get; } = new();
    }

    /// <summary>
    /// Returns null, writing nothing, when the render yields null or no bytes. Otherwise the file
    /// is named after the file-safe report name plus the minute stamp, and File.WriteAllBytes
    /// overwrites any file already at that path.
    /// </summary>
    private async Task<string?> ExportReportToPdfAsync(CalvobexReport reportId, ReportOptions options, string dirPath, string reportName)
    {
        var bytes = await _reportService.RenderReportToPdf(reportId, options);
        if (bytes == null || bytes.Length == 0) return null;
        var safeName = _fileService.MakeFileSafeName(reportName);
        var filePath = $"{dirPath}\\{safeName}-{DateTime.Now:yyyyMMdd-HHmm}.pdf";
        System.IO.File.WriteAllBytes(filePath, bytes);
        return filePath;
    }

    /// <summary>
    /// Per-report output routing used when SaveReportsAsPdf (the "Skip Reports Preview"
    /// toggle) is on. Reports are tallied for the final per-kind success toast.
    /// </summary>
    private async Task RouteSkipPreviewReportAsync(CalvobexReport reportId,
                                                   ReportOptions options,
                                                   string reportName,
                                                   ReportOutputKind outputKind,
                                                   string? printerName,
                                                   string dirPath,
                                                   SkipPreviewTally tally)
    {
        // Any output kind other than these three does nothing here and is counted nowhere.
        switch (outputKind)
        {
            case ReportOutputKind.PdfIndividual:
            {
                var savedPath = await ExportReportToPdfAsync(reportId, options, dirPath, reportName);
                if (savedPath != null) tally.PdfCount++;
                else tally.EmptyReports.Add(reportName);
                break;
            }
            case ReportOutputKind.PdfOne:
            {
                // Stash the PDF; the toast fires once at the end after the merge.
                var bytes = await _reportService.RenderReportToPdf(reportId, options);
                if (bytes != null && bytes.Length > 0) tally.CombinedPdfs.Add(bytes);
                else tally.EmptyReports.Add(reportName);
                break;
            }
            case ReportOutputKind.Printer:
            {
                // A missing printer throws, and RunElevationReports catches it and ends the run.
                // Printing has no empty-report check, so each call that returns is counted as
                // printed.
                if (printerName == null)
                    throw new InvalidOperationException("No printer selected.");
                await _reportService.PrintReport(reportId, options, printerName);
                tally.PrintedCount++;
                break;
            }
        }
    }

    /// <summary>
    /// The list always starts with the two PDF options, followed by one option per installed
    /// printer. A saved printer that is no longer installed finds no match, and the selection falls
    /// back to the combined-PDF option.
    /// </summary>
    private void PopulateOutputOptionsAndRestoreSelection()
    {
        OutputOptions.Clear();
        OutputOptions.Add(ReportOutputOption.PdfIndividual());
        OutputOptions.Add(ReportOutputOption.PdfOne());

        foreach (string printer in PrinterSettings.InstalledPrinters)
            OutputOptions.Add(ReportOutputOption.Printer(printer));

        // The stored kind defaults to PdfOne's name, so a first run with nothing saved selects one
        // combined PDF.
        var savedKind = _localUserSettingsService
            .LoadLocalSetting(LocalSettingConstants.ReportOutputMode, ReportOutputKind.PdfOne.ToString())?.ToString();
        var savedPrinter = _localUserSettingsService
            .LoadLocalSetting(LocalSettingConstants.ReportPrinterName, string.Empty)?.ToString();

        ReportOutputOption? match = null;
        if (Enum.TryParse<ReportOutputKind>(savedKind, out var kind))
        {
            match = kind == ReportOutputKind.Printer
                ? OutputOptions.FirstOrDefault(o => o.Kind == ReportOutputKind.Printer && o.PrinterName == savedPrinter)
                : OutputOptions.FirstOrDefault(o => o.Kind == kind);
        }

        // Writing the field directly skips the setter's save, so restoring a choice does not store
        // it again. PdfOne is always present, which makes the final First() fallback unreachable
        // in practice.
        _selectedOutputOption = match ?? OutputOptions.FirstOrDefault(o => o.Kind == ReportOutputKind.PdfOne)
                              ?? OutputOptions.First();

        RaisePropertyChanged(nameof(SelectedOutputOption));
    }

    private DelegateCommand? _reorderReportsCommand;
    public DelegateCommand ReorderReportsCommand => _reorderReportsCommand ??= new DelegateCommand(SaveReportOrder);

    /// <summary>
    /// Each row is ranked by its id's position in the saved list, and unknown ids rank last.
    /// OrderBy is stable, so for example a saved list of 7 then 3 turns rows 3, 5, 7 into 7, 3, 5,
    /// with the unsaved 5 keeping its place behind them.
    /// </summary>
    private void ApplySavedReportOrder()
    {
        var order = _userSettingsService.RoamingUserSettings?.ReportSettings?.ReportOrder;
        if (order == null || order.Count == 0) return;

        int Rank(BatchReportItemViewModel r)
        {
            var i = order.IndexOf((int)r.ReportDefinition.ReportId);
            return i >= 0 ? i : int.MaxValue;
        }

        ReorderInPlace(Reports, Rank);
        ReorderInPlace(ElevationReports, Rank);
        KeepCustomerMarkupWithContractor(Reports);
    }

    /// <summary>
    /// Keeps each Customer Markup Summary report directly after its Markup Summary
    /// counterpart in the batch-reports list.
    /// </summary>
    private static void KeepCustomerMarkupWithContractor(ObservableCollection<BatchReportItemViewModel> reports)
    {
        KeepReportBeside(reports, CalvobexReport.MarkupSummaryReport, CalvobexReport.CustomerMarkupSummaryReport);
        KeepReportBeside(reports, CalvobexReport.LegacyMarkupSummaryReport, CalvobexReport.LegacyCustomerMarkupSummaryReport);
    }

    /// <summary>
    /// The follower's position is looked up again after it is removed. For example, with the anchor
    /// at 3 and the follower at 1, removing the follower moves the anchor to 2, and the follower is
    /// inserted at 3, directly after it.
    /// </summary>
    private static void KeepReportBeside(ObservableCollection<BatchReportItemViewModel> reports,
        CalvobexReport anchorId, CalvobexReport followerId)
    {
        var anchor = reports.FirstOrDefault(r => r.ReportDefinition.ReportId == anchorId);
        var follower = reports.FirstOrDefault(r => r.ReportDefinition.ReportId == followerId);
        // Nothing happens if either report is absent or already in place.
        if (anchor == null || follower == null) return;
        if (reports.IndexOf(follower) == reports.IndexOf(anchor) + 1) return;
        reports.Remove(follower);
        reports.Insert(reports.IndexOf(anchor) + 1, follower);
    }

    /// <summary>
    /// Decides, for every batch-report row, whether its OPTIONS control is lit: rows without
    /// an OPTIONS button never are; the others are lit when their report supports at least one
    /// option. The counts are gathered on a background thread.
    /// </summary>
    private async Task ApplyOptionAvailabilityAsync()
    {
        // The row list is copied before the await, so the counts are applied to the rows that
        // existed when the probe began.
        try
        {
            var items = Reports.Concat(ElevationReports).ToList();
            var reportIds = items.Select(i => (int)i.ReportDefinition.ReportId)
                .Distinct().ToList();
            // Each distinct report id is probed once on a pool thread. The loop below runs after
            // the await on the original context, which is where HasOptions is set.
            var countsByReport = await Task.Run(() => reportIds.ToDictionary(id => id, id =>
                _reportService.GetSupportedReportOptionCount(id)));

            foreach (var item in items)
            {
                if (!item.ShowOptionsButton)
                    item.HasOptions = false;
                else if (countsByReport.TryGetValue((int)item.ReportDefinition.ReportId, out var count))
                    item.HasOptions = count > 0;
            }
        }
        catch (Exception ex)
        {
            // Availability is cosmetic — a probe failure must never surface as an error,
            // and the buttons simply keep whatever availability they already have.
            _ = _errorLogger.Catch(ex);
        }
    }

    /// <summary>
    /// The collection is cleared and refilled rather than moved item by item; the row instances
    /// keep their identity and checked state.
    /// </summary>
    private static void ReorderInPlace(ObservableCollection<BatchReportItemViewModel> collection, Func<BatchReportItemViewModel, int> rank)
    {
        var sorted = collection.OrderBy(rank).ToList();
        collection.Clear();
        foreach (var item in sorted) collection.Add(item);
    }

    private void SaveReportOrder()
    {
        try
        {
            // Repair the pair beside each other before the order is persisted so the
            // saved order never carries the separation forward.
            KeepCustomerMarkupWithContractor(Reports);
            // With no roaming settings loaded yet, the order is silently not saved.
            var settings = _userSettingsService.RoamingUserSettings;
            if (settings == null)
                return;

            // One flat list holds the traditional ids followed by the elevation ids.
            // ApplySavedReportOrder ranks both collections against that same list, and each
            // collection keeps only its relative order.
            settings.ReportSettings ??= new ReportSettings();

            settings.ReportSettings.ReportOrder = Reports
                .Select(r => (int)r.ReportDefinition.ReportId)
                .Concat(ElevationReports.Select(r => (int)r.ReportDefinition.ReportId))
                .ToList();

            _userSettingsService.UpdateRoamingUserSettings(settings);
        }
        catch (Exception ex)
        {
            _ = _errorLogger.Catch(ex);
        }
    }

    /// <summary>
    /// Acts only for the optimized cut list and only while the team has never chosen a cut order.
    /// The dialog's true means longest first and false shortest first; a null answer saves nothing
    /// and the report still runs with the current order.
    /// </summary>
    private async Task IfCutListCheckOrderSet(BatchReportItemViewModel report)
    {
        if (report.ReportDefinition.ReportId == CalvobexReport.OptimizedCutListReport)
        {
            var teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();
            if (teamSetting.CutOrderHasBeenSet == false)
            {
                var longest = _messageDialog.CutsFromLongestOrShortestPrompt();
                if (longest.HasValue)
                {
                    teamSetting.CutOrder = longest == true ? CutsInOrder.LongestToShortest : CutsInOrder.ShortestToLongest;
                    teamSetting.CutOrderHasBeenSet = true;
                    await _userSettingsService.UpdateTeamWbpSettingsAsync(teamSetting);
                    // Also pushed to the report data source so the cut list printed in this same
                    // run uses the new order.
                    _fendeVioReportDataSource.CutOrder = teamSetting.CutOrder;
                }
            }
        }
    }

    /// <summary>
    /// An empty setting falls back to a folder under My Documents. {JobName} or {jobname} become
    /// the file-safe job name and {CurrentDate} or {currentdate} become yyyyMMdd; other casings
    /// stay literal. The directory is created before returning, and exceptions reach the caller.
    /// </summary>
    private string CreateBasePath()
    {
        var base_file_path = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.ReportBaseFilePath, null) as string;
        if (string.IsNullOrEmpty(base_file_path))
        {
            base_file_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FendeVio\\16\\{JobName}");
        }

        // With no job the name is empty, so the {JobName} placeholder simply disappears from the
        // path.
        var jobName = _fileService.MakeFileSafeName(_appService?.Job?.Name ?? "");
        var dateStr = DateTime.Now.ToString("yyyyMMdd");
        var dirPath = base_file_path.Replace("{JobName}", jobName).Replace("{jobname}", jobName)
                                    .Replace("{CurrentDate}", dateStr).Replace("{currentdate}", dateStr);
        _fileService.EnsureDirectoryExists(dirPath);
        return dirPath;
    }

    private DelegateCommand? _cancelCommand;

    public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

    /// <summary>
    /// WindowManager is assigned after construction, so this command is used only once the panel is
    /// shown.
    /// </summary>
    private void Cancel()
    {
        WindowManager.GoBack();
    }

    private DelegateCommand? _saveReportBasePathCommand;
    public DelegateCommand SaveReportBasePathCommand => _saveReportBasePathCommand ??= new DelegateCommand(SaveReportBasePath);

    /// <summary>
    /// A blank path is reset to the default under My Documents, and the setting is written only
    /// when the value differs from the stored string under an ordinal comparison.
    /// </summary>
    private void SaveReportBasePath()
    {
        if (string.IsNullOrEmpty(ReportBasePath))
        {
            ReportBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FendeVio\\16\\{JobName}");
        }

        if (_localUserSettingsService.LoadLocalSetting(LocalSettingConstants.ReportBaseFilePath, null) as string != this.ReportBasePath)
        {
            _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.ReportBaseFilePath, ReportBasePath, CreateShowErrorAction(Toaster));
        }
    }

    private DelegateCommand? _browseReportBasePathCommand;

    public DelegateCommand BrowseReportBasePathCommand => _browseReportBasePathCommand ??= new DelegateCommand(BrowseReportBasePath);

    /// <summary>
    /// The dialog starts in the current path only when that directory exists. A cancelled dialog
    /// (null) changes nothing, and a chosen folder is saved immediately as a literal path without
    /// placeholders.
    /// </summary>
    private void BrowseReportBasePath()
    {
        string? start_directory = null;
        if (!string.IsNullOrEmpty(ReportBasePath))
        {
            if (_fileService.DirectoryExists(ReportBasePath))
            {
                start_directory = ReportBasePath;
            }
        }

        var result = _fileService.OpenDirectoryDialog("Select where to save reports", start_directory);
        if (result == null)
        {
            return;
        }
        this.ReportBasePath = result;
        _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.ReportBaseFilePath, result, CreateShowErrorAction(Toaster));
    }

    private DelegateCommand<CalvobexReport?>? _showOptionsCommand;

    /// <summary>
    /// Opens a batch report's options view in the report options region.
    /// </summary>
    public DelegateCommand<CalvobexReport?> ShowOptionsCommand => _showOptionsCommand ??= new DelegateCommand<CalvobexReport?>(ShowOptions);

    /// <summary>
    /// Navigation errors are logged with the user-visible flag rather than thrown, so a failed view
    /// lookup stays inside the command.
    /// </summary>
    private void ShowOptions(CalvobexReport? reportId)
    {
        try
        {
            var navigationParameters = new NavigationParameters
            {
                { "ReportName", "Cut List" },
                { "ReportId", reportId }
            };
            RegionManager.RequestNavigate(ReportOptionsRegionName, "ReportOptionsView", navigationParameters);
        }
        catch (Exception ex)
        {
            _ = _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// The two subscriptions and the suppression flag published here are reversed one for one in
    /// Closed; the elevation event is delivered on the UI thread because its handler sets a bound
    /// property.
    /// </summary>
    public void Opening()
    {
        if (_appService.Job != null)
        {
            Title = "Reports";
        }
        EventAggregator.GetEvent<ExplorerElevationSelectionChangedEvent>().Subscribe(OnExplorerElevationSelectionChanged, ThreadOption.UIThread);
        _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;
        EventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(true);
    }

    /// <summary>
    /// Reloads the per-job data (report list, contacts, header templates) when the active
    /// job changes and its job cache is already loaded.
    /// </summary>
    public void OnActiveJobChangedAndLoaded(Job job)
    {
        // Reloads from JobDataCache.Model; when there is no cache it returns quietly, whereas
        // OnNavigatedTo throws in the same case.
        if (_appService.JobDataCache == null)
            return;
        LoadReportsForJob(_appService.JobDataCache.Model);
    }

    /// <summary>Clears every per-job binding when the active job is closed so no stale
    /// job's data remains in the panel.</summary>
    public void OnActiveJobClosed()
    {
        // Clearing runs under _isLoading, so setting SelectedTemplate to null and emptying the
        // slot collections trigger no template or job saves.
        _isLoading = true;
        try
        {
            Reports.Clear();
            ElevationReports.Clear();
            SavedTemplates.Clear();
            JobHeaderSlots.Clear();
            JobLeftSlots.Clear();
            JobRightSlots.Clear();
            TemplateHeaderSlots.Clear();
            TemplateLeftSlots.Clear();
            TemplateRightSlots.Clear();
            SelectedTemplate = null;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Clearing the prompt flag lets the next opening prompt for the My Company contact again, and
    /// the options region is removed only when it is registered.
    /// </summary>
    public void Closed()
    {
        EventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(false);
        EventAggregator.GetEvent<ExplorerElevationSelectionChangedEvent>().Unsubscribe(OnExplorerElevationSelectionChanged);
        _editorPermissionContext.ActiveJobChanged -= OnActiveJobPermissionChanged;
        _promptedForMyCompanyThisSession = false;
        if (RegionManager != null && RegionManager.Regions.ContainsRegionWithName(ReportOptionsRegionName))
            RegionManager.Regions.Remove(ReportOptionsRegionName);
    }

    /// <summary>
    /// The summary reads "All Elevations Selected" for 0, "1 Elevation Selected" for 1 and "3
    /// Elevations Selected" for 3.
    /// </summary>
    private void OnExplorerElevationSelectionChanged(IReadOnlyList<string> selectedIds)
    {
        _selectedElevationFilter = selectedIds;
        SelectedElevationSummary = selectedIds.Count == 0
            ? "All Elevations Selected"
            : $"{selectedIds.Count} Elevation{(selectedIds.Count == 1 ? "" : "s")} Selected";
    }

    /// <summary>
    /// Only CanEditActiveJob is re-announced; the team-settings flags are not raised here.
    /// </summary>
    private void OnActiveJobPermissionChanged(object? sender, EventArgs e)
    {
        RaisePropertyChanged(nameof(CanEditActiveJob));
    }

    /// <summary>
    /// Returning true makes Prism reuse this instance for every navigation to the view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    { }

    /// <summary>
    /// Unlike OnActiveJobChangedAndLoaded, a missing cache here is an error.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        if (_appService.JobDataCache == null)
            throw new InvalidOperationException("JobDataCache is null");
        LoadReportsForJob(_appService.JobDataCache.Model);
    }

    /// <summary>
    /// Steps run in this order: rebuild the rows, apply the saved order, probe options in the
    /// background, copy the job fields under _isLoading, restore local settings and the output
    /// choice, then start the template and contact loads without awaiting them.
    /// </summary>
    private void LoadReportsForJob(Job job)
    {
        Reports.Clear();
        ElevationReports.Clear();
        var reportDefinitions = _reportService.GetAllReportDefintions();
        foreach (var reportDefinition in reportDefinitions.Where(x => x.IsElevationReport == false && x.IsVisibleInBatchReportsView))
        {
            // Traditional rows start with null options, which RunElevationReports replaces with
            // the persisted options on each run.
            var batchReportItemViewModel = new BatchReportItemViewModel(reportDefinition, null)
            {
                // No OPTIONS button on the two Customer Markup Summary rows.
                ShowOptionsButton = reportDefinition.ReportId != CalvobexReport.CustomerMarkupSummaryReport
                    && reportDefinition.ReportId != CalvobexReport.LegacyCustomerMarkupSummaryReport
            };
            Reports.Add(batchReportItemViewModel);
        }
        // Elevation rows get a fresh ReportOptions at once, because RunElevationReports writes
        // ElevationFilter onto them without loading persisted options.
        ElevationReports.AddRange(reportDefinitions.Where(x => x.IsElevationReport && x.IsVisibleInBatchReportsView).Select(x => new BatchReportItemViewModel(x, new ReportOptions())));

        // Ordering comes before the availability probe; the probe is not awaited and updates the
        // rows whenever it finishes.
        ApplySavedReportOrder();
        _ = ApplyOptionAvailabilityAsync();

        // Assigning the job's values through the public setters raises change notifications, and
        // the flag stops each setter from patching the job right back.
        _isLoading = true;
        try
        {
            GlassPONumber = job.GlassPONumber;
            FinalPartsPONumber = job.FinalPartsPONumber;
            CompanyName = job.CompanyName;
            Phone = job.Phone;
            Email = job.Email;
            Estimator = job.Estimator;
        }
        finally
        {
            _isLoading = false;
        }
        // The default here is relative, so it and any other unrooted stored value are combined
        // under My Documents before being shown.
        ReportBasePath = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.ReportBaseFilePath, @"FendeVio\16\{JobName}") as string;
        if (!string.IsNullOrEmpty(ReportBasePath) && !Path.IsPathRooted(ReportBasePath))
        {
            ReportBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ReportBasePath);
        }

        var reportSaveLocal = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.ReportSaveAsPdf, false);
        // The stored value may come back as a bool or as text. "true" or "True" parse to true, and
        // anything else, including null, gives false.
        _saveReportsAsPdf = reportSaveLocal is bool b ? b : bool.TryParse(reportSaveLocal?.ToString(), out var parsed) && parsed;
        RaisePropertyChanged(nameof(SaveReportsAsPdf));

        // This must come after the job fields but needs no _isLoading, because the selection is
        // written to the backing field directly.
        PopulateOutputOptionsAndRestoreSelection();

        // The two loads run concurrently and each catches and logs its own errors, so discarding
        // the tasks loses no failures.
        _ = LoadHeaderTemplatesAsync(job);
        _ = LoadContactsAsync(job);

        // If the user landed on the Header Settings tab already, nudge again — but only
        // once per session.
        if (SelectedTabIndex == HeaderSettingsTabIndex)
            PromptForMyCompanyIfNeeded();
    }

    /// <summary>
    /// Settle delay before <see cref="PromptForMyCompanyIfNeeded"/> asks the user to set up
    /// their My Company contact when none exists yet. The prompt fires at most once per
    /// session.
    /// </summary>
    private const int MyCompanyPromptSettleDelayMs = 2000;

    /// <summary>
    /// Returns at once when already prompted this session or when a My Company contact exists.
    /// Otherwise it waits, checks again, confirms the Header Settings tab is still open, creates
    /// the contact and opens it for editing. It is async void, so every await is wrapped in its own
    /// try/catch.
    /// </summary>
    private async void PromptForMyCompanyIfNeeded()
    {
        if (_promptedForMyCompanyThisSession) return;

        if (_userSettingsService.MyCompanyContact != null)
        {
            // Contact already exists — nothing to do, and don't burn the once-per-session
            // flag so a future state where it disappears can still prompt.
            return;
        }

        // Mark as prompted now and wait a short settle window before re-checking.
        _promptedForMyCompanyThisSession = true;
        // A failed delay is logged and ends the attempt, with the session flag already used up.
        try
        {
            await Task.Delay(MyCompanyPromptSettleDelayMs);
        }
        catch (Exception delayEx)
        {
            _ = _errorLogger.Catch(delayEx, true);
            return;
        }

        // After the settle delay, re-check whether the contact has been created meanwhile.
        if (_userSettingsService.MyCompanyContact != null)
            return;

        // We may have left the Header Settings tab during the settle delay — bail rather
        // than ambushing the user with a modal on a tab they're no longer looking at.
        if (SelectedTabIndex != HeaderSettingsTabIndex)
            return;

        try
        {
            // null means the contact was not created (declined or dismissed).
            var created = await _reportReadinessService.EnsureMyCompanyContactAsync();
            // A null result ends the attempt quietly, and the flag stays set, so this session does
            // not ask again.
            if (created == null)
                return;

            // If the user already navigated away from the Header Settings tab while the
            // dialog was up, the contact has still been created — but don't open the
            // editor on a tab they're no longer on.
            if (SelectedTabIndex != HeaderSettingsTabIndex)
                return;

            // The message is shown before the editor so the user knows the contact already exists
            // even if they close the editor without saving.
            _messageDialog.ShowMessage(
                "We've generated your company contact from your user and company settings.\n\nWe'll open it next so you can review the fields and save any changes. If you'd rather skip that step, no problem — the contact has already been created and is ready to use in your report headers.",
                "Your company contact is ready");

            // Open ContactItemView in Edit mode so the user can review/save the generated contact.
            var contactVm = new ContactViewModel(created)
            {
                IsMyCompany = true
            };

            // The editor opens as a modal dialog in Edit mode on the newly created contact, marked
            // as the My Company contact.
            var navigationParameters = new NavigationParameters
            {
                { "request", new ContactItemViewNavigationRequest(ModificationMode.Edit, contactVm) }
            };
            WindowManager.ShowDialog("ContactItemView", navigationParameters);
        }
        catch (Exception ex)
        {
            _ = _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Returns the error callback handed to SaveLocalSetting. The toast freezes while hovered, and
    /// clicking it logs the exception with the user-visible flag and then closes it.
    /// </summary>
    public Action<string, Exception> CreateShowErrorAction(ToastNotifications.Notifier toaster)
    {
        return (msg, ex) =>
        {
            toaster.ShowError(msg, new ToastNotifications.Core.MessageOptions
            {
                FreezeOnMouseEnter = true,
                UnfreezeOnMouseLeave = true,
                NotificationClickAction = x =>
                {
                    _ = _errorLogger.Catch(ex, true);
                    x.Close();
                }
            });
        };
    }

    private DelegateCommand<string?>? _addContactCommand;
    public DelegateCommand<string?> AddContactCommand => _addContactCommand ??= new DelegateCommand<string?>(AddContact);

    /// <summary>
    /// The dialog result is null on cancel. "Contractor" and "Developer" pick those fields, and any
    /// other value, including null, sets Architect. Each assignment then triggers the job save
    /// through the property setter.
    /// </summary>
    private void AddContact(string? contactType)
    {
        try
        {
            var navParams = new NavigationParameters
            {
                { "request", new ContactItemViewNavigationRequest(ModificationMode.Create, null) }
            };
            var newContactVm = (ContactViewModel?)WindowManager.ShowDialog("ContactItemView", navParams);
            if (newContactVm == null) return;

            switch (contactType)
            {
                case "Contractor": Contractor = newContactVm.ToModel(); break;
                case "Developer": Developer = newContactVm.ToModel(); break;
                default: Architect = newContactVm.ToModel(); break;
            }
        }
        catch (Exception e)
        {
            QuickToaster?.ShowError(e.Message);
        }
    }

    private DelegateCommand? _editPersonalHeaderInfoCommand;

    /// <summary>
    /// Opens a small modal letting the user view/edit their personal header-info values
    /// (Name, Phone, Email). On Save, RoamingUserSettings.ReportSettings is updated
    /// and persisted via IUserSettingsService.UpdateRoamingUserSettings.
    /// </summary>
    public DelegateCommand EditPersonalHeaderInfoCommand => _editPersonalHeaderInfoCommand ??= new DelegateCommand(EditPersonalHeaderInfo);

    /// <summary>
    /// Blank or whitespace-only stored values show the user's account details instead. The answers
    /// are trimmed, so clearing a field stores an empty string and the account value returns as the
    /// default next time. A key missing from the result leaves its stored value unchanged.
    /// </summary>
    private void EditPersonalHeaderInfo()
    {
        try
        {
            var settings = _userSettingsService.RoamingUserSettings;
            if (settings == null)
            {
                Toaster.ShowError("Unable to edit your info — roaming user settings are not loaded yet.");
                return;
            }
            settings.ReportSettings ??= new ReportSettings();
            var reportSettings = settings.ReportSettings;

            // With both name parts missing the result is an empty string, and with only a first
            // name the trailing space is trimmed away.
            var userFullName = ($"{User?.FirstName} {User?.LastName}").Trim();

            var initialValues = new Dictionary<string, string?>
            {
                { "Name", string.IsNullOrWhiteSpace(reportSettings.PersonalHeaderName) ? userFullName : reportSettings.PersonalHeaderName },
                { "Phone", string.IsNullOrWhiteSpace(reportSettings.PersonalHeaderPhone) ? User?.PhoneNumber : reportSettings.PersonalHeaderPhone },
                { "Email", string.IsNullOrWhiteSpace(reportSettings.PersonalHeaderEmail) ? User?.Email : reportSettings.PersonalHeaderEmail }
            };

            var result = _messageDialog.InputModal("My Report Header Info", initialValues, "Save", null);
            if (result == null) return; // Cancelled

            if (result.TryGetValue("Name", out var name))
                reportSettings.PersonalHeaderName = name?.Trim();
            if (result.TryGetValue("Phone", out var phone))
                reportSettings.PersonalHeaderPhone = phone?.Trim();
            if (result.TryGetValue("Email", out var email))
                reportSettings.PersonalHeaderEmail = email?.Trim();

            _userSettingsService.UpdateRoamingUserSettings(settings);
            Toaster.ShowSuccess("Your report header info was saved.");
        }
        catch (Exception e)
        {
            _ = _errorLogger.Catch(e, true);
        }
    }

    private DelegateCommand? _editMyCompanyContactCommand;

    /// <summary>
    /// Opens the existing My Company contact (or generates one on first call) in
    /// ContactItemView for editing. The shared
    /// <see cref="IReportReadinessService.EnsureMyCompanyContactAsync"/> either returns the
    /// existing contact or creates one.
    /// </summary>
    public DelegateCommand EditMyCompanyContactCommand => _editMyCompanyContactCommand
        ??= new DelegateCommand(() => { _ = EditMyCompanyContactAsync(); });

    /// <summary>
    /// A null contact shows an error toast; otherwise the contact opens in the same Edit-mode
    /// dialog that PromptForMyCompanyIfNeeded uses.
    /// </summary>
    private async Task EditMyCompanyContactAsync()
    {
        try
        {
            var contact = await _reportReadinessService.EnsureMyCompanyContactAsync();
            if (contact == null)
            {
                Toaster.ShowError("Unable to open your company contact — team settings may not be loaded yet.");
                return;
            }

            var contactVm = new ContactViewModel(contact)
            {
                IsMyCompany = true
            };

            var navParams = new NavigationParameters
            {
                { "request", new ContactItemViewNavigationRequest(ModificationMode.Edit, contactVm) }
            };
            WindowManager.ShowDialog("ContactItemView", navParams);
        }
        catch (Exception e)
        {
            _ = _errorLogger.Catch(e, true);
        }
    }

    private DelegateCommand? _clearSelectedTemplateCommand;
    public DelegateCommand ClearSelectedTemplateCommand => _clearSelectedTemplateCommand ??= new DelegateCommand(() => SelectedTemplate = null);

    private DelegateCommand? _previewHeaderLayoutCommand;

    /// <summary>
    /// Shows a Final Summary report preview so the user can check the header layout.
    /// </summary>
    public DelegateCommand PreviewHeaderLayoutCommand => _previewHeaderLayoutCommand ??= new DelegateCommand(PreviewHeaderLayout);

    /// <summary>
    /// Errors from the preview are logged with the user-visible flag rather than escaping this
    /// async void handler.
    /// </summary>
    private async void PreviewHeaderLayout()
    {
        try
        {
            await _reportService.ShowReport(CalvobexReport.FinalSummary, false);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    private DelegateCommand? _saveAsNewTemplateCommand;
    public DelegateCommand SaveAsNewTemplateCommand => _saveAsNewTemplateCommand ??= new DelegateCommand(
        SaveAsNewTemplate,
        () => CanManageTeamSettings);

    /// <summary>
    /// Returns before anything happens until team settings are loaded. Seeding ensures the default
    /// templates exist before a name is checked against them.
    /// </summary>
    private void SaveAsNewTemplate()
    {
        if (_cachedTeamSettings == null) return;

        // Ensure template defaults exist on the settings we're about to mutate.
        ReportHeaderLayoutDefaults.EnsureSeeded(_cachedTeamSettings);

        // This is the live HeaderLayouts list inside _cachedTeamSettings, so adding to it or
        // replacing a mapping changes what QueueTeamSettingsSave persists.
        var templates = _cachedTeamSettings.HeaderLayouts;

        // Loop so the user can try again after an empty name or a declined overwrite.
        // The message is shown in the name prompt on the next pass.
        string? validationMessage = null;

        // The loop ends only on cancel, on an overwrite or on an add. An empty name sets the
        // message for the next prompt, and a declined overwrite re-prompts with no message.
        while (true)
        {
            var result = _messageDialog.InputModal(
                "Save As New Template",
                new Dictionary<string, string?>
                {
                    { "Template Name", "" }
                },
                "Save Template",
                validationMessage);

            if (result == null) return;

            // Surrounding spaces are trimmed, so "  " counts as empty and " Main " is stored as
            // "Main".
            var name = result["Template Name"]?.Trim() ?? "";
            if (name.Length < 1)
            {
                validationMessage = "Template name must not be empty.";
                continue;
            }

            // Capture the current job header before deciding overwrite-vs-add.
            var template = ReportHeaderLayoutDefaults.CloneMapping(BuildMappingFromSlots(JobHeaderSlots, Logo.RawBytes));

            // The match ignores case, so saving "main" over an existing "Main" overwrites it and
            // keeps the existing name's casing. The job mapping is cloned so the template does not
            // share slot objects with the job.
            var existingMatch = templates.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existingMatch != null)
            {
                var wantsOverwrite = _messageDialog.Prompt(
                    $"A template named '{name}' already exists. Overwrite it?",
                    "Name Already In Use");

                if (!wantsOverwrite)
                {
                    validationMessage = null;
                    continue;
                }

                existingMatch.Mapping = template;
                QueueTeamSettingsSave();
                RebuildSavedTemplatesCollection(existingMatch);
                Toaster.ShowSuccess($"Template '{name}' updated.");
                return;
            }

            // Add path
            var newLayout = new ReportHeaderLayout
            {
                Name = name,
                Mapping = template
            };
            // The new layout is appended to the team list, and RebuildSavedTemplatesCollection
            // then shows it in sorted position and selects it.
            templates.Add(newLayout);
            QueueTeamSettingsSave();
            RebuildSavedTemplatesCollection(newLayout);

            Toaster.ShowSuccess($"Template '{name}' saved.");
            return;
        }
    }

    private DelegateCommand<string?>? _setDefaultTemplateCommand;

    public DelegateCommand<string?> SetDefaultTemplateCommand => _setDefaultTemplateCommand ??= new DelegateCommand<string?>(
        SetDefaultTemplate,
        _ => CanManageTeamSettings);

    /// <summary>
    /// Lookup ignores case, and the template's own Name is stored as the default, not the argument,
    /// so "main" saves as "Main".
    /// </summary>
    private void SetDefaultTemplate(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return;
        if (_cachedTeamSettings?.HeaderLayouts == null) return;
        var template = _cachedTeamSettings.HeaderLayouts.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        if (template == null) return;

        if (!_messageDialog.Prompt(
                $"Set '{template.Name}' as YOUR default header template for new jobs?\n\nThis is a per-user preference — it only affects jobs you create. Existing jobs keep their current header values.",
                "Set Your Default for New Jobs?"))
        {
            return;
        }

        var settings = _userSettingsService.RoamingUserSettings;
        if (settings?.ReportSettings == null)
        {
            Toaster.ShowError("Unable to save your default — roaming user settings are not loaded yet.");
            return;
        }
        settings.ReportSettings.DefaultHeaderLayoutName = template.Name;
        _userSettingsService.UpdateRoamingUserSettings(settings);

        RaisePropertyChanged(nameof(DefaultTemplateName));
        Toaster.ShowSuccess($"'{template.Name}' is now your default template for new jobs.");
    }

    private DelegateCommand<string?>? _deleteTemplateCommand;

    /// <summary>
    /// Delete a named template from the team's HeaderLayouts. Refused when it's the last
    /// remaining template — we always keep at least one so the picker list is never empty.
    /// </summary>
    public DelegateCommand<string?> DeleteTemplateCommand => _deleteTemplateCommand ??= new DelegateCommand<string?>(
        DeleteTemplate,
        _ => CanManageTeamSettings);

    /// <summary>
    /// The last-template check runs before the name lookup, so with a single template even an
    /// unknown name shows the refusal message.
    /// </summary>
    private void DeleteTemplate(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return;
        if (_cachedTeamSettings?.HeaderLayouts == null) return;

        // One template is the minimum; deleting is refused at a count of one and allowed from two
        // upward.
        if (_cachedTeamSettings.HeaderLayouts.Count <= 1)
        {
            _messageDialog.ShowMessage(
                "At least one header template must exist. Create another template before deleting this one.",
                "Cannot Delete Last Template");
            return;
        }

        var template = _cachedTeamSettings.HeaderLayouts
            .FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        if (template == null) return;

        var wasUserDefaultForNewJobs = string.Equals(
            _userSettingsService.RoamingUserSettings?.ReportSettings?.DefaultHeaderLayoutName,
            template.Name,
            StringComparison.OrdinalIgnoreCase);

        // Team-based consequence warning — the template is shared with the whole team.
        var message =
            $"Delete the team template '{template.Name}'?\n\n"
            + "This template is shared with everyone on your team. Deleting it removes it from their template list too, and anyone currently picking templates for a job will no longer see it.\n\n"
            + "Existing jobs that were set up using this template keep their current header values — jobs store a copy of the header, not a live link.\n\n"
            + "Teammates who had this selected as their personal default for new jobs will fall back to a stock header mapping on their next new job until they pick a new default.";
        // The extra warning appears only when this user's own default points at the template being
        // deleted.
        if (wasUserDefaultForNewJobs)
        {
            message += $"\n\nHeads up: this is currently YOUR default for new jobs. After deletion, your next new job will fall back to a stock header mapping until you pick a new default.";
        }
        message += "\n\nThis action cannot be undone.";

        if (!_messageDialog.Prompt(message, $"Delete Team Template '{template.Name}'?"))
            return;

        // The layout is removed from the cached team settings first, and those settings, now
        // without it, are then persisted.
        _cachedTeamSettings.HeaderLayouts.Remove(template);

        QueueTeamSettingsSave();

        // Clear the per-user default if it pointed at the deleted template.
        if (wasUserDefaultForNewJobs)
        {
            // Only this user's default is cleared here; teammates whose default named the deleted
            // template keep that name in their own settings.
            var settings = _userSettingsService.RoamingUserSettings;
            if (settings?.ReportSettings != null)
            {
                settings.ReportSettings.DefaultHeaderLayoutName = null;
                _userSettingsService.UpdateRoamingUserSettings(settings);
            }
        }

        // If the deleted template was the active selection, clear it.
        var shouldClearSelection = ReferenceEquals(_selectedTemplate, template);
        // A deleted selection is not found in the rebuilt list and is cleared; any other selection
        // is kept as the same object, so its slot view models survive.
        RebuildSavedTemplatesCollection(shouldClearSelection ? null : _selectedTemplate);
        RaisePropertyChanged(nameof(DefaultTemplateName));
    }

    private DelegateCommand? _syncJobFromTemplateCommand;
    public DelegateCommand SyncJobFromTemplateCommand => _syncJobFromTemplateCommand ??= new DelegateCommand(SyncJobFromTemplate);

    /// <summary>
    /// Slots and logo are copied under _isLoading, so neither the eight slot listeners nor the logo
    /// handler fire their own save, and a single debounced save follows the copy.
    /// </summary>
    private void SyncJobFromTemplate()
    {
        if (SelectedTemplate == null) return;

        if (!_messageDialog.Prompt(
                $"Replace the Job Header Fields with values from template '{SelectedTemplate.Name}'?",
                "Apply Template to Job?"))
            return;

        _isLoading = true;
        try
        {
            // Values are copied by index, so template slot 3 lands in job slot 3 and the left and
            // right columns line up.
            CopySlotValues(TemplateHeaderSlots, JobHeaderSlots);
            Logo.ApplyBytes(SelectedTemplate.Mapping.LogoImageBytes);
        }
        finally
        {
            _isLoading = false;
        }
        _debouncedJobSlotSave();
    }

    private DelegateCommand? _syncTemplateFromJobCommand;
    public DelegateCommand SyncTemplateFromJobCommand => _syncTemplateFromJobCommand ??= new DelegateCommand(
        SyncTemplateFromJob,
        () => CanManageTeamSettings);

    /// <summary>
    /// Values are copied into the template slot view models under _isLoading, so
    /// OnTemplateSlotChanged does not rebuild and save once per property. The mapping is then
    /// rebuilt once, using the job's logo.
    /// </summary>
    private void SyncTemplateFromJob()
    {
        if (SelectedTemplate == null) return;

        if (!_messageDialog.Prompt(
                $"Replace template '{SelectedTemplate.Name}' values with the current Job Header Fields?",
                "Save Job to Template?"))
            return;

        _isLoading = true;
        try
        {
            CopySlotValues(JobHeaderSlots, TemplateHeaderSlots);
        }
        finally
        {
            _isLoading = false;
        }

        if (_cachedTeamSettings != null)
        {
            // A new Mapping object carries the job logo bytes into the template, replacing the
            // template's previous logo.
            SelectedTemplate.Mapping = BuildMappingFromSlots(TemplateHeaderSlots, Logo.RawBytes);
            QueueTeamSettingsSave();
            // Raised so the Template Logo tab re-reads the logo; the cached image is replaced only
            // when the byte array reference has changed.
            RaisePropertyChanged(nameof(SelectedTemplateLogoImage));
            RaisePropertyChanged(nameof(HasSelectedTemplateLogo));
        }
    }

    private static ReportHeaderMapping BuildMappingFromSlots(IReadOnlyList<ReportHeaderSlotViewModel> slots, byte[]? logoBytes)
    {
        // A new mapping is built on every call. Slots past the eighth are dropped, and a slot
        // without a selected field is stored as ReportHeaderField.None.
        return new ReportHeaderMapping
        {
            // Only the first 8 slots participate in the layout.
            Slots = slots.Take(8).Select(s => new ReportHeaderSlot(s.CustomLabel, s.SelectedField?.Field ?? ReportHeaderField.None)
            {
                StaticTextValue = s.StaticTextValue
            }).ToList(),
            LogoImageBytes = logoBytes
        };
    }

    /// <summary>
    /// Hands the whole cached settings object, with every layout, to UpdateTeamWbpSettings; it does
    /// nothing until templates have loaded.
    /// </summary>
    private void QueueTeamSettingsSave()
    {
        if (_cachedTeamSettings == null) return;
        _userSettingsService.UpdateTeamWbpSettings(_cachedTeamSettings);
    }

    /// <summary>
    /// Persists the job-level header fields and contacts to the job.
    /// </summary>
    private async Task SaveJobFieldsAsync()
    {
        // Every field is copied from the view model on each call, so the latest values of all nine
        // go up together in one patch, whichever property changed.
        var job = _appService.Job;
        if (job == null) return;
        try
        {
            job.GlassPONumber = GlassPONumber;
            job.FinalPartsPONumber = FinalPartsPONumber;
            job.CompanyName = CompanyName;
            job.Phone = Phone;
            job.Email = Email;
            job.Estimator = Estimator;
            job.Architect = Architect;
            job.Developer = Developer;
            job.Contractor = Contractor;
            await _apiClient.JobPatchClient.UpdateJob(job);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// When the API returns null, neither the contact fields nor the logo are filled.
    /// </summary>
    private async Task LoadContactsAsync(Job job)
    {
        try
        {
            var contacts = await _apiClient.Contacts.GetAllContactsAsync();
            if (contacts == null) return;

            _isLoading = true;
            try
            {
                // The list is stored first because ResolveContact appends missing job contacts to
                // it, so those appear in Contacts as well.
                Contacts = contacts.ToList();
                Architect = ResolveContact(job.Architect, Contacts);
                Developer = ResolveContact(job.Developer, Contacts);
                Contractor = ResolveContact(job.Contractor, Contacts);

                // Restore the job-level logo override and hand the logo VM the
                // My Company and job contacts to fall back on.
                Logo.LoadFrom(
                    job.ReportHeaderMapping?.LogoImageBytes,
                    _userSettingsService.MyCompanyContact,
                    new[] { Architect, Contractor, Developer });
            }
            finally
            {
                _isLoading = false;
            }
        }
        catch (Exception e)
        {
            _errorLogger.Catch(e, true);
        }
    }

    /// <summary>
    /// A contact not present in the list is appended and returned as-is. A listed contact is
    /// returned only when its serialized JSON is identical to the job's copy; otherwise the job's
    /// copy, with whatever differs, is kept.
    /// </summary>
    private static ContactModel? ResolveContact(ContactModel? jobContact, List<ContactModel> allContacts)
    {
        if (jobContact == null) return null;
        var match = allContacts.FirstOrDefault(c => c.Id == jobContact.Id);
        if (match == null)
        {
            allContacts.Add(jobContact);
            return jobContact;
        }
        // Use the listed contact only when it is identical to the job's copy
        // (serialized-JSON deep equality); otherwise keep the job's copy.
        return Newtonsoft.Json.Linq.JToken.DeepEquals(
            Newtonsoft.Json.Linq.JToken.FromObject(jobContact),
            Newtonsoft.Json.Linq.JToken.FromObject(match))
            ? match
            : jobContact;
    }

    /// <summary>
    /// Listeners come off the old view models before the collections are cleared. The padded slots
    /// are then split four and four into left and right columns, and listeners are added back only
    /// after the build so its own assignments raise no saves.
    /// </summary>
    private void RebuildJobSlotViewModels(ReportHeaderMapping mapping)
    {
        UnsubscribeJobSlotListeners();
        JobHeaderSlots.Clear();
        JobLeftSlots.Clear();
        JobRightSlots.Clear();

        var padded = PadTo8(mapping.Slots);

        _isLoading = true;
        try
        {
            for (int i = 0; i < 8; i++)
            {
                var vm = BuildSlotVm(padded[i]);
                JobHeaderSlots.Add(vm);
                (i < 4 ? JobLeftSlots : JobRightSlots).Add(vm);
            }
        }
        finally
        {
            _isLoading = false;
        }
        SubscribeJobSlotListeners();
    }

    /// <summary>
    /// Unlike the job version, this does not touch listeners; the SelectedTemplate setter handles
    /// them around the call. A template with no Mapping shows eight empty slots.
    /// </summary>
    private void RebuildTemplateSlotViewModelsFromSelection()
    {
        TemplateHeaderSlots.Clear();
        TemplateLeftSlots.Clear();
        TemplateRightSlots.Clear();

        if (_selectedTemplate == null) return;

        var padded = PadTo8(_selectedTemplate.Mapping?.Slots ?? new List<ReportHeaderSlot>());

        _isLoading = true;
        try
        {
            for (int i = 0; i < 8; i++)
            {
                var vm = BuildSlotVm(padded[i]);
                TemplateHeaderSlots.Add(vm);
                (i < 4 ? TemplateLeftSlots : TemplateRightSlots).Add(vm);
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// A stored field with no matching item leaves SelectedField null, and BuildMappingFromSlots
    /// then writes it back as None.
    /// </summary>
    private ReportHeaderSlotViewModel BuildSlotVm(ReportHeaderSlot slot)
    {
        return new ReportHeaderSlotViewModel(AvailableHeaderFields)
        {
            CustomLabel = slot.CustomLabel,
            // Resolve the field-enum back to the shared AvailableHeaderFields instance.
            SelectedField = AvailableHeaderFields.FirstOrDefault(f => f.Field == slot.Field),
            StaticTextValue = slot.StaticTextValue
        };
    }

    /// <summary>
    /// Always returns a new list of exactly eight. Three stored slots gain five empty None slots,
    /// ten are cut to the first eight, and the source list is never modified.
    /// </summary>
    private static List<ReportHeaderSlot> PadTo8(List<ReportHeaderSlot> source)
    {
        if (source.Count >= 8) return source.Take(8).ToList();
        return source.Concat(Enumerable.Range(0, 8 - source.Count).Select(_ => new ReportHeaderSlot("", ReportHeaderField.None))).ToList();
    }

    /// <summary>
    /// These handlers must be attached and detached in pairs around each rebuild, always on the
    /// same instances.
    /// </summary>
    private void SubscribeJobSlotListeners()
    {
        foreach (var vm in JobHeaderSlots) vm.PropertyChanged += OnJobSlotChanged;
    }
    private void UnsubscribeJobSlotListeners()
    {
        foreach (var vm in JobHeaderSlots) vm.PropertyChanged -= OnJobSlotChanged;
    }
    private void SubscribeTemplateSlotListeners()
    {
        foreach (var vm in TemplateHeaderSlots) vm.PropertyChanged += OnTemplateSlotChanged;
    }
    private void UnsubscribeTemplateSlotListeners()
    {
        foreach (var vm in TemplateHeaderSlots) vm.PropertyChanged -= OnTemplateSlotChanged;
    }

    /// <summary>
    /// Any property change on any job slot, including label, field or static text, queues the one
    /// debounced job save.
    /// </summary>
    private void OnJobSlotChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_isLoading) return;
        _debouncedJobSlotSave();
    }

    /// <summary>
    /// The mapping is rebuilt from all eight template slots but keeps the template's own logo
    /// bytes. The whole team settings object is persisted on every single property change, with no
    /// debounce.
    /// </summary>
    private void OnTemplateSlotChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_isLoading) return;
        if (!CanManageTeamSettings) return; // Read-only guard matches SaveAsNew/Set-Default/Delete/SyncFromTemplate.
        if (_selectedTemplate == null || _cachedTeamSettings == null) return;
        _selectedTemplate.Mapping = BuildMappingFromSlots(TemplateHeaderSlots, _selectedTemplate.Mapping.LogoImageBytes);
        QueueTeamSettingsSave();
    }

    /// <summary>
    /// Slot edits, logo changes and template-to-job syncs all flow through this one
    /// job-level persist of the job's ReportHeaderMapping.
    /// </summary>
    private async void ExecuteDebouncedJobSlotSave()
    {
        // Async void and run after the debounce, so it reads the slots and logo as they stand when
        // it runs; failures are logged, never thrown.
        var job = _appService.Job;
        if (job == null) return;
        try
        {
            job.ReportHeaderMapping = BuildMappingFromSlots(JobHeaderSlots, Logo.RawBytes);
            await _apiClient.JobPatchClient.UpdateJob(job);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Values are copied index by index up to the shorter list. SelectedField is the same shared
    /// instance from AvailableHeaderFields, so no lookup is needed.
    /// </summary>
    private static void CopySlotValues(IReadOnlyList<ReportHeaderSlotViewModel> from, IReadOnlyList<ReportHeaderSlotViewModel> to)
    {
        int n = Math.Min(from.Count, to.Count);
        for (int i = 0; i < n; i++)
        {
            to[i].CustomLabel = from[i].CustomLabel;
            to[i].SelectedField = from[i].SelectedField;
            to[i].StaticTextValue = from[i].StaticTextValue;
        }
    }

    /// <summary>
    /// Seeding runs on every load, but settings are written back only when EnsureSeeded reports it
    /// added defaults. The cache is assigned before that write, so the template commands work even
    /// while it is pending.
    /// </summary>
    private async Task LoadHeaderTemplatesAsync(Job job)
    {
        try
        {
            var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
            var seeded = ReportHeaderLayoutDefaults.EnsureSeeded(teamSettings);
            _cachedTeamSettings = teamSettings;

            if (seeded)
                await _userSettingsService.UpdateTeamWbpSettingsAsync(teamSettings);

            // Passing null clears any template selection, so each load starts with no template
            // chosen.
            RebuildSavedTemplatesCollection(null);
            RaisePropertyChanged(nameof(DefaultTemplateName));

            // Hydrate the job-level header slots view model from the persisted job mapping
            // (independent of any template binding).
            var jobMapping = job.ReportHeaderMapping ?? ReportHeaderMapping.CreateDefault();
            // A job with no stored mapping is shown with the default mapping, and nothing is saved
            // until the user edits a slot.
            RebuildJobSlotViewModels(jobMapping);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Rebuilds SavedTemplates from _cachedTeamSettings.HeaderLayouts (sorted alphabetically by Name using
    /// OrdinalIgnoreCase) and re-applies selection.
    /// Call whenever HeaderLayouts mutates.
    /// </summary>
    private void RebuildSavedTemplatesCollection(ReportHeaderLayout? preserveSelection)
    {
        // Only the displayed copy is sorted; HeaderLayouts itself keeps its stored order.
        SavedTemplates.Clear();
        if (_cachedTeamSettings?.HeaderLayouts != null)
        {
            foreach (var layout in _cachedTeamSettings.HeaderLayouts.OrderBy(l => l.Name, StringComparer.OrdinalIgnoreCase))
                SavedTemplates.Add(layout);
        }

        // Keep the caller's selection if it's still in the list; otherwise clear it.
        if (preserveSelection != null && SavedTemplates.Contains(preserveSelection))
        {
            // Re-selecting the same object returns early in the setter, so a kept selection keeps
            // its slot view models and listeners.
            SelectedTemplate = preserveSelection;
        }
        else
        {
            SelectedTemplate = null;
        }

        RebuildTemplateContextMenus();
    }

    /// <summary>
    /// Each item carries its template's name for the shared command. The new lists are assigned
    /// rather than edited, so bound menus refresh after every rebuild.
    /// </summary>
    private void RebuildTemplateContextMenus()
    {
        var defaultItems = new List<MenuItemViewModel>();
        var deleteItems = new List<MenuItemViewModel>();
        foreach (var template in SavedTemplates)
        {
            defaultItems.Add(new MenuItemViewModel(template.Name, SetDefaultTemplateCommand));
            deleteItems.Add(new MenuItemViewModel(template.Name, DeleteTemplateCommand));
        }
        DefaultTemplateContextMenuItems = defaultItems;
        DeleteTemplateContextMenuItems = deleteItems;
    }

    /// <summary>
    /// Lookup or removal failures are logged with the user-visible flag instead of being thrown to
    /// the caller.
    /// </summary>
    internal void ClosePrintSettings()
    {
        try
        {
            var region = RegionManager.Regions[ReportOptionsRegionName];
            if (region.Views.Any())
                region.RemoveAll();
        }
        catch (Exception ex)
        {
            _ = _errorLogger.Catch(ex, true);
        }
    }
}
