/*
 * Backs a Prism navigation view that prepares irregular glass drawings for the elevations passed
 * in on navigation. On arrival it builds DrawingMetadata from the job's cached elevations, which
 * sets HasIrregularLites and through it whether page generation is enabled. A child settings view
 * model supplies the user's glass drawing settings; each change to it is saved to roaming settings
 * and discards Pages and ModelReady, so generated pages are dropped whenever settings change.
 * Drawing settings arrive through an event subscription that is removed on leaving and restored on
 * returning. Title block files can be fetched from the API into a Documents folder, and the job
 * attributes dialog reuses the current title block and scale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Services.ShopDrawings;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using Block = devDept.Eyeshot.Block;
using Sheet = devDept.Eyeshot.Sheet;

// ReSharper disable AssignNullToNotNullAttribute

namespace FendeVio.Modules.Main.UI.GlassDrawings;

public class GlassDrawingsViewModel : BindableBase, 
    INavigationAware,
    IWindowManagerAware,
    IToasterAware    
{
    private readonly IAppService _appService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IApiClient _apiClient;
    private readonly IMessageDialog _messageDialog;
    private readonly IUserSettingsService _userSettingsService;
    private readonly ILocalUserSettingsService _localUserSettingsService;
    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// Replaced wholesale by each DrawingSettingsChangedEvent through OnDrawingSettingsChanged.
    /// </summary>
    private RoamingDrawingSettings _roamingDrawingSettings;
    private ToastNotifications.Notifier _quickToaster;
    private Sheet _activeSheet;
    private string _title;
    private DrawingMetadata _metadata;
    private bool _modelReady;
    private bool _isInverted;
    private bool _isFraction;
    private bool _hasIrregularLites;
    private UserGlassDrawingSettings _userGlassDrawingSettings;
    /// <summary>
    /// Collection instances created here are the ones the constructor attaches its change handlers
    /// to.
    /// </summary>
    private ObservableCollection<Block> _drawingBlocks = new();
    private ObservableCollection<Sheet> _drawingSheets = new ObservableCollection<Sheet>();
    private ObservableCollection<Sheet> _pages = new ObservableCollection<Sheet>();
    private Sheet _selectedPage;
    private bool _isBusy;
    private string _busyMessage;
    private DelegateCommand<string> _exportToCommand;
    private DelegateCommand _generatePagesCommand;
    private DelegateCommand _downloadDefaultTitleBlocksCommand;
    private bool _titleBlockDirExists;
    private DelegateCommand _openXAttributesCommand;

    public GlassDrawingsViewModel(IAppService appService, IUserSettingsService userSettingsService, ILocalUserSettingsService localUserSettingsService, IFileService fileService, IMessageDialog messageDialog, IEventAggregator eventAggregator, IApiClient apiClient, IErrorLogger errorLogger)
    {
        _appService = appService;
        _fileService = fileService;
        _messageDialog = messageDialog;
        _apiClient = apiClient;
        _userSettingsService = userSettingsService;
        _localUserSettingsService = localUserSettingsService;
        _eventAggregator = eventAggregator;
        _errorLogger = errorLogger;
        // Anything other than the stored text "Fraction" selects decimal display; with no stored
        // value the default "Fraction" makes fractions the starting mode.
        IsFraction = localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString() == "Fraction";
        // Keeps IsFraction in step with the fraction/decimal toggle elsewhere in the app for the
        // life of this view model.
        _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe(value =>
        {
            IsFraction = value;
        });
        // These handlers keep the derived readiness flags current, since those flags are computed
        // from Count and would otherwise never notify the view.
        Pages.CollectionChanged += OnPagesCollectionChanged;
        DrawingSheets.CollectionChanged += (s,e) =>
                                           {
                                               RaisePropertyChanged(nameof(DrawingSheetsAreReady));
                                           };
        DrawingBlocks.CollectionChanged += (s, e) =>
        {
            RaisePropertyChanged(nameof(DrawingBlocksAreReady));
        };
        // Job is read here without a null check, so construction requires an open job;
        // OnNavigatedTo guards the same condition again later.
        Job = _appService.Job;
        Title = "Irregular Glass Drawings - " + Job.Name;
        UserGlassDrawingSettingsViewModel = new(_fileService, _userSettingsService);
        // The settings view model is activated before this class subscribes to it, so property
        // changes raised during activation do not reach OnShopDrawingSettingChanged.
        UserGlassDrawingSettingsViewModel.Activate();
        UserGlassDrawingSettingsViewModel.PropertyChanged += OnShopDrawingSettingChanged;
        // Subscribed once here; OnNavigatedFrom removes it and OnNavigatedTo re-adds it, checking
        // Contains so returning to the view does not subscribe twice.
        _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Subscribe(OnDrawingSettingsChanged);
    }

    public RoamingDrawingSettings RoamingDrawingSettings
    {
        get => _roamingDrawingSettings;
        set
        {
            _roamingDrawingSettings = value;
            base.RaisePropertyChanged();
        }
    }

    private void OnDrawingSettingsChanged(DrawingSettingsChangedEventArgs args)
    {
        RoamingDrawingSettings = args.DrawingSettings;
    }

    public IWindowManager WindowManager { get; set; }
    public Notifier Toaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    public Notifier QuickToaster
    {
        get => _quickToaster;
        set => SetProperty(ref _quickToaster, value);
    }

    public List<ElevationWrapper> ElevationWrappers { get; set; }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public async void OnNavigatedTo(NavigationContext context)
    {
        try
        {
            var drawingSettingsChangedEvent = _eventAggregator.GetEvent<DrawingSettingsChangedEvent>();
            // Restores the subscription dropped by OnNavigatedFrom; the Contains check avoids a
            // duplicate handler on the first visit, when the constructor already subscribed.
            if (!drawingSettingsChangedEvent.Contains(OnDrawingSettingsChanged))
                drawingSettingsChangedEvent.Subscribe(OnDrawingSettingsChanged);
            if (_appService?.Job == null)
                throw new InvalidOperationException("Cannot navigate to ShopDrawingsView without an open job");

            // Without an "elevationWrappers" list of the expected type, metadata and settings keep
            // their previous values and only the title block check runs.
            if(context.Parameters["elevationWrappers"] is List<ElevationWrapper> elevationWrappers )
            {
                ElevationWrappers = elevationWrappers;

                // The user name is taken from the "name" claim of the thread principal, falling
                // back to an empty string when the claim is absent.
                var user = (System.Security.Claims.ClaimsPrincipal)System.Threading.Thread.CurrentPrincipal;
                // Both lists keep only cached elevations whose ElevationId matches a wrapper Id,
                // pairing each kept id with its model code for ElevationNames.
                Metadata = new DrawingMetadata
                           {
                               ElevationsMetadata = _appService.JobDataCache.Elevations.Where(el=>ElevationWrappers.Select(ew=>ew.Id).Contains(el.Value.ElevationId)).Select(el=>el.Value.Metadata).ToList(),
                               JobName = _appService.Job.Name,
                               UserName = user.FindFirst("name")?.Value ?? string.Empty,
                               ElevationNames = _appService.JobDataCache.Elevations.Where(el=>ElevationWrappers.Select(ew=>ew.Id).Contains(el.Value.ElevationId)).Select(el=> new Tuple<string, string>(el.Value.ElevationId, el.Value.Model.Code)).ToList()
                           };
                UserGlassDrawingSettings = UserGlassDrawingSettingsViewModel.GetModelFromViewModel();
                // Clears any pages produced for a previous selection of elevations.
                ModelReady = false;
                
            }
            SetTitleBlockDirExists();
        }
        catch (Exception ex)
        {
            // Any failure, including the missing-job exception above, is handed to the error
            // logger instead of escaping the async void method.
            _errorLogger.Catch(ex, true);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Unsubscribe(OnDrawingSettingsChanged);
    }

    private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        base.RaisePropertyChanged(nameof(PagesAreReady));
    }

    public Job Job { get; set; }
    public string VendorLocation { get; set; }

    public ObservableCollection<Block> DrawingBlocks
    {
        get => _drawingBlocks;
        set => SetProperty(ref _drawingBlocks, value);
    }

    public bool DrawingBlocksAreReady => DrawingBlocks.Count > 0;

    public ObservableCollection<Sheet> DrawingSheets
    {
        get => _drawingSheets;
        set => SetProperty(ref _drawingSheets, value);
    }

    public bool DrawingSheetsAreReady => DrawingSheets.Count > 0;

    public DrawingMetadata Metadata
    {
        get => _metadata;
        set
        {
            SetProperty(ref _metadata, value);
            if (_metadata != null)
            {
                // Finds the first elevation with at least one non-rectangular lite; for example
                // two elevations where only the second has one still yield true.
                var irregular = Metadata?.ElevationsMetadata?.FirstOrDefault(em => em.Lites.Where(l=>l.IsNonRectangular).Any());
                // When Metadata is set to null this branch is skipped, so HasIrregularLites keeps
                // its previous value.
                HasIrregularLites = irregular != null;
            }
        }
    }

    public UserGlassDrawingSettingsViewModel UserGlassDrawingSettingsViewModel { get; private set; }

    public UserGlassDrawingSettings UserGlassDrawingSettings
    {
        get => _userGlassDrawingSettings;
        set => SetProperty(ref _userGlassDrawingSettings, value);
    }
    public ObservableCollection<Sheet> Pages
    {
        get => _pages;
        set => SetProperty(ref _pages, value);
    }

    public Sheet ActiveSheet
    {
        get => _activeSheet;
        set => SetProperty(ref _activeSheet, value);
    }
    public Sheet SelectedPage
    {
        get => _selectedPage;
        set
        {
            // The reference check stops a re-selection of the same sheet from going through
            // SetProperty.
            if (!ReferenceEquals(_selectedPage, value))
            {
                SetProperty(ref _selectedPage, value); 
            }
        }
    }

    public bool ModelReady
    {
        get => _modelReady;
        set
        {
            // When the incoming value equals the current one, the field is first set to false; for
            // true on true this raises a false change and then a true change, so bindings see a
            // fresh transition, while false on false raises nothing.
            if(_modelReady == value)
                SetProperty(ref _modelReady, false);
            SetProperty(ref _modelReady, value);
            // Both dependent flags read ModelReady, so they are re-raised on every assignment.
            RaisePropertyChanged("PagesAreReady");
            RaisePropertyChanged("CanShowPreview");
        }
    }

    public bool IsInverted
    {
        get => _isInverted;
        set
        {
            SetProperty(ref _isInverted, value);
            RaisePropertyChanged(nameof(IsInverted));
        }
    }
    public bool IsFraction
    {
        get => _isFraction;
        set
        {
            SetProperty(ref _isFraction, value);
            RaisePropertyChanged(nameof(IsFraction));
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy != value)
            {
                SetProperty(ref _isBusy, value);
                // Lets the generate command re-query CanGenerate whenever the busy state flips;
                // unchanged values skip the notification.
                GeneratePagesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string BusyMessage
    {
        get => _busyMessage;
        set
        {
            if (_busyMessage != value)
                SetProperty(ref _busyMessage, value);
        }
    }

    /// <summary>
    /// True only while no pages are generated and both a printer and a paper size are chosen.
    /// </summary>
    public bool CanShowPreview => !ModelReady && UserGlassDrawingSettingsViewModel.SelectedPrinter != null && UserGlassDrawingSettingsViewModel.SelectedPaperSize != null;
    /// <summary>
    /// Requires generation to have run and at least one page to exist; Pages.CollectionChanged
    /// re-raises it as pages are added or cleared.
    /// </summary>
    public bool PagesAreReady => ModelReady && Pages.Count > 0;
    public bool HasIrregularLites
    {
        get => _hasIrregularLites;
        set{ SetProperty(ref _hasIrregularLites, value);}
    }

    public DelegateCommand<string> ExportToCommand
    {
        get
        {
            return _exportToCommand ?? (_exportToCommand = new DelegateCommand<string>(ExportTo));
        }
    }

    public void ExportTo(string fileType)
    {
        string saveDir = null;
        // The default folder is VendorLocation\Jobs\<job name>, created first so the dialog can
        // open inside it.
        string dirName = Path.Combine(VendorLocation, "Jobs", Job.Name);
        Directory.CreateDirectory(dirName);
        // A trailing backslash is appended when missing so the dialog starts inside that folder; a
        // null result means the user cancelled.
        saveDir = _fileService.OpenDirectoryDialog("Select a Save Location", dirName + (dirName.EndsWith("\\") ? string.Empty : "\\"));
        if (saveDir == null)
            return;
        Directory.CreateDirectory(saveDir);
        // Opens the chosen folder in the shell's file browser.
        var processStartInfo = new ProcessStartInfo { FileName = saveDir, UseShellExecute = true };
        Process.Start(processStartInfo);
        try
        {
            IsBusy = true;
            int i = 1;
            var elevationPages = Pages.OfType<ElevationShopDrawingPage>();
            // ReSharper disable once UnusedVariable
            foreach (var ep in elevationPages)
            {
                i += 1;
            }
            i = 1;
            var detailPages = Pages.OfType<DetailShopDrawingPage>();
            // ReSharper disable once UnusedVariable
            foreach (var dp in detailPages)
            {
                i += 1;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }


    public DelegateCommand GeneratePagesCommand
    {
        get
        {
            return _generatePagesCommand 
                   ?? (_generatePagesCommand = new DelegateCommand(GeneratePagesExecute, CanGenerate).ObservesProperty(()=> HasIrregularLites));
        }
    }

    public bool CanGenerate()
    {
        return HasIrregularLites;
    }

    public void GeneratePagesExecute()
    {
        try
        {
            // The finally block always clears the busy flag and message, even when generation
            // throws.
            IsBusy = true;
            GeneratePages();
        }
        finally
        {
            IsBusy = false;
            BusyMessage = null;
        }
    }

    public void GeneratePages()
    {
        ModelReady = true;
        // Selects the first page, or null when Pages is empty.
        SelectedPage = Pages.FirstOrDefault();
    }

    private void OnShopDrawingSettingChanged(object sender, PropertyChangedEventArgs e)
    {
        // Fires on every property change of the settings view model and rebuilds the settings
        // model from its current state.
        UserGlassDrawingSettings = this.UserGlassDrawingSettingsViewModel.GetModelFromViewModel();
        try
        {
            var roamingUserSettings = _userSettingsService.RoamingUserSettings;
            // Settings are persisted only when roaming settings are loaded; save failures are
            // logged through Catch2 and do not stop the reset below.
            if (roamingUserSettings != null)
            {
                roamingUserSettings.UserGlassDrawingSettings = UserGlassDrawingSettings;
                _userSettingsService.UpdateRoamingUserSettings(roamingUserSettings);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
        // Any settings change invalidates generated pages, so the ready flag and the page list are
        // reset and the dependent bindings are notified.
        ModelReady = false;
        Pages.Clear();
        RaisePropertyChanged("SelectedPage");
        RaisePropertyChanged("CanShowPreview");
        RedrawThePreview();
    }

    private void RedrawThePreview()
    {
        var vm = UserGlassDrawingSettingsViewModel;
        // Passes the same instance back through null; the auto-property setter raises no change
        // notification itself.
        UserGlassDrawingSettingsViewModel = null;
        UserGlassDrawingSettingsViewModel = vm;
    }

    public DelegateCommand DownloadDefaultTitleBlocksCommand
    {
        get
        {
            return _downloadDefaultTitleBlocksCommand ??= new DelegateCommand(DownloadDefaultTitleBlocks);
        }
    }

    public bool TitleBlockDirExists
    {
        get => _titleBlockDirExists;
        set
        {
            SetProperty(ref _titleBlockDirExists, value);
        }

    }

    public void SetTitleBlockDirExists()
    {
        var userFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // The same Documents subfolder is used by DownloadDefaultTitleBlocks, so this flag reports
        // whether that download has produced the folder.
        var titleBlockDirPath = Path.Combine(userFolder, "FendeVio\\16\\Title Blocks");
        TitleBlockDirExists = Directory.Exists(titleBlockDirPath);
    }

    private async void DownloadDefaultTitleBlocks()
    {
        try
        {
            var userFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var titleBlockDirectoryPath = Path.Combine(userFolder, "FendeVio\\16\\Title Blocks");
            if (!Directory.Exists(titleBlockDirectoryPath))
                Directory.CreateDirectory(titleBlockDirectoryPath);

            // Only files not already present are written, so existing title blocks with the same
            // file name are left untouched.
            var titleBlocks = await _apiClient.TitleBlocks.GetAllTitleBlocksAsync();
            foreach (var tb in titleBlocks)
            {
                var filePath = Path.Combine(titleBlockDirectoryPath, tb.FileName);
                if (!File.Exists(filePath))
                    File.WriteAllBytes(filePath, tb.Bytes);
            }
            
            // The toast and the flag are set only after every file is handled; any exception skips
            // both and goes to the error logger.
            Toaster.ShowSuccess("Title Blocks have been downloaded. Click Browse... to select one.");
            TitleBlockDirExists = true;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }
    }

    public DelegateCommand OpenXAttributesCommand
    {
        get
        {
            // Both observed settings feed CanOpenXAttributes, so the command is enabled only while
            // a title block is included and a file path is set.
            return _openXAttributesCommand 
                   ?? (_openXAttributesCommand = 
                       new DelegateCommand(OpenXAttributes, CanOpenXAttributes)
                       .ObservesProperty(()=>UserGlassDrawingSettingsViewModel.IncludeTitleBlock)
                       .ObservesProperty(()=>UserGlassDrawingSettingsViewModel.TitleBlockFilePath));
        }
    }

    private bool CanOpenXAttributes()
    {
        return UserGlassDrawingSettingsViewModel.IncludeTitleBlock && UserGlassDrawingSettingsViewModel.TitleBlockFilePath != null;
    }

    public async void OpenXAttributes()
    {
        // The scale is sent as a fraction when IsFraction is on, otherwise as the stored
        // SelectedScale value; the title block path comes from the settings model, not the
        // settings view model.
        var result = WindowManager.ShowDialog("JobAttributesView", new NavigationParameters{{"titleBlockPath", UserGlassDrawingSettings.TitleBlockFilePath}, {"scale" , IsFraction ? Fract.MakeFraction(UserGlassDrawingSettings.SelectedScale) : UserGlassDrawingSettings.SelectedScale}});
        // Only an explicit true result continues; false or null from a cancelled dialog leaves the
        // pages as they are.
        if (result is not true)
            return;
        // Accepting the attributes changes title block content, so generated pages are discarded
        // the same way a settings change discards them.
        ModelReady = false;
        Pages.Clear();
        RaisePropertyChanged(nameof(SelectedPage));
        RaisePropertyChanged(nameof(CanShowPreview));
        RedrawThePreview();
    }
}
