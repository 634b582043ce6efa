/*
 * Prepares and controls the shop drawings screen. On navigation it takes the elevations passed in,
 * fetches their CAD details through the API client, and combines them with cached elevation
 * metadata and the job and user names into a DrawingMetadata object. A child
 * ShopDrawingSettingsViewModel holds the printer, paper and layer settings. Whenever one of its
 * relevant properties changes, this model takes a snapshot of those settings, saves it to the
 * roaming user settings, clears Pages and resets ModelReady so the preview starts over. The title
 * block download, job attributes dialog and cover page dialog also end by resetting the preview.
 */
using devDept.Eyeshot;
using Drawing = System.Drawing;
using FluentValidation;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Services.ShopDrawings;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Windows;
using System.Threading;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class ShopDrawingsViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IMessageDialog _messageDialog;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IAssemblyDetailCompiler _assemblyDetailCompiler;
        public bool IsGlassVisible;
        public bool IsGlassSizesVisible;
        public bool IsGlassLocationLabelsVisible;
        private RoamingDrawingSettings _roamingDrawingSettings;
        public RoamingDrawingSettings RoamingDrawingSettings
        {
            get { return _roamingDrawingSettings;}
            set
            {
                _roamingDrawingSettings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Falls back to the Legacy convention when no team settings are loaded.
        /// </summary>
        public HandingConvention TeamHandingConvention => _userSettingsService.TeamWbpSettings?.HandingConvention ?? HandingConvention.Legacy;
        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }
        private Notifier _quickToaster;
        public Notifier QuickToaster { get => _quickToaster; set => SetProperty(ref _quickToaster, value); }
        public List<ElevationWrapper> ElevationWrappers { get; set; }

        private Sheet _activeSheet;

        public Sheet ActiveSheet
        {
            get => _activeSheet;
            set
            {
                SetProperty(ref _activeSheet, value);
            }
        }
        
        private string _currentPaperWidth;

        public string CurrentPaperWidth
        {
            get
            {
                return _currentPaperWidth;
            }
            set
            {
                SetProperty(ref _currentPaperWidth, value);
            }
        }

        private string _currentPaperHeight;

        public string CurrentPaperHeight
        {
            get
            {
                return _currentPaperHeight;
            }
            set
            {
                SetProperty(ref _currentPaperHeight, value);
            }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private DrawingMetadata _metadata;

        public DrawingMetadata Metadata
        {
            get { return _metadata; }
            set { SetProperty(ref _metadata, value); }
        }

        #region METADATA READY AREA
        private ObservableCollection<Block> _drawingBlocks = new ObservableCollection<Block>();
        public ObservableCollection<Block> DrawingBlocks
        {
            get { return _drawingBlocks; }
            set { SetProperty(ref _drawingBlocks, value); }
        }
        /// <summary>
        /// This flag is pushed to bindings by a CollectionChanged handler attached in the
        /// constructor, not by this getter.
        /// </summary>
        public bool DrawingBlocksAreReady => DrawingBlocks.Count > 0;

        private ObservableCollection<Sheet> _drawingSheets = new ObservableCollection<Sheet>();
        public ObservableCollection<Sheet> DrawingSheets
        {
            get { return _drawingSheets; }
            set { SetProperty(ref _drawingSheets, value); }
        }
        public bool DrawingSheetsAreReady => DrawingSheets.Count > 0;

        private bool _modelReady = false;
        /// <summary>
        /// When the new value equals the current one, the field is first set to false. For true
        /// this gives a false-then-true pair of notifications, so a repeated "true" still reaches
        /// bindings. A repeated false raises nothing from SetProperty, but PagesAreReady and
        /// CanShowPreview are always re-raised because both depend on this flag.
        /// </summary>
        public bool ModelReady {
            get => _modelReady;
            set
            {
                if (_modelReady == value)
                {
                   SetProperty(ref _modelReady, false);
                }
                SetProperty(ref _modelReady, value);
                RaisePropertyChanged(nameof(PagesAreReady));
                RaisePropertyChanged(nameof(CanShowPreview));
            }
        }

        private bool _isInverted = false;
        public bool IsInverted
        {
            get => _isInverted;
            set
            {
                SetProperty(ref _isInverted, value);
                RaisePropertyChanged(nameof(IsInverted));
            }
        }
        private bool _isFraction = false;
        public bool IsFraction
        {
            get => _isFraction;
            set
            {
                SetProperty(ref _isFraction, value);
                RaisePropertyChanged(nameof(IsFraction));
            }
        }

        private void OnDrawingSettingsChanged(DrawingSettingsChangedEventArgs args)
        {
            RoamingDrawingSettings = args.DrawingSettings;
        }
        #endregion

        /// <summary>
        /// Async void, so any failure after the first await is logged by the catch below instead of
        /// reaching the navigation service. The event check here re-adds the subscription that
        /// OnNavigatedFrom removes, without stacking a second one on top of the constructor's.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            try
            {
                var drawingSettingsChangedEvent = _eventAggregator.GetEvent<DrawingSettingsChangedEvent>();
                if (!drawingSettingsChangedEvent.Contains(OnDrawingSettingsChanged))
                    drawingSettingsChangedEvent.Subscribe(OnDrawingSettingsChanged);
                // Both a job and its data cache are required because the metadata below reads from
                // both. The exception goes straight to the error logger.
                if (_appService?.Job == null)
                {
                    throw new InvalidOperationException("Cannot navigate to ShopDrawingsView without an open job");
                }
                if (_appService?.JobDataCache == null)
                {
                    throw new InvalidOperationException("Cannot navigate to ShopDrawingsView without an open job");
                }
                // Get the parameters passed in by the event that launched us
                var elevationWrappers = context.Parameters["elevationWrappers"] as List<ElevationWrapper>;

                if (elevationWrappers != null)
                {
                    ElevationWrappers = elevationWrappers;
                    var wrappedElevations = elevationWrappers.Select(ew => ew.Model);
                    // The three steps are ordered: detail file keys come from the elevations, the
                    // files for those keys are fetched, and only then can they be compiled into
                    // per-elevation details.
                    var assemblyDetailKeys = _assemblyDetailCompiler.GetAssemblyDetailFileKeysForElevations(_appService.Job, wrappedElevations);

                    var cadDetails = await _apiClient.CadDetails.GetAllCadDetailsAsCadFileInstances(_appService.Job, assemblyDetailKeys);
                    var assemblyDetails = _assemblyDetailCompiler.CompileAssemblyDetailFilesIntoElevationDetails(_appService.Job, wrappedElevations, cadDetails.ToList());

                    var currentUser = (ClaimsPrincipal)Thread.CurrentPrincipal;

                    // Cached elevations are kept only when their ElevationId matches a wrapper Id.
                    // For example, wrappers A and C against a cache holding A, B and C give two
                    // metadata entries and two (ElevationId, Code) name pairs, in cache order.
                    // UserName is the "name" claim of the current principal, or empty when that
                    // claim is missing.
                    Metadata = new DrawingMetadata()
                    {
                        ElevationsMetadata = _appService.JobDataCache.Elevations
                            .Where(el => ElevationWrappers.Select(ew => ew.Id).Contains(el.Value.ElevationId))
                            .Select(el => el.Value.Metadata)
                            .ToList(),
                        ElevationNames = _appService.JobDataCache.Elevations
                            .Where(el => ElevationWrappers.Select(ew => ew.Id).Contains(el.Value.ElevationId))
                            .Select(el => new Tuple<string, string>(el.Value.ElevationId, el.Value.Model.Code))
                            .ToList(),
                        JobName = _appService.Job.Name,
                        UserName = currentUser.FindFirst("name")?.Value ?? string.Empty,

                        ElevationDetails = assemblyDetails,
                    };
                    // The settings snapshots are refreshed alongside the new metadata. Clearing
                    // ModelReady puts the screen back into its not-generated state.
                    ShopDrawingSettings = ShopDrawingSettingsViewModel.GetModelFromViewModel();
                    RoamingDrawingSettings = ShopDrawingSettingsViewModel.GetActiveLayerSettings();

                    ModelReady = false;
                }
                SetTitleBlockDirExists();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Only the drawing settings subscription is dropped. The fraction event and the settings
        /// view model handler from the constructor stay attached.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Unsubscribe(OnDrawingSettingsChanged);
        }

        public ShopDrawingsViewModel(
            IAppService appService,
            ILocalUserSettingsService localUserSettingsService,            
            IUserSettingsService userSettingsService,
            IFileService fileService,
            IMessageDialog messageDialog,
            IEventAggregator eventAggregator,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IAssemblyDetailCompiler assemblyDetailCompiler)
        {
            _appService = appService;
            _fileService = fileService;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _localUserSettingsService = localUserSettingsService;
            _userSettingsService = userSettingsService;            
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;
            _assemblyDetailCompiler = assemblyDetailCompiler;
            // With nothing stored, "Fraction" is the default, so IsFraction starts true. Both
            // glass flags likewise default to true.
            IsFraction = localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString() == "Fraction";
            IsGlassVisible = false;
            IsGlassSizesVisible = _localUserSettingsService.LoadLocalSetting("GlassSizesVisible", bool.TrueString).ToString() == bool.TrueString;
            IsGlassLocationLabelsVisible = _localUserSettingsService.LoadLocalSetting("GlassLocationLabelsVisible", bool.TrueString).ToString() == bool.TrueString;
            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe((value) => { IsFraction = value; });
            Pages.CollectionChanged += OnPagesCollectionChanged;
            DrawingSheets.CollectionChanged += (s, e) => { RaisePropertyChanged(nameof(DrawingSheetsAreReady)); };
            DrawingBlocks.CollectionChanged += (s, e) => { RaisePropertyChanged(nameof(DrawingBlocksAreReady)); };
            // The constructor reads Job.Name directly, so an open job must exist before this model
            // is created.
            Job = _appService.Job;
            Title = "Shop Drawings - " + Job.Name;
            ShopDrawingSettingsViewModel = new ShopDrawingSettingsViewModel(_fileService, _userSettingsService, _eventAggregator, _errorLogger);
            // Activate runs before the PropertyChanged handler is attached, so changes made during
            // activation do not trigger the save-and-reset logic.
            ShopDrawingSettingsViewModel.Activate();
            ShopDrawingSettingsViewModel.PropertyChanged += OnShopDrawingSettingChanged;

            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Subscribe(OnDrawingSettingsChanged);
        }
        private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(PagesAreReady));
        }
        public Job Job { get; set; }
        public string VendorLocation { get; set; }

        public ShopDrawingSettingsViewModel ShopDrawingSettingsViewModel { get; private set; }

        private ShopDrawingSettings _shopDrawingSettings;

        public ShopDrawingSettings ShopDrawingSettings
        {
            get { return _shopDrawingSettings; }
            set { SetProperty(ref _shopDrawingSettings, value); }
        }

        private ObservableCollection<Sheet> _pages = new ObservableCollection<Sheet>();

        public ObservableCollection<Sheet> Pages
        {
            get { return _pages; }
            set { SetProperty(ref _pages, value); }
        }

        private Sheet _selectedPage;

        public Sheet SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                if (_selectedPage != value)
                {
                    SetProperty(ref _selectedPage, value);
                }
            }
        }

        #region Busy Members
        private bool _isBusy = false;
        /// <summary>
        /// When the busy state really changes, the generate command is told to re-query whether it
        /// can run.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    SetProperty(ref _isBusy, value);
                    GeneratePagesCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                if (_busyMessage != value)
                {
                    SetProperty(ref _busyMessage, value);
                }
            }
        }

        public bool CanShowPreview
        {
            get
            {
                // True only while no pages have been generated and both a printer and a paper size
                // are selected. Because this is computed, it is re-raised by hand wherever
                // ModelReady or the preview is reset.
                return !ModelReady && ShopDrawingSettingsViewModel.SelectedPrinter != null && ShopDrawingSettingsViewModel.SelectedPaperSize != null;
            }
        }

        /// <summary>
        /// False when no roaming settings are loaded.
        /// </summary>
        public bool ExportInvisibleLayers => _userSettingsService.RoamingUserSettings?.EditorSettings.ExportInvisibleLayers ?? false;
        
        #endregion

        /// <summary>
        /// Needs both a generated model and at least one page. Changes to Pages re-raise this
        /// through OnPagesCollectionChanged.
        /// </summary>
        public bool PagesAreReady => ModelReady && Pages.Count > 0;

        #region ExportToCommand

        private DelegateCommand<string> _exportToCommand;

        public DelegateCommand<string> ExportToCommand => _exportToCommand ?? (_exportToCommand = new DelegateCommand<string>(ExportTo));

        /// <summary>
        /// Creates the vendor job folder as the dialog's starting point, lets the user pick or
        /// confirm a folder, creates it if needed, and opens it in the shell. A cancelled dialog
        /// returns null and stops before anything is opened.
        /// </summary>
        public void ExportTo(string fileType)
        {
            string directoryPath = null;
            string vendorJobsDir = Path.Combine(VendorLocation, @"Jobs", Job.Name);
            Directory.CreateDirectory(vendorJobsDir);
            // A trailing backslash is added when missing, so "...\Jobs\Tower" is passed as
            // "...\Jobs\Tower\".
            directoryPath = _fileService.OpenDirectoryDialog("Select a Save Location", vendorJobsDir + (vendorJobsDir.EndsWith(@"\") ? String.Empty : @"\"));
            if (directoryPath == null) return;
            Directory.CreateDirectory(directoryPath);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = directoryPath, UseShellExecute = true });
        }
        #endregion

        #region GeneratePagesCommand

        private DelegateCommand _generatePagesCommand;

        /// <summary>
        /// The command re-checks CanGenerate whenever Metadata changes, so it stays disabled until
        /// navigation has built the metadata.
        /// </summary>
        public DelegateCommand GeneratePagesCommand => _generatePagesCommand ?? (_generatePagesCommand = new DelegateCommand(GeneratePagesExecute, CanGenerate).ObservesProperty(() => Metadata));

        public bool CanGenerate() => Metadata != null;
        /// <summary>
        /// The finally block clears the busy flag and message even if GeneratePages throws.
        /// </summary>
        public void GeneratePagesExecute()
        {
            try
            {
                IsBusy = true;
                GeneratePages();
            }
            finally
            {
                IsBusy = false;
                BusyMessage = null;
            }
        }
        
        /// <summary>
        /// Does not build sheets itself. It marks the model ready, which flips PagesAreReady and
        /// CanShowPreview, and selects the first page, or null when Pages is empty.
        /// </summary>
        public void GeneratePages()
        {
            ModelReady = true;
            SelectedPage = Pages.FirstOrDefault();
        }
        #endregion

        #region DownloadDefaultTitleBlocksCommand   
        private DelegateCommand _downloadDefaultTitleBlocksCommand;
        public DelegateCommand DownloadDefaultTitleBlocksCommand
        {
            get
            {
                return _downloadDefaultTitleBlocksCommand ?? (_downloadDefaultTitleBlocksCommand = new DelegateCommand(DownloadDefaultTitleBlocks));
            }
        }

        private bool _titleBlockDirExists;
        public bool TitleBlockDirExists
        {
            get
            {
                return _titleBlockDirExists;
            }
            set
            {
                SetProperty(ref _titleBlockDirExists, value);
            }
        }

        /// <summary>
        /// Uses the same Documents subfolder that DownloadDefaultTitleBlocks writes to. The flag
        /// drives whether the download option is still needed.
        /// </summary>
        public void SetTitleBlockDirExists()
        {
            var documentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string titleBlockDirectory = Path.Combine(documentsDirectory, @"FendeVio\16\Title Blocks");
            TitleBlockDirExists = Directory.Exists(titleBlockDirectory);
        }

        /// <summary>
        /// Existing files with the same name are not overwritten, so running this again only adds
        /// title blocks that are missing. The success toast and flag are set only after every file
        /// is handled. Any failure is logged instead.
        /// </summary>
        private async void DownloadDefaultTitleBlocks()
        {
            try
            {
                var documentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string titleBlockDirectory = Path.Combine(documentsDirectory, @"FendeVio\16\Title Blocks");
                if (!Directory.Exists(titleBlockDirectory))
                {
                    Directory.CreateDirectory(titleBlockDirectory);
                }
                var titleBlocks = await _apiClient.TitleBlocks.GetAllTitleBlocksAsync();
                foreach (var titleBlock in titleBlocks)
                {
                    var titleBlockPath = Path.Combine(titleBlockDirectory, titleBlock.FileName);
                    if (!File.Exists(titleBlockPath))
                    {
                        File.WriteAllBytes(titleBlockPath, titleBlock.Bytes);
                    }
                }
                Toaster.ShowSuccess("Title Blocks have been downloaded. Click Browse... to select one.");
                TitleBlockDirExists = true;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

            #endregion

            #region OpenXAttributesCommand

            private DelegateCommand _openXAttributesCommand;

        /// <summary>
        /// Availability is re-evaluated when either observed settings property changes.
        /// </summary>
        public DelegateCommand OpenXAttributesCommand =>
            _openXAttributesCommand ?? (_openXAttributesCommand = new DelegateCommand(OpenXAttributes, CanOpenXAttributes)
                .ObservesProperty(() => ShopDrawingSettingsViewModel.IncludeTitleBlock)
                .ObservesProperty(() => ShopDrawingSettingsViewModel.TitleBlockFilePath));

        private bool CanOpenXAttributes()
        {
            // The null-conditional makes this return false while the settings view model is
            // briefly null during RedrawThePreview.
            return ShopDrawingSettingsViewModel?.IncludeTitleBlock == true && ShopDrawingSettingsViewModel.TitleBlockFilePath != null;
        }

        /// <summary>
        /// The scale is sent as a fraction string when fraction display is on, otherwise as the raw
        /// selected scale. The preview is reset only when the dialog returns true.
        /// </summary>
        public async void OpenXAttributes()
        {
            var result = WindowManager.ShowDialog("JobAttributesView", new NavigationParameters
            {
                { "titleBlockPath", ShopDrawingSettingsViewModel.TitleBlockFilePath },
                { "scale", IsFraction ? Fract.MakeFraction(ShopDrawingSettings.SelectedScale) : ShopDrawingSettings.SelectedScale }
            });
            if (result is bool success && success)
            {
                ModelReady = false;
                Pages.Clear();
                RaisePropertyChanged(nameof(SelectedPage));
                RaisePropertyChanged(nameof(CanShowPreview));
                RedrawThePreview();
            }
        }

        private DelegateCommand _openCoverPageViewCommand;
        public DelegateCommand OpenCoverPageViewCommand { 
            get {
                if (_openCoverPageViewCommand == null)
                {
                    _openCoverPageViewCommand = new DelegateCommand(OpenCoverPageSettings);
                }
                return _openCoverPageViewCommand;
            } 
        }

        /// <summary>
        /// The cover page dialog's result is not checked, so closing it always resets the preview.
        /// Failures are logged instead of rethrown.
        /// </summary>
        private void OpenCoverPageSettings() {
            try
            {
                WindowManager.ShowDialog("CoverPageView");
                ModelReady = false;
                Pages.Clear();
                RaisePropertyChanged(nameof(SelectedPage));
                RaisePropertyChanged(nameof(CanShowPreview));
                RedrawThePreview();
            }
            catch (Exception ere)
            {
                _errorLogger.Catch2(ere, true, null);
            }
        }

        #endregion


        /// <summary>
        /// Most settings changes lead to persisting the settings and resetting the preview. Paper
        /// size changes that leave both dimensions the same, and the expander and
        /// cover-page-scaling properties, return early without doing so.
        /// </summary>
        private void OnShopDrawingSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the paper size changes, reflect it in the current paper size
            if (e.PropertyName == nameof(ShopDrawingSettingsViewModel.SelectedPaperSize))
            {
                // Example: switching between two paper entries that are both 11 by 17 leaves
                // height and width unchanged, so the else branch returns. A change to 8.5 by 11
                // updates both strings and continues.
                if (ShopDrawingSettingsViewModel.SelectedPaperSize != null
                    && (CurrentPaperHeight != ShopDrawingSettingsViewModel.SelectedPaperSize.HeightInInches || CurrentPaperWidth != ShopDrawingSettingsViewModel.SelectedPaperSize.WidthInInches))
                {
                    CurrentPaperHeight = ShopDrawingSettingsViewModel.SelectedPaperSize.HeightInInches;
                    CurrentPaperWidth = ShopDrawingSettingsViewModel.SelectedPaperSize.WidthInInches;
                }
                else
                {
                    return;
                }
            }

            if (e.PropertyName == nameof(ShopDrawingSettingsViewModel.ExpandDetailSheetSettings) 
                || e.PropertyName == nameof(ShopDrawingSettingsViewModel.ExpandElevationSheetSettings)
                || e.PropertyName == nameof(ShopDrawingSettingsViewModel.ExpandDrawingsSettings)
                || e.PropertyName == nameof(ShopDrawingSettingsViewModel.ExpanderCoverPage)
                || e.PropertyName == nameof(ShopDrawingSettingsViewModel.CoverPageWasScaled))
            {
                return;
            }
            // A new printer can offer different paper sizes, so the list is refreshed and the
            // defaults are reapplied before the snapshot below.
            if (e.PropertyName == nameof(ShopDrawingSettingsViewModel.SelectedPrinter))
            {
                ShopDrawingSettingsViewModel.RefreshPaperSizes();
                ShopDrawingSettingsViewModel.UpdateToDefaultPageSettings();
            }

            ShopDrawingSettings = ShopDrawingSettingsViewModel.GetModelFromViewModel();
            RoamingDrawingSettings = ShopDrawingSettingsViewModel.GetActiveLayerSettings();
            try
            {
                // Saving is skipped when no roaming settings are loaded. A save failure is logged
                // without a dialog and does not stop the reset below.
                var settings = _userSettingsService.RoamingUserSettings;
                if (settings != null)
                {
                    settings.ShopDrawingSettings = ShopDrawingSettings;
                    _userSettingsService.UpdateRoamingUserSettings(settings);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false, null);
            }

            // The model is marked not ready and Pages is cleared, so PagesAreReady becomes false
            // and pages must be generated again.
            ModelReady = false;
            Pages.Clear();
            RaisePropertyChanged(nameof(SelectedPage));
            RaisePropertyChanged(nameof(CanShowPreview));

            RedrawThePreview();
        }

        /// <summary>
        /// The settings view model reference is set to null and then restored, with a notification
        /// after each step. This forces every binding on it to re-evaluate, including ones whose
        /// underlying values did not change.
        /// </summary>
        private void RedrawThePreview()
        {
            var zip = ShopDrawingSettingsViewModel;
            ShopDrawingSettingsViewModel = null;
            RaisePropertyChanged(nameof(ShopDrawingSettingsViewModel));
            ShopDrawingSettingsViewModel = zip;
            RaisePropertyChanged(nameof(ShopDrawingSettingsViewModel));
        }
    }
}
