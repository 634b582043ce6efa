/*
 * Holds the shop drawing print settings that the settings screen binds to, loads them from the
 * roaming user settings and writes them back. After loading, it checks them against the printers
 * installed on the machine. The constructor fills the fixed choice lists and builds the layer
 * profile options from the user's and the team's saved profiles, then starts an async reload of
 * the team profiles. Activate must be called before use: it reads the printers, runs a one-time
 * migration from the local settings store, copies the model into the properties and then validates
 * printer, paper and title block. SetViewModelFromModel and GetModelFromViewModel convert in each
 * direction, and RefreshPaperSizes depends on SelectedPrinter and InstalledPrinters being set
 * first.
 */
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Settings;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CalvaVex.MVVM.IO;
using FendeVio.Core.Infrastructure;
using DelegateCommand = Prism.Commands.DelegateCommand;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Most properties notify through SetProperty, which raises PropertyChanged only when the new
    /// value differs. The layer profile selection and the custom-layer toggle also write to the
    /// roaming settings as they change.
    /// </summary>
    public class ShopDrawingSettingsViewModel : BindableBase
    {
        #region Fields

        private readonly IFileService _fileService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Replaced as a whole by RefreshPrinters and never changed in place, so bindings see each
        /// refresh as one property change.
        /// </summary>
        private List<string> _installedPrinters = new List<string>();

        private string? _selectedPrinter;
        private ObservableCollection<PaperSizeViewModel> _paperSizes = new ObservableCollection<PaperSizeViewModel>();
        private PaperSizeViewModel? _selectedPaperSize;
        private double _topMargin;
        private PaperOrientations _orientation;
        private ScaleOption? _selectedScaleOption;
        private double _scale;
        private bool _generateDetailCalloutLabels;
        private double _calloutDiameter;
        private double _calloutTextHeight;
        private bool _useSplitCallout;
        private bool _includeSystemDetail;
        private bool _includeDetails;
        private double _detailScale;
        private double _detailSpacing;
        private bool _includeTitleBlock;
        private string? _titleBlockFilePath;
        private double _titlePaddingTop;
        private double _titlePaddingBottom;
        private double _titlePaddingLeft;
        private double _titlePaddingRight;
        private bool _includeCoverPage;
        private bool _useTitleBlockAttributesAsOverridesInCoverPage;
        private DrawingDistribution _elevationDrawingDistribution;
        private double _elevationSpacing;
        private bool _showPanelNumbers;
        private bool _showGlass;
        private ColorOption? _selectedColorOption;
        private bool _expandElevationSheetSettings;
        private bool _expandDetailSheetSettings;
        private bool _expandDrawingSettings;
        private bool _expanderCoverPage;
        /// <summary>
        /// When the roaming list is not null, this field holds that same list instance, so the
        /// roaming settings see any change made through it.
        /// </summary>
        private List<RoamingDrawingSettings>? _drawingSettingsConfigurations;
        private DrawingProfileOption? _selectedLayerProfile;
        /// <summary>
        /// Set to true around the code that restores the selection, so restoring a saved profile
        /// does not write that profile straight back through SaveShopLayerProfile.
        /// </summary>
        private bool _suppressLayerProfileSelection;
        /// <summary>
        /// Read straight into the field in the constructor so the UseCustomLayerSettings setter,
        /// which writes to the roaming settings, does not run during construction.
        /// </summary>
        private bool _useCustomLayerSettings;

        #endregion

        #region Constructors

        public ShopDrawingSettingsViewModel(
            IFileService fileService,
            IUserSettingsService userSettingsService,
            IEventAggregator eventAggregator,
            IErrorLogger errorLogger)
        {
            // Each option pairs a label with a scale value. 0.0 means scaled to fit and -1.0 is
            // the marker for Custom, which SelectedScaleOption and CustomScaleOptionIsSelected
            // check. For example, choosing "1/4\" to 1'" sets Scale to 0.25.
            ScaleOptions.Add(new ScaleOption("Scaled to Fit", 0.0d));
            ScaleOptions.Add(new ScaleOption("1/16\" to 1'", 0.0625d));
            ScaleOptions.Add(new ScaleOption("1/8\" to 1'", 0.125d));
            ScaleOptions.Add(new ScaleOption("1/4\" to 1'", 0.25d));
            ScaleOptions.Add(new ScaleOption("3/8\" to 1'", 0.375d));
            ScaleOptions.Add(new ScaleOption("1/2\" to 1'", 0.5d));
            ScaleOptions.Add(new ScaleOption("3/4\" to 1'", 0.75d));
            ScaleOptions.Add(new ScaleOption("1\" to 1'", 1.0d));
            ScaleOptions.Add(new ScaleOption("Custom", -1.0d));

            ColorOptions.Add(new ColorOption("Full Color", ColorDisplay.TrueColor));
            ColorOptions.Add(new ColorOption("Black & White", ColorDisplay.BlackAndWhite));

            DistributionOptions.Add(new DrawingDistributionOption()
            {
                Description = "1 Per Sheet",
                Distribution = DrawingDistribution.OnePerPage
            });

            DistributionOptions.Add(new DrawingDistributionOption()
            {
                Description = "Multiple Per Sheet",
                Distribution = DrawingDistribution.MultiplePerPage
            });

            // This default applies only until Activate calls SetViewModelFromModel, which replaces
            // it with the saved DetailScale.
            DetailScale = 100;

            _fileService = fileService;
            _userSettingsService = userSettingsService;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;

            var roaming = _userSettingsService.RoamingUserSettings;
            _useCustomLayerSettings = roaming.UseCustomShopDrawingLayerSettings;
            // A null roaming list is replaced here by a new empty list, and that list is not
            // written back to the roaming settings.
            _drawingSettingsConfigurations = roaming.DrawingSettingsConfigurations ?? new List<RoamingDrawingSettings>();
            DrawingSettingsConfigurations = _drawingSettingsConfigurations;
            // The first build uses whatever team settings the service already holds, which may be
            // null. LoadTeamLayerProfilesAsync rebuilds the list once the team settings have been
            // fetched.
            RebuildLayerProfileOptions(roaming, _userSettingsService.TeamWbpSettings?.DrawingSettingsConfigurations);
            // Restores the saved profile by source kind and name while saving is suppressed, so
            // that opening the screen does not write to the roaming settings.
            _suppressLayerProfileSelection = true;
            SelectedLayerProfile = FindLayerProfile(roaming.ShopDrawingSettingsSourceKind, roaming.ShopDrawingSettingsName);
            _suppressLayerProfileSelection = false;

            // Not awaited. The method catches and logs its own exceptions, and it may rebuild the
            // options and reset the selection after the constructor has returned.
            _ = LoadTeamLayerProfilesAsync();
        }

        #endregion

        #region Properties

        public string? SelectedPrinter
        {
            get => _selectedPrinter;
            set
            {
                // Changing the printer does not reload the paper list; callers such as
                // SetViewModelFromModel call RefreshPaperSizes right afterwards.
                if (_selectedPrinter != value)
                {
                    _selectedPrinter = value;
                    RaisePropertyChanged(nameof(SelectedPrinter));
                }
            }
        }

        public List<string> InstalledPrinters
        {
            get { return _installedPrinters; }
            set { SetProperty(ref _installedPrinters, value); }
        }

        public ObservableCollection<PaperSizeViewModel> PaperSizes
        {
            get { return _paperSizes; }
            set { SetProperty(ref _paperSizes, value); }
        }

        public PaperSizeViewModel? SelectedPaperSize
        {
            get { return _selectedPaperSize; }
            set { SetProperty(ref _selectedPaperSize, value); }
        }

        public double TopMargin
        {
            get { return _topMargin; }
            set { SetProperty(ref _topMargin, value); }
        }

        public PaperOrientations Orientation
        {
            get { return _orientation; }
            set
            {
                SetProperty(ref _orientation, value);
            }
        }

        public bool IsLandscape => Orientation == PaperOrientations.Landscape;

        public List<PaperOrientations> Orientations { get; set; } = new List<PaperOrientations>() { PaperOrientations.Landscape, PaperOrientations.Portrait };

        public List<ScaleOption> ScaleOptions { get; set; } = new List<ScaleOption>();

        public ScaleOption? SelectedScaleOption
        {
            get { return _selectedScaleOption; }
            set
            {
                // CustomScaleOptionIsSelected depends on this value, so its notification is raised
                // here as well.
                if (_selectedScaleOption != value)
                {
                    _selectedScaleOption = value;
                    RaisePropertyChanged(nameof(SelectedScaleOption));
                    RaisePropertyChanged(nameof(CustomScaleOptionIsSelected));

                    // Selecting Custom, or clearing the selection, leaves Scale unchanged so that
                    // the typed value stays. Any other option copies its value: "1/2\" to 1'" sets
                    // Scale to 0.5 and "Scaled to Fit" sets it to 0.
                    if (_selectedScaleOption == null || _selectedScaleOption.Scale == -1.0d)
                    {
                        return;
                    }

                    Scale = _selectedScaleOption.Scale;
                }
            }
        }

        public bool CustomScaleOptionIsSelected => SelectedScaleOption != null && SelectedScaleOption.Scale == -1.0d;

        public double Scale
        {
            get { return _scale; }
            // Stores only the size of the value: assigning -0.5 keeps 0.5. Scale can therefore
            // never hold the -1.0 Custom marker.
            set { SetProperty(ref _scale, Math.Abs(value)); }
        }

        public bool GenerateDetailCalloutLabels
        {
            get { return _generateDetailCalloutLabels; }
            set { SetProperty(ref _generateDetailCalloutLabels, value); }
        }

        public double CalloutDiameter
        {
            get { return _calloutDiameter; }
            set { SetProperty(ref _calloutDiameter, value); }
        }

        public double CalloutTextHeight
        {
            get { return _calloutTextHeight; }
            set { SetProperty(ref _calloutTextHeight, value); }
        }

        public bool UseSplitCallout
        {
            get { return _useSplitCallout; }
            set { SetProperty(ref _useSplitCallout, value); }
        }

        public bool IncludeSystemDetail
        {
            get { return _includeSystemDetail; }
            set { SetProperty(ref _includeSystemDetail, value); }
        }

        public bool IncludeDetails
        {
            get { return _includeDetails; }
            set { SetProperty(ref _includeDetails, value); }
        }

        public double DetailScale
        {
            get { return _detailScale; }
            set { SetProperty(ref _detailScale, value); }
        }

        public double DetailSpacing
        {
            get { return _detailSpacing; }
            set { SetProperty(ref _detailSpacing, value); }
        }

        public bool IncludeTitleBlock
        {
            get { return _includeTitleBlock; }
            set { SetProperty(ref _includeTitleBlock, value); }
        }

        public string? TitleBlockFilePath
        {
            get { return _titleBlockFilePath; }
            set { SetProperty(ref _titleBlockFilePath, value); }
        }

        public double TitlePaddingTop
        {
            get { return _titlePaddingTop; }
            set { SetProperty(ref _titlePaddingTop, value); }
        }

        public double TitlePaddingBottom
        {
            get { return _titlePaddingBottom; }
            set { SetProperty(ref _titlePaddingBottom, value); }
        }

        public double TitlePaddingLeft
        {
            get { return _titlePaddingLeft; }
            set { SetProperty(ref _titlePaddingLeft, value); }
        }

        public double TitlePaddingRight
        {
            get { return _titlePaddingRight; }
            set { SetProperty(ref _titlePaddingRight, value); }
        }

        private List<JobAttributesWrapper> _jobAttributes = new List<JobAttributesWrapper>();
        public List<JobAttributesWrapper> JobAttributes
        {
            get { return _jobAttributes; }
            set
            {
                // SetProperty raises only when the reference changes. This second raise also
                // notifies bindings when the same list is assigned again after it was changed in
                // place.
                SetProperty(ref _jobAttributes, value);
                RaisePropertyChanged(nameof(JobAttributes));
            }
        }

        public bool IncludeCoverPage
        {
            get { return _includeCoverPage; }
            set { SetProperty(ref _includeCoverPage, value); }
        }

        public bool UseTitleBlockAttributesAsOverridesInCoverPage
        {
            get { return _useTitleBlockAttributesAsOverridesInCoverPage; }
            set { SetProperty(ref _useTitleBlockAttributesAsOverridesInCoverPage, value); }
        }

        public DrawingDistribution ElevationDistribution
        {
            get { return _elevationDrawingDistribution; }
            set { SetProperty(ref _elevationDrawingDistribution, value); }
        }

        public List<DrawingDistributionOption> DistributionOptions { get; set; } = new List<DrawingDistributionOption>();

        public double ElevationSpacing
        {
            get { return _elevationSpacing; }
            set { SetProperty(ref _elevationSpacing, value); }
        }

        public bool ShowPanelNumbers
        {
            get { return _showPanelNumbers; }
            set { SetProperty(ref _showPanelNumbers, value); }
        }

        public bool ShowGlass
        {
            get { return _showGlass; }
            set { SetProperty(ref _showGlass, value); }
        }

        public List<ColorOption> ColorOptions { get; set; } = new List<ColorOption>();

        public ColorOption? SelectedColorOption
        {
            get { return _selectedColorOption; }
            set { SetProperty(ref _selectedColorOption, value); }
        }

        public bool ExpandElevationSheetSettings
        {
            get { return _expandElevationSheetSettings; }
            set { SetProperty(ref _expandElevationSheetSettings, value); }
        }

        public bool ExpandDetailSheetSettings
        {
            get { return _expandDetailSheetSettings; }
            set { SetProperty(ref _expandDetailSheetSettings, value); }
        }

        public bool ExpandDrawingsSettings
        {
            get { return _expandDrawingSettings; }
            set { SetProperty(ref _expandDrawingSettings, value); }
        }

        public bool ExpanderCoverPage
        {
            get { return _expanderCoverPage; }
            set { SetProperty(ref _expanderCoverPage, value); }
        }

        public List<RoamingDrawingSettings>? DrawingSettingsConfigurations
        {
            get { return _drawingSettingsConfigurations; }
            set { SetProperty(ref _drawingSettingsConfigurations, value); }
        }

        public ObservableCollection<DrawingProfileOption> LayerProfileOptions { get; } = new ObservableCollection<DrawingProfileOption>();

        public DrawingProfileOption? SelectedLayerProfile
        {
            get { return _selectedLayerProfile; }
            set
            {
                // A divider entry cannot be selected. Raising the notification again without
                // changing the field makes the bound control show the previous selection again.
                if (value?.IsDivider == true)
                {
                    RaisePropertyChanged(nameof(SelectedLayerProfile));
                    return;
                }
                // Saves only when the selection really changed, restoring is not in progress and
                // the new value is not null. Clearing the selection is never saved.
                if (SetProperty(ref _selectedLayerProfile, value) && !_suppressLayerProfileSelection && value != null)
                {
                    SaveShopLayerProfile(value);
                }
            }
        }

        public bool UseCustomLayerSettings
        {
            get { return _useCustomLayerSettings; }
            set
            {
                // The flag is written to the roaming settings on every assignment, even when the
                // value is unchanged, because the result of SetProperty is not checked. If the
                // roaming settings are null, only the field changes.
                SetProperty(ref _useCustomLayerSettings, value);
                var roaming = _userSettingsService.RoamingUserSettings;
                if (roaming == null) return;

                roaming.UseCustomShopDrawingLayerSettings = value;
                _userSettingsService.UpdateRoamingUserSettings(roaming);
            }
        }

        /// <summary>
        /// Resolves the active layer profile based on the user's custom-layer toggle.
        /// </summary>
        public RoamingDrawingSettings GetActiveLayerSettings()
        {
            // Without roaming settings there is nothing to resolve, so a new default settings
            // object is returned.
            var roaming = _userSettingsService.RoamingUserSettings;
            if (roaming == null) return new RoamingDrawingSettings();

            // With custom layers turned off, or no real profile selected, the roaming settings
            // choose the layer settings from their own data and the team configurations.
            if (!UseCustomLayerSettings || SelectedLayerProfile == null || SelectedLayerProfile.IsDivider)
                return roaming.GetShopDrawingLayerSettings(_userSettingsService.TeamWbpSettings?.DrawingSettingsConfigurations);

            var from = roaming.FindSavedProfile(
                SelectedLayerProfile.SourceKind,
                SelectedLayerProfile.ProfileName,
                _userSettingsService.TeamWbpSettings?.DrawingSettingsConfigurations);

            return from ?? roaming.GetShopDrawingLayerSettings(_userSettingsService.TeamWbpSettings?.DrawingSettingsConfigurations);
        }

        private void SaveShopLayerProfile(DrawingProfileOption option)
        {
            try
            {
                // With custom layers turned off, selection changes stay in the view model and the
                // saved profile name is not changed.
                if (!UseCustomLayerSettings)
                {
                    return;
                }

                var roaming = _userSettingsService.RoamingUserSettings;
                if (roaming == null)
                {
                    return;
                }

                // Skips the update when the roaming settings already name this profile, so
                // selecting the same profile again does not write the settings again.
                if (roaming.ShopDrawingSettingsSourceKind == option.SourceKind &&
                    roaming.ShopDrawingSettingsName == option.ProfileName)
                {
                    return;
                }

                roaming.ShopDrawingSettingsSourceKind = option.SourceKind;
                roaming.ShopDrawingSettingsName = option.ProfileName;
                _userSettingsService.UpdateRoamingUserSettings(roaming);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, because this runs inside a property setter
                // that the UI calls.
                _errorLogger.Catch2(ex);
            }
        }

        private async Task LoadTeamLayerProfilesAsync()
        {
            try
            {
                // Fetches the team settings, then rebuilds the options list so that team profiles
                // added since the constructor ran appear.
                var team = await _userSettingsService.GetTeamWbpSettingsAsync();
                var roaming = _userSettingsService.RoamingUserSettings;
                if (roaming == null)
                {
                    return;
                }

                RebuildLayerProfileOptions(roaming, team.DrawingSettingsConfigurations);

                // The rebuilt list holds new option objects, so the selection is found again by
                // kind and name instead of being kept by reference. Saving is suppressed during
                // this step.
                _suppressLayerProfileSelection = true;
                SelectedLayerProfile = FindLayerProfile(roaming.ShopDrawingSettingsSourceKind, roaming.ShopDrawingSettingsName);
                _suppressLayerProfileSelection = false;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private void RebuildLayerProfileOptions(RoamingUserSettings roaming, IEnumerable<RoamingDrawingSettings>? teamProfiles)
        {
            // Cleared and refilled in place because LayerProfileOptions is get-only and bound by
            // instance. The order and the dividers come from DrawingProfileOption.Build.
            LayerProfileOptions.Clear();
            foreach (var option in DrawingProfileOption.Build(roaming.DrawingSettingsConfigurations, teamProfiles))
            {
                LayerProfileOptions.Add(option);
            }
        }

        private DrawingProfileOption? FindLayerProfile(DrawingSettingsSourceKind kind, string? name)
        {
            // A blank or whitespace-only saved name means no profile was chosen, so no selection
            // is made.
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // Dividers are skipped. If the same kind and name appear twice, the first entry in
            // list order is used.
            return LayerProfileOptions.FirstOrDefault(o =>
                !o.IsDivider && o.SourceKind == kind && o.ProfileName == name);
        }

        private DelegateCommand? _browseForTitleBlockCommand;
        /// <summary>
        /// Created on first access and then reused, so bindings always get the same command
        /// instance.
        /// </summary>
        public DelegateCommand BrowseForTitleBlockCommand => _browseForTitleBlockCommand ?? (_browseForTitleBlockCommand = new DelegateCommand(BrowseForTitleBlock));

        private bool _coverPageWasScaled;
        public bool CoverPageWasScaled { get { return _coverPageWasScaled; } set { SetProperty(ref _coverPageWasScaled, value); } }

        public void BrowseForTitleBlock()
        {
            // Passes the current path, a copy of the paper list, the current paper and the
            // orientation. It gets back a path and, through the out values, an optional new paper
            // and orientation.
            var path = TitleBlockHelpers.BrowseForTitleBlock(
                _fileService,
                TitleBlockFilePath ?? string.Empty,
                PaperSizes.ToList(),
                SelectedPaperSize,
                Orientation,
                out var newPaper,
                out var newOrientation);

            TitleBlockFilePath = path;
            // The paper and the orientation are changed only when the helper returns a value for
            // them, so the user's current choices stay otherwise.
            if (newPaper != null) SelectedPaperSize = newPaper;
            if (newOrientation.HasValue) Orientation = newOrientation.Value;
        }

        public void Activate()
        {
            try
            {
                // Printers are read first because the default-printer check below,
                // RefreshPaperSizes and the validation all use InstalledPrinters.
                RefreshPrinters();
                ShopDrawingSettings shopDrawingSettings = _userSettingsService.RoamingUserSettings.ShopDrawingSettings;
                // One-time migration. If the roaming settings have no printer name, a copy saved
                // in the local settings store is used instead, as long as that copy names a
                // printer.
                if (!shopDrawingSettings.HasMigratedFromLocalSettings)
                {
                    if (string.IsNullOrEmpty(shopDrawingSettings.PrinterName))
                    {
                        UserSettingsStore userSettingsStore = new UserSettingsStore();
                        ShopDrawingSettings? shopDrawingSettingsLocal = userSettingsStore.LoadUserSettings<ShopDrawingSettings>();
                        if (shopDrawingSettingsLocal != null && !string.IsNullOrEmpty(shopDrawingSettingsLocal.PrinterName))
                        {
                            shopDrawingSettings = shopDrawingSettingsLocal;
                        }
                    }
                    // The flag is set even when no local copy was found, so the migration is tried
                    // only once. The object that now holds the flag, roaming or local, is the one
                    // written back.
                    shopDrawingSettings.HasMigratedFromLocalSettings = true;
                    var roaming = _userSettingsService.RoamingUserSettings;
                    if (roaming != null)
                    {
                        roaming.ShopDrawingSettings = shopDrawingSettings;
                        _userSettingsService.UpdateRoamingUserSettings(roaming);
                    }
                }
                if (shopDrawingSettings == null) throw new ArgumentNullException(nameof(shopDrawingSettings), "Shop drawing settings not found.");
                
                // With no saved printer and at least one printer installed, the system default
                // printer and its default paper name are used.
                if (string.IsNullOrEmpty(shopDrawingSettings.PrinterName) && InstalledPrinters != null && InstalledPrinters.Count > 0)
                {
                    var systemPrinterSettings = new System.Drawing.Printing.PrinterSettings();
                    shopDrawingSettings.PrinterName = systemPrinterSettings.PrinterName;
                    shopDrawingSettings.PaperName = systemPrinterSettings.DefaultPageSettings.PaperSize.PaperName;
                }
                
                // The saved values are applied first, then corrected to match the printers and
                // files present now; the validation reads the properties set here.
                SetViewModelFromModel(shopDrawingSettings);
                ValidateAndApplyPrinterSettings(shopDrawingSettings);
            }
            catch (Exception ex)
            {
                // Any failure during loading is shown to the user in a message box and is not
                // rethrown.
                MessageBox.Show("Issue loading shop drawing settings: " + ex.Message);
            }
        }
        private void ValidateAndApplyPrinterSettings(ShopDrawingSettings settings)
        {
            try
            {
                bool settingsChanged = false;
                
                // If the saved printer is no longer installed, the system default printer is used.
                // Its paper list is loaded and the paper selection is cleared, so the next block
                // picks a paper for the new printer.
                if (!string.IsNullOrEmpty(settings.PrinterName) && 
                    InstalledPrinters != null && 
                    InstalledPrinters.Count > 0 && 
                    !InstalledPrinters.Contains(settings.PrinterName))
                {
                    var systemPrinterSettings = new System.Drawing.Printing.PrinterSettings();
                    SelectedPrinter = systemPrinterSettings.PrinterName;
                    RefreshPaperSizes();
                    SelectedPaperSize = null;
                    settings.PrinterName = SelectedPrinter;
                    settings.PaperName = systemPrinterSettings.DefaultPageSettings.PaperSize.PaperName;
                    settingsChanged = true;
                }
                
                // Picks a paper by its saved name first. If the name is not in the list, the first
                // paper is used and the change is marked for saving; a match by name alone is not
                // marked.
                if (SelectedPaperSize == null)
                {
                    SelectedPaperSize = PaperSizes?.FirstOrDefault(p => p.PaperName == settings.PaperName);
                    if (SelectedPaperSize == null && PaperSizes?.Any() == true)
                    {
                        SelectedPaperSize = PaperSizes.First();
                        settingsChanged = true;
                    }
                }
                
                // A paper with the same saved width and height wins over the name match. For
                // example, if the saved name matched entry A but the saved 850 by 1100 size
                // matches entry B, B is selected. This switch is not marked for saving.
                if (SelectedPaperSize != null && PaperSizes?.Any() == true)
                {
                    var matchingPaperSize = PaperSizes.FirstOrDefault(p => 
                        p.PaperSize.Width == settings.PaperWidth && 
                        p.PaperSize.Height == settings.PaperHeight);
                    
                    if (matchingPaperSize != null && matchingPaperSize != SelectedPaperSize)
                    {
                        SelectedPaperSize = matchingPaperSize;
                    }
                }
                
                // A title block path that points to a missing file is cleared in the view model.
                // The saved copy is then built from the view model, not from settings.
                if (!string.IsNullOrEmpty(settings.TitleBlockFilePath))
                {
                    if (!File.Exists(settings.TitleBlockFilePath))
                    {
                        TitleBlockFilePath = string.Empty;
                        settingsChanged = true;
                    }
                }
                
                // Saves only when a paper is selected, because without one GetModelFromViewModel
                // returns a blank default settings object.
                if (settingsChanged && SelectedPaperSize != null)
                {
                    SaveShopDrawingSettingsToRoaming();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }
        private void SaveShopDrawingSettingsToRoaming()
        {
            try
            {
                // The new snapshot replaces the roaming ShopDrawingSettings as a whole, so every
                // field comes from the current properties.
                var shopDrawingSettings = GetModelFromViewModel();
                var roamingSettings = _userSettingsService.RoamingUserSettings;
                if (roamingSettings != null)
                {
                    roamingSettings.ShopDrawingSettings = shopDrawingSettings;
                    _userSettingsService.UpdateRoamingUserSettings(roamingSettings);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Issue loading shop drawing settings: " + ex.Message);
            }
        }

        private void RefreshPrinters()
        {
            List<string> printers = new List<string>();

            // InstalledPrinters on PrinterSettings is a non-generic string collection, so its
            // items are copied into a List<string>.
            foreach (String printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters )
            {
                printers.Add(printer);
            }

            InstalledPrinters = printers;

        }

        public void RefreshPaperSizes()
        {
            // With no printer selected, or no printers installed, the paper list is emptied and
            // nothing is read from a printer driver.
            if (string.IsNullOrEmpty(SelectedPrinter))
            {
                // Cleared in place when possible so that controls bound to the existing collection
                // instance see the change.
                if (PaperSizes != null)
                    PaperSizes.Clear();
                else
                    PaperSizes = new ObservableCollection<PaperSizeViewModel>();
                return;
            }

            if (InstalledPrinters == null || InstalledPrinters.Count == 0)
            {
                if (PaperSizes != null)
                    PaperSizes.Clear();
                else
                    PaperSizes = new ObservableCollection<PaperSizeViewModel>();
                return;
            }

            // Setting PrinterName makes PaperSizes report the paper sizes that this printer's
            // driver supports.
            System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
            printerSettings.PrinterName = SelectedPrinter;

            System.Drawing.Printing.PrinterSettings.PaperSizeCollection paperSizes = printerSettings.PaperSizes;

            List<PaperSizeViewModel> summaries = new List<PaperSizeViewModel>();

            foreach (System.Drawing.Printing.PaperSize paperSize in paperSizes)
            {
                summaries.Add(new PaperSizeViewModel(paperSize));
            }

            // The collection is cleared and refilled rather than replaced, so the bound instance
            // stays the same. SelectedPaperSize is not changed here, so callers have to pick a
            // paper again.
            if (PaperSizes != null)
            {
                PaperSizes.Clear();
                PaperSizes.AddRange(summaries);
            }
            else
            {
                PaperSizes = new ObservableCollection<PaperSizeViewModel>(summaries);
            }
        }

        internal void SetViewModelFromModel(ShopDrawingSettings s)
        {
            // The printer is set and its paper list loaded before anything else, so later paper
            // selection searches the right list.
            SelectedPrinter = s.PrinterName;
            RefreshPaperSizes();
            Orientation = s.IsLandscape ? PaperOrientations.Landscape : PaperOrientations.Portrait;
            // Scale is set before the option because choosing a preset option overwrites Scale. A
            // saved 0.25 matches "1/4\" to 1'" exactly and writes 0.25 back. A saved 0.3 matches
            // nothing, so Custom is chosen and 0.3 stays.
            Scale = s.SelectedScale;
            SelectedScaleOption = ScaleOptions.FirstOrDefault(so => so.Scale == Scale);
            if (SelectedScaleOption == null)
                SelectedScaleOption = ScaleOptions.FirstOrDefault(so => so.Scale == -1.0d);
            TopMargin = s.TopMargin;
            ElevationDistribution = s.ElevationDistribution;
            ElevationSpacing = s.ElevationSpacing;
            // If no option matches the saved color display, the selection is null and
            // GetModelFromViewModel keeps the model's default color.
            SelectedColorOption = ColorOptions.FirstOrDefault(co => co.ColorDisplay == s.ColorDisplay);
            ShowPanelNumbers = s.ShowPanelNumbers;
            ShowGlass = s.ShowGlass;
            IncludeTitleBlock = s.IncludeTitleBlock;
            TitleBlockFilePath = s.TitleBlockFilePath;
            TitlePaddingBottom = s.TitlePaddingBottom;
            TitlePaddingTop = s.TitlePaddingTop;
            TitlePaddingLeft = s.TitlePaddingLeft;
            TitlePaddingRight = s.TitlePaddingRight;
            IncludeDetails = s.IncludeDetails;
            IncludeSystemDetail = s.IncludeSystemDetail;
            DetailScale = s.DetailScale;
            DetailSpacing = s.DetailSpacing;
            GenerateDetailCalloutLabels = s.GenerateDetailCalloutLabels;
            CalloutDiameter = s.CalloutDiameter;
            CalloutTextHeight = s.CalloutTextHeight;
            IncludeCoverPage = s.IncludeCoverPage;
            UseTitleBlockAttributesAsOverridesInCoverPage = s.UseTitleBlockAttributesAsOverridesInCoverPage;
            ExpandElevationSheetSettings = s.ExpandElevationSheetSettings;
            ExpandDetailSheetSettings = s.ExpandDetailSheetSettings;
            ExpandDrawingsSettings = s.ExpandDrawingsSettings;
            // The paper selection is not set here; ValidateAndApplyPrinterSettings chooses it
            // afterwards from the saved name and size.
            ExpanderCoverPage = s.ExpanderCoverPage;
        }

        internal ShopDrawingSettings GetModelFromViewModel()
        {
            // Without a paper, this selects the first available paper as a side effect and returns
            // a new default settings object instead of partly filled settings.
            if (SelectedPaperSize == null)
            {
                SelectedPaperSize = PaperSizes.FirstOrDefault();
                return new ShopDrawingSettings();
            }

            var s = new ShopDrawingSettings
            {
                PrinterName = SelectedPrinter ?? string.Empty,
                PaperName = SelectedPaperSize.PaperName,
                SelectedScale = Scale,
                IsLandscape = Orientation == PaperOrientations.Landscape,
                TopMargin = TopMargin
            };

            s.PrinterName = SelectedPrinter ?? string.Empty;
            
            s.PaperName = SelectedPaperSize.PaperName;
            // Width and height are saved so that ValidateAndApplyPrinterSettings can match a paper
            // by size when the name does not match.
            s.PaperWidth = SelectedPaperSize.PaperSize.Width;
            s.PaperHeight = SelectedPaperSize.PaperSize.Height;
            
            s.IsLandscape = (Orientation == PaperOrientations.Landscape);

            // Custom, or no option, saves the typed Scale; otherwise the option's value is saved,
            // which equals Scale after the option setter ran.
            if (CustomScaleOptionIsSelected || SelectedScaleOption == null)
                s.SelectedScale = Scale;
            else
                s.SelectedScale = SelectedScaleOption.Scale;

            s.TopMargin = TopMargin;
            s.ElevationDistribution = ElevationDistribution;
            s.ElevationSpacing = ElevationSpacing;
            // With no color option selected, ColorDisplay keeps the default value of the new
            // settings object.
            if (SelectedColorOption != null)
                s.ColorDisplay = SelectedColorOption.ColorDisplay;
            
            s.ShowPanelNumbers = ShowPanelNumbers;
            s.ShowGlass = ShowGlass;
            s.IncludeTitleBlock = IncludeTitleBlock;
            s.TitleBlockFilePath = TitleBlockFilePath ?? string.Empty;
            s.TitlePaddingBottom = TitlePaddingBottom;
            s.TitlePaddingTop = TitlePaddingTop;
            s.TitlePaddingLeft = TitlePaddingLeft;
            s.TitlePaddingRight = TitlePaddingRight;
            s.IncludeDetails = IncludeDetails;
            s.IncludeSystemDetail = IncludeSystemDetail;
            s.DetailScale = DetailScale;
            s.DetailSpacing = DetailSpacing;
            s.GenerateDetailCalloutLabels = GenerateDetailCalloutLabels;
            s.CalloutDiameter = CalloutDiameter;
            s.CalloutTextHeight = CalloutTextHeight;
            s.IncludeCoverPage = IncludeCoverPage;
            s.UseTitleBlockAttributesAsOverridesInCoverPage = UseTitleBlockAttributesAsOverridesInCoverPage;
            s.ExpandElevationSheetSettings = ExpandElevationSheetSettings;
            s.ExpandDetailSheetSettings = ExpandDetailSheetSettings;
            s.ExpandDrawingsSettings = ExpandDrawingsSettings;
            s.ExpanderCoverPage = ExpanderCoverPage;

            return s;
        }

        public void UpdateToDefaultPageSettings()
        {
            // With no printer selected, the current paper selection is left as it is.
            if (SelectedPrinter != null)
            {
                var printerSettingsFoo = new System.Drawing.Printing.PrinterSettings();
                printerSettingsFoo.PrinterName = SelectedPrinter;

                // A printer name the system cannot resolve also leaves the selection unchanged.
                if (!printerSettingsFoo.IsValid)
                    return;

                // Reads the driver's default paper for this printer; it is null when the driver
                // reports none.
                var paperSizes = printerSettingsFoo.DefaultPageSettings?.PaperSize;

                //Couldn't get paper size from settings, defaulting to the first available paper size
                if (paperSizes is null)
                {
                    //No paper sizes available
                    if (PaperSizes is null || PaperSizes.Any() is false)
                    {
                        // The fallback size uses the library's unit of hundredths of an inch, so
                        // 850 by 1100 is 8.5 by 11 inches. This entry is not added to PaperSizes.
                        SelectedPaperSize = new PaperSizeViewModel(new System.Drawing.Printing.PaperSize("Default", 850, 1100));
                        return;
                    }

                    //Something configured in PaperSizes
                    SelectedPaperSize = PaperSizes.First();
                    return;
                }

                //We got a valid paper size from the printer, matching it up to the list of paper sizes for this printer
                var defaultSelection = PaperSizes.FirstOrDefault(p => p.PaperName == paperSizes.PaperName && p.PaperSize.Width == paperSizes.Width && p.PaperSize.Height == paperSizes.Height);

                if (defaultSelection != null)
                {
                    SelectedPaperSize = defaultSelection;
                }
                else if (PaperSizes != null && PaperSizes.Any())
                { 
                    SelectedPaperSize = PaperSizes.First();
                }
                else
                {
                    SelectedPaperSize = new PaperSizeViewModel(new System.Drawing.Printing.PaperSize("Default", 850, 1100));
                }
            }
        }
        #endregion

    }
}
