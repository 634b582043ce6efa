/*
 * Lets the user choose which field prints in each slot of small and large cut-list labels and
 * glass labels, then opens the matching label report. The constructor reads the roaming user
 * settings, builds the two option lists and restores every slot, falling back to a fixed list
 * index when a stored field has no matching option. SaveReportSettings copies the on-screen
 * choices onto a copy of the roaming settings and saves it. Both generate commands await that save
 * before showing a report, and leaving the view also calls it. Each navigation here refreshes the
 * number-format sample and the optional sort-and-filter delegate, which both reports share.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.ComponentModel;
using System.Linq;
using Telerik.Reporting;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.Reports;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Parameter = Telerik.Reporting.Parameter;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    #region Label Menu
    /// <summary>
    /// The size flags, slot selections and option lists notify through SetProperty from
    /// BindableBase, which stores a value and raises change notification only when it differs from
    /// the current one. IWindowManagerAware is met by the WindowManager property, and
    /// INavigationAware by OnNavigatedTo, IsNavigationTarget and OnNavigatedFrom.
    /// </summary>
    public class LabelMenuViewModel : BindableBase, IWindowManagerAware, INavigationAware
    {
        #region Constructors

        /// <summary>
        /// The seven services are stored first because the settings load right after uses the user
        /// settings service. After that the order matters: both option lists must exist before any
        /// slot lookup indexes into them, and every cut-list slot is restored before the explicit
        /// UpdateMiterAnglesDisclaimer call, so that call sees all sixteen.
        /// </summary>
        public LabelMenuViewModel(IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator, IErrorLogger errorLogger, IUserSettingsService userSettingsService, ILocalUserSettingsService localUserSettingsService, IReportService reportService)
        {
            _appService = appService;
            _apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;
            _userSettingsService = userSettingsService;
            _localUserSettingsService = localUserSettingsService;
            _reportService = reportService;

            // The constructor replaces the field's initial title, so the window shows this text.
            Title = "Configure Label Layout";

            // ShowDisplayMarkers is reset here and then overwritten from the stored settings a few
            // steps later, so the stored value is the one the view ends up showing.
            ShowDisplayMarkers = false;
            WindowManager = null;

            // Load user settings
            ReportSettings reportSettings = _userSettingsService.RoamingUserSettings.DeepCopy().ReportSettings;

            // When the roaming settings have no ReportSettings, a fresh one is created and saved
            // at once, so that later saves can reach ReportSettings.LabelReportSettings on their
            // copy. Only the deep copy is changed, never the live settings object.
            if (reportSettings == null)
            {
                reportSettings = new ReportSettings();
                // A second deep copy is taken here and only its ReportSettings member is replaced
                // before saving. The local reportSettings instance is what the rest of the
                // constructor reads.
                var roamingSettings = _userSettingsService.RoamingUserSettings.DeepCopy();
                roamingSettings.ReportSettings = reportSettings;
                _userSettingsService.SaveRoamingUserSettings(roamingSettings);
            }

            // ReportSettings is assumed to always carry a LabelReportSettings; no null check is
            // made on it here.
            LabelReportSettings labelSettings = reportSettings.LabelReportSettings;

            // The two print options are copied straight from the stored cut-list section, without
            // any lookup or fallback.
            ShowDisplayMarkers = labelSettings.DisplayMarkers;
            PrintLabelLegend = labelSettings.PrintLabelLegend;
            // SelectedSize is assigned before the two flags. Setting a flag to true writes
            // SelectedSize again with the same value, and a false flag leaves it unchanged, so the
            // stored size survives this step.
            SelectedSize = labelSettings.SelectedSize;
            // Example: a stored size of Large turns IsSmallSize from its initial true to false,
            // which leaves SelectedSize alone, and IsLargeSize to true, which writes Large again.
            // A stored value that is neither Small nor Large leaves both flags false and
            // SelectedSize unchanged, and GenerateLabels would then open the large report.
            IsSmallSize = SelectedSize == LabelSize.Small;
            IsLargeSize = SelectedSize == LabelSize.Large;

            // Initialize label field dropdown options
            LabelFieldOptions = CreateLabelFieldOptions();
            // The glass list is built here, before any glass lookup. The glass fallbacks reach
            // index 11, so the list needs at least twelve items, and it has seventeen.
            GlassLabelFieldOptions = CreateGlassLabelFieldOptions();

            // Restore small label field selections
            SmallField1Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.SmallField1) ?? LabelFieldOptions[8];
            // Example: a stored SmallField2 of Width matches the option at index 4 and is kept,
            // while a stored value absent from the list gives index 1, LineNumber.
            SmallField2Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.SmallField2) ?? LabelFieldOptions[1];
            SmallField3Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.SmallField3) ?? LabelFieldOptions[3];
            SmallField4Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.SmallField4) ?? LabelFieldOptions[5];
            SmallField5Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.SmallField5) ?? LabelFieldOptions[2];

            // Restore large label field selections
            LargeField1Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField1) ?? LabelFieldOptions[0];
            // Example: a stored LargeField2 of MiterAngles matches index 14, and the setter's own
            // disclaimer update turns ShowMiterAnglesDisclaimer on at once.
            LargeField2Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField2) ?? LabelFieldOptions[1];
            LargeField3Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField3) ?? LabelFieldOptions[2];
            LargeField4Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField4) ?? LabelFieldOptions[3];
            LargeField5Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField5) ?? LabelFieldOptions[4];
            LargeField6Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField6) ?? LabelFieldOptions[5];
            LargeField7Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField7) ?? LabelFieldOptions[6];
            LargeField8Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField8) ?? LabelFieldOptions[7];
            LargeField9Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField9) ?? LabelFieldOptions[8];
            LargeField10Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField10) ?? LabelFieldOptions[9];
            LargeField11Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == labelSettings.LargeField11) ?? LabelFieldOptions[10];

            // The setter calls above ran while later slots were still null, which the
            // null-conditional checks count as no match. This call runs once all sixteen cut-list
            // slots hold their final values.
            UpdateMiterAnglesDisclaimer();

            // Glass label settings & selections
            if(reportSettings.GlassLabelReportSettings is null)
            {
                reportSettings.GlassLabelReportSettings = new GlassLabelReportSettings();
            }
            // The glass settings are only read below, for the slot lookups and the glass size.
            var glassLabelSettings = reportSettings.GlassLabelReportSettings;

            // The glass fallbacks use CreateGlassLabelFieldOptions order, where index 0 is None.
            // Small glass slots 1 to 6 fall back to indices 0 to 5, and large glass slots 1 to 12
            // fall back to indices 0 to 11, which ends at UnitedInches.
            SmallGlassField1Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.SmallGlassField1) ?? GlassLabelFieldOptions[0];
            // Example: a stored SmallGlassField2 missing from the list gives index 1, LineNumber,
            // while a stored None matches index 0 directly and stays None.
            SmallGlassField2Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.SmallGlassField2) ?? GlassLabelFieldOptions[1];
            SmallGlassField3Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.SmallGlassField3) ?? GlassLabelFieldOptions[2];
            SmallGlassField4Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.SmallGlassField4) ?? GlassLabelFieldOptions[3];
            SmallGlassField5Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.SmallGlassField5) ?? GlassLabelFieldOptions[4];
            SmallGlassField6Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.SmallGlassField6) ?? GlassLabelFieldOptions[5];

            // Example: a stored LargeGlassField11 of Area matches index 10 directly, and a stored
            // LargeGlassField12 missing from the list gives index 11, UnitedInches.
            LargeGlassField1Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField1) ?? GlassLabelFieldOptions[0];
            LargeGlassField2Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField2) ?? GlassLabelFieldOptions[1];
            LargeGlassField3Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField3) ?? GlassLabelFieldOptions[2];
            LargeGlassField4Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField4) ?? GlassLabelFieldOptions[3];
            LargeGlassField5Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField5) ?? GlassLabelFieldOptions[4];
            LargeGlassField6Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField6) ?? GlassLabelFieldOptions[5];
            LargeGlassField7Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField7) ?? GlassLabelFieldOptions[6];
            LargeGlassField8Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField8) ?? GlassLabelFieldOptions[7];
            LargeGlassField9Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField9) ?? GlassLabelFieldOptions[8];
            LargeGlassField10Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField10) ?? GlassLabelFieldOptions[9];
            LargeGlassField11Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField11) ?? GlassLabelFieldOptions[10];
            LargeGlassField12Selection = GlassLabelFieldOptions.FirstOrDefault(x => x.Field == glassLabelSettings.LargeGlassField12) ?? GlassLabelFieldOptions[11];

            // The glass size is restored in the same way as the cut-list size. The matching flag's
            // setter rewrites the same value.
            SelectedGlassSize = glassLabelSettings.SelectedSize;
            // A stored glass size other than Small or Large leaves both glass flags false, and
            // GenerateGlassLabels then opens the large glass report.
            IsSmallGlassSize = SelectedGlassSize == LabelSize.Small;
            IsLargeGlassSize = SelectedGlassSize == LabelSize.Large;
        }

        #endregion

        #region Services

        /// <summary>
        /// _appService provides the current Job that both generate commands check before saving.
        /// _reportService opens the chosen report, and _localUserSettingsService holds the fraction
        /// setting read on each navigation.
        /// </summary>
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        public readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IReportService _reportService;

        #endregion

        #region Label size & fields

        /// <summary>
        /// A plain auto-property with no change notification. After construction only the two
        /// cut-list size flags write it, and SaveReportSettings and GenerateLabels read it.
        /// </summary>
        public LabelSize SelectedSize { get; set; }

        /// <summary>
        /// Starts true, so the small option reads as chosen until the constructor applies the
        /// stored size.
        /// </summary>
        private bool isSmallSize = true;
        /// <summary>
        /// Setting this to true sets SelectedSize to Small. Setting it to false does not clear it,
        /// and neither setter touches the other flag, so SelectedSize follows whichever flag last
        /// became true.
        /// </summary>
        public bool IsSmallSize
        {
            get { return isSmallSize; }
            set
            {
                // SetProperty runs before the size is changed. SelectedSize raises no notification
                // of its own, so the view learns of a size change only through the flags.
                SetProperty(ref isSmallSize, value);
                if (value)
                {
                    SelectedSize = LabelSize.Small;
                }
            }
        }

        /// <summary>
        /// Mirrors IsSmallSize for Large. When one flag is set true and the other false,
        /// SelectedSize ends at the size of the true flag whatever the order of the two writes,
        /// because a false write never changes it.
        /// </summary>
        private bool isLargeSize = false;
        public bool IsLargeSize
        {
            get { return isLargeSize; }
            set
            {
                SetProperty(ref isLargeSize, value);
                if (value)
                {
                    SelectedSize = LabelSize.Large;
                }
            }
        }

        /// <summary>
        /// Starts empty and is replaced once in the constructor. The fallback indices there and in
        /// ResetToDefaults go up to 10, so the replacement list needs at least eleven items; it has
        /// seventeen.
        /// </summary>
        private List<LabelFieldDropdownItem> _labelFieldOptions = new();
        public List<LabelFieldDropdownItem> LabelFieldOptions
        {
            get { return _labelFieldOptions; }
            // Replacing the list notifies the view but does not re-match any slot, and each
            // selection keeps the item it already holds.
            set { SetProperty(ref _labelFieldOptions, value); }
        }

        /// <summary>
        /// Every cut-list slot setter recomputes the miter-angle disclaimer, so the flag tracks any
        /// slot change, including changes made by ResetToDefaults.
        /// </summary>
        private LabelFieldDropdownItem _smallField1Selection;
        public LabelFieldDropdownItem SmallField1Selection
        {
            get { return _smallField1Selection; }
            set
            {
                // SetProperty stores the new item before the disclaimer is recomputed, so
                // UpdateMiterAnglesDisclaimer reads the new value. A null item is stored as given
                // and counts as no miter angles.
                SetProperty(ref _smallField1Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _smallField2Selection;
        public LabelFieldDropdownItem SmallField2Selection
        {
            get { return _smallField2Selection; }
            set
            {
                SetProperty(ref _smallField2Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _smallField3Selection;
        public LabelFieldDropdownItem SmallField3Selection
        {
            get { return _smallField3Selection; }
            set
            {
                SetProperty(ref _smallField3Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _smallField4Selection;
        public LabelFieldDropdownItem SmallField4Selection
        {
            get { return _smallField4Selection; }
            set
            {
                SetProperty(ref _smallField4Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _smallField5Selection;
        public LabelFieldDropdownItem SmallField5Selection
        {
            get { return _smallField5Selection; }
            set
            {
                SetProperty(ref _smallField5Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        /// <summary>
        /// The large slots follow the same pattern as the small ones. All sixteen feed one
        /// disclaimer flag, which ignores SelectedSize, so MiterAngles in a large slot shows the
        /// disclaimer even while the small size is chosen.
        /// </summary>
        private LabelFieldDropdownItem _largeField1Selection;
        public LabelFieldDropdownItem LargeField1Selection
        {
            get { return _largeField1Selection; }
            set
            {
                SetProperty(ref _largeField1Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField2Selection;
        public LabelFieldDropdownItem LargeField2Selection
        {
            get { return _largeField2Selection; }
            set
            {
                SetProperty(ref _largeField2Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField3Selection;
        public LabelFieldDropdownItem LargeField3Selection
        {
            get { return _largeField3Selection; }
            set
            {
                SetProperty(ref _largeField3Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField4Selection;
        public LabelFieldDropdownItem LargeField4Selection
        {
            get { return _largeField4Selection; }
            set
            {
                SetProperty(ref _largeField4Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField5Selection;
        public LabelFieldDropdownItem LargeField5Selection
        {
            get { return _largeField5Selection; }
            set
            {
                SetProperty(ref _largeField5Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField6Selection;
        public LabelFieldDropdownItem LargeField6Selection
        {
            get { return _largeField6Selection; }
            set
            {
                SetProperty(ref _largeField6Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField7Selection;
        public LabelFieldDropdownItem LargeField7Selection
        {
            get { return _largeField7Selection; }
            set
            {
                SetProperty(ref _largeField7Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField8Selection;
        public LabelFieldDropdownItem LargeField8Selection
        {
            get { return _largeField8Selection; }
            set
            {
                SetProperty(ref _largeField8Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField9Selection;
        public LabelFieldDropdownItem LargeField9Selection
        {
            get { return _largeField9Selection; }
            set
            {
                SetProperty(ref _largeField9Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField10Selection;
        public LabelFieldDropdownItem LargeField10Selection
        {
            get { return _largeField10Selection; }
            set
            {
                SetProperty(ref _largeField10Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        private LabelFieldDropdownItem _largeField11Selection;
        public LabelFieldDropdownItem LargeField11Selection
        {
            get { return _largeField11Selection; }
            set
            {
                SetProperty(ref _largeField11Selection, value);
                UpdateMiterAnglesDisclaimer();
            }
        }

        /// <summary>
        /// Stored as DisplayMarkers in the cut-list section. It is sent to both the cut-list and
        /// the glass reports as the DisplayMarker parameter.
        /// </summary>
        private bool _showDisplayMarkers;
        public bool ShowDisplayMarkers
        {
            get { return _showDisplayMarkers; }
            set { SetProperty(ref _showDisplayMarkers, value); }
        }

        /// <summary>
        /// Saved and restored with the cut-list section. Neither generate command adds it to the
        /// report options.
        /// </summary>
        private bool _printLabelLegend;
        public bool PrintLabelLegend
        {
            get { return _printLabelLegend; }
            set { SetProperty(ref _printLabelLegend, value); }
        }

        /// <summary>
        /// Written only by UpdateMiterAnglesDisclaimer, so any other value assigned to it lasts
        /// only until the next cut-list slot change.
        /// </summary>
        private bool _showMiterAnglesDisclaimer;
        public bool ShowMiterAnglesDisclaimer
        {
            get { return _showMiterAnglesDisclaimer; }
            set { SetProperty(ref _showMiterAnglesDisclaimer, value); }
        }

        #endregion

        #region Window & Navigation

        /// <summary>
        /// Part of IWindowManagerAware, and the only route Cancel has back to the previous view.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        private string _title = "Cut List Labels";
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// Recomputed on every navigation from the local fractionSetting value. It selects which
        /// sample text FakeNumber shows.
        /// </summary>
        private bool _isFraction;
        public bool IsFraction
        {
            get => _isFraction;
            set
            {
                SetProperty(ref _isFraction, value);
            }
        }

        /// <summary>
        /// Sample length text in the user's number format. It stays null until the first
        /// OnNavigatedTo runs.
        /// </summary>
        private string _fakeNumber;
        public string FakeNumber
        {
            get => _fakeNumber;
            set
            {
                SetProperty(ref _fakeNumber, value);
            }
        }

        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Each command is created on first read and cached in its field, so every binding gets the
        /// same instance. No CanExecute delegate is given, so the command stays enabled.
        /// </summary>
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        /// <summary>
        /// WindowManager is set to null in the constructor. It must be assigned from outside before
        /// this command runs.
        /// </summary>
        void Cancel()
        {
            WindowManager.GoBack();
        }

        #endregion

        #region Reset Commands

        private DelegateCommand _resetToDefaultsCommand;
        public DelegateCommand ResetToDefaultsCommand =>
            _resetToDefaultsCommand ?? (_resetToDefaultsCommand = new DelegateCommand(ResetToDefaults));

        /// <summary>
        /// Nothing is stored by this method. The reset values reach the roaming settings only when
        /// SaveReportSettings next runs, from a generate command or from leaving the view.
        /// </summary>
        void ResetToDefaults()
        {
            // Only the Yes answer applies the defaults; answering No leaves every selection as it
            // was.
            var result = MessageBox.Show("This will reset all label fields to their default configuration.\n\nAre you sure?", "Reset to Defaults", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // A new LabelReportSettings supplies the default values. Label size is not reset
                // by this command, only the field slots, the legend and the markers.
                var defaults = new LabelReportSettings();

                // If a default field is not among the options, the slot takes the option at its
                // own slot position, starting at index 0.
                SmallField1Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.SmallField1) ?? LabelFieldOptions[0];
                // These fallbacks differ from the constructor's for some slots. Small slot 1 falls
                // back to None here but to MillLength there, and small slot 3 falls back to
                // ElevationMark here but to Description there. They are used only when a default
                // field has no matching option.
                SmallField2Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.SmallField2) ?? LabelFieldOptions[1];
                SmallField3Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.SmallField3) ?? LabelFieldOptions[2];
                SmallField4Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.SmallField4) ?? LabelFieldOptions[3];
                SmallField5Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.SmallField5) ?? LabelFieldOptions[4];

                // Each assignment goes through its slot setter, so the disclaimer is recomputed on
                // every one and ends up matching the default fields.
                LargeField1Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField1) ?? LabelFieldOptions[0];
                LargeField2Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField2) ?? LabelFieldOptions[1];
                LargeField3Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField3) ?? LabelFieldOptions[2];
                LargeField4Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField4) ?? LabelFieldOptions[3];
                LargeField5Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField5) ?? LabelFieldOptions[4];
                LargeField6Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField6) ?? LabelFieldOptions[5];
                LargeField7Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField7) ?? LabelFieldOptions[6];
                LargeField8Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField8) ?? LabelFieldOptions[7];
                LargeField9Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField9) ?? LabelFieldOptions[8];
                LargeField10Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField10) ?? LabelFieldOptions[9];
                LargeField11Selection = LabelFieldOptions.FirstOrDefault(x => x.Field == defaults.LargeField11) ?? LabelFieldOptions[10];

                // Glass slots are left as they were; ResetGlassToDefaults covers those.
                PrintLabelLegend = defaults.PrintLabelLegend;
                ShowDisplayMarkers = defaults.DisplayMarkers;
            }
        }

        #endregion

        #region Generate Labels Command

        private DelegateCommand _generateLabelsCommand;
        /// <summary>
        /// Cached like the other commands, and always enabled.
        /// </summary>
        public DelegateCommand GenerateLabelsCommand =>
            _generateLabelsCommand ?? (_generateLabelsCommand = new DelegateCommand(GenerateLabels));

        /// <summary>
        /// Because SaveReportSettings is awaited before ShowReport, the roaming settings already
        /// hold the on-screen choices when the report opens. If the save throws, the report is
        /// skipped and the exception reaches the catch block below.
        /// </summary>
        public async void GenerateLabels()
        {
            try
            {
                // A missing Job or Vendor is turned into an exception that the catch below passes
                // to Catch2, so the report is not opened and no exception leaves the command.
                if (_appService.Job == null)
                {
                    throw new InvalidOperationException("Job is null");
                }

                if (_appService.Job.Vendor == null)
                {
                    throw new InvalidOperationException("Job.Vendor is null");
                }

                await SaveReportSettings();

                // A fresh options object is built on each run, so parameters from an earlier run
                // never carry over into this one.
                var reportOptions = new ReportOptions();

                // The report receives the cut-list marker choice under the parameter name
                // "DisplayMarker".
                reportOptions.CustomParameters.Add(new Parameter("DisplayMarker", ShowDisplayMarkers));

                // A filter is attached only when the caller passed one when navigating here.
                // Otherwise the report uses its own sort and filter.
                if (_labelFilterOverride != null)
                {
                    reportOptions.LabelSortAndFilterOverride = _labelFilterOverride;
                }

                // Any size other than Small opens the large report.
                if (SelectedSize == LabelSize.Small)
                {
                    _reportService.ShowReport(CalvobexReport.LabelReportSmall, reportOptions);
                }
                else
                {
                    _reportService.ShowReport(CalvobexReport.LabelReportLarge, reportOptions);
                }
            }
            catch (Exception ex)
            {
                // Every exception from the checks, the save and ShowReport ends here. The command
                // returns after this call, with nothing rethrown.
                _errorLogger.Catch2(ex, true);
                return;
            }
        }

        /// <summary>
        /// This method copies the current on-screen choices onto a deep copy of the roaming
        /// settings and saves that copy. It assumes ReportSettings and LabelReportSettings exist on
        /// the copy, and that every selection is non-null, because .Field is read from each one.
        /// </summary>
        async Task SaveReportSettings()
        {
            // Edits go onto the object returned by DeepCopy, which is then handed whole to
            // SaveRoamingUserSettings. RoamingUserSettings itself is not assigned to here.
            var roamingSettings = _userSettingsService.RoamingUserSettings.DeepCopy();

            var labelReportSettings = roamingSettings.ReportSettings.LabelReportSettings;
            labelReportSettings.DisplayMarkers = ShowDisplayMarkers;
            labelReportSettings.PrintLabelLegend = PrintLabelLegend;
            // The size is written as held, so a value that is neither Small nor Large is saved
            // back unchanged.
            labelReportSettings.SelectedSize = SelectedSize;

            // Each slot stores its enum value, not the dropdown item. On the next load the
            // constructor maps the value back to an option through LabelFieldOptions.
            labelReportSettings.SmallField1 = SmallField1Selection.Field;
            labelReportSettings.SmallField2 = SmallField2Selection.Field;
            labelReportSettings.SmallField3 = SmallField3Selection.Field;
            labelReportSettings.SmallField4 = SmallField4Selection.Field;
            labelReportSettings.SmallField5 = SmallField5Selection.Field;

            // All eleven large slots are written whichever size is selected, so both layouts keep
            // their choices across sessions.
            labelReportSettings.LargeField1 = LargeField1Selection.Field;
            labelReportSettings.LargeField2 = LargeField2Selection.Field;
            labelReportSettings.LargeField3 = LargeField3Selection.Field;
            labelReportSettings.LargeField4 = LargeField4Selection.Field;
            labelReportSettings.LargeField5 = LargeField5Selection.Field;
            labelReportSettings.LargeField6 = LargeField6Selection.Field;
            labelReportSettings.LargeField7 = LargeField7Selection.Field;
            labelReportSettings.LargeField8 = LargeField8Selection.Field;
            labelReportSettings.LargeField9 = LargeField9Selection.Field;
            labelReportSettings.LargeField10 = LargeField10Selection.Field;
            labelReportSettings.LargeField11 = LargeField11Selection.Field;

            // The ??= operator attaches a new glass section to the copy when none exists, so the
            // glass choices below are stored with it.
            var glassLabelReportSettings = roamingSettings.ReportSettings.GlassLabelReportSettings ??= new GlassLabelReportSettings();
            // Glass slots are written from their selections whichever glass size is chosen, so
            // both glass layouts keep their choices.
            glassLabelReportSettings.SmallGlassField1 = SmallGlassField1Selection.Field;
            glassLabelReportSettings.SmallGlassField2 = SmallGlassField2Selection.Field;
            glassLabelReportSettings.SmallGlassField3 = SmallGlassField3Selection.Field;
            glassLabelReportSettings.SmallGlassField4 = SmallGlassField4Selection.Field;
            glassLabelReportSettings.SmallGlassField5 = SmallGlassField5Selection.Field;
            glassLabelReportSettings.SmallGlassField6 = SmallGlassField6Selection.Field;
            glassLabelReportSettings.LargeGlassField1 = LargeGlassField1Selection.Field;
            glassLabelReportSettings.LargeGlassField2 = LargeGlassField2Selection.Field;
            glassLabelReportSettings.LargeGlassField3 = LargeGlassField3Selection.Field;
            glassLabelReportSettings.LargeGlassField4 = LargeGlassField4Selection.Field;
            glassLabelReportSettings.LargeGlassField5 = LargeGlassField5Selection.Field;
            glassLabelReportSettings.LargeGlassField6 = LargeGlassField6Selection.Field;
            glassLabelReportSettings.LargeGlassField7 = LargeGlassField7Selection.Field;
            glassLabelReportSettings.LargeGlassField8 = LargeGlassField8Selection.Field;
            glassLabelReportSettings.LargeGlassField9 = LargeGlassField9Selection.Field;
            glassLabelReportSettings.LargeGlassField10 = LargeGlassField10Selection.Field;
            glassLabelReportSettings.LargeGlassField11 = LargeGlassField11Selection.Field;
            glassLabelReportSettings.LargeGlassField12 = LargeGlassField12Selection.Field;
            // Stored on the glass section, apart from the cut-list SelectedSize written above.
            glassLabelReportSettings.SelectedSize = SelectedGlassSize;


            // Awaited, so a caller that awaits this method sees either the finished save or its
            // exception.
            await _userSettingsService.SaveRoamingUserSettings(roamingSettings);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Public, so the navigating caller can put the filter delegate under the same key.
        /// </summary>
        public const string LabelFilterOverrideKey = "LabelFilterOverride";
        /// <summary>
        /// Null means no override. OnNavigatedTo sets or clears it on every navigation, and both
        /// generate commands read it.
        /// </summary>
        private Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>> _labelFilterOverride;

        /// <summary>
        /// IsFraction is set before FakeNumber because the sample text is chosen from it.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Any stored value other than "Fraction" means decimal display. A setting that has
            // never been stored reads as "Fraction".
            IsFraction = (string)_localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction") == "Fraction";

            // The same sample length is shown in both formats: 50 1/8 inches equals 50.125.
            FakeNumber = IsFraction ? "50 1/8\"" : "50.125";

            // The caller must pass a value of exactly this delegate type under this key, or the
            // cast throws. When the key is absent, any filter kept from an earlier navigation is
            // cleared, which matters because this instance is reused.
            _labelFilterOverride = navigationContext.Parameters.ContainsKey(LabelFilterOverrideKey) ? (Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>>)navigationContext.Parameters[LabelFilterOverrideKey] : null;
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance on every navigation here, so
        /// OnNavigatedTo runs again each time rather than the constructor.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Whatever the slots hold when the view is left is saved, including values from a reset
        /// that was never followed by a generate command.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the view stores the current choices, so they persist even without generating
            // labels.
            SaveReportSettings();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the sixteen cut-list slots are checked; the glass slots never affect this flag.
        /// Null selections count as not showing miter angles.
        /// </summary>
        private void UpdateMiterAnglesDisclaimer()
        {
            // Example: with LargeField4 on MiterAngles and every other slot on another field, the
            // chain is true and the disclaimer shows. Moving that slot to None makes it false
            // again.
            ShowMiterAnglesDisclaimer =
                SmallField1Selection?.Field == LabelField.MiterAngles ||
                SmallField2Selection?.Field == LabelField.MiterAngles ||
                SmallField3Selection?.Field == LabelField.MiterAngles ||
                SmallField4Selection?.Field == LabelField.MiterAngles ||
                SmallField5Selection?.Field == LabelField.MiterAngles ||
                LargeField1Selection?.Field == LabelField.MiterAngles ||
                LargeField2Selection?.Field == LabelField.MiterAngles ||
                LargeField3Selection?.Field == LabelField.MiterAngles ||
                LargeField4Selection?.Field == LabelField.MiterAngles ||
                LargeField5Selection?.Field == LabelField.MiterAngles ||
                LargeField6Selection?.Field == LabelField.MiterAngles ||
                LargeField7Selection?.Field == LabelField.MiterAngles ||
                LargeField8Selection?.Field == LabelField.MiterAngles ||
                LargeField9Selection?.Field == LabelField.MiterAngles ||
                LargeField10Selection?.Field == LabelField.MiterAngles ||
                LargeField11Selection?.Field == LabelField.MiterAngles;
        }

        /// <summary>
        /// The order of this list defines the fallback indices used in the constructor and in
        /// ResetToDefaults. None must stay at index 0.
        /// </summary>
        private List<LabelFieldDropdownItem> CreateLabelFieldOptions()
        {
            // None is added on its own first, and the remaining sixteen fields follow in display
            // order, giving seventeen options in all.
            var arr = new List<LabelFieldDropdownItem>
            {
                new(LabelField.None)
            };
            arr.AddRange(new List<LabelFieldDropdownItem>
            {
                new(LabelField.LineNumber),
                new(LabelField.ElevationMark),
                new(LabelField.Description),
                new(LabelField.Width),
                new(LabelField.Height),
                new(LabelField.Quantity),
                new(LabelField.MaterialType),
                new(LabelField.MillLength),
                new(LabelField.Mullion),
                new(LabelField.Trim),
                new(LabelField.SashStile),
                new(LabelField.SashRail),
                new(LabelField.Interlock),
                new(LabelField.MiterAngles),
                new(LabelField.Sheets),
                new(LabelField.CustomCut)
            });
            return arr;
        }

        #endregion

        #region Glass Label Size & Fields

        /// <summary>
        /// The order of this list defines the glass fallback indices used in the constructor.
        /// ResetGlassToDefaults also requires every default glass field to appear here.
        /// </summary>
        private List<GlassLabelFieldDropdownItem> CreateGlassLabelFieldOptions()
        {
            // Seventeen options. CustomCut, Size, LiteThickness and both JobElevation options sit
            // past index 11, the highest glass fallback, so they appear in a slot only when
            // stored, picked by the user or named by the glass defaults.
            return new List<GlassLabelFieldDropdownItem>
            {
                new(GlassLabelField.None),
                new(GlassLabelField.LineNumber),
                new(GlassLabelField.Width),
                new(GlassLabelField.Height),
                new(GlassLabelField.Description),
                new(GlassLabelField.ElevationMark),
                new(GlassLabelField.JobName),
                new(GlassLabelField.ProductLabel),
                new(GlassLabelField.GlassType),
                new(GlassLabelField.Perimeter),
                new(GlassLabelField.Area),
                new(GlassLabelField.UnitedInches),
                new(GlassLabelField.CustomCut),
                new(GlassLabelField.Size),
                new(GlassLabelField.LiteThickness),
                new(GlassLabelField.JobElevationFull),
                new(GlassLabelField.JobElevationShorthand)
            };
        }

        /// <summary>
        /// Driven by the two glass size flags the same way SelectedSize is driven by the cut-list
        /// flags. SaveReportSettings and GenerateGlassLabels read it.
        /// </summary>
        public LabelSize SelectedGlassSize { get; set; }

        /// <summary>
        /// Starts true, like the cut-list flag, until the constructor applies the stored glass
        /// size.
        /// </summary>
        private bool isGlassLabelSmallSize = true;
        public bool IsSmallGlassSize
        {
            get { return isGlassLabelSmallSize; }
            set
            {
                SetProperty(ref isGlassLabelSmallSize, value);
                if (value)
                {
                    SelectedGlassSize = LabelSize.Small;
                }
            }
        }

        private bool isGlassLabelLargeSize = false;
        public bool IsLargeGlassSize
        {
            get { return isGlassLabelLargeSize; }
            set
            {
                // Follows the same rule as the cut-list flags: only a true write changes
                // SelectedGlassSize, so it follows whichever glass flag last became true.
                SetProperty(ref isGlassLabelLargeSize, value);
                if (value)
                {
                    SelectedGlassSize = LabelSize.Large;
                }
            }
        }

        /// <summary>
        /// Starts empty. The constructor replaces it before any glass lookup, and
        /// ResetGlassToDefaults searches the same list.
        /// </summary>
        private List<GlassLabelFieldDropdownItem> _glassLabelFieldOptions = new();
        public List<GlassLabelFieldDropdownItem> GlassLabelFieldOptions
        {
            get { return _glassLabelFieldOptions; }
            set { SetProperty(ref _glassLabelFieldOptions, value); }
        }

        /// <summary>
        /// The display text comes from the switch below. A field without a case shows its enum
        /// name, so LineNumber appears as "LineNumber".
        /// </summary>
        public class GlassLabelFieldDropdownItem(GlassLabelField field) : DropdownItem(GetDisplayName(field))
        {
            /// <summary>
            /// The enum is kept beside the display text, so matching and saving use the enum and
            /// never the text.
            /// </summary>
            public GlassLabelField Field { get; } = field;

            /// <summary>
            /// Must be static, because it is evaluated as the argument to the base constructor,
            /// where instance members cannot be reached.
            /// </summary>
            private static string GetDisplayName(GlassLabelField field)
            => field switch
            {
                GlassLabelField.None => "(None)",
                GlassLabelField.JobName => "Job Name",
                GlassLabelField.Description => "Description",
                GlassLabelField.ElevationMark => "Elevation Mark",
                GlassLabelField.ProductLabel => "Product Label",
                GlassLabelField.GlassType => "Glass Type",
                GlassLabelField.Area => "Area",
                GlassLabelField.Perimeter => "Perimeter",
                GlassLabelField.Width => "Width",
                GlassLabelField.Height => "Height",
                GlassLabelField.CustomCut => "Custom Cut",
                GlassLabelField.Size => "Size",
                GlassLabelField.LiteThickness => "Lite Thickness",
                GlassLabelField.UnitedInches => "United Inches",
                GlassLabelField.JobElevationFull => "Job: Elevation Mark (Full)",
                GlassLabelField.JobElevationShorthand => "Job: Elevation Mark (Short)",
                _ => field.ToString()
            };
        }

        /// <summary>
        /// Glass slot setters only store and notify. Unlike the cut-list slots, they never update
        /// the miter-angle disclaimer.
        /// </summary>
        private GlassLabelFieldDropdownItem _smallGlassField1Selection;
        public GlassLabelFieldDropdownItem SmallGlassField1Selection
        {
            get { return _smallGlassField1Selection; }
            set
            {
                SetProperty(ref _smallGlassField1Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _smallGlassField2Selection;
        public GlassLabelFieldDropdownItem SmallGlassField2Selection
        {
            get { return _smallGlassField2Selection; }
            set
            {
                SetProperty(ref _smallGlassField2Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _smallGlassField3Selection;
        public GlassLabelFieldDropdownItem SmallGlassField3Selection
        {
            get { return _smallGlassField3Selection; }
            set
            {
                SetProperty(ref _smallGlassField3Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _smallGlassField4Selection;
        public GlassLabelFieldDropdownItem SmallGlassField4Selection
        {
            get { return _smallGlassField4Selection; }
            set
            {
                SetProperty(ref _smallGlassField4Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _smallGlassField5Selection;
        public GlassLabelFieldDropdownItem SmallGlassField5Selection
        {
            get { return _smallGlassField5Selection; }
            set
            {
                SetProperty(ref _smallGlassField5Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _smallGlassField6Selection;
        public GlassLabelFieldDropdownItem SmallGlassField6Selection
        {
            get { return _smallGlassField6Selection; }
            set
            {
                SetProperty(ref _smallGlassField6Selection, value);
            }
        }

        /// <summary>
        /// The twelve large glass slots follow the same plain pattern. SaveReportSettings reads
        /// Field from each one, so all must be filled by the time it runs.
        /// </summary>
        private GlassLabelFieldDropdownItem _LargeGlassGlassField1Selection;
        public GlassLabelFieldDropdownItem LargeGlassField1Selection
        {
            get { return _LargeGlassGlassField1Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField1Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField2Selection;
        public GlassLabelFieldDropdownItem LargeGlassField2Selection
        {
            get { return _LargeGlassGlassField2Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField2Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField3Selection;
        public GlassLabelFieldDropdownItem LargeGlassField3Selection
        {
            get { return _LargeGlassGlassField3Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField3Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField4Selection;
        public GlassLabelFieldDropdownItem LargeGlassField4Selection
        {
            get { return _LargeGlassGlassField4Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField4Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField5Selection;
        public GlassLabelFieldDropdownItem LargeGlassField5Selection
        {
            get { return _LargeGlassGlassField5Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField5Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField6Selection;
        public GlassLabelFieldDropdownItem LargeGlassField6Selection
        {
            get { return _LargeGlassGlassField6Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField6Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField7Selection;
        public GlassLabelFieldDropdownItem LargeGlassField7Selection
        {
            get { return _LargeGlassGlassField7Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField7Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField8Selection;
        public GlassLabelFieldDropdownItem LargeGlassField8Selection
        {
            get { return _LargeGlassGlassField8Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField8Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField9Selection;
        public GlassLabelFieldDropdownItem LargeGlassField9Selection
        {
            get { return _LargeGlassGlassField9Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField9Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField10Selection;
        public GlassLabelFieldDropdownItem LargeGlassField10Selection
        {
            get { return _LargeGlassGlassField10Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField10Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField11Selection;
        public GlassLabelFieldDropdownItem LargeGlassField11Selection
        {
            get { return _LargeGlassGlassField11Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField11Selection, value);
            }
        }

        private GlassLabelFieldDropdownItem _LargeGlassGlassField12Selection;
        public GlassLabelFieldDropdownItem LargeGlassField12Selection
        {
            get { return _LargeGlassGlassField12Selection; }
            set
            {
                SetProperty(ref _LargeGlassGlassField12Selection, value);
            }
        }

        private bool _showGlassDisplayMarkers;
        public bool ShowGlassDisplayMarkers
        {
            get { return _showGlassDisplayMarkers; }
            set { SetProperty(ref _showGlassDisplayMarkers, value); }
        }

        private bool _printGlassLabelLegend;
        public bool PrintGlassLabelLegend
        {
            get { return _printGlassLabelLegend; }
            set { SetProperty(ref _printGlassLabelLegend, value); }
        }

        private bool _showGlassMiterAnglesDisclaimer;
        public bool ShowGlassMiterAnglesDisclaimer
        {
            get { return _showGlassMiterAnglesDisclaimer; }
            set { SetProperty(ref _showGlassMiterAnglesDisclaimer, value); }
        }

        #endregion

        #region Glass Window & Navigation

        public IWindowManager GlassWindowManager { get; set; }

        private string _glassTitle = "Cut List Labels";
        public string GlassTitle
        {
            get => _glassTitle;
            set
            {
                SetProperty(ref _glassTitle, value);
            }
        }

        private bool _isFractionGlass;
        public bool IsFractionGlass
        {
            get => _isFractionGlass;
            set
            {
                SetProperty(ref _isFractionGlass, value);
            }
        }

        private string _glassFakeNumber;
        public string GlassFakeNumber
        {
            get => _glassFakeNumber;
            set
            {
                SetProperty(ref _glassFakeNumber, value);
            }
        }

        private DelegateCommand _resetGlassToDefaultsCommand;
        public DelegateCommand ResetGlassToDefaultsCommand =>
            _resetGlassToDefaultsCommand ?? (_resetGlassToDefaultsCommand = new DelegateCommand(ResetGlassToDefaults));

        /// <summary>
        /// Only the glass slots and PrintLabelLegend change here. Both glass size flags and
        /// SelectedGlassSize stay as they were, and nothing is saved until SaveReportSettings runs.
        /// </summary>
        void ResetGlassToDefaults()
        {
            var result = MessageBox.Show("This will reset all label fields to their default configuration.\n\nAre you sure?", "Reset to Defaults", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // A new GlassLabelReportSettings supplies the default field for each of the
                // eighteen glass slots.
                var defaults = new GlassLabelReportSettings();

                // First throws if a default glass field is missing from GlassLabelFieldOptions,
                // because here there is no index fallback as there is in the constructor.
                SmallGlassField1Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.SmallGlassField1);
                SmallGlassField2Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.SmallGlassField2);
                SmallGlassField3Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.SmallGlassField3);
                SmallGlassField4Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.SmallGlassField4);
                SmallGlassField5Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.SmallGlassField5);
                SmallGlassField6Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.SmallGlassField6);

                // Assigning through the slot setters notifies the view of each new item; no other
                // property is recomputed as a result.
                LargeGlassField1Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField1);
                LargeGlassField2Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField2);
                LargeGlassField3Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField3);
                LargeGlassField4Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField4);
                LargeGlassField5Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField5);
                LargeGlassField6Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField6);
                LargeGlassField7Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField7);
                LargeGlassField8Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField8);
                LargeGlassField9Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField9);
                LargeGlassField10Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField10);
                LargeGlassField11Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField11);
                LargeGlassField12Selection = GlassLabelFieldOptions.First(x => x.Field == defaults.LargeGlassField12);

                PrintLabelLegend = defaults.PrintLabelLegend;
            }
        }

        #endregion

        #region Generate Glass Labels Command

        private DelegateCommand _generateGlassLabelsCommand;
        public DelegateCommand GenerateGlassLabelsCommand =>
            _generateGlassLabelsCommand ?? (_generateGlassLabelsCommand = new DelegateCommand(GenerateGlassLabels));

        /// <summary>
        /// async void is needed for the DelegateCommand. The try block still catches failures that
        /// happen after the await, because they are raised inside this method.
        /// </summary>
        public async void GenerateGlassLabels()
        {
            try
            {
                // These are the same Job and Vendor checks as in GenerateLabels. A failure becomes
                // an exception that the catch below hands to Catch2 before any saving happens.
                if (_appService.Job == null)
                {
                    throw new InvalidOperationException("Job is null");
                }

                if (_appService.Job.Vendor == null)
                {
                    throw new InvalidOperationException("Job.Vendor is null");
                }

                // The save is awaited, so the settings are stored before the glass report opens.
                await SaveReportSettings();

                // A fresh options object is built on each run, so nothing from an earlier glass or
                // cut-list report carries over.
                var reportOptions = new ReportOptions();

                // The glass report takes its "DisplayMarker" value from the cut-list
                // ShowDisplayMarkers flag, not from ShowGlassDisplayMarkers.
                reportOptions.CustomParameters.Add(new Parameter("DisplayMarker", ShowDisplayMarkers));

                // The filter is attached exactly as for the cut-list labels, so one filter passed
                // on navigation applies to both reports.
                if (_labelFilterOverride != null)
                {
                    reportOptions.LabelSortAndFilterOverride = _labelFilterOverride;
                }

                // The size comes from SelectedGlassSize, which is independent of the cut-list
                // size. Any value other than Small opens the large glass report.
                if (SelectedGlassSize == LabelSize.Small)
                {
                    _reportService.ShowReport(CalvobexReport.LabelGlassReportSmall, reportOptions);
                }
                else
                {
                    _reportService.ShowReport(CalvobexReport.LabelGlassReportLarge, reportOptions);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
                return;
            }
        }

        #endregion
    }
    #endregion
}
