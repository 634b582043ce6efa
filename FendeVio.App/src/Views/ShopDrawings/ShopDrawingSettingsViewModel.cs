/*
 * Holds the shop drawing print settings shown in a settings view: printer, paper, orientation,
 * scale, color mode, title block, and detail and callout options. Activate lists the installed
 * printers, then loads the saved ShopDrawingSettings through UserSettingsStore, or builds defaults
 * from the system default printer, and copies them in with SetViewModelFromModel.
 * GetModelFromViewModel builds a new model from the current values. Setting SelectedPrinter
 * rebuilds the paper size list and resets paper, top margin and orientation, so the printer must
 * be set before anything that depends on the paper list. Title block files are listed from a
 * "Title Blocks" folder under the app service's master directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using FendeVio.Controls.Common;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using VectorDraw.Render;

namespace FendeVio.App.Views.ShopDrawings
{
    /// <summary>
    /// Each UI-facing property raises PropertyChanged through MvvmLight's Set, which raises only
    /// when the value actually changes.
    /// </summary>
    public class ShopDrawingSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Created in the constructor rather than injected, so BrowseForTitleBlock always shows the
        /// real open-file dialog.
        /// </summary>
        private readonly IOpenFileDialogService _openFileDialog;
        /// <summary>
        /// Assigned at the end of the constructor, so the constructor itself reads the parameter,
        /// not this field.
        /// </summary>
        private readonly IAppService appService;
        /// <summary>
        /// Each item's Value is a full file path, and BrowseForTitleBlock compares against that
        /// Value to avoid duplicates.
        /// </summary>
        private List<ComboBoxStringItem> _TitleBlocks;
        private string _selectedPrinter;
        private List<string> _installedPrinters;
        private List<PaperSizeViewModel> _paperSizes;
        private PaperSizeViewModel _selectedPaperSize;
        private string _orientation;
        private ScaleOption _selectedScaleOption;
        private double _scale;
        private double _topMargin;
        private bool _generateDetailCalloutLabels;
        private double _calloutDiameter;
        private double _calloutTextHeight;
        private bool _useSplitCallout;
        private ColorOption _selectedColorOption;
        private bool _includeSystemDetail;
        private bool _includeDetails;
        private double _detailScale;
        private double _detailSpacing;
        private bool _showPanelNumbers;
        private bool _includeTitleBlock;
        private string _titleBlockFilePath;
        private DrawingDistribution _elevationDrawingDistribution;
        private double _titlePaddingTop;
        private double _titlePaddingBottom;
        private double _titlePaddingLeft;
        private double _titlePaddingRight;
        private bool _expandElevationSheetSettings;
        private bool _expandDetailSheetSettings;
        private RelayCommand _browseForTitleBlockCommand;

        public List<ScaleOption> ScaleOptions { get; set; } = new List<ScaleOption>();
        /// <summary>
        /// These exact strings are compared literally with "Landscape" in IsLandscape,
        /// GetModelFromViewModel and SetViewModelFromModel.
        /// </summary>
        public List<string> Orientations { get; set; } = new List<string> { "Portrait", "Landscape" };
        public List<ColorOption> ColorOptions { get; set; } = new List<ColorOption>();
        public List<DrawingDistributionOption> DistributionOptions { get; set; } = new List<DrawingDistributionOption>();

        /// <summary>
        /// Fills the fixed option lists, then ensures the title block folder exists and lists its
        /// files. Printer and saved values are loaded later by Activate, so DetailScale = 100 here
        /// is replaced once Activate runs.
        /// </summary>
        public ShopDrawingSettingsViewModel(IAppService appService, IFileService fileService)
        {
            // Two values are sentinels: 0 means "Scaled to Fit" and -1 means "Custom". The rest
            // are inches of drawing per foot, for example "1/4\" to 1'" is 0.25.
            ScaleOptions.Add(new ScaleOption("Scaled to Fit", 0));
            ScaleOptions.Add(new ScaleOption("1/16\" to 1'", 1.0 / 16));
            ScaleOptions.Add(new ScaleOption("1/8\" to 1'", 1.0 / 8));
            ScaleOptions.Add(new ScaleOption("1/4\" to 1'", 1.0 / 4));
            ScaleOptions.Add(new ScaleOption("3/8\" to 1'", 3.0 / 8));
            ScaleOptions.Add(new ScaleOption("1/2\" to 1'", 1.0 / 2));
            ScaleOptions.Add(new ScaleOption("3/4\" to 1'", 3.0 / 4));
            ScaleOptions.Add(new ScaleOption("1\" to 1'", 1));
            ScaleOptions.Add(new ScaleOption("Custom", -1));

            // The ColorDisplay enum is stored in the settings model as an int and matched back by
            // that int in SetViewModelFromModel.
            ColorOptions.Add(new ColorOption("Full Color", vdRender.ColorDisplay.TrueColor));
            ColorOptions.Add(new ColorOption("Grayscale", vdRender.ColorDisplay.GrayScale));
            ColorOptions.Add(new ColorOption("Black & White", vdRender.ColorDisplay.BlackAndWhite));

            DistributionOptions.Add(new DrawingDistributionOption { Description = "1 Per Sheet", Distribution = DrawingDistribution.OnePerPage });
            DistributionOptions.Add(new DrawingDistributionOption { Description = "Multiple Per Sheet", Distribution = DrawingDistribution.MultiplePerPage });

            DetailScale = 100;

            _openFileDialog = new OpenFileDialogService();
            var folder = Path.Combine(appService.MasterDirectory, "Title Blocks");
            // Called before GetFiles so the folder is in place before its files are listed.
            fileService.EnsureDirectoryExists(folder);
            // Value is the full path and the display text is the file name only, for example a
            // path ending in "Std.dwg" shows as "Std.dwg".
            TitleBlocks = fileService.GetFiles(folder).Select(f => new ComboBoxStringItem(f, Path.GetFileName(f))).ToList();
            this.appService = appService;
        }

        public List<ComboBoxStringItem> TitleBlocks
        {
            get => _TitleBlocks;
            set => Set(ref _TitleBlocks, value);
        }

        /// <summary>
        /// Only a changed name does any work. Paper sizes are refreshed before
        /// UpdateToDefaultPageSettings runs, because that method looks up the default paper in the
        /// new PaperSizes list. Assigning the same printer again leaves the paper list and the
        /// current paper untouched.
        /// </summary>
        public string SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                if (_selectedPrinter != value)
                {
                    _selectedPrinter = value;
                    RaisePropertyChanged();
                    RefreshPaperSizes();
                    UpdateToDefaultPageSettings();
                }
            }
        }

        public List<string> InstalledPrinters
        {
            get { return _installedPrinters; }
            set { Set(ref _installedPrinters, value); }
        }

        public List<PaperSizeViewModel> PaperSizes
        {
            get { return _paperSizes; }
            set { Set(ref _paperSizes, value); }
        }

        public PaperSizeViewModel SelectedPaperSize
        {
            get { return _selectedPaperSize; }
            set { Set(ref _selectedPaperSize, value); }
        }

        public string Orientation
        {
            get { return _orientation; }
            set { Set(ref _orientation, value); }
        }

        /// <summary>
        /// Also notifies CustomScaleOptionIsSelected, because that value depends on this one.
        /// </summary>
        public ScaleOption SelectedScaleOption
        {
            get { return _selectedScaleOption; }
            set
            {
                if (_selectedScaleOption != value)
                {
                    _selectedScaleOption = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => CustomScaleOptionIsSelected);

                    // For Custom (-1) or a cleared selection, Scale keeps its current value so a
                    // typed custom scale survives. Otherwise Scale copies the option, for example
                    // "1/8\" to 1'" sets Scale to 0.125, and "Scaled to Fit" sets it to 0.
                    if (_selectedScaleOption == null || _selectedScaleOption.Scale == -1)
                        return;

                    Scale = _selectedScaleOption.Scale;
                }
            }
        }

        /// <summary>
        /// True only when the Custom option (scale -1) is selected.
        /// </summary>
        public bool CustomScaleOptionIsSelected { get { return _selectedScaleOption != null && _selectedScaleOption.Scale == -1; } }

        public double Scale
        {
            get { return _scale; }
            set { Set(ref _scale, value); }
        }

        public double TopMargin
        {
            get { return _topMargin; }
            set { Set(ref _topMargin, value); }
        }

        /// <summary>
        /// Derived only from the Orientation string, so any value other than "Landscape" counts as
        /// portrait.
        /// </summary>
        public bool IsLandscape { get { return Orientation == "Landscape"; } }

        public bool GenerateDetailCalloutLabels
        {
            get { return _generateDetailCalloutLabels; }
            set { Set(ref _generateDetailCalloutLabels, value); }
        }

        public double CalloutDiameter
        {
            get { return _calloutDiameter; }
            set { Set(ref _calloutDiameter, value); }
        }

        public double CalloutTextHeight
        {
            get { return _calloutTextHeight; }
            set { Set(ref _calloutTextHeight, value); }
        }

        public bool UseSplitCallout
        {
            get { return _useSplitCallout; }
            set { Set(ref _useSplitCallout, value); }
        }

        public ColorOption SelectedColorOption
        {
            get { return _selectedColorOption; }
            set { Set(ref _selectedColorOption, value); }
        }

        public bool IncludeSystemDetail
        {
            get { return _includeSystemDetail; }
            set { Set(ref _includeSystemDetail, value); }
        }

        public bool IncludeDetails
        {
            get { return _includeDetails; }
            set { Set(ref _includeDetails, value); }
        }

        public double DetailScale
        {
            get { return _detailScale; }
            set { Set(ref _detailScale, value); }
        }

        public double DetailSpacing
        {
            get { return _detailSpacing; }
            set { Set(ref _detailSpacing, value); }
        }

        public bool ShowPanelNumbers
        {
            get { return _showPanelNumbers; }
            set { Set(ref _showPanelNumbers, value); }
        }

        public bool IncludeTitleBlock
        {
            get { return _includeTitleBlock; }
            set { Set(ref _includeTitleBlock, value); }
        }

        public string TitleBlockFilePath
        {
            get { return _titleBlockFilePath; }
            set { Set(ref _titleBlockFilePath, value); }
        }

        public DrawingDistribution ElevationDistribution
        {
            get { return _elevationDrawingDistribution; }
            set { Set(ref _elevationDrawingDistribution, value); }
        }

        public double TitlePaddingTop
        {
            get { return _titlePaddingTop; }
            set { Set(ref _titlePaddingTop, value); }
        }

        public double TitlePaddingBottom
        {
            get { return _titlePaddingBottom; }
            set { Set(ref _titlePaddingBottom, value); }
        }

        public double TitlePaddingLeft
        {
            get { return _titlePaddingLeft; }
            set { Set(ref _titlePaddingLeft, value); }
        }

        public double TitlePaddingRight
        {
            get { return _titlePaddingRight; }
            set { Set(ref _titlePaddingRight, value); }
        }

        public bool ExpandElevationSheetSettings
        {
            get { return _expandElevationSheetSettings; }
            set { Set(ref _expandElevationSheetSettings, value); }
        }

        public bool ExpandDetailSheetSettings
        {
            get { return _expandDetailSheetSettings; }
            set { Set(ref _expandDetailSheetSettings, value); }
        }

        public RelayCommand BrowseForTitleBlockCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _browseForTitleBlockCommand ?? (_browseForTitleBlockCommand = new RelayCommand(BrowseForTitleBlock));
            }
        }

        /// <summary>
        /// Opens the dialog in the master "Title Blocks" folder, filtered to DXF and DWG files. A
        /// null or blank result, such as a cancelled dialog, changes nothing.
        /// </summary>
        public void BrowseForTitleBlock()
        {
            var file = _openFileDialog.ShowOpenFileDialog("Browse for Title Block", "CAD Files|*.dxf;*.dwg",
                Path.Combine(appService.MasterDirectory, "Title Blocks"));

            if (!string.IsNullOrWhiteSpace(file))
            {
                // This is a plain substring test on the path, and the file is still accepted after
                // the warning is shown.
                if (file.Contains(appService.GetAppDirectory()))
                {
                    MessageBox.Show($@"Warning: The file you have selected is in the application directory. This is likely a template and will be erased in an update or uninstall. You probably mean to select a file at '{Path.Combine(appService.MasterDirectory, "Title Blocks")}' where the templates are copied for users to modify. Files in that location may be modified and will never be removed.",
                        "Application File Selected");
                }

                TitleBlockFilePath = file;

                // Adds the chosen path to the list only when no existing item has the same Value,
                // so choosing the same file twice does not create a duplicate entry.
                if (!TitleBlocks.Any(i => i.Value == file))
                {
                    TitleBlocks.Add(new ComboBoxStringItem(file));
                }
            }
        }

        /// <summary>
        /// Printers are listed first so the list exists before a printer is selected. Any exception
        /// is caught and shown in a message box, so values already applied before the failure stay
        /// in place.
        /// </summary>
        public void Activate()
        {
            try
            {
                RefreshPrinters();

                var settings = new UserSettingsStore().LoadUserSettings<ShopDrawingSettings>();

                if (settings == null)
                {
                    // Defaults used only when no saved settings exist: landscape, quarter-inch
                    // scale, color display 0, and small detail and callout sizes.
                    settings = new ShopDrawingSettings()
                    {
                        IsLandscape = true,
                        Scale = 0.25,
                        ColorDisplay = 0,
                        DetailScale = 33,
                        DetailSpacing = 0.25,
                        CalloutDiameter = 0.25,
                        CalloutTextHeight = 0.15
                    };

                    settings.TitlePaddingBottom = TitlePaddingLeft = TitlePaddingRight = TitlePaddingTop = 0.1;

                    // A PrinterSettings with no name set refers to the system default printer.
                    var settings2 = new PrinterSettings();

                    // Setting the printer here already refreshes the paper sizes.
                    // SetViewModelFromModel later assigns the same name, and the setter ignores it
                    // because nothing changed.
                    SelectedPrinter = settings2.PrinterName;
                    settings.PrinterName = SelectedPrinter;
                    // The saved paper is the default printer's default paper, matched by name in
                    // SetViewModelFromModel.
                    settings.PaperName = settings2.DefaultPageSettings.PaperSize.PaperName;
                }

                SetViewModelFromModel(settings);
            }
            catch (Exception e)
            {
                MessageBox.Show("Issue loading shop drawing settings: " + e.Message);
            }
        }

        /// <summary>
        /// Copies the string collection into a new list. Assigning a new list, rather than changing
        /// the old one, is what makes Set raise the change.
        /// </summary>
        private void RefreshPrinters()
        {
            List<string> printers = new List<string>();

            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                printers.Add(printer);
            }

            InstalledPrinters = printers;
        }

        /// <summary>
        /// Wraps each paper size the selected printer reports. The list is replaced as a whole, so
        /// a stale SelectedPaperSize may no longer be one of its items.
        /// </summary>
        private void RefreshPaperSizes()
        {
            var sizes = new PrinterSettings { PrinterName = SelectedPrinter }.PaperSizes;

            var list = new List<PaperSizeViewModel>();

            foreach (PaperSize sz in sizes)
            {
                list.Add(new PaperSizeViewModel(sz));
            }

            PaperSizes = list;
        }

        /// <summary>
        /// The order matters. The printer is set first so that PaperSizes belongs to it, and its
        /// setter's forced top margin and orientation are then overwritten by the saved values
        /// below. The paper is matched by name and becomes null if the printer has no paper of that
        /// name.
        /// </summary>
        internal void SetViewModelFromModel(ShopDrawingSettings s)
        {
            SelectedPrinter = s.PrinterName;
            SelectedPaperSize = PaperSizes.FirstOrDefault(ps => ps.PaperName == s.PaperName);
            // Scale is assigned before the option. When no option has exactly this scale, Custom
            // is chosen, and its -1 leaves the loaded Scale untouched. For example, 0.3 selects
            // Custom and keeps 0.3, while 0.25 selects "1/4\" to 1'".
            Scale = s.Scale;
            SelectedScaleOption = ScaleOptions.FirstOrDefault(so => so.Scale == Scale);

            if (SelectedScaleOption == null)
                SelectedScaleOption = ScaleOptions.FirstOrDefault(so => so.Scale == -1);

            Orientation = s.IsLandscape ? "Landscape" : "Portrait";
            TopMargin = s.TopMargin;
            // Matched by the enum's int value. A value with no matching option leaves the color
            // selection null.
            SelectedColorOption = ColorOptions.FirstOrDefault(co => (int)co.ColorDisplay == s.ColorDisplay);
            // The stored int is cast straight to the enum, without a range check.
            ElevationDistribution = (DrawingDistribution)s.ElevationDistribution;
            ShowPanelNumbers = s.ShowPanelNumbers;
            IncludeTitleBlock = s.IncludeTitleBlock;
            TitleBlockFilePath = s.TitleBlockFilePath;
            TitlePaddingBottom = s.TitlePaddingBottom;
            TitlePaddingTop = s.TitlePaddingTop;
            TitlePaddingLeft = s.TitlePaddingLeft;
            TitlePaddingRight = s.TitlePaddingRight;
            IncludeSystemDetail = s.IncludeSystemDetail;
            IncludeDetails = s.IncludeDetails;
            DetailScale = s.DetailScale;
            DetailSpacing = s.DetailSpacing;
            GenerateDetailCalloutLabels = s.GenerateDetailCalloutLabels;
            CalloutDiameter = s.CalloutDiameter;
            CalloutTextHeight = s.CalloutTextHeight;
            ExpandElevationSheetSettings = s.ExpandElevationSheetSettings;
            ExpandDetailSheetSettings = s.ExpandDetailSheetSettings;
        }

        /// <summary>
        /// Returns a new model on each call. The paper name is null when no paper is selected.
        /// </summary>
        internal ShopDrawingSettings GetModelFromViewModel()
        {
            var model = new ShopDrawingSettings();

            model.PrinterName = SelectedPrinter;
            model.PaperName = SelectedPaperSize?.PaperName;
            model.Scale = Scale;
            model.IsLandscape = Orientation == "Landscape";
            model.TopMargin = TopMargin;

            // When no color is selected, ColorDisplay keeps the model's default value.
            if (SelectedColorOption != null)
                model.ColorDisplay = (int)SelectedColorOption.ColorDisplay;

            model.ShowPanelNumbers = ShowPanelNumbers;
            model.ElevationDistribution = (int)ElevationDistribution;
            model.IncludeTitleBlock = IncludeTitleBlock;
            model.TitleBlockFilePath = TitleBlockFilePath;
            model.TitlePaddingBottom = TitlePaddingBottom;
            model.TitlePaddingTop = TitlePaddingTop;
            model.TitlePaddingLeft = TitlePaddingLeft;
            model.TitlePaddingRight = TitlePaddingRight;
            model.IncludeSystemDetail = IncludeSystemDetail;
            model.IncludeDetails = IncludeDetails;
            model.DetailScale = DetailScale;
            model.DetailSpacing = DetailSpacing;
            model.GenerateDetailCalloutLabels = GenerateDetailCalloutLabels;
            model.CalloutDiameter = CalloutDiameter;
            model.CalloutTextHeight = CalloutTextHeight;
            model.ExpandElevationSheetSettings = ExpandElevationSheetSettings;
            model.ExpandDetailSheetSettings = ExpandDetailSheetSettings;

            return model;
        }

        /// <summary>
        /// Runs after a printer change and relies on PaperSizes having already been refreshed for
        /// that printer. It does nothing when the printer is null. On every change it forces the
        /// top margin to 0.5 and the orientation to landscape.
        /// </summary>
        private void UpdateToDefaultPageSettings()
        {
            var settings = new PrinterSettings { PrinterName = SelectedPrinter };

            if (SelectedPrinter != null)
            {
                // A printer that is no longer installed has no default page settings (reading them
                // throws), so no paper is selected for it.
                var defaultPaperSize = settings.IsValid ? settings.DefaultPageSettings.PaperSize : null;

                // The default paper is looked up by name in the refreshed list. No match leaves no
                // paper selected.
                SelectedPaperSize = defaultPaperSize == null ? null : PaperSizes.FirstOrDefault(p => p.PaperName == defaultPaperSize.PaperName);
                TopMargin = .5;
                Orientation = "Landscape";
            }
        }
    }

    /// <summary>
    /// Pairs a display label with a scale value. Scale is either inches per foot or one of the
    /// sentinels 0 (fit) and -1 (custom).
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

    /// <summary>
    /// Read-only pairing of a label with a renderer color mode.
    /// </summary>
    public class ColorOption
    {
        public ColorOption(string description, vdRender.ColorDisplay colorDisplay)
        {
            Description = description;
            ColorDisplay = colorDisplay;
        }

        public string Description { get; }
        public vdRender.ColorDisplay ColorDisplay { get; }
    }

    /// <summary>
    /// Pairs a label with a distribution value for the DistributionOptions list.
    /// </summary>
    public class DrawingDistributionOption
    {
        public string Description { get; set; }
        public DrawingDistribution Distribution { get; set; }
    }
}
