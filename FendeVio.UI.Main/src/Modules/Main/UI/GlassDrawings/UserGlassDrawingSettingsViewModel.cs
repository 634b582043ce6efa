/*
 * Holds the user's glass drawing print settings for a WPF view: printer, paper, orientation,
 * scale, color, annotation toggles, title block and callout sizes. Activate loads them from the
 * roaming user settings, migrating once from the local settings store, and fills gaps from the
 * system default printer. It then copies them into the properties and checks printer and paper
 * against what is installed, saving back only if something had to change. Changing SelectedPrinter
 * rebuilds PaperSizes and resets paper, top margin and orientation, so the printer must be set
 * before the other page values. GetModelFromViewModel turns the current state back into a settings
 * object.
 */
using CalvaVex.MVVM.IO;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Settings;

namespace FendeVio.Modules.Main.UI.GlassDrawings
{
    public class UserGlassDrawingSettingsViewModel : BindableBase
    {
        private readonly IFileService _fileService;
        private readonly IUserSettingsService _userSettingsService;

        /// <summary>
        /// Fills the fixed choice lists before storing the services. In ScaleOptions a scale of 0
        /// is the "Scaled to Fit" entry and -1 marks the custom entry, which the scale logic treats
        /// as "keep the typed Scale". Each other entry pairs a label with its number, e.g. 1/4" to
        /// 1' with 0.25.
        /// </summary>
        public UserGlassDrawingSettingsViewModel(IFileService fileService, IUserSettingsService userSettingsService)
        {

            // Add options for scale
            ScaleOptions.Add(new ScaleOption("Scaled to Fit", 0));
            ScaleOptions.Add(new ScaleOption("1/4\" to 1'", .25));
            ScaleOptions.Add(new ScaleOption("3/8\" to 1'", .375));
            ScaleOptions.Add(new ScaleOption("1/2\" to 1'", .5));
            ScaleOptions.Add(new ScaleOption("3/4\" to 1'", .75));
            ScaleOptions.Add(new ScaleOption("1\" to 1'", 1));
            ScaleOptions.Add(new ScaleOption("Custom", -1));

            ColorOptions.Add(new ColorOption("Full Color", ColorDisplay.TrueColor));
            ColorOptions.Add(new ColorOption("Black & White", ColorDisplay.BlackAndWhite));

            // Add options for drawing distribution
            DistributionOptions.Add(new DrawingDistributionOption { Description = "1 Per Sheet", Distribution = DrawingDistribution.OnePerPage });
            DistributionOptions.Add(new DrawingDistributionOption { Description = "Multiple Per Sheet", Distribution = DrawingDistribution.MultiplePerPage });

            // Get options for dimension measurement format
            DimensionMeasurmentFormatTypes = EnumExtensions.ToList(typeof(DimensionMeasurmentFormat));

            _fileService = fileService;
            _userSettingsService = userSettingsService;
        }

        /// <summary>
        /// Only these two orientations are offered; Orientation and the saved IsLandscape flag map
        /// onto them.
        /// </summary>
        public List<PaperOrientations> Orientations { get; set; } = new List<PaperOrientations> { PaperOrientations.Landscape, PaperOrientations.Portrait };

        public List<ScaleOption> ScaleOptions { get; set; } = new List<ScaleOption>();

        public List<DrawingDistributionOption> DistributionOptions { get; set; } = new List<DrawingDistributionOption>();

        public List<ColorOption> ColorOptions { get; set; } = new List<ColorOption>();

        private string _selectedPrinter;

        /// <summary>
        /// Setting a different printer name rebuilds PaperSizes for that printer, then selects its
        /// default paper, a 0.5 top margin and landscape. The order matters because the default
        /// paper is looked up in the freshly built list. Assigning the current name again does
        /// nothing, so the list is not rebuilt.
        /// </summary>
        public string SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                if (_selectedPrinter != value)
                {
                    _selectedPrinter = value;
                    RefreshPaperSizes();
                    UpdateToDefaultPageSettings();
                    RaisePropertyChanged(nameof(SelectedPrinter));
                }
            }
        }
        List<string> _installedPrinters;
        public List<string> InstalledPrinters
        {
            get { return _installedPrinters; }
            set
            {
                SetProperty(ref _installedPrinters, value);
            }
        }
        private List<PaperSizeViewModel> _paperSizes;

        /// <summary>
        /// Replaced as a whole list whenever the printer changes; entries are matched by PaperName
        /// when the selection is restored or defaulted.
        /// </summary>
        public List<PaperSizeViewModel> PaperSizes
        {

            get { return _paperSizes; }
            set
            {
                SetProperty(ref _paperSizes, value);
            }
        }
        PaperSizeViewModel _selectedPaperSize;
        public PaperSizeViewModel SelectedPaperSize
        {
            get { return _selectedPaperSize; }
            set
            {
                SetProperty(ref _selectedPaperSize, value);
            }
        }

        double _topMargin;

        public double TopMargin
        {
            get { return _topMargin; }
            set { SetProperty(ref _topMargin, value); }
        }

        private PaperOrientations _orientation;
        public PaperOrientations Orientation
        {
            // Saved as a boolean (IsLandscape), so only Landscape and Portrait round-trip.
            get { return _orientation; }
            set
            {
                SetProperty(ref _orientation, value);
            }
        }

        public bool IsLandscape
        {
            get { return Orientation == PaperOrientations.Landscape; }

        }

        private List<JobAttributesWrapper> _jobAttributes = new List<JobAttributesWrapper>();

        ScaleOption _selectedScaleOption;
        /// <summary>
        /// Choosing a preset copies its value into Scale; choosing Custom (-1) or null leaves Scale
        /// alone, so a typed custom value survives. Both notifications are raised before Scale
        /// changes, so CustomScaleOptionIsSelected bindings update even on the early return.
        /// </summary>
        public ScaleOption SelectedScaleOption
        {
            get { return _selectedScaleOption; }
            set
            {
                if (_selectedScaleOption != value)
                {
                    _selectedScaleOption = value;
                    RaisePropertyChanged(nameof(SelectedScaleOption));
                    RaisePropertyChanged(nameof(CustomScaleOptionIsSelected));

                    // Do not override custom scale if it is selected.
                    if (_selectedScaleOption == null || _selectedScaleOption.Scale == -1)
                        return;

                    this.Scale = _selectedScaleOption.Scale;
                }
            }
        }
        /// <summary>
        /// Computed from the -1 marker with no backing field; bindings learn of changes only
        /// through the notification raised in the SelectedScaleOption setter.
        /// </summary>
        public bool CustomScaleOptionIsSelected => _selectedScaleOption != null && _selectedScaleOption.Scale == -1;

        double _scale;

        /// <summary>
        /// Stores the absolute value, so entering -0.5 gives 0.5; a stored scale therefore never
        /// equals the -1 custom marker.
        /// </summary>
        public double Scale
        {
            get => _scale;
            set => SetProperty(ref _scale, Math.Abs(value));
        }

        bool _generateDetailCalloutLabels;

        public bool GenerateDetailCalloutLabels
        {
            get => _generateDetailCalloutLabels;
            set => SetProperty(ref _generateDetailCalloutLabels, value);
        }
        double _calloutDiameter;
        public double CalloutDiameter
        {
            get => _calloutDiameter;
            set => SetProperty(ref _calloutDiameter, value);
        }

        double _calloutTextHeight;
        public double CalloutTextHeight
        {
            get => _calloutTextHeight;
            set => SetProperty(ref _calloutTextHeight, value);
        }

        bool _useSplitCallout;

        public bool UseSplitCallout
        {
            get => _useSplitCallout;
            set => SetProperty(ref _useSplitCallout, value);
        }



        bool _includeTitleBlock;
        public bool IncludeTitleBlock
        {
            get => _includeTitleBlock;
            set => SetProperty(ref _includeTitleBlock, value);
        }

        string _titleBlockFilePath;
        public string TitleBlockFilePath
        {
            get => _titleBlockFilePath;
            set => SetProperty(ref _titleBlockFilePath, value);
        }

        double _titlePaddingTop;
        public double TitlePaddingTop
        {
            get => _titlePaddingTop;
            set => SetProperty(ref _titlePaddingTop, value);
        }

        double _titlePaddingBottom;
        public double TitlePaddingBottom
        {
            get => _titlePaddingBottom;
            set => SetProperty(ref _titlePaddingBottom, value);
        }

        double _titlePaddingLeft;
        public double TitlePaddingLeft
        {
            get => _titlePaddingLeft;
            set => SetProperty(ref _titlePaddingLeft, value);
        }

        double _titlePaddingRight;
        public double TitlePaddingRight
        {
            get => _titlePaddingRight;
            set => SetProperty(ref _titlePaddingRight, value);
        }

        public List<JobAttributesWrapper> JobAttributes
        {
            get => _jobAttributes;
            set
            {
                SetProperty(ref _jobAttributes, value);
                RaisePropertyChanged(nameof(JobAttributes));
            }
        }


        DrawingDistribution _elevationDrawingDistribution;
        public DrawingDistribution ElevationDistribution
        {
            get { return _elevationDrawingDistribution; }
            set
            {
                SetProperty(ref _elevationDrawingDistribution, value);

            }
        }

        public IEnumerable<EnumItem> DimensionMeasurmentFormatTypes { get; set; }

        DimensionMeasurmentFormat _selectedDimensionMeasurmentFormat;
        public DimensionMeasurmentFormat SelectedDimensionMeasurmentFormat
        {
            get => _selectedDimensionMeasurmentFormat;
            set => SetProperty(ref _selectedDimensionMeasurmentFormat, value);
        }

        double _elevationSpacing;
        public double ElevationSpacing
        {
            get { return _elevationSpacing; }
            set
            {
                SetProperty(ref _elevationSpacing, value);
            }
        }

        bool _showLiteLocations;
        public bool ShowLiteLocations
        {
            get { return _showLiteLocations; }
            set { SetProperty(ref _showLiteLocations, value); }
        }

        bool _showDimensions;
        public bool ShowCoordinates
        {
            get { return _showDimensions; }
            set { SetProperty(ref _showDimensions, value); }
        }

        bool _showAngles;
        public bool ShowAngles
        {
            get { return _showAngles; }
            set { SetProperty(ref _showAngles, value); }
        }

        int _angularDimSize;
        public int AngularDimSize
        {
            get => _angularDimSize;
            set => SetProperty(ref _angularDimSize, value);
        }

        bool _showLengths;
        public bool ShowLengths
        {
            get { return _showLengths; }
            set { SetProperty(ref _showLengths, value); }
        }

        bool _showGlassPattern;
        public bool ShowGlassPattern
        {
            get { return _showGlassPattern; }
            set { SetProperty(ref _showGlassPattern, value); }
        }

        bool _showGlassLabel;
        public bool ShowGlassLabel
        {
            get { return _showGlassLabel; }
            set { SetProperty(ref _showGlassLabel, value); }
        }

        bool _showElevationLabel;
        public bool ShowGlassBlockDescription
        {
            get { return _showElevationLabel; }
            set { SetProperty(ref _showElevationLabel, value); }
        }

        bool _showGlassProductLabel;
        public bool ShowGlassProductLabel
        {

            get { return _showGlassProductLabel; }

            set { SetProperty(ref _showGlassProductLabel, value); }

        }

        string _glassBlockDescriptionFormat;

        public string GlassBlockDescriptionFormat
        {
            get { return _glassBlockDescriptionFormat; }
            set
            {
                SetProperty(ref _glassBlockDescriptionFormat, value);
            }
        }

        ColorOption _selectedColorOption;

        public ColorOption SelectedColorOption
        {
            get { return _selectedColorOption; }
            set
            {
                SetProperty(ref _selectedColorOption, value);
            }
        }

        bool _expandElevationSheetSettings;
        /// <summary>
        /// Open state of the glass sheet settings expander; it is saved and restored with the other
        /// settings so the panel reopens as the user left it.
        /// </summary>
        public bool ExpanderGlassSheetSettings
        {
            get => _expandElevationSheetSettings;
            set => SetProperty(ref _expandElevationSheetSettings, value);
        }

        bool _expanderDrawingSettings;
        public bool ExpanderDrawingSettings
        {
            get => _expanderDrawingSettings;
            set => SetProperty(ref _expanderDrawingSettings, value);
        }

        DelegateCommand _browseForTitleBlockCommand;
        /// <summary>
        /// Created on first read and reused for every later read.
        /// </summary>
        public DelegateCommand BrowseForTitleBlockCommand => _browseForTitleBlockCommand ?? (_browseForTitleBlockCommand = new DelegateCommand(BrowseForTitleBlock));

        /// <summary>
        /// Hands the current path, paper list, paper and orientation to TitleBlockHelpers and
        /// always takes the returned path. Paper and orientation change only when the helper
        /// reports a value through its out parameters; otherwise the user's choices stay.
        /// </summary>
        public void BrowseForTitleBlock()
        {
            var result = TitleBlockHelpers.BrowseForTitleBlock(
                _fileService,
                TitleBlockFilePath,
                PaperSizes,
                SelectedPaperSize,
                Orientation,
                out var matchingPaper,
                out var orientation);

            TitleBlockFilePath = result;

            if (matchingPaper != null)
            {
                SelectedPaperSize = matchingPaper;
            }

            if (orientation.HasValue)
            {
                Orientation = orientation.Value;
            }
        }

        /// <summary>
        /// Loads the saved settings into the properties. RefreshPrinters comes first because
        /// ValidateAndApplyPrinterSettings checks the loaded printer against InstalledPrinters. Any
        /// exception is shown in a message box, and properties assigned before it keep their new
        /// values.
        /// </summary>
        public void Activate()
        {
            try
            {
                RefreshPrinters();

                // Load from roaming user settings
                UserGlassDrawingSettings userGlassDrawingSettings = _userSettingsService.RoamingUserSettings.UserGlassDrawingSettings;

                // Migrate from local settings if needed (one-time per user)
                if (!userGlassDrawingSettings.HasMigratedFromLocalSettings)
                {
                    // Local settings are consulted only when the roaming record has no printer
                    // name, and adopted only when they have one. The flag below is then set on
                    // whichever object was kept, so once the roaming settings are updated this
                    // branch does not run again for the user.
                    if (string.IsNullOrEmpty(userGlassDrawingSettings.PrinterName))
                    {
                        // Try to load from local settings
                        UserGlassDrawingSettings fromLocal = new UserSettingsStore().LoadUserSettings<UserGlassDrawingSettings>();
                        if (fromLocal != null && !string.IsNullOrEmpty(fromLocal.PrinterName))
                        {
                            userGlassDrawingSettings = fromLocal;
                        }
                    }
                    // Mark as migrated so we don't do this check again
                    userGlassDrawingSettings.HasMigratedFromLocalSettings = true;

                    // The chosen settings, flag included, are written back at once, so adopted
                    // local values become the roaming ones; a null roaming object skips the write.
                    RoamingUserSettings roamingSettings = _userSettingsService.RoamingUserSettings;
                    if (roamingSettings != null)
                    {
                        roamingSettings.UserGlassDrawingSettings = userGlassDrawingSettings;
                        _userSettingsService.UpdateRoamingUserSettings(roamingSettings);
                    }
                }

                // Set default values if none loaded
                if (string.IsNullOrEmpty(userGlassDrawingSettings.PrinterName))
                {
                    // A new PrinterSettings describes the system default printer, so a first run
                    // starts on that printer and its default paper.
                    System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
                    userGlassDrawingSettings.PrinterName = printerSettings.PrinterName;
                    userGlassDrawingSettings.PaperName = printerSettings.DefaultPageSettings.PaperSize.PaperName;
                }

                // Properties are filled before validation so the check sees the loaded printer and
                // the paper list built for it.
                SetViewModelFromModel(userGlassDrawingSettings);
                ValidateAndApplyPrinterSettings(userGlassDrawingSettings);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Issue loading glass drawing settings: " + ex.Message);
            }
        }

        /// <summary>
        /// A saved printer that is no longer installed is replaced by the system default printer;
        /// assigning SelectedPrinter also rebuilds PaperSizes and picks that printer's default
        /// paper. A missing paper selection is looked up by the saved name, then falls back to the
        /// first listed size. Settings are saved only when one of these corrections changed a
        /// value, and exceptions are swallowed, leaving the current values.
        /// </summary>
        private void ValidateAndApplyPrinterSettings(UserGlassDrawingSettings settings)
        {
            try
            {
                bool needsSave = false;

                // Validate printer exists in installed printers list
                if (!string.IsNullOrEmpty(settings.PrinterName) && !InstalledPrinters.Contains(settings.PrinterName))
                {
                    // Printer no longer installed, use default
                    var printerSettings = new System.Drawing.Printing.PrinterSettings();
                    SelectedPrinter = printerSettings.PrinterName;
                    settings.PrinterName = SelectedPrinter;
                    settings.PaperName = printerSettings.DefaultPageSettings.PaperSize.PaperName;
                    needsSave = true;
                }

                // Validate paper size exists in the selected printer's paper sizes
                if (SelectedPaperSize == null)
                {
                    SelectedPaperSize = PaperSizes?.FirstOrDefault(p => p.PaperName == settings.PaperName);
                    // Example: a saved "Letter" with a list holding only A4 and A3 selects A4 and
                    // marks the settings for saving; an empty list leaves the selection null and
                    // saves nothing for it.
                    if (SelectedPaperSize == null && PaperSizes?.Any() == true)
                    {
                        // Paper size not found, use first available
                        SelectedPaperSize = PaperSizes.First();
                        needsSave = true;
                    }
                }

                // Save if we had to adjust settings
                if (needsSave)
                {
                    SaveGlassDrawingSettingsToRoaming();
                }
            }
            catch (Exception)
            {
                // Validation failed - not critical, continue with current settings
            }
        }

        /// <summary>
        /// Snapshots the current properties through GetModelFromViewModel and replaces the glass
        /// drawing section of the roaming settings with it. Nothing is written when the roaming
        /// object is null, and failures are ignored.
        /// </summary>
        private void SaveGlassDrawingSettingsToRoaming()
        {
            try
            {
                UserGlassDrawingSettings settings = GetModelFromViewModel();
                RoamingUserSettings roamingSettings = _userSettingsService.RoamingUserSettings;
                if (roamingSettings != null)
                {
                    roamingSettings.UserGlassDrawingSettings = settings;
                    _userSettingsService.UpdateRoamingUserSettings(roamingSettings);
                }
            }
            catch (Exception)
            {
                // Save failed - not critical
            }
        }
        /// <summary>
        /// Copies each installed printer name into a new list and assigns it, which raises a change
        /// notification for InstalledPrinters.
        /// </summary>
        private void RefreshPrinters()
        {
            // Find all printers installed
            var installedPrinters = new List<string>();
            foreach (var printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                installedPrinters.Add(printer.ToString());
            }
            this.InstalledPrinters = installedPrinters;
        }
        /// <summary>
        /// Reads the paper sizes reported for SelectedPrinter through a PrinterSettings set to that
        /// name and wraps each one in a PaperSizeViewModel. SelectedPaperSize is not touched here;
        /// callers choose the paper afterwards.
        /// </summary>
        private void RefreshPaperSizes()
        {
            var printerSettings = new System.Drawing.Printing.PrinterSettings();
            printerSettings.PrinterName = SelectedPrinter;
            var paperSizes = printerSettings.PaperSizes;


            List<PaperSizeViewModel> paperSizeViewModels = new List<PaperSizeViewModel>();
            foreach (var paperSize in paperSizes)
            {
                paperSizeViewModels.Add(new PaperSizeViewModel((System.Drawing.Printing.PaperSize)paperSize));
            }

            // Assigns a new list instance each time so that bindings are notified of the change.
            if (this.PaperSizes != null)
            {
                this.PaperSizes = paperSizeViewModels;
            }
            else
            {
                this.PaperSizes = paperSizeViewModels;

            }
        }
        /// <summary>
        /// SelectedPrinter goes first because its setter rebuilds PaperSizes and applies printer
        /// defaults (top margin 0.5, landscape); the assignments that follow overwrite them with
        /// the saved values. A saved paper name missing from the list leaves SelectedPaperSize
        /// null.
        /// </summary>
        internal void SetViewModelFromModel(UserGlassDrawingSettings s)
        {
            SelectedPrinter = s.PrinterName;
            SelectedPaperSize = PaperSizes.FirstOrDefault(ps => ps.PaperName == s.PaperName);

            Orientation = s.IsLandscape ? PaperOrientations.Landscape : PaperOrientations.Portrait;
            // Scale is set before the option so a custom value survives. A saved 0.3 matches no
            // preset, so Custom is chosen and Scale stays 0.3. A saved 0.5 selects the 1/2"
            // preset, which writes 0.5 back. Because Scale stores an absolute value, a saved -1
            // becomes 1 and picks the 1" preset.
            Scale = s.SelectedScale;
            SelectedScaleOption = ScaleOptions.FirstOrDefault(so => so.Scale == Scale);

            if (SelectedScaleOption == null)
            {
                SelectedScaleOption = ScaleOptions.FirstOrDefault(so => so.Scale == -1);
            }
            TopMargin = s.TopMargin;

            ElevationDistribution = s.ElevationDistribution;
            ElevationSpacing = s.ElevationSpacing;
            // An unmatched ColorDisplay leaves SelectedColorOption null; GetModelFromViewModel
            // then does not assign ColorDisplay on the new object.
            SelectedColorOption = ColorOptions.FirstOrDefault(co => co.ColorDisplay == s.ColorDisplay);

            ShowGlassPattern = s.ShowGlassPattern;
            ShowCoordinates = s.ShowCoordinates;
            ShowLiteLocations = s.ShowLiteLocations;
            ShowAngles = s.ShowAngles;
            AngularDimSize = s.AngularDimSize;
            ShowGlassLabel = s.ShowGlassLabel;
            ShowGlassBlockDescription = s.ShowGlassBlockDescription;
            GlassBlockDescriptionFormat = s.GlassBlockDescriptionFormat;
            ShowGlassProductLabel = s.ShowGlassProductLabel;
            ShowLengths = s.ShowLengths;

            IncludeTitleBlock = s.IncludeTitleBlock;
            TitleBlockFilePath = s.TitleBlockFilePath;
            TitlePaddingBottom = s.TitlePaddingBottom;
            TitlePaddingTop = s.TitlePaddingTop;
            TitlePaddingLeft = s.TitlePaddingLeft;
            TitlePaddingRight = s.TitlePaddingRight;
            SelectedDimensionMeasurmentFormat = s.SelectedDimensionMeasurmentFormat;
            GenerateDetailCalloutLabels = s.GenerateDetailCalloutLabels;
            CalloutDiameter = s.CalloutDiameter;
            CalloutTextHeight = s.CalloutTextHeight;


            // Toggles the expanded settings in the UI.
            ExpanderGlassSheetSettings = s.ExpandGlassSheetSettings;
            ExpanderDrawingSettings = s.ExpanderDrawingsSettings;
        }

        /// <summary>
        /// Builds a new settings object from the current properties, including the paper width and
        /// height of the selected printer paper size. SelectedPaperSize must be non-null here, and
        /// SelectedScaleOption too unless Custom is chosen, because both are dereferenced.
        /// </summary>
        internal UserGlassDrawingSettings GetModelFromViewModel()
        {

            UserGlassDrawingSettings settings = new UserGlassDrawingSettings
            {
                PrinterName = SelectedPrinter,
                PaperName = SelectedPaperSize.PaperName,
                IsLandscape = Orientation == PaperOrientations.Landscape,
                TopMargin = TopMargin,
                SelectedScale = Scale
            };
            settings.PrinterName = SelectedPrinter;

            settings.PaperName = this.SelectedPaperSize.PaperName;
            settings.PaperWidth = this.SelectedPaperSize.PaperSize.Width;
            settings.PaperHeight = this.SelectedPaperSize.PaperSize.Height;
            settings.IsLandscape = Orientation == PaperOrientations.Landscape;
            // With Custom chosen the typed Scale is saved; otherwise the preset's own number is
            // saved, e.g. 0.375 for 3/8" to 1', whatever Scale holds.
            if (CustomScaleOptionIsSelected)
            {
                settings.SelectedScale = this.Scale;
            }
            else
            {
                settings.SelectedScale = SelectedScaleOption.Scale;
            }
            settings.TopMargin = TopMargin;

            settings.ElevationDistribution = ElevationDistribution;
            settings.ElevationSpacing = ElevationSpacing;
            settings.SelectedDimensionMeasurmentFormat = SelectedDimensionMeasurmentFormat;

            if (SelectedColorOption != null)
            {
                settings.ColorDisplay = SelectedColorOption.ColorDisplay;
            }

            settings.ShowLiteLocations = ShowLiteLocations;
            settings.ShowCoordinates = ShowCoordinates;


            settings.ShowGlassPattern = ShowGlassPattern;
            settings.ShowAngles = ShowAngles;
            settings.AngularDimSize = AngularDimSize;
            settings.ShowGlassLabel = ShowGlassLabel;
            settings.ShowGlassBlockDescription = ShowGlassBlockDescription;
            settings.GlassBlockDescriptionFormat = GlassBlockDescriptionFormat;
            settings.ShowGlassProductLabel = ShowGlassProductLabel;

            settings.ShowLengths = ShowLengths;

            settings.IncludeTitleBlock = IncludeTitleBlock;
            settings.TitleBlockFilePath = TitleBlockFilePath;

            settings.TitlePaddingBottom = TitlePaddingBottom;
            settings.TitlePaddingTop = TitlePaddingTop;
            settings.TitlePaddingLeft = TitlePaddingLeft;
            settings.TitlePaddingRight = TitlePaddingRight;

            settings.GenerateDetailCalloutLabels = GenerateDetailCalloutLabels;
            settings.CalloutDiameter = CalloutDiameter;
            settings.CalloutTextHeight = CalloutTextHeight;

            // The expander open states are saved as well, and SetViewModelFromModel restores them.
            settings.ExpandGlassSheetSettings = ExpanderGlassSheetSettings;
            settings.ExpanderDrawingsSettings = ExpanderDrawingSettings;


            return settings;
        }
        /// <summary>
        /// Selects the printer's default paper by name in PaperSizes, else the first entry (null if
        /// the list is empty), and sets a 0.5 top margin and landscape. It relies on PaperSizes
        /// already being rebuilt for SelectedPrinter. With no printer selected nothing changes.
        /// </summary>
        private void UpdateToDefaultPageSettings()
        {
            var printerSettings = new System.Drawing.Printing.PrinterSettings();

            if (SelectedPrinter != null)
            {
                printerSettings.PrinterName = SelectedPrinter;
                var defaultPaperSize = printerSettings.DefaultPageSettings.PaperSize;

                var paperSizeToSelect = PaperSizes.FirstOrDefault(p => p.PaperName == defaultPaperSize.PaperName);
                if (paperSizeToSelect != null)
                {
                    SelectedPaperSize = paperSizeToSelect;
                }
                else
                {
                    SelectedPaperSize = PaperSizes.FirstOrDefault();
                }
                TopMargin = 0.5;

                Orientation = PaperOrientations.Landscape;
            }
        }
    }


    /// <summary>
    /// Read-only label and value pair for the color picker; SetViewModelFromModel finds the entry
    /// by ColorDisplay.
    /// </summary>
    public class ColorOption
    {

        public ColorOption(string description, ColorDisplay colorDisplay)
        {
            Description = description;
            ColorDisplay = colorDisplay;
        }
        public string Description { get; }
        public ColorDisplay ColorDisplay { get; }
    }

    /// <summary>
    /// Label and value pair for the drawing distribution picker.
    /// </summary>
    public class DrawingDistributionOption
    {
        public string Description { get; set; }
        public DrawingDistribution Distribution { get; set; }
    }

    /// <summary>
    /// Label and value pair for the scale picker; 0 is the fit entry and -1 the custom marker that
    /// SelectedScaleOption and CustomScaleOptionIsSelected test for.
    /// </summary>
    public class ScaleOption
    {
        public ScaleOption(string description, double scale)
        {
            Description = description;
            Scale = scale;
        }

        public string Description { get; set; }
        public double Scale { get; set; }
    }

}
