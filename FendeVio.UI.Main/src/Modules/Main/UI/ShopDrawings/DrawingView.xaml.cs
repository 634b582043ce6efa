/*
 * Builds, shows, prints and exports a set of shop-drawing sheets in an Eyeshot drawing control.
 * When the bound ModelReady flag turns true, OnModelReady copies ShopDrawingSettings into
 * _settings and works out the page size and scale. It then clears the layout and builds elevation
 * sheets, detail sheets for each framing system, optional title blocks and the cover page, in that
 * order. Elevation pages are recorded in _elevationsPageData and exposed through GeneratedPages,
 * which the cover page code and the print handler share with ViewportLayout1.Sheets. PrintHDL and
 * PrintSelectionSheet allow one job at a time through _printLock and _isPrinting, and ExportTo
 * writes the layout through WriteAutodesk.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Serialization;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Color = System.Drawing.Color;
using Microsoft.Win32;
using StdFileService = CalvaVex.MVVM.IO.FileService;
using ToastNotifications;
using ToastNotifications.Messages;
using Application = System.Windows.Application;
using Point = devDept.Geometry.Point3D;
using System.Windows.Markup;
using FendeVio.Core.Drawing;
using FendeVio.Core.Metadata;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.Services.Drawings;
using FendeVio.Modules.Main.Services.ShopDrawings;
using FendeVio.UI.Main.UI.CoverPage;
using FendeVio.UI.Main.Modules.CADst.Views;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Interaction logic for DrawingView.xaml
    /// </summary>
    public partial class DrawingView : UserControl, IDisposable, IComponentConnector
    {
        // ── Serial number ──────────────────────────────────────────────────────────
        private const string EYESHOT_SERIAL_NUMBER = "YOUR-EYESHOT-SERIAL-NUMBER";

        // ── Instance state fields ──────────────────────────────────────────────────
        private ShopDrawingSettings _settings;
        /// <summary>
        /// Created once in the constructor and reused for every print job. SetupPrintDocument
        /// rewrites its page and printer settings before each Print call.
        /// </summary>
        private PrintDocument _printDocument1;
        /// <summary>
        /// SelectedScale divided by 12, set in OnModelReady, so a SelectedScale of 0.25 gives about
        /// 0.0208. It scales elevation block references and is passed to SetLineTypes.
        /// </summary>
        private double _scale;
        /// <summary>
        /// Next page number to hand out. LoadElevations resets it to 1, and each recorded PrintPage
        /// takes the current value and then increments it. It also numbers the Elevations Page
        /// sheet names.
        /// </summary>
        private int _pageNumber = 1;
        /// <summary>
        /// One PrintPage per elevation sheet, in the order the sheets are built. LoadElevations
        /// clears it and then turns its sheets into GeneratedPages.
        /// </summary>
        private List<PrintPage> _elevationsPageData = new List<PrintPage>();
        /// <summary>
        /// Margin in inches, taken from TopMargin. It is used on all four sides, both in the sheet
        /// layout and on the printed page.
        /// </summary>
        private double _margin;
        /// <summary>
        /// Names of sheets whose elevation was fitted to the page instead of drawn at the chosen
        /// scale. AddTitleBlocks reads it to print TO FIT as the scale of those sheets.
        /// </summary>
        private HashSet<string> _scaledSheets = new HashSet<string>();
        /// <summary>
        /// Page size in inches after the landscape swap in OnModelReady. Every sheet created in
        /// this class uses this width and height.
        /// </summary>
        private double _pageWidth;
        private double _pageHeight;
        /// <summary>
        /// Index into ViewportLayout1.Sheets of the sheet the PrintPage handler renders next.
        /// PrintHDL resets it to 0, and each handled page increments it.
        /// </summary>
        private int _indexOfSheetCurrentlyPrinting;
        /// <summary>
        /// Hidden-lines renderer, built anew for each printed page.
        /// </summary>
        private HiddenLinesViewOnPaper _hdlView;
        /// <summary>
        /// The print entry points set exactly one of _printAll and _printPageSelection, and that
        /// choice decides how the PrintPage handler picks sheets.
        /// </summary>
        private bool _printAll;
        private bool _printPageSelection;
        /// <summary>
        /// Sheet indexes still to print in a selection job. The handler removes each index as it
        /// prints that sheet, and the job ends when the list is empty.
        /// </summary>
        private List<int> _indexes = new List<int>();
        /// <summary>
        /// Guards the check-and-set of _isPrinting, so two print requests can't both pass the busy
        /// check.
        /// </summary>
        private readonly object _printLock = new object();
        /// <summary>
        /// True from the start of a print request until EndPrint fires or the start fails. It is
        /// volatile so a read sees the latest value written under the lock.
        /// </summary>
        private volatile bool _isPrinting;
        #region Properties

        /// <summary>
        /// These dependency properties are set through bindings. The ones registered with change
        /// callbacks trigger layout rebuilding or redrawing.
        /// </summary>
        public static readonly DependencyProperty JobProperty = DependencyProperty.Register("Job", typeof(Job), typeof(DrawingView), new PropertyMetadata());
        public static readonly DependencyProperty GeneratedPagesProperty = DependencyProperty.Register("GeneratedPages", typeof(ObservableCollection<Sheet>), typeof(DrawingView));
        public static readonly DependencyProperty MetadataProperty = DependencyProperty.Register("Metadata", typeof(DrawingMetadata), typeof(DrawingView));
        /// <summary>
        /// The callback copies each new value into _settings, which the layout and print code read
        /// instead of this property.
        /// </summary>
        public static readonly DependencyProperty ShopDrawingSettingsProperty = DependencyProperty.Register("ShopDrawingSettings", typeof(ShopDrawingSettings), typeof(DrawingView), new PropertyMetadata(null, OnShopDrawingSettingsChanged));
        /// <summary>
        /// Registered under the name DrawingSettings, which is the name bindings must use. Its
        /// callback rebuilds the layer table when the value changes.
        /// </summary>
        public static readonly DependencyProperty RoamingDrawingSettingsProperty = DependencyProperty.Register("DrawingSettings", typeof(RoamingDrawingSettings), typeof(DrawingView), new FrameworkPropertyMetadata(null, OnSettingsChanged));
        public static readonly DependencyProperty IfFractionUseFractionalDimensionUnitsForExportsProperty = DependencyProperty.Register("IfFractionUseFractionalDimensionUnitsForExport", typeof(bool), typeof(DrawingView), new PropertyMetadata());
        public static readonly DependencyProperty ParentToasterProperty = DependencyProperty.Register("ParentToaster", typeof(Notifier), typeof(DrawingView));
        /// <summary>
        /// The callback registered here has an empty body, so changing this flag only stores the
        /// value.
        /// </summary>
        public static readonly DependencyProperty DrawingBlocksAreReadyProperty = DependencyProperty.Register("DrawingBlocksAreReady", typeof(bool), typeof(DrawingView), new PropertyMetadata(false, OnDrawingBlocksAreReadyChanged));
        public static readonly DependencyProperty DrawingSheetsAreReadyProperty = DependencyProperty.Register("DrawingSheetsAreReady", typeof(bool), typeof(DrawingView));
        public static readonly DependencyProperty ActiveSheetProperty = DependencyProperty.Register("ActiveSheet", typeof(Sheet), typeof(DrawingView), new PropertyMetadata(null, OnActiveSheetChanged));
        /// <summary>
        /// Setting this to true starts the full sheet build in OnModelReady. Setting it to false
        /// builds nothing.
        /// </summary>
        public static readonly DependencyProperty ModelReadyProperty = DependencyProperty.Register("ModelReady", typeof(bool), typeof(DrawingView), new PropertyMetadata(false, OnModelReadyChanged));
        /// <summary>
        /// Any change, including a change to null, makes DrawPage show the new value as the active
        /// sheet.
        /// </summary>
        public static readonly DependencyProperty PageProperty = DependencyProperty.Register("Page", typeof(object), typeof(DrawingView), new PropertyMetadata(null, OnPageChanged));
        public static readonly DependencyProperty IsInvertedProperty = DependencyProperty.Register("IsInverted", typeof(bool), typeof(DrawingView), new PropertyMetadata(false));
        public static readonly DependencyProperty IsFractionProperty = DependencyProperty.Register("IsFraction", typeof(bool), typeof(DrawingView), new PropertyMetadata(false));

        /// <summary>
        /// Whether invisible layers are included, as set on the view model.
        /// </summary>
        private bool ExportInvisibleLayers => (DataContext as ShopDrawingsViewModel)?.ExportInvisibleLayers ?? false;

        public Job Job
        {
            get { return (Job)GetValue(JobProperty); }
            set { SetValue(JobProperty, value); }
        }

        /// <summary>
        /// Set by the host before the model build. OnModelReady's catch uses ErrorLogger, and the
        /// cover-page template path needs LoggerFactory.
        /// </summary>
        public ILoggerFactory LoggerFactory { get; set; }
        public IErrorLogger ErrorLogger { get; set; }
        public IMessageDialog MessageDialog { get; set; }
        //Scale per 1/12
        public double ScaledWithUnits => _scale / 12.0;
        public RoamingDrawingSettings DrawingSettings
        {
            get { return (RoamingDrawingSettings)GetValue(RoamingDrawingSettingsProperty); }
            set { SetValue(RoamingDrawingSettingsProperty, value); }
        }

        /// <summary>
        /// Flag giving us a guarantee that original glass pattern is set only on the first try
        /// </summary>
        private bool OriginalGlassPatternIsSet { get; set; }

        /// <summary>
        /// We save original glass pattern so that we can set it back if it is changed
        /// </summary>
        private FillPatterns OriginalGlassPattern { get; set; }

        public ShopDrawingSettings ShopDrawingSettings
        {
            get { return (ShopDrawingSettings)GetValue(ShopDrawingSettingsProperty); }
            set { SetValue(ShopDrawingSettingsProperty, value); }
        }

        public bool IsFraction
        {
            get { return (bool)GetValue(IsFractionProperty); }
            set { SetValue(IsFractionProperty, value); }
        }

        public bool IfFractionUseFractionalDimensionUnitsForExport
        {
            get { return (bool)GetValue(IfFractionUseFractionalDimensionUnitsForExportsProperty); }
            set { SetValue(IfFractionUseFractionalDimensionUnitsForExportsProperty, value); }
        }

        internal ObservableCollection<Sheet> GeneratedPages
        {
            get { return (ObservableCollection<Sheet>)GetValue(GeneratedPagesProperty); }
            set { SetValue(GeneratedPagesProperty, value); }
        }

        internal DrawingMetadata Metadata
        {
            get { return (DrawingMetadata)GetValue(MetadataProperty); }
            set { SetValue(MetadataProperty, value); }
        }

        /// <summary>
        /// Adds layers for the new roaming settings, reapplies the default font and redraws. It
        /// does nothing once Dispose has set IsDisposing, so no work reaches a disposed control.
        /// </summary>
        private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingView dv = (DrawingView)d;
            if (dv.IsDisposing)
                return;

            CalvobexDrawings drawing = dv.ViewportLayout1;
            DrawingHelpers.AddLayers(drawing.Layers, dv.DrawingSettings, dv.IsDisposing, ColorDisplay.TrueColor, dv.ExportInvisibleLayers);
            drawing.ApplyDefaultFont(dv.DrawingSettings); //NOTE: Must be set after the new layers are added
            drawing.Invalidate();
        }

        /// <summary>
        /// Keeps _settings in step with the bound property and requests a redraw. The
        /// null-conditional skips the redraw while ViewportLayout1 is null.
        /// </summary>
        private static void OnShopDrawingSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingView dv = (DrawingView)d;
            if (dv.IsDisposing)
                return;

            dv._settings = dv.ShopDrawingSettings;
            dv.ViewportLayout1?.Invalidate();
        }

        internal Notifier ParentToaster
        {
            get { return (Notifier)GetValue(ParentToasterProperty); }
            set { SetValue(ParentToasterProperty, value); }
        }

        internal bool DrawingBlocksAreReady
        {
            get { return (bool)GetValue(DrawingBlocksAreReadyProperty); }
            set { SetValue(DrawingBlocksAreReadyProperty, value); }
        }

        private static void OnDrawingBlocksAreReadyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        internal bool DrawingSheetsAreReady
        {
            get { return (bool)GetValue(DrawingSheetsAreReadyProperty); }
            set { SetValue(DrawingSheetsAreReadyProperty, value); }
        }

        public Sheet ActiveSheet
        {
            get { return (Sheet)GetValue(ActiveSheetProperty); }
            set { SetValue(ActiveSheetProperty, value); }
        }

        private static void OnActiveSheetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        internal bool ModelReady
        {
            get { return (bool)GetValue(ModelReadyProperty); }
            set { SetValue(ModelReadyProperty, value); }
        }

        /// <summary>
        /// DataContext must be a ShopDrawingsViewModel or null for the cast to succeed. Only a
        /// change to true triggers the build.
        /// </summary>
        private static void OnModelReadyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingView dv = (DrawingView)d;
            ShopDrawingsViewModel viewModel = (ShopDrawingsViewModel)dv.DataContext;

            if ((bool)e.NewValue == true)
                dv.OnModelReady(viewModel);
        }

        internal object Page
        {
            get { return GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        /// <summary>
        /// Makes the new Page value the active sheet and redraws.
        /// </summary>
        private static void OnPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingView dv = (DrawingView)d;
            dv.DrawPage(dv.IsInverted);
        }

        public bool IsInverted
        {
            get { return (bool)GetValue(IsInvertedProperty); }
            set { SetValue(IsInvertedProperty, value); }
        }
        #endregion

        /// <summary>
        /// Hooks up the print document's page and end events once. It then creates the Eyeshot
        /// control, gives it a white paper colour and default line types, and routes its errors to
        /// EyeshotErrorReporter. OnModelReady later clears the line types and rebuilds them at the
        /// chosen scale.
        /// </summary>
        public DrawingView()
        {
            InitializeComponent();

            _printDocument1 = new PrintDocument();
            _printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
            _printDocument1.EndPrint += new PrintEventHandler(this.printDocument1_EndPrint);

            ViewportLayout1.CreateControl();
            ViewportLayout1.PaperColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            DrawingHelpers.SetLineTypes(ViewportLayout1.LineTypes, ViewportLayout1.HatchPatterns);
            ViewportLayout1.ErrorOccurred += ViewportLayout1_ErrorOccurred;
            ViewportLayout1.Invalidate();

            #region Pan

            //Right mouse button pan.
            ViewportLayout1.Pan.MouseButton = new MouseButton() { Button = mouseButtonsZPR.Right };
            // The first toolbar, if there is one, gets tooltips on its pan button explaining the
            // right-button pan set just above. With no toolbar or no pan button, nothing changes.
            var toolbar = ViewportLayout1.ToolBars.FirstOrDefault();

            // Set tooltips on ToolbarButtons with the specified toolbar and button names.
            var b = toolbar?.Buttons.OfType<PanToolBarButton>().FirstOrDefault();
            if (b != null)
            {
                b.ToolTip = "Pan - Hold Right Mouse Button Over Drawing To Pan.";
                b.ToolTipText = "Pan - Hold Right Mouse Button Over Drawing To Pan.";
            }

            #endregion
        }
        /// <summary>
        /// Forwards Eyeshot errors to the shared reporter under the ShopDrawing tag, using the
        /// ErrorLogger set by the host.
        /// </summary>
        private void ViewportLayout1_ErrorOccurred(object sender, Workspace.ErrorOccurredEventArgs args) =>
        EyeshotErrorReporter.Report("ShopDrawing", args, ErrorLogger);
        /// <summary>
        /// Runs when the job finishes or is cancelled. This is the normal place where _isPrinting
        /// is cleared, which lets the next print request through.
        /// </summary>
        private void printDocument1_EndPrint(object sender, PrintEventArgs e)
        {
            _isPrinting = false;

            if (!e.Cancel)
                ParentToaster?.ShowSuccess("Print Complete");
            else
                ParentToaster?.ShowWarning("Print job was cancelled");
        }
        public bool IsDisposing { get; set; }

        /// <summary>
        /// Rebuilds every sheet, and the order of steps matters. Glass settings are adjusted before
        /// layers and elevations read DrawingSettings. Layers come before the default font.
        /// Elevations and details are laid out before title blocks are stamped on the existing
        /// sheets. The cover page comes last so it can list all sheets and sit at index 0. Any
        /// exception goes to ErrorLogger.Catch, and the sheets built so far stay in place.
        /// </summary>
        private void OnModelReady(ShopDrawingsViewModel viewModel)
        {
            try
            {
                // _settings is refreshed from the bound property at the start of every build, so
                // it holds the values the sheets were built with.
                _settings = ShopDrawingSettings;

                _margin = _settings.TopMargin;
                // A SelectedScale of 0 gives a _scale of 0, which sends LoadElevations down its
                // scale-to-fit path.
                _scale = _settings.SelectedScale / 12;
                // Paper sizes in the settings are in hundredths of an inch. With PaperWidth 850
                // and PaperHeight 1100, portrait gives an 8.5 x 11 page and landscape swaps it to
                // 11 x 8.5.
                if (_settings.IsLandscape)
                {
                    _pageWidth = _settings.PaperHeight / 100.0;
                    _pageHeight = _settings.PaperWidth / 100.0;
                }
                else
                {
                    _pageWidth = _settings.PaperWidth / 100.0;
                    _pageHeight = _settings.PaperHeight / 100.0;
                }

                //Clear the previous drawing
                ViewportLayout1.Layers.Clear();
                ViewportLayout1.Sheets.Clear();
                ViewportLayout1.Blocks.Clear();
                ViewportLayout1.LineTypes.Clear();
                ViewportLayout1.HatchPatterns.Clear();
                // Root units are inches, so the inch-based page sizes, margins and blocks created
                // below match the sheets.
                ViewportLayout1.RootBlock.Units = linearUnitsType.Inches;

                // Both collections were just cleared, so line types and hatch patterns are rebuilt
                // here at the current scale.
                DrawingHelpers.SetLineTypes(ViewportLayout1.LineTypes, ViewportLayout1.HatchPatterns, (float)_scale);

                GlassRenderingLogic();

                DrawingHelpers.AddLayers(ViewportLayout1.Layers, DrawingSettings, false, _settings.ColorDisplay, ExportInvisibleLayers);
                ViewportLayout1.ApplyDefaultFont(DrawingSettings); //NOTE: Must be set after the new layers are added

                // The shared symbol blocks are added before any sheet is built, so they exist
                // while LoadElevations and LoadDetails run.
                DrawingHelpers.AddGlassReflectionBlock(ViewportLayout1.Blocks);
                DrawingHelpers.AddDoorHandleBlock(ViewportLayout1.Blocks);
                DrawingHelpers.AddDirectionArrowBlock(ViewportLayout1.Blocks, true);

                // Elevations are built first, so elevation sheets come before detail sheets in
                // both ViewportLayout1.Sheets and GeneratedPages. LoadElevations also replaces
                // GeneratedPages, which LoadDetails then appends to.
                LoadElevations();
                LoadDetails();

                //Scale blocks
                foreach (Block block in ViewportLayout1.Blocks)
                    block.Units = linearUnitsType.Inches;

                // Title blocks are stamped on the sheets that exist now, before the cover page is
                // added. AddTitleBlocks starts its numbering at 2 when a cover page is included.
                if (_settings.IncludeTitleBlock)
                {
                    AddTitleBlocks();
                }

                // Add cover page sheet at the beginning
                AddCoverPageSheet();

                // Layers are recoloured for the chosen colour display as the last step, after
                // every sheet has added its entities.
                DrawingHelpers.ColorLayersBlack(ViewportLayout1.Layers, _settings.ColorDisplay, true);
            }
            catch (Exception ex)
            {
                ErrorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Builds the cover page as the first sheet. With cover pages turned off it only clears the
        /// view model's CoverPageWasScaled flag. Without template bytes it clears that flag and
        /// builds a plain placeholder page. Otherwise it fills the SHEETS attribute with the
        /// numbered sheet list, has CoverPageHelpers build the sheet, fits it to the printer page
        /// and puts it first in GeneratedPages.
        /// </summary>
        private void AddCoverPageSheet()
        {
            // Built before the checks below and null when Job.CoverPageProfile is null. The
            // template path further down is reached only when the profile has template bytes.
            var coverPageViewModel = Job.CoverPageProfile == null ? null : new CoverPageProfileViewModel(Job.CoverPageProfile, null, Job);

            // Clear scaling flag if cover page is excluded or doesn't exist
            var vm = DataContext as ShopDrawingsViewModel;
            if (!_settings.IncludeCoverPage)
            {
                if (vm?.ShopDrawingSettingsViewModel.CoverPageWasScaled == true)
                    vm.ShopDrawingSettingsViewModel.CoverPageWasScaled = false;
                return;
            }

            if (Job.CoverPageProfile?.CoverPageTemplateBytes == null)
            {
                if (vm?.ShopDrawingSettingsViewModel.CoverPageWasScaled == true)
                    vm.ShopDrawingSettingsViewModel.CoverPageWasScaled = false;
                CreateFallbackCoverPage();
                return;
            }


            // CreateLogger needs the factory, so a template cover page requires LoggerFactory to
            // be set first.
            if (LoggerFactory == null)
                throw new NullReferenceException("LoggerFactory is null. You must set it before calling this function.");

            var coverPageHelper = new CoverPageHelpers(LoggerFactory.CreateLogger<CoverPageHelpers>());

            // Calculate number of sheets (including cover page if enabled)
            var sheetCount = ViewportLayout1.Sheets.Count() + (_settings.IncludeCoverPage != false ? 1 : 0);

            // IncludeCoverPage is always true at this point because of the early return above, so
            // the count is the current sheets plus one: 5 existing sheets give a total of 6.
            double scale = _settings.SelectedScale;
            // Format scale as a fraction or decimal
            string scaleAsDecimalString = IsFraction ? Fract.MakeFraction(scale, false, 64) : scale.ToString();

            // Built before GetCoverPageSheet adds the cover, so the list holds the current sheets,
            // with Cover Page prepended as entry 1.
            string sheetListString = GenerateSheetListString();

            // Add or update the sheet list attribute
            var existingAttr = coverPageViewModel.Attributes.FirstOrDefault(a => a.IsBaseAnchor("SHEETS"));
            // An existing SHEETS attribute, found through IsBaseAnchor, gets its title and body
            // overwritten. Only when none exists is a new title-block attribute added, so rebuilds
            // don't add another one.
            if (existingAttr == null)
            {
                coverPageViewModel.AddAttribute(new CoverPageAttributeViewModel("SHEETS", "SHEETS", sheetListString, isTitleBlockAttribute: true));
            }
            else
            {
                existingAttr.Title = "SHEETS";
                existingAttr.Body = sheetListString;
            }

            // A null result leaves no cover page in GeneratedPages and skips the scaling and zoom.
            var coverPageSheet = coverPageHelper.GetCoverPageSheet(ViewportLayout1, coverPageViewModel, Job, _settings.UseTitleBlockAttributesAsOverridesInCoverPage, totalSheetCount: sheetCount.ToString(), scale: scaleAsDecimalString);
            if (coverPageSheet != null)
            {
                // Scale cover page sheet to match printer settings if needed
                ApplyCoverPageScaling(coverPageSheet, vm);

                // GetCoverPageSheet has already inserted the template cover at index 0 of
                // ViewportLayout1.Sheets, as the fallback cover is; print-all indexes that list.
                GeneratedPages.Insert(0, coverPageSheet);

                ViewportLayout1.Invalidate();
                ViewportLayout1.ZoomFit();
            }
        }

        /// <summary>
        /// A placeholder cover at the current page size, inserted at index 0 of both
        /// ViewportLayout1.Sheets and GeneratedPages so the sheet indexes used by printing stay
        /// aligned. The sheet is made active before the text is added, so the text lands on it.
        /// </summary>
        private void CreateFallbackCoverPage()
        {
            // Create a basic cover page sheet when no template exists
            Sheet fallbackCoverPage = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, "Cover Page", angleProjectionType.Default);
            ViewportLayout1.Sheets.Insert(0, fallbackCoverPage);
            ViewportLayout1.ActiveSheet = fallbackCoverPage;

            string placeholderText = "Configure by clicking the Cover Page Editor button in the settings.";
            // Add placeholder text
            double textHeight = 0.2;
            // Centred on the page at 0.2 inch high. On an 11 x 8.5 page the anchor is at (5.5,
            // 4.25).
            Text placeholder = new Text(
                _pageWidth / 2,
                _pageHeight / 2,
                placeholderText,
                textHeight)
            {
                Alignment = Text.alignmentType.MiddleCenter,
                ColorMethod = colorMethodType.byEntity,
                Color = Color.DarkGray,
                LayerName = "WBP_CoverPage"
            };
            ViewportLayout1.Entities.Add(placeholder);

            GeneratedPages.Insert(0, fallbackCoverPage);

            ViewportLayout1.Invalidate();
        }

        /// <summary>
        /// Applies scaling to the cover page sheet if its dimensions don't match the printer settings
        /// </summary>
        /// <param name="sheet">The cover page sheet to potentially scale</param>
        private void ApplyCoverPageScaling(Sheet sheet, ShopDrawingsViewModel vm)
        {
            // Get sheet dimensions (already in current document units - typically inches)
            double sheetWidth = sheet.Width;
            // Compares the template's size with the printer page. When either side differs by more
            // than 0.1 percent, the content is fitted inside the page.
            double sheetHeight = sheet.Height;

            // Get printer normalized dimensions
            var (printerWidth, printerHeight) = GetNormalizedPrinterDimensions();

            // Calculate scaling parameters
            var (scaleFactor, offsetX, offsetY, needsScaling) = CalculateScalingParameters(
                sheetWidth, sheetHeight, printerWidth, printerHeight);

            // The flag is written whether or not scaling happens, so it always reflects the latest
            // build.
            if (vm?.ShopDrawingSettingsViewModel != null)
                vm.ShopDrawingSettingsViewModel.CoverPageWasScaled = needsScaling;

            // Apply scaling if needed
            if (needsScaling)
                ApplyScalingToSheet(sheet, printerWidth, printerHeight, scaleFactor, offsetX, offsetY);
        }

        /// <summary>
        /// Gets printer dimensions normalized for current landscape orientation
        /// </summary>
        /// <returns>Tuple containing normalized printer width and height</returns>
        private (double normalizedWidth, double normalizedHeight) GetNormalizedPrinterDimensions()
        {
            // Orders the paper sides by size rather than by which setting holds them: landscape
            // makes the larger side the width, and portrait makes it the height. With PaperWidth
            // 1100 and PaperHeight 850, landscape gives 11 x 8.5 and portrait gives 8.5 x 11, and
            // swapping the two settings gives the same result.
            double printerWidth, printerHeight;
            if (_settings.IsLandscape)
            {
                printerWidth = Math.Max(_settings.PaperWidth, _settings.PaperHeight) / 100.0;
                printerHeight = Math.Min(_settings.PaperWidth, _settings.PaperHeight) / 100.0;
            }
            else
            {
                printerWidth = Math.Min(_settings.PaperWidth, _settings.PaperHeight) / 100.0;
                printerHeight = Math.Max(_settings.PaperWidth, _settings.PaperHeight) / 100.0;
            }

            return (printerWidth, printerHeight);
        }

        /// <summary>
        /// Calculates scaling parameters to fit sheet content within printer page while maintaining aspect ratio
        /// </summary>
        /// <param name="sheetWidth">Original sheet width</param>
        /// <param name="sheetHeight">Original sheet height</param>
        /// <param name="printerWidth">Normalized printer width</param>
        /// <param name="printerHeight">Normalized printer height</param>
        /// <returns>Tuple containing scale factor, offset values, and whether scaling is needed</returns>
        private (double scaleFactor, double offsetX, double offsetY, bool needsScaling) CalculateScalingParameters(
            double sheetWidth, double sheetHeight, double printerWidth, double printerHeight)
        {
            // Calculate ratios to determine if scaling is needed
            double widthRatio = printerWidth / sheetWidth;
            // Each ratio says how much one side must grow or shrink to match the page. The 0.001
            // tolerance absorbs rounding, so a template of 10.9995 against an 11-inch page is left
            // alone.
            double heightRatio = printerHeight / sheetHeight;

            // Check if scaling is needed (allow small tolerance for floating point comparison)
            bool needsScaling = Math.Abs(widthRatio - 1.0) > 0.001 || Math.Abs(heightRatio - 1.0) > 0.001;

            // Calculate scale factor - fit content within printer page (no cropping)
            double scaleFactor;

            // Fit content within printer page - always use the minimum scale factor to ensure no cropping
            scaleFactor = Math.Min(widthRatio, heightRatio);

            // Calculate centering offsets
            double offsetX = (printerWidth - (sheetWidth * scaleFactor)) / 2.0;
            // The smaller ratio keeps the whole template on the page. Example: an 11 x 17 template
            // on an 8.5 x 11 page gives ratios 0.773 and 0.647. The content shrinks by 0.647 to
            // about 7.12 x 11, with offsetX (8.5 - 7.12) / 2 ≈ 0.69 and offsetY 0.
            double offsetY = (printerHeight - (sheetHeight * scaleFactor)) / 2.0;

            // The factor and offsets are computed even when needsScaling is false, in which case
            // the caller doesn't use them.
            return (scaleFactor, offsetX, offsetY, needsScaling);
        }

        /// <summary>
        /// Applies scaling transformation to a sheet
        /// </summary>
        /// <param name="sheet">The sheet to scale</param>
        /// <param name="printerWidth">Target printer width</param>
        /// <param name="printerHeight">Target printer height</param>
        /// <param name="scaleFactor">Scale factor to apply</param>
        /// <param name="offsetX">X offset for centering</param>
        /// <param name="offsetY">Y offset for centering</param>
        private void ApplyScalingToSheet(Sheet sheet, double printerWidth, double printerHeight,
            double scaleFactor, double offsetX, double offsetY)
        {
            // Update sheet dimensions
            sheet.Width = printerWidth;
            // The sheet takes the printer page size first. Its existing entities are then wrapped
            // in one block, so a single reference can move and scale them together.
            sheet.Height = printerHeight;

            // Get all entities from sheet
            List<Entity> sheetEntities = sheet.Entities.ToList();

            // A sheet with no entities only gets its new size.
            if (sheetEntities.Count > 0)
            {
                // Create a unique block name for this scaled cover page
                string blockName = "CoverPageBlock";

                // Create block and add entities to it
                devDept.Eyeshot.Block coverPageBlock = new devDept.Eyeshot.Block(blockName, linearUnitsType.Inches);
                // All cover entities move into the block. The reference is then inserted at the
                // centring offsets and scaled by the fit factor.
                coverPageBlock.Entities.AddRange(sheetEntities);

                // Add block to viewportLayout1 if it doesn't already exist
                if (!ViewportLayout1.Blocks.Contains(blockName))
                    ViewportLayout1.Blocks.Add(coverPageBlock);

                // Create block reference with centering offset
                BlockReference coverPageBlockRef = new BlockReference(offsetX, offsetY, 0, blockName, 0.0);

                // Scale the block reference
                coverPageBlockRef.Scale(scaleFactor);

                // Clear sheet entities and add only the scaled block reference
                sheet.Entities.Clear();
                // After this the sheet holds a single entity: the scaled reference.
                sheet.Entities.Add(coverPageBlockRef);

                // Regenerate to apply transformations
                ViewportLayout1.Entities.Regen();
                // Regen recomputes the reference's geometry so the redraw shows it moved and
                // scaled.
                ViewportLayout1.Invalidate();
            }
        }

        /// <summary>
        /// Generates a formatted string of sheet names for the cover page sheets list attribute
        /// </summary>
        /// <returns>String containing numbered list of sheet names, each on a new line</returns>
        private string GenerateSheetListString()
        {
            var sheetListBuilder = new System.Text.StringBuilder();
            int counter = 1;
            sheetListBuilder.AppendLine($"{counter} - Cover Page");
            counter++;
            foreach (var sheet in ViewportLayout1.Sheets)
            {
                // A sheet already named Cover Page is skipped so it isn't listed twice.
                if (sheet.Name != "Cover Page")
                {
                    var cardText = sheet.Name.Length > 10 ? sheet.Name.Substring(0, 10) : sheet.Name;
                    sheetListBuilder.AppendLine($"{counter} - {cardText}");
                    counter++;
                }
            }
            return sheetListBuilder.ToString();
        }

        /// <summary>
        /// Adjusts the glass fill settings in DrawingSettings before the elevations are drawn. The
        /// first call records the current glass pattern so later builds can put it back.
        /// </summary>
        private void GlassRenderingLogic()
        {
            //Get the original glass pattern so that we can set it back if it is changed
            if (!OriginalGlassPatternIsSet)
            {
                OriginalGlassPattern = DrawingSettings.GlassPattern;
                OriginalGlassPatternIsSet = true;
            }

            // Hiding the glass leaves the pattern untouched.
            if (!_settings.ShowGlass)
            {
                DrawingSettings.GlassVisible = false;
            }
            else
            {
                // In black-and-white, an Outline or CrossHatch glass pattern becomes Solid. In any
                // other colour display the recorded pattern is restored, so switching away from
                // black-and-white undoes the change.
                DrawingSettings.GlassVisible = true;

                // In black-and-white, an Outline or Cross glass pattern is replaced with a full
                // solid fill.
                if (_settings.ColorDisplay == ColorDisplay.BlackAndWhite)
                {
                    //Force glass patterns to be solid for these too.
                    if (DrawingSettings.GlassPattern == FillPatterns.Outline)
                    {
                        DrawingSettings.GlassPattern = FillPatterns.Solid;
                    }
                    else if (DrawingSettings.GlassPattern == FillPatterns.CrossHatch)
                    {
                        DrawingSettings.GlassPattern = FillPatterns.Solid;
                    }
                }
                else
                {
                    //Set back
                    if (DrawingSettings.GlassPattern != OriginalGlassPattern)
                        DrawingSettings.GlassPattern = OriginalGlassPattern;
                }
            }

            // Operable-window glass gets the same change from Outline or CrossHatch to Solid,
            // whatever the colour display. Its earlier pattern is not recorded, so a later build
            // doesn't restore it.
            if (DrawingSettings.OperableWindowGlassVisible)
            {
                //Force glass patterns to be solid for these too.
                if (DrawingSettings.OperableWindowPattern == FillPatterns.Outline)
                {
                    DrawingSettings.OperableWindowPattern = FillPatterns.Solid;
                }
                else if (DrawingSettings.OperableWindowPattern == FillPatterns.CrossHatch)
                {
                    DrawingSettings.OperableWindowPattern = FillPatterns.Solid;
                }
            }
        }

        /// <summary>
        /// Generates the entities of each elevation in the metadata and simplifies them for the
        /// black-and-white and panel-number settings. It measures each elevation and returns the
        /// results in the order of job.Elevations. Null metadata entries are skipped.
        /// </summary>
        private List<ElevationData> InitializeElevationsData(DrawingService drawingService, DrawingMetadata elevMetadata, Job job)
        {
            // DataContext must be a ShopDrawingsViewModel. Its handing convention and
            // invisible-layer flag are passed to the drawing service.
            ShopDrawingsViewModel vm = (ShopDrawingsViewModel)DataContext;

            List<ElevationData> allData = new List<ElevationData>();

            foreach (var e in elevMetadata.ElevationsMetadata.Where(em => em != null))
            {
                IList<Entity> entities = drawingService.GenerateDrawing(
                    e,
                    job.Vendor.IsMetric,
                    job,
                    DrawingSettings,
                    null,
                    false,
                    vm.TeamHandingConvention,
                    vm.ExportInvisibleLayers);

                // Each Quad becomes an outline rectangle with its corner at vertex 0, its width
                // running in X to vertex 2 and its height running in Y to vertex 1. A quad with
                // vertices (0,0), (0,4), (3,4), (3,0) gives a 3 x 4 rectangle at (0,0). All other
                // entities pass through unchanged.
                if (_settings.ColorDisplay == ColorDisplay.BlackAndWhite)
                {
                    // This is to fix exported dwg files having filled plates. It just converts them to point lists.
                    var nonFilledObjects = entities.Where(en => en is Quad).ToList();
                    var linesList = new List<Entity>();
                    foreach (var obj in nonFilledObjects)
                    {
                        var line = new LinearPath(((Point)obj.Vertices[0]).X, ((Point)obj.Vertices[0]).Y,
                           ((Point)obj.Vertices[2]).X - ((Point)obj.Vertices[0]).X,
                           ((Point)obj.Vertices[1]).Y - ((Point)obj.Vertices[0]).Y);
                        linesList.Add(line);
                    }
                    // The quads are replaced by their outlines, not kept alongside them.
                    entities = entities.Where(en => !(en is Quad)).Union(linesList).ToList();
                }

                if (!_settings.ShowPanelNumbers)
                    // Remove all objects on this layer. This is better than setting the layer invisible.
                    // This keeps it from exporting these objects.
                    entities = entities.Where(en => en.LayerName != "WBP_PanelNumbers").ToList();

                ViewportLayout1.Entities.AddRange(entities);
                // MinXValue and MinYValue are the smallest BoxMax coordinates, and Width and
                // Height are the spread of the BoxMax values. An elevation with no entities makes
                // Max throw InvalidOperationException, which OnModelReady catches and logs.
                ElevationData data = new ElevationData
                {
                    Entities = entities.ToList(),
                    Height = entities.Max(en => en.BoxMax.Y) - entities.Min(en => en.BoxMax.Y),
                    Width = entities.Max(en => en.BoxMax.X) - entities.Min(en => en.BoxMax.X),
                    MinXValue = entities.Min(en => en.BoxMax.X),
                    MinYValue = entities.Min(en => en.BoxMax.Y),
                    Added = false,
                    ElevationId = e.ElevationId
                };

                allData.Add(data);

                ViewportLayout1.Entities.Clear();// Clear the entities. We will re-add them just like they were before when they are needed.
            }

            // ToDictionary throws on a duplicate ElevationId. Elevations in the metadata but not
            // in job.Elevations are dropped, and the job's order wins: metadata order A, B with
            // job order B, A returns B, A.
            var allDataDic = allData.ToDictionary(e => e.ElevationId);
            var orderedData = new List<ElevationData>();
            foreach (var e in job.Elevations)
            {
                if (allDataDic.TryGetValue(e.Id, out ElevationData elevData))
                {
                    orderedData.Add(elevData);
                }
            }

            return orderedData;
        }

        /// <summary>
        /// Builds the detail sheets. For each framing-system description it reads the matching
        /// detail CAD files into blocks. It tiles those blocks on one or more Details sheets, left
        /// to right and top to bottom, and starts a new sheet when a detail would drop below the
        /// bottom limit.
        /// </summary>
        private void LoadDetails()
        {
            // Block units are set to inches and the active sheet is cleared before the
            // IncludeDetails check, so this happens even when details are excluded.
            foreach (Block bl in ViewportLayout1.Blocks)
            {
                bl.Units = linearUnitsType.Inches;
            }
            //Reset active sheet
            ViewportLayout1.ActiveSheet = null;

            // Check if we should show bounding boxes
            bool drawBoundingBoxes = false;

            if (!_settings.IncludeDetails)
                return;

            var uniqueFramingSystems = new List<FramingSystem>();
            // Framing systems are grouped by Description and the first of each group is kept, so
            // systems sharing a description produce one set of sheets. Those sheets hold the
            // details whose FramingSystemId equals the kept system's Id.
            foreach (var group in Metadata.ElevationsMetadata.Where(e => e?.FramingSystem != null)
                .Select(e => e.FramingSystem)
                .GroupBy(fs => fs.Description))
            {
                if (group.Count() > 0)
                    uniqueFramingSystems.Add(group.First());
            }

            foreach (var framingSytem in uniqueFramingSystems)
            {

                int detailNumber = 1;

                // With no details in the metadata, no sheets are created for any system.
                if (Metadata.ElevationDetails.Count == 0)
                    continue;

                // Create first details sheet
                string firstSheetName = CADSheetNameSanitizer.SanitizeSheetName($"Details {detailNumber} {framingSytem.Description}");
                // The sheet is added and made active before the files are read, so the entity
                // additions that follow go to it.
                Sheet sheet = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, firstSheetName, angleProjectionType.Default);
                ViewportLayout1.Sheets.Add(sheet);
                ViewportLayout1.ActiveSheet = sheet;

                string framingSystemId = framingSytem.Id;
                List<Block> detailBlocks = new List<Block>();

                // Create blocks for all details with this framing system id
                foreach (ElevationDetail d in Metadata.ElevationDetails)
                {
                    // bc is the block count before this detail is read. Once the reader's blocks
                    // have been exploded into the detail's own block, the blocks added after that
                    // count can be removed.
                    int bc = ViewportLayout1.Blocks.Count;
                    if (d.FramingSystemId == framingSystemId)
                    {
                        // Non-DXF files go through ReadAutodesk, which skips layouts, external
                        // references, proxies and OLE objects. Layer materials are cleared before
                        // the collections are copied into the layout's document. If the reader
                        // returns no top-level entities, the contents of its RootBlock are used
                        // instead.
                        MemoryStream ms = new MemoryStream(d.CadFile.Bytes);
                        string detailDescription = NativeDrawingTracer.DescribeBytes(d.CadFile.Bytes, "ShopDetail:" + d.CadFile.Key);

                        if (d.CadFile.Type != CadFileType.Dxf)
                        {
                            ReadAutodesk eyeshotReader = new ReadAutodesk(ms, null, false, true) { SkipLayouts = true, SkipExternalReferences = true, SkipProxies = true, SkipOleObjects = true };
                            using (NativeDrawingTracer.Phase("ShopDrawing.Detail.ReadAutodesk.DoWork", detailDescription)) eyeshotReader.DoWork();
                            foreach (var l in eyeshotReader.Layers)
                            {
                                l.MaterialName = null;
                            }
                            using (NativeDrawingTracer.Phase("ShopDrawing.Detail.ReadAutodesk.FillAllCollectionsData", detailDescription)) eyeshotReader.FillAllCollectionsData(ViewportLayout1.Document);
                            SetEntityColors(eyeshotReader.Entities, eyeshotReader.Layers, eyeshotReader.Blocks);
                            if (eyeshotReader.Entities.Count > 0)
                                ViewportLayout1.Entities.AddRange(eyeshotReader.Entities);
                            else
                                if (eyeshotReader.Blocks.TryGetValue("RootBlock", out var rootBlock))
                                    ViewportLayout1.Entities.AddRange(rootBlock.Entities);
                        }
                        else
                        {
                            // DXF files go through ReadFile. Entities come from the reader or, if
                            // it has none, from its RootBlock. ClearMaterials runs before
                            // FillAllCollectionsData so no materials are carried over.
                            var entities = new List<Entity>();
                            ReadFile eyeshotReader = new ReadFile(ms, contentType.DXF);

                            using (NativeDrawingTracer.Phase("ShopDrawing.Detail.ReadFile.DoWork", detailDescription)) eyeshotReader.DoWork();
                            if (eyeshotReader.Entities.Count > 0)
                                entities = eyeshotReader.Entities.ToList();
                            else
                                if (eyeshotReader.Blocks.TryGetValue("RootBlock", out var rootBlock))
                                    entities = rootBlock.Entities.ToList();

                            ClearMaterials(eyeshotReader, entities);
                            using (NativeDrawingTracer.Phase("ShopDrawing.Detail.ReadFile.FillAllCollectionsData", detailDescription)) eyeshotReader.FillAllCollectionsData(ViewportLayout1.Document);
                            SetEntityColors(entities, eyeshotReader.Layers, eyeshotReader.Blocks);
                            ViewportLayout1.Entities.AddRange(entities);
                        }
                        // Explodedeep blockrefrences
                        foreach (BlockReference br in ViewportLayout1.Entities.OfType<BlockReference>().ToList())
                        {
                            // Each block reference is replaced by its fully exploded entities. The
                            // detail block built next then holds plain geometry that doesn't
                            // depend on the reader's blocks. The ToList copy in the loop header
                            // lets the loop change the collection it iterates.
                            var entities = br.ExplodeDeep(ViewportLayout1.Blocks).ToList();
                            ViewportLayout1.Entities.Remove(br);
                            ViewportLayout1.Entities.AddRange(entities);
                        }

                        // Create block and put it on the drawing
                        Block newDetailBlock = new Block(d.CadFile.Key, linearUnitsType.Inches);
                        // The detail block is named by CadFile.Key and takes everything in the
                        // layout's entity list at this point.
                        newDetailBlock.Entities.AddRange(ViewportLayout1.Entities);

                        // Remove any blocks that any block reference in entites needed
                        while (ViewportLayout1.Blocks.Count > bc)
                            ViewportLayout1.Blocks.RemoveAt(bc);

                        // If a block with this key already exists, that block is kept and the new
                        // one is not added.
                        if (!ViewportLayout1.Blocks.Contains(newDetailBlock.Name))
                            ViewportLayout1.Blocks.Add(newDetailBlock);

                        // Only details that produced geometry are placed. The entity list is then
                        // cleared so the next file starts empty.
                        if (ViewportLayout1.Entities.Count != 0)
                        {
                            detailBlocks.Add(newDetailBlock);
                            ViewportLayout1.Entities.Clear();
                        }
                    }
                }

                // Main loop to arrange details on sheets
                double titlePaddingBottom = _margin + _settings.TitlePaddingLeft;
                // titlePaddingBottom is the running X cursor, starting at the margin plus the left
                // padding, and yP is the top of the current row. drawableXPlusPadding and
                // drawableYPlusPadding are the right and bottom limits. With margin 0.5 and all
                // paddings 0.25 on an 11 x 8.5 page, the cursor starts at 0.75, the top at 7.75,
                // the right limit at 10.25 and the bottom limit at 0.75.
                double yP = _pageHeight - _margin - _settings.TitlePaddingTop; // Top of page
                double drawableXPlusPadding = _pageWidth - _margin - _settings.TitlePaddingRight;
                double drawableYPlusPadding = _margin + _settings.TitlePaddingBottom;
                double rowHeight = 0; // Height of the tallest block in current row

                // When no detail produced geometry, the else branch removes the sheet again.
                if (detailBlocks.Count != 0)
                {
                    // The sheet is listed in GeneratedPages only once a detail is going onto it.
                    GeneratedPages.Add(sheet);

                    // Collect block references added to the current sheet
                    List<BlockReference> currentSheetBlockReferences = new List<BlockReference>();

                    foreach (Block block in detailBlocks)
                    {
                        // Each reference is measured at the origin: it is added, regenerated to
                        // compute its box, and removed again. Placement needs the box before the
                        // insertion point can be set.
                        BlockReference br = new BlockReference(0, 0, 0, block.Name, 0);

                        // Initial scale
                        br.Scale(_settings.DetailScale / 100);
                        br.ColorMethod = colorMethodType.byParent;
                        br.Color = Color.FromArgb(255, 255, new Random().Next(255));
                        ViewportLayout1.Entities.Add(br);

                        ViewportLayout1.Entities.Regen();

                        ViewportLayout1.Entities.Remove(br);

                        Size3D blockExtents = br.BoxSize;
                        Point blockBottomLeft = (Point)br.BoxMin.Clone();
                        // blockHeight is BoxMin.Y plus the height, which is the top of the box.
                        // Inserting at yP - blockHeight puts the detail's top on the row's top
                        // line, and -BoxMin.X plus the cursor puts its left edge on the cursor.
                        double blockHeight = blockBottomLeft.Y + blockExtents.Y;


                        // Check if block fits on current row at current scale
                        if (titlePaddingBottom + blockExtents.X < drawableXPlusPadding)
                        {
                            // Example: cursor 0.75, BoxMin.X 0.2 and width 3 give an insertion X
                            // of 0.55 and a box from 0.75 to 3.75. The cursor then moves to 3.75
                            // plus DetailSpacing.
                            br.InsertionPoint = new Point(-blockBottomLeft.X + titlePaddingBottom, yP - blockHeight);

                            // Move right for next detail
                            titlePaddingBottom = br.InsertionPoint.X + blockBottomLeft.X + blockExtents.X + _settings.DetailSpacing;

                            // Update rowHeight to tallest block in current row
                            rowHeight = Math.Max(blockExtents.Y, rowHeight);

                            // Add to current sheet tracking
                            currentSheetBlockReferences.Add(br);
                        }
                        else
                        {
                            // Row handling logic...
                            AlignInsertionY(currentSheetBlockReferences);
                            // The finished row goes onto the current sheet. The cursor then
                            // returns to the left, and the top drops by the row's tallest block
                            // plus DetailSpacing. The new row's height starts at this block's
                            // height.
                            currentSheetBlockReferences.Clear();

                            titlePaddingBottom = _margin + _settings.TitlePaddingLeft;
                            yP = yP - rowHeight - _settings.DetailSpacing;
                            rowHeight = blockExtents.Y;

                            // The block is first placed at the start of the new row. The overflow
                            // check below may move it to the top of a new sheet.
                            br.InsertionPoint = new Point(-blockBottomLeft.X + titlePaddingBottom, yP - blockHeight);
                            titlePaddingBottom = br.InsertionPoint.X + blockBottomLeft.X + blockExtents.X + _settings.DetailSpacing;

                            // Vertical overflow check
                            if (yP - blockExtents.Y < drawableYPlusPadding)
                            {
                                // The detail would end below the bottom limit, so the current
                                // sheet is finished. A new numbered Details sheet is added to the
                                // layout and GeneratedPages and made active, and the pending row
                                // will be added there.
                                ViewportLayout1.Entities.Regen();

                                // Draw bounding boxes if required
                                if (drawBoundingBoxes)
                                {
                                    DrawBoundingBoxesOnActiveSheet();
                                }

                                detailNumber++;
                                string newSheetName = CADSheetNameSanitizer.SanitizeSheetName($"Details {detailNumber} {framingSytem.Description}");
                                sheet = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, newSheetName, angleProjectionType.Default);
                                ViewportLayout1.Sheets.Add(sheet);
                                ViewportLayout1.ActiveSheet = sheet;
                                GeneratedPages.Add(sheet);

                                // Reset for new sheet
                                titlePaddingBottom = _margin + _settings.TitlePaddingLeft;
                                yP = _pageHeight - _margin - _settings.TitlePaddingTop;

                                // This block opens the row on the new sheet. Its X and Y are
                                // recomputed from the reset cursor and top.
                                currentSheetBlockReferences.Add(br);

                                br.InsertionPoint = new Point(-blockBottomLeft.X + titlePaddingBottom, yP - blockHeight);
                                titlePaddingBottom = br.InsertionPoint.X + blockBottomLeft.X + blockExtents.X + _settings.DetailSpacing;
                            }
                            else
                            {
                                currentSheetBlockReferences.Add(br);
                            }
                        }

                        // Add the remaining block references after the last detail
                        if (detailBlocks.IndexOf(block) == detailBlocks.Count - 1 && currentSheetBlockReferences.Count > 0)
                        {
                            // After the last detail, the pending row is added to whichever sheet
                            // is active.
                            AlignInsertionY(currentSheetBlockReferences);
                            currentSheetBlockReferences.Clear();
                        }
                    }
                    //End main Loop
                }
                else
                {
                    // None of this system's details produced geometry, so the sheet is removed.
                    // Nothing was added to GeneratedPages for it.
                    ViewportLayout1.Sheets.Remove(sheet);
                }
            }
            // A single Regen after all systems computes the geometry of the placed references for
            // display.
            ViewportLayout1.Entities.Regen();
            if (drawBoundingBoxes)
            {
                DrawBoundingBoxesOnActiveSheet();
            }

            ViewportLayout1.Invalidate();
        }

        /// <summary>
        /// Strips the material names from the reader's layers and the given entities and empties
        /// the reader's material table. FillAllCollectionsData then copies no materials into the
        /// layout.
        /// </summary>
        private static void ClearMaterials(ReadFile eyeshotReader, List<Entity> entities)
        {
            foreach (var l in eyeshotReader.Layers)
            {
                l.MaterialName = null;
            }
            foreach (var obj in entities)
            {
                obj.MaterialName = null;
            }
            eyeshotReader.Materials.Clear();
        }
        /// <summary>
        /// Adds the given references to the layout's entity list, so they go onto the active sheet.
        /// The caller has already set their insertion points, and nothing here changes them.
        /// </summary>
        private void AlignInsertionY(List<BlockReference> blocks)
        {
            var eyeshotBlocks = blocks;

            foreach (BlockReference block in eyeshotBlocks)
                ViewportLayout1.Entities.Add(block);
        }
        /// <summary>
        /// Resets the page numbering, page data and scaled-sheet names, builds the elevation data
        /// and lays the elevations out. When ScaledWithUnits is 0, which follows from a
        /// SelectedScale of 0, each elevation gets its own page scaled to fit. Otherwise the
        /// distribution setting chooses one or several elevations per page. Either way
        /// GeneratedPages is replaced by the recorded sheets in page order.
        /// </summary>
        private void LoadElevations()
        {
            var drawingService = new DrawingService();
            _pageNumber = 1;
            _elevationsPageData.Clear();
            _scaledSheets.Clear();
            var data = InitializeElevationsData(drawingService, Metadata, Job);
            if (ScaledWithUnits == 0)
            {
                foreach (var e in data)
                {
                    CreateScaledToFitPage(_pageWidth, _pageHeight, e);
                    // Colours are applied to each elevation's entities after the layout is done.
                    SetEntityColors(e.Entities, ViewportLayout1.Layers, ViewportLayout1.Blocks);
                }
                ViewportLayout1.Invalidate();
                // Create cached pages
                GeneratedPages = new ObservableCollection<Sheet>(_elevationsPageData.Select(d => d.Sheet));
                ViewportLayout1.ZoomFit();
                return;
            }

            if (_settings.ElevationDistribution == DrawingDistribution.OnePerPage)
                GenerateElevationPerPage(data);
            else
                GenerateMultiElevationPerPage(data);

            foreach (var e in data)
            {
                SetEntityColors(e.Entities, ViewportLayout1.Layers, ViewportLayout1.Blocks);
            }
            ViewportLayout1.Invalidate();

            // Create cached pages
            GeneratedPages = new ObservableCollection<Sheet>(_elevationsPageData.Select(d => d.Sheet));
            ViewportLayout1.ZoomFit();
        }

        /// <summary>
        /// Packs scaled elevations onto Elevations Page sheets in rows. Each row is bottom-aligned,
        /// filled left to right and centred across the drawable width. An elevation too large for
        /// an empty page flushes the current page and then gets its own scale-to-fit page marked
        /// NOT TO SCALE. Each finished page is recorded through AddPrintPage.
        /// </summary>
        private void GenerateMultiElevationPerPage(List<ElevationData> elevationsData)
        {
            double margin = _margin;
            // The first page is created before any elevation is measured. If nothing ends up on
            // it, it is removed after the loop.
            Sheet currentSheet = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, $"Elevations Page {_pageNumber}", angleProjectionType.Default);
            ViewportLayout1.Sheets.Add(currentSheet);
            ViewportLayout1.ActiveSheet = currentSheet;

            var entityReferences = new List<BlockReference>();
            foreach (var data in elevationsData)
            {
                //Add entities to block
                Block elevationBlock = new Block(data.ElevationId, linearUnitsType.Inches);
                elevationBlock.Entities.AddRange(data.Entities);
                // Each elevation gets a block named by its ElevationId. The reference is scaled by
                // _scale, measured at the origin and removed again, so placement can use its box
                // before positioning it.
                ViewportLayout1.Blocks.Add(elevationBlock);

                BlockReference blkRef = new BlockReference(0, 0, 0, data.ElevationId);
                blkRef.Scale(_scale);
                ViewportLayout1.Entities.Add(blkRef);
                ViewportLayout1.Entities.Regen();
                ViewportLayout1.Entities.Remove(blkRef);
                entityReferences.Add(blkRef);
            }

            // The title paddings shrink the drawable area only when a title block is included.
            // With an 11 x 8.5 page, margin 0.5 and paddings of 0.25 each, the drawable area is
            // 9.5 x 7.
            double titleBlockWidth = _settings.IncludeTitleBlock ? _settings.TitlePaddingLeft + _settings.TitlePaddingRight : 0;
            double titleBlockHeight = _settings.IncludeTitleBlock ? _settings.TitlePaddingTop + _settings.TitlePaddingBottom : 0;

            double drawableWidth = _pageWidth - (margin * 2) - titleBlockWidth;
            double drawableHeight = _pageHeight - (margin * 2) - titleBlockHeight;

            double rowHeight = 0;
            double remainingWidth = drawableWidth;
            double remainingHeight = drawableHeight;

            // yP is set to the margin plus the left padding and is the X where every row starts.
            // titlePaddingBottom starts at the page top minus the margin and top padding; it is
            // the Y the current row hangs from and moves down as rows close. xP is the running X
            // while a closed row is placed. With margin 0.5 and paddings 0.25 on an 8.5-inch-high
            // page, they start at 0.75 and 7.75.
            double yP = margin + _settings.TitlePaddingLeft;
            double titlePaddingBottom = _pageHeight - margin - _settings.TitlePaddingTop;
            double xP = titlePaddingBottom;

            var pageElevationBlockRefs = new List<BlockReference>();
            var elevationsOnPage = new List<ElevationData>();

            foreach (var blockRef in entityReferences)
            {
                // An elevation smaller than the drawable area in both directions is packed. Any
                // other goes to the else branch and gets a page of its own.
                if (blockRef.BoxSize.X < drawableWidth && blockRef.BoxSize.Y < drawableHeight)
                {
                    // 1. Check if element fits on the current row
                    if (remainingWidth > blockRef.BoxSize.X && remainingHeight > blockRef.BoxSize.Y)
                    {
                        // It fits in the rest of the row and the rest of the page height, so it
                        // joins the row. The row height grows to its tallest member, and the
                        // remaining width shrinks by its width plus ElevationSpacing.
                        pageElevationBlockRefs.Add(blockRef);
                        elevationsOnPage.Add(elevationsData.FirstOrDefault(d => d.ElevationId == blockRef.BlockName));

                        // Record the tallest element in the row at the current scale.
                        rowHeight = Math.Max(blockRef.BoxSize.Y, rowHeight);
                        // Reduce remaining width for next element on the same row.
                        remainingWidth -= blockRef.BoxSize.X + _settings.ElevationSpacing;
                    }
                    else
                    {
                        // Row Full: Alignment and Move to Next Row

                        // 1. Align all collected elevation in the current row.
                        xP = yP;
                        // Closing a row: the top line drops by the row height, and each member's
                        // box is placed with its bottom-left corner at (xP, top), because the
                        // insertion point subtracts the box minimum. Example: top 7.75 and row
                        // height 3 give a base line at 4.75, so a member with BoxMin (0.1, -0.2)
                        // is inserted at (xP - 0.1, 4.95).
                        titlePaddingBottom -= rowHeight;

                        foreach (var elevation in pageElevationBlockRefs)
                        {
                            elevation.InsertionPoint = new Point(
                                xP - elevation.BoxMin.X,
                                titlePaddingBottom - elevation.BoxMin.Y
                            );
                            xP += elevation.BoxSize.X + _settings.ElevationSpacing;
                        }

                        // 2. Reset vertical space and column width.
                        remainingHeight -= (rowHeight + _settings.ElevationSpacing);
                        rowHeight = 0; // Reset max height for the new row
                        xP = yP; // Reset horizontal start position for the new row
                        titlePaddingBottom -= _settings.ElevationSpacing; // Add spacing before this new row's contents
                        remainingWidth = drawableWidth; // Reset Remaining width to full for new row

                        // CenterBlocksOnPage moves the closed row to the centre and adds its
                        // references to the active sheet.
                        CenterBlocksOnPage(pageElevationBlockRefs, drawableWidth);
                        //Reset the collection for the new row
                        pageElevationBlockRefs.Clear();

                        // 3. Check whether the element fits on a new row of this page
                        if (remainingWidth > blockRef.BoxSize.X && remainingHeight > blockRef.BoxSize.Y)
                        {
                            // Element fits on a new row, add it to the start of the row.
                            pageElevationBlockRefs.Add(blockRef);
                            elevationsOnPage.Add(elevationsData.FirstOrDefault(d => d.ElevationId == blockRef.BlockName));

                            // Start a new tracking for the new row.
                            rowHeight = blockRef.BoxSize.Y;
                            remainingWidth -= blockRef.BoxSize.X + _settings.ElevationSpacing;
                        }
                        else
                        {
                            // Page is full: finish it and start the element on a new sheet.
                            titlePaddingBottom = _pageHeight - margin - _settings.TitlePaddingTop;
                            // The page is full, so this sheet is recorded before the next one is
                            // created and AddPrintPage numbers it first. The new sheet's name uses
                            // the advanced _pageNumber.
                            AddPrintPage(currentSheet, elevationsOnPage);
                            pageElevationBlockRefs.Clear();
                            elevationsOnPage.Clear();

                            currentSheet = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, $"Elevations Page {_pageNumber}", angleProjectionType.Default);
                            ViewportLayout1.Sheets.Add(currentSheet);
                            ViewportLayout1.ActiveSheet = currentSheet;
                            // The element opens the first row of the new page. remainingWidth was
                            // already reset to the full width when the row closed.
                            remainingHeight = drawableHeight;

                            pageElevationBlockRefs.Add(blockRef);
                            remainingWidth -= blockRef.BoxSize.X + _settings.ElevationSpacing;
                            elevationsOnPage.Add(elevationsData.FirstOrDefault(d => d.ElevationId == blockRef.BlockName));
                            rowHeight = blockRef.BoxSize.Y;
                        }
                    }
                }
                else
                {
                    //Add the last row
                    if (ViewportLayout1.Entities.Count == 0 && pageElevationBlockRefs.Count == 0)
                    {
                        // Nothing was placed on the current sheet, so it is removed rather than
                        // left blank.
                        ViewportLayout1.Sheets.Remove(ViewportLayout1.ActiveSheet);
                    }
                    else
                    {
                        // Otherwise the pending row is placed, centred and its page recorded
                        // before the oversized elevation gets a page of its own.
                        xP = yP;
                        titlePaddingBottom -= rowHeight;

                        foreach (var elevation in pageElevationBlockRefs)
                        {
                            elevation.InsertionPoint = new Point(
                                xP - elevation.BoxMin.X,
                                titlePaddingBottom - elevation.BoxMin.Y
                            );
                            xP += elevation.BoxSize.X + _settings.ElevationSpacing;
                        }

                        CenterBlocksOnPage(pageElevationBlockRefs, drawableWidth);
                        AddPrintPage(currentSheet, elevationsOnPage);
                    }
                    //Scale the elevation that doesn't fit
                    CreateScaledToFitPage(_pageWidth, _pageHeight, elevationsData.FirstOrDefault(d => d.ElevationId == blockRef.BlockName), true);
                    // CreateScaledToFitPage adds its own sheet and page record, and finds the
                    // elevation's block already in place. After that the counters reset and a
                    // fresh sheet named Page N is opened for the elevations that follow.
                    pageElevationBlockRefs.Clear();
                    elevationsOnPage.Clear();

                    remainingHeight = drawableHeight;
                    remainingWidth = drawableWidth;

                    rowHeight = 0;
                    yP = margin + _settings.TitlePaddingLeft;
                    titlePaddingBottom = _pageHeight - margin - _settings.TitlePaddingTop;

                    xP = yP; // Reset position
                    currentSheet = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, $"Page {_pageNumber}", angleProjectionType.Default);
                    ViewportLayout1.Sheets.Add(currentSheet);
                    ViewportLayout1.ActiveSheet = currentSheet;
                }
            }

            // Final triggers after the foreach finishes
            if (ViewportLayout1.Entities.Count == 0 && pageElevationBlockRefs.Count == 0)
            {
                // After the loop, the last sheet is either removed when empty or finished like any
                // other closed row.
                ViewportLayout1.Sheets.Remove(ViewportLayout1.ActiveSheet);
            }
            else
            {
                xP = yP;
                titlePaddingBottom -= rowHeight;

                foreach (var elevation in pageElevationBlockRefs)
                {
                    elevation.InsertionPoint = new Point(
                        xP - elevation.BoxMin.X,
                        titlePaddingBottom - elevation.BoxMin.Y
                    );
                    xP += elevation.BoxSize.X + _settings.ElevationSpacing;
                }

                CenterBlocksOnPage(pageElevationBlockRefs, drawableWidth);
                AddPrintPage(currentSheet, elevationsOnPage);
            }
        }

        /// <summary>
        /// Shifts a row right so its span is centred in the drawable width, then adds every
        /// reference to the layout. The span runs from the leftmost reference's insertion X plus
        /// its BoxMin.X to the rightmost reference's insertion X plus its BoxMax.X. Example: a
        /// drawable width of 9.5 and a span of 5.5 give a shift of 2, which is added to each
        /// current insertion X.
        /// </summary>
        private void CenterBlocksOnPage(List<BlockReference> blocks, double drawableWidth)
        {
            BlockReference minXBlock = blocks.OrderBy(b => b.InsertionPoint.X).FirstOrDefault();
            var minX = minXBlock?.InsertionPoint.X;
            BlockReference maxXBlock = blocks.OrderByDescending(b => b.InsertionPoint.X).FirstOrDefault();
            double maxInsertionPointX = maxXBlock.InsertionPoint.X;
            var maxXWithInsertionPoint = maxInsertionPointX + maxXBlock?.BoxMax.X;
            var langestElementXRelativeToItsInsertionPoint = minXBlock.InsertionPoint.X + minXBlock.BoxMin.X;
            var blocksXExtents = maxXWithInsertionPoint - langestElementXRelativeToItsInsertionPoint;

            if (minX == null || blocksXExtents == null)
                return;

            double preferedX = (drawableWidth - (double)blocksXExtents) / 2;
            foreach (BlockReference block in blocks)
            {
                // Each insertion point is replaced with a new point rather than edited in place.
                var blockInsertionPoint = (Point)block.InsertionPoint.Clone();
                block.InsertionPoint = new Point(blockInsertionPoint.X + preferedX, blockInsertionPoint.Y);
                ViewportLayout1.Entities.Add(block);
            }
        }

        /// <summary>
        /// Gives each elevation its own sheet, named by the elevation's mark and description. The
        /// elevation is drawn at _scale when it fits the content area. Otherwise it is fitted to
        /// the area, the sheet goes into _scaledSheets and, with a nonzero SelectedScale, is marked
        /// NOT TO SCALE. In both cases the elevation is centred in the content area and recorded as
        /// a PrintPage.
        /// </summary>
        private void GenerateElevationPerPage(List<ElevationData> elevationsData)
        {
            var vm = (ShopDrawingsViewModel)DataContext;

            double margin = _margin;

            foreach (var elevationData in elevationsData)
            {
                // First throws if no wrapper in the view model has this elevation's Id.
                var sheetName = CADSheetNameSanitizer.SanitizeSheetName(
                    Elevation.GetMarkAndDescription(
                        vm.ElevationWrappers.First(e => e.Id == elevationData.ElevationId).Model
                    )
                );

                Sheet sheet = new Sheet(linearUnitsType.Inches, _pageWidth, _pageHeight, sheetName, angleProjectionType.Default);
                ViewportLayout1.Sheets.Add(sheet);
                ViewportLayout1.ActiveSheet = sheet;

                // Add elevation entities to ActiveSheet
                Block elevationBlock = new Block(elevationData.ElevationId, linearUnitsType.Inches);
                elevationBlock.Entities.AddRange(elevationData.Entities);
                ViewportLayout1.Blocks.Add(elevationBlock);

                // The reference stays on the sheet and is first measured unscaled.
                BlockReference blkRef = new BlockReference(0, 0, 0, elevationData.ElevationId);
                ViewportLayout1.Entities.Add(blkRef);
                ViewportLayout1.Entities.Regen();
                Size3D blockExtents = blkRef.BoxSize;
                // cw and ch are the content width and height inside the margins and title
                // paddings. The paddings are subtracted whether or not a title block is included.
                double cw = _pageWidth - margin * 2 - _settings.TitlePaddingLeft - _settings.TitlePaddingRight;
                double ch = _pageHeight - margin * 2 - _settings.TitlePaddingTop - _settings.TitlePaddingBottom;
                // extents is the box multiplied by _scale, since the /12 and *12 cancel. It is the
                // size the elevation would have at the chosen scale.
                Point extents = blockExtents / 12 * (_scale * 12);
                if (extents.X < cw && extents.Y < ch)
                {
                    blkRef.Scale(_scale);
                }
                else
                {
                    // Not to scale elevaitons
                    // Stretch to fit on page
                    double az;
                    // The fit factor is the smaller of the width and height ratios. Example:
                    // content 9 x 6 and box 18 x 6 give ratios 0.5 and 1, so az is 0.5 and the
                    // elevation becomes 9 x 3.
                    if (cw / blockExtents.X > ch / blockExtents.Y)
                        az = ch / blockExtents.Y;
                    else
                        az = cw / blockExtents.X;

                    _scaledSheets.Add(sheet.Name);

                    blkRef.Scale(az);
                    if (_settings.SelectedScale > 0)
                    {
                        // The note is centred horizontally, 0.125 below the margin line but never
                        // closer than 0.125 to the page bottom. With margin 0.5 its baseline is at
                        // 0.375.
                        var dontScaleText = new Text(_pageWidth / 2, Math.Max(margin - 0.125, 0.125), "NOT TO SCALE", 0.1) { Alignment = Text.alignmentType.BaselineCenter };
                        dontScaleText.LayerName = "WBP_ElevationDescription";
                        ViewportLayout1.Entities.Add(dontScaleText);
                    }
                }

                ViewportLayout1.Entities.Regen();

                // The box is measured again after the second Regen. dy and dx move its bottom-left
                // corner to the content area's corner, at the margin plus the left and bottom
                // paddings. Adding half the content size and subtracting half the box size then
                // centres it. Example: a 9 x 6 content area at (0.75, 0.75) and a 9 x 3 box give a
                // box from (0.75, 2.25) to (9.75, 5.25).
                blockExtents = blkRef.BoxSize;
                double dy = -blkRef.BoxMin.X + margin + _settings.TitlePaddingLeft;
                double dx = -blkRef.BoxMin.Y + margin + _settings.TitlePaddingBottom;
                double m = ch / 2;
                double n = cw / 2;
                blkRef.Translate((dy + n - blockExtents.X / 2), (dx + m - blockExtents.Y / 2), 0);
                ViewportLayout1.Entities.Regen();

                // Description is the elevation's name from Metadata.ElevationNames, or null if no
                // name matches. The page number is taken and then advanced.
                PrintPage page = new PrintPage
                {
                    Description = Metadata.ElevationNames.FirstOrDefault(el => el.Item1 == elevationData.ElevationId)?.Item2,
                    PageNumber = _pageNumber++
                };
                page.Sheet = sheet;
                page.IncludeMargins = true;
                page.ElevationsOnPage.Add(elevationData);
                _elevationsPageData.Add(page);
            }
        }

        /// <summary>
        /// Always fits the elevation to the content area and centres it, whatever the chosen scale.
        /// It writes the NOT TO SCALE note and the _scaledSheets entry only when notToScaleWarning
        /// is true, then records the sheet as a PrintPage.
        /// </summary>
        private void CreateScaledToFitPage(double pageWidth, double pageHeight, ElevationData elevationData, bool notToScaleWarning = false)
        {
            var vm = (ShopDrawingsViewModel)DataContext;
            var sheetName = CADSheetNameSanitizer.SanitizeSheetName(
                Elevation.GetMarkAndDescription(
                    vm.ElevationWrappers.First(e => e.Id == elevationData.ElevationId).Model
                )
            );

            //ID for all sheets should be unique like Elevation DrawingId
            Sheet sheet = new Sheet(linearUnitsType.Inches, pageWidth, pageHeight, sheetName, angleProjectionType.Default);
            ViewportLayout1.Sheets.Add(sheet);
            ViewportLayout1.ActiveSheet = sheet;

            // The block may already exist, for example when GenerateMultiElevationPerPage sends an
            // oversized elevation here. It is created only when no block of that name exists.
            if (!ViewportLayout1.Blocks.Contains(elevationData.ElevationId))
            {
                Block elevationBlock = new Block(elevationData.ElevationId, linearUnitsType.Inches);
                elevationBlock.Entities.AddRange(elevationData.Entities);
                ViewportLayout1.Blocks.Add(elevationBlock);
            }

            BlockReference blkRef = new BlockReference(0, 0, 0, elevationData.ElevationId);
            ViewportLayout1.Entities.Add(blkRef);
            ViewportLayout1.Entities.Regen();
            Size3D blockExtents = blkRef.BoxSize;
            double cw = pageWidth - _margin * 2 - _settings.TitlePaddingLeft - _settings.TitlePaddingRight;
            double ch = pageHeight - _margin * 2 - _settings.TitlePaddingTop - _settings.TitlePaddingBottom;

            // The smaller ratio wins, so the elevation fills the content area in one direction and
            // fits within it in the other. It can grow as well as shrink.
            if (cw / blockExtents.X > ch / blockExtents.Y)
            {
                double az = ch / blockExtents.Y;
                blkRef.Scale(az);
            }
            else
            {
                double az = cw / blockExtents.X;
                blkRef.Scale(az);
            }
            ViewportLayout1.Entities.Regen();
            blockExtents = blkRef.BoxSize;
            double xValueBlockMin = -blkRef.BoxMin.X + _margin + _settings.TitlePaddingLeft;
            double dx = -blkRef.BoxMin.Y + _margin + _settings.TitlePaddingBottom;
            double ch2 = ch / 2;
            double cw2 = cw / 2;
            blkRef.Translate((xValueBlockMin + cw2 - blockExtents.X / 2), (dx + ch2 - blockExtents.Y / 2), 0);

            if (notToScaleWarning)
            {
                _scaledSheets.Add(sheet.Name);
                var dontScaleText = new Text(_pageWidth / 2, Math.Max(_margin - 0.125, 0.125), "NOT TO SCALE", 0.1) { Alignment = Text.alignmentType.BaselineCenter };
                dontScaleText.LayerName = "WBP_ElevationDescription";
                ViewportLayout1.Entities.Add(dontScaleText);
            }

            ViewportLayout1.Entities.Regen();
            PrintPage page = new PrintPage
            {
                Description = Metadata.ElevationNames.FirstOrDefault(el => el.Item1 == elevationData.ElevationId)?.Item2,
                PageNumber = _pageNumber++
            };
            page.Sheet = sheet;
            page.IncludeMargins = true;
            page.ElevationsOnPage.Add(elevationData);
            _elevationsPageData.Add(page);
        }

        /// <summary>
        /// Stamps the title block template on the current sheets through TitleBlockHelpers, with a
        /// callback that supplies each sheet's scale text. Numbering starts at 2 when a cover page
        /// is included, because the cover is inserted as sheet 1 afterwards.
        /// </summary>
        private void AddTitleBlocks()
        {
            TitleBlockHelpers.AddTitleBlocks(ViewportLayout1, Job, ErrorLogger, MessageDialog,
                _settings.TitleBlockFilePath, _margin, IsFraction, _scaledSheets,
                getScaleText: sheetName =>
                {
                    // The scale text is TO FIT for sheets in _scaledSheets or when no scale is
                    // chosen. For sheet names containing DETAILS in any case, it is DetailScale
                    // followed by a percent sign. For all other sheets it is SelectedScale as a
                    // decimal or, with IsFraction, as a fraction from Fract.MakeFraction.
                    if (_scaledSheets.Contains(sheetName) || _settings.SelectedScale == 0)
                        return "TO FIT";

                    // Format as fraction (e.g., ¼" = 1'-0") or decimal
                    if (!sheetName.ToUpper().Contains("DETAILS"))
                        return !IsFraction ? _settings.SelectedScale.ToString()
                            : Fract.MakeFraction(_settings.SelectedScale, false, 64);
                    else
                        return _settings.DetailScale.ToString() + "%";
                },
                startingSheetNumber: _settings.IncludeCoverPage ? 2 : 1,
                includeCoverPage: _settings.IncludeCoverPage);
        }

        /// <summary>
        /// Prints every sheet through PrintHDL, without preview.
        /// </summary>
        public void PrintAll()
        {
            PrintHDL(new System.Drawing.Size(800, 600), false, false);
        }

        /// <summary>
        /// Prints only the sheets at the given indexes. The cheap checks run first, outside the
        /// lock, and then _isPrinting is set under _printLock. A second request while a job is
        /// running gets a warning and returns.
        /// </summary>
        internal void PrintSelectionSheet(List<int> indexes)
        {
            // Cheap precondition checks (no I/O)
            if (!CanStartPrint()) return;

            // Atomic check-and-set with lock
            lock (_printLock)
            {
                if (_isPrinting)
                {
                    ParentToaster?.ShowWarning("A print job is already in progress. Please wait for it to complete.");
                    return;
                }
                _isPrinting = true;
            }

            try
            {
                _printAll = false;
                _printPageSelection = true;
                // The list is copied because the PrintPage handler removes indexes as it prints
                // them. Example: indexes {2, 5} with the counter at 0 print sheet 2, then sheet 5,
                // and then the job stops.
                _indexes = indexes.ToList(); // Make a copy of the indexes

                SetupPrintDocument();
                _printDocument1.Print();
            }
            catch (Exception ex)
            {
                HandlePrintError(ex);
                // The flag is cleared here so a failed start doesn't block later print requests.
                _isPrinting = false; // Reset on error
            }
        }

        /// <summary>
        /// Starts a print-all job from sheet index 0, under the same one-job guard as
        /// PrintSelectionSheet.
        /// </summary>
        internal void PrintHDL(System.Drawing.Size printPreviewDlgClientSize, bool printPreview, bool fit)
        {
            if (!CanStartPrint()) return;

            // Atomic check-and-set with lock
            lock (_printLock)
            {
                if (_isPrinting)
                {
                    ParentToaster?.ShowWarning("A print job is already in progress. Please wait for it to complete.");
                    return;
                }
                _isPrinting = true;
            }

            try
            {
                _printAll = true;
                _printPageSelection = false;
                _indexOfSheetCurrentlyPrinting = 0;

                SetupPrintDocument();
                _printDocument1.Print();
            }
            catch (Exception ex)
            {
                HandlePrintError(ex);
                _isPrinting = false; // Reset on error
            }
        }

        /// <summary>
        /// Shows an error and returns false when the printer fails validation or an existing title
        /// block file can't be opened for reading. An empty path, or a path to a file that doesn't
        /// exist, passes.
        /// </summary>
        private bool CanStartPrint()
        {
            // Validate printer first
            if (!ValidatePrinter())
                return false;

            // Check if title block file is accessible
            if (!string.IsNullOrEmpty(_settings?.TitleBlockFilePath) && System.IO.File.Exists(_settings.TitleBlockFilePath))
            {
                try
                {
                    // Test if file is accessible by trying to open it
                    using (var fileStream = System.IO.File.OpenRead(_settings.TitleBlockFilePath))
                    {
                        // File is accessible, continue
                    }
                }
                catch (System.IO.IOException ex) when (ex.Message.Contains("being used by another process"))
                {
                    // The in-use case is recognised by the exception's message text. Any other
                    // failure goes to the general catch below, which also logs it.
                    ParentToaster?.ShowError("The Title Block file is currently in use by another program and cannot be opened for printing. Please close the file in any CAD program and try again.");
                    return false;
                }
                catch (Exception ex)
                {
                    ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("ShopDrawings.Print.TitleBlockAccess", null));
                    ParentToaster?.ShowError("Unable to access the Title Block file. Please check the file path and permissions.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that a printer name is set, that it matches an installed printer ignoring case,
        /// and that PrinterSettings reports it as valid. Each failed check shows an error and
        /// returns false.
        /// </summary>
        private bool ValidatePrinter()
        {
            try
            {
                // Check if printer name is specified
                if (string.IsNullOrEmpty(_settings?.PrinterName))
                {
                    ParentToaster?.ShowError("No printer selected. Please select a printer in the print settings.");
                    return false;
                }

                // Check if printer is available
                bool printerFound = false;
                foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    if (string.Equals(printerName, _settings.PrinterName, StringComparison.OrdinalIgnoreCase))
                    {
                        printerFound = true;
                        break;
                    }
                }

                if (!printerFound)
                {
                    ParentToaster?.ShowError($"The selected printer '{_settings.PrinterName}' is not available. Please check your printer connection or select a different printer.");
                    return false;
                }

                // Test printer connectivity by creating printer settings
                var testPrinterSettings = new System.Drawing.Printing.PrinterSettings();
                testPrinterSettings.PrinterName = _settings.PrinterName;

                // Check if printer is valid and accessible
                if (!testPrinterSettings.IsValid)
                {
                    ParentToaster?.ShowError($"The printer '{_settings.PrinterName}' is not responding or has invalid settings. Please check the printer status.");
                    return false;
                }

                // Additional check for network printers - check if port is accessible
                if (testPrinterSettings.CanDuplex) // This check often fails for inaccessible network printers
                {
                    // Printer is accessible
                }

                return true;
            }
            catch (System.ComponentModel.Win32Exception printerEx) when (printerEx.Message.Contains("handle is invalid") || printerEx.Message.Contains("The handle is invalid"))
            {
                // Win32 invalid-handle errors, recognised by their message, get a connectivity
                // message and are not logged. Any other exception is logged and reported.
                ParentToaster?.ShowError($"The printer '{_settings?.PrinterName}' is not accessible. This may be due to a disconnected network printer, driver issues, or the printer being turned off. Please check your printer connection and try again.");
                return false;
            }
            catch (Exception ex)
            {
                ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("ShopDrawings.Print.ValidatePrinter", null));
                ParentToaster?.ShowError($"Unable to validate printer '{_settings?.PrinterName}'. Please check your printer settings and connection.");
                return false;
            }
        }

        /// <summary>
        /// Turns a print failure into a toast. Win32 errors get a message chosen by their text and
        /// are logged. An IOException about a file in use is shown but not logged. Everything else
        /// is shown with its message and logged.
        /// </summary>
        private void HandlePrintError(Exception ex)
        {
            if (ex is System.ComponentModel.Win32Exception win32Ex)
            {
                // Check for specific error codes
                if (win32Ex.Message.Contains("being used by another process"))
                {
                    ParentToaster?.ShowError("Print failed: A file required for printing is currently in use by another process. Please close any CAD programs that may have the title block file open and try again.");
                }
                else if (win32Ex.Message.Contains("handle is invalid") || win32Ex.Message.Contains("The handle is invalid"))
                {
                    ParentToaster?.ShowError($"Print failed: The printer '{_settings?.PrinterName}' is not accessible. This may be due to a disconnected network printer, driver issues, or the printer being turned off. Please check your printer connection and try again.");
                }
                else
                {
                    ParentToaster?.ShowError($"Print failed: {ex.Message}. Please check your printer connection and settings.");
                }

                ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("ShopDrawings.Print", null));
                return;
            }

            if (ex is System.IO.IOException ioEx && ioEx.Message.Contains("being used by another process"))
            {
                ParentToaster?.ShowError("Print failed: The title block file is currently in use by another program. Please close the file and try again.");
                return;
            }

            ParentToaster?.ShowError($"Print failed: {ex.Message}");
            ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("ShopDrawings.Print", null));
        }

        /// <summary>
        /// Margins and paper size are in hundredths of an inch, as PrintDocument expects, so a
        /// TopMargin of 0.5 becomes 50 on every side. Colour is requested only for TrueColor.
        /// </summary>
        private void SetupPrintDocument()
        {
            int _printMargin = (int)(_settings.TopMargin * 100);
            _printDocument1.DefaultPageSettings.Margins = new Margins(_printMargin, _printMargin, _printMargin, _printMargin);
            _printDocument1.DefaultPageSettings.Color = _settings.ColorDisplay == ColorDisplay.TrueColor;
            _printDocument1.DefaultPageSettings.PaperSize = new PaperSize(_settings.PaperName, _settings.PaperWidth, _settings.PaperHeight);
            _printDocument1.PrinterSettings.PrinterName = _settings.PrinterName;
            _printDocument1.DefaultPageSettings.Landscape = _settings.IsLandscape;
        }

        /// <summary>
        /// Page must hold a Sheet or null for the cast to succeed. The sheet becomes active and the
        /// control redraws.
        /// </summary>
        public void DrawPage(bool isInverted)
        {
            ViewportLayout1.ActiveSheet = (Sheet)this.Page;
            ViewportLayout1.Invalidate();
        }

        /// <summary>
        /// Asks for a file path and returns null if the dialog is cancelled. Otherwise it writes
        /// the layout's document through WriteAutodesk and returns the path.
        /// </summary>
        public string ExportTo(string exportExtension, bool isInverted)
        {
            ShopDrawingsViewModel vm = (ShopDrawingsViewModel)DataContext;
            IFileService fileService = new StdFileService();

            string filter = $"FendeVio Drawing Files (*.{exportExtension})|*.{exportExtension}|All files (*.*)|*.*";
            // The default file name is the job name followed by the upper-case extension and
            // EXPORT.
            string saveFileName = vm?.Job.Name + " " + exportExtension.ToUpper() + " EXPORT";
            string outputFilePath = fileService.SaveFileDialog(filter, saveFileName, null);

            if (outputFilePath == null)
            {
                return null;
            }

            #region Export

            using (Design outputDesign = new Design())
            {
                outputDesign.RootBlock.Units = linearUnitsType.Inches;
                ViewportLayout1.RootBlock.Units = linearUnitsType.Inches;

                //Remove invisible entities
                List<Entity> invisibleEntities = ViewportLayout1.Entities.Where(e => !e.Visible).ToList();
                // Hidden entities are taken out for the write and put back afterwards.
                invisibleEntities.ForEach(e => ViewportLayout1.Entities.Remove(e));

                // Replace newlines with paragraph breaks so the output works in AutoCAD.
                List<MultilineText> multilineEntities = ViewportLayout1.Entities.OfType<MultilineText>().ToList();
                // Contents is set together with TextString, so both hold the converted text.
                multilineEntities.ForEach(ent =>
                {
                    ent.TextString = ent.TextString.Replace("\r\n", "\\P");
                    ent.Contents = ent.TextString;
                });

                WriteFileAsync wfi = new WriteAutodesk(new WriteAutodeskParams(outputDesign.Document, ViewportLayout1.Document, false, false, 1, true),
                    outputFilePath);

                wfi.DoWork();

                // A non-empty writer log counts as a failure and is thrown. The restore steps
                // below run only when the log was empty.
                if (!string.IsNullOrEmpty(wfi.Log))
                {
                    throw new Exception("Error exporting drawings. WriteAutodesk: " + wfi.Log);
                }

                ViewportLayout1.Entities.AddRange(invisibleEntities); // Add invisible entities back
                                                                      // Put the newlines back so the screen is correct.
                multilineEntities.ForEach(ent =>
                {
                    ent.TextString = ent.TextString.Replace("\\P", "\r\n");
                    ent.Contents = ent.TextString;
                });
            }

            #endregion
            return outputFilePath;
        }

        /// <summary>
        /// Applies the colour rules to the layout's own entities, layers and blocks.
        /// </summary>
        private void SetEntityColors()
        {
            SetEntityColors(ViewportLayout1.Entities, ViewportLayout1.Layers, ViewportLayout1.Blocks);
        }

        /// <summary>
        /// Forces drawing colours for paper. In black-and-white, every by-entity colour becomes
        /// black, including inside referenced blocks; dimension text turns black and every layer
        /// becomes black. In other modes only pure white, whether by entity or on a layer, becomes
        /// black, so that geometry stays visible on the white paper.
        /// </summary>
        private void SetEntityColors(IEnumerable<Entity> entities, IEnumerable<Layer> layers, BlockKeyedCollection blocks)
        {
            var settings = _settings;

            if (settings.ColorDisplay == ColorDisplay.BlackAndWhite)
            {
                foreach (Entity entity in entities)
                {
                    if (entity is BlockReference refrence)
                    {
                        if (refrence.ColorMethod == colorMethodType.byEntity)
                            refrence.Color = Color.Black;
                        // The indexer looks the block up by name, so every referenced block must
                        // be in the blocks collection passed in.
                        foreach (Entity e in blocks[refrence.BlockName].Entities)
                        {
                            if (e.ColorMethod == colorMethodType.byEntity)
                                e.Color = Color.Black;
                        }
                    }
                    else if (entity is Dimension d)
                    {
                        if (d.TextColor != Color.Black)
                            d.TextColor = Color.Black;
                    }

                    if (entity.ColorMethod == colorMethodType.byEntity)
                        entity.Color = Color.Black;
                }

                foreach (Layer layer in layers)
                {
                    layer.Color = Color.Black;
                }
            }
            else
            {
                foreach (Entity entity in entities)
                {
                    if (entity.ColorMethod == colorMethodType.byEntity)
                    {
                        // RGB is compared one channel at a time, so any white matches whatever its
                        // alpha and whether or not it is a named colour. Comparing Color values
                        // with == would also compare their names.
                        if (entity.Color.R == Color.White.R)
                            if (entity.Color.G == Color.White.G)
                                if (entity.Color.B == Color.White.B)
                                    entity.Color = Color.Black;
                    }
                }

                foreach (var layer in layers)
                {
                    if (layer.Color.R == Color.White.R)
                        if (layer.Color.G == Color.White.G)
                            if (layer.Color.B == Color.White.B)
                                layer.Color = Color.Black;
                }
            }
        }

        /// <summary>
        /// Draws a black rectangle around each block reference's box, from BoxMin to BoxMax in the
        /// XY plane. The ToList copy lets the loop add to the collection it iterates.
        /// </summary>
        private void DrawBoundingBoxesOnActiveSheet()
        {
            foreach (BlockReference block in ViewportLayout1.Entities.OfType<BlockReference>().ToList())
            {
                ViewportLayout1.Entities.Add(new LinearPath(Plane.XY, (Point2D)block.BoxMin, (Point2D)block.BoxMax) { ColorMethod = colorMethodType.byEntity, Color = Color.Black });
            }

        }

        /// <summary>
        /// Records a finished multi-elevation sheet with its elevations. The description is the
        /// sheet name, and the page number is taken and then advanced.
        /// </summary>
        private void AddPrintPage(Sheet sheet, List<ElevationData> elevations)
        {
            var page = new PrintPage()
            {
                Description = sheet.Name,
                PageNumber = _pageNumber++
            };
            page.Sheet = sheet;
            page.IncludeMargins = true;
            page.ElevationsOnPage.AddRange(elevations);
            _elevationsPageData.Add(page);
        }
        /// <summary>
        /// IsDisposing is set before the control is disposed, so property callbacks that check it
        /// stop using the layout.
        /// </summary>
        public void Dispose()
        {
            IsDisposing = true;
            ViewportLayout1.Dispose();
        }

        #region printing0

        /// <summary>
        /// Preview uses the margin bounds the print system supplies. A real print uses the bounds
        /// of a PrinterBounds built from the event arguments.
        /// </summary>
        internal static System.Drawing.Rectangle GetRealMarginBounds(System.Drawing.Printing.PrintPageEventArgs e, bool isPreview)
        {
            if (isPreview)
            {
                return e.MarginBounds;
            }
            else
            {
                PrinterBounds printerBounds = new PrinterBounds(e);
                return printerBounds.Bounds;
            }
        }


        /// <summary>
        /// Renders one sheet per call. It picks the sheet, swaps solid hatches for printing,
        /// applies the page setup and zooms to fit. It then renders through a hidden-lines view
        /// into the printable rectangle, undoes the hatch swap and the view change, advances the
        /// index and reports whether more pages follow.
        /// </summary>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Set active sheet
            if (_printAll)
            {
                // Print-all indexes ViewportLayout1.Sheets directly, so the cover page at index 0
                // prints first.
                ViewportLayout1.ActiveSheet = ViewportLayout1.Sheets[_indexOfSheetCurrentlyPrinting];
            }
            else if (_printPageSelection)
            {
                // An empty selection ends the job with nothing printed, because HasMorePages stays
                // false.
                if (_indexes.Count == 0)
                    return;

                // Check if this page should be printed
                if (_indexes.Contains(_indexOfSheetCurrentlyPrinting))
                {
                    ViewportLayout1.ActiveSheet = ViewportLayout1.Sheets[_indexOfSheetCurrentlyPrinting];
                    _indexes.Remove(_indexOfSheetCurrentlyPrinting); // Remove processed page
                }
                else
                {
                    // This page is not in our print selection, skip it
                    _indexOfSheetCurrentlyPrinting = _indexes.Min();
                    // When the current index isn't selected, printing jumps to the smallest
                    // selected index that remains.
                    ViewportLayout1.ActiveSheet = ViewportLayout1.Sheets[_indexOfSheetCurrentlyPrinting];
                    _indexes.Remove(_indexOfSheetCurrentlyPrinting);
                }
            }

            // Set printing parameters
            PaperSize ps = new PaperSize(_settings.PaperName, _settings.PaperWidth, _settings.PaperHeight);

            #region Hack to print solid fill for filled Hatch

            // The matching call after printing undoes this swap.
            DrawingHelpers.ChangeHatchSolidToSolidHack(ViewportLayout1);

            #endregion

            ViewportLayout1.SetPrinterSettings(_printDocument1.PrinterSettings, true);

            // If page setup fails, the handler returns with HasMorePages false, which ends the
            // job.
            if (!ViewportLayout1.PageSetup(false, false, (int)(_margin * 100), ps, _settings.IsLandscape))
                return;

            // We have to zoom fit otherwise it won't print
            Camera cam;
            // The view is saved first, so RestoreView can put the user's zoom back after the page
            // prints.
            ViewportLayout1.SaveView(out cam);
            ViewportLayout1.ZoomFit();

            HiddenLinesViewSettingsEx perpSettings =
                new HiddenLinesViewSettingsEx(ViewportLayout1, hiddenLinesViewType.Realistic)
                {
                    //Small value for a good drawing but slower.
                    FontAccuracy = .05,

                    //Filters
                    KeepEntityLineWeight = true,
                    KeepEntityColor = true,

                    FillTexts = true,
                    FillRegions = true,
                };

            // The view uses the active sheet's units and millimetre line weights. All three pens
            // then get flat caps, so line ends stop at their endpoints instead of extending past
            // them.
            _hdlView = new MyHiddenLinesViewOnPaper(perpSettings, 1)
            {
                Units = ViewportLayout1.ActiveSheet.Units,

                // configuration for printing lineweight
                LineWeightUnits = lineWeightPrintingUnitsType.Millimeters
            };

            ((HiddenLinesViewSettingsEx)_hdlView.HdlViewSettings).PenEdge.SetLineCap(
                System.Drawing.Drawing2D.LineCap.Flat,
                System.Drawing.Drawing2D.LineCap.Flat,
                System.Drawing.Drawing2D.DashCap.Flat);
            ((HiddenLinesViewSettingsEx)_hdlView.HdlViewSettings).PenSilhouette.SetLineCap(
                System.Drawing.Drawing2D.LineCap.Flat,
                System.Drawing.Drawing2D.LineCap.Flat,
                System.Drawing.Drawing2D.DashCap.Flat);
            ((HiddenLinesViewSettingsEx)_hdlView.HdlViewSettings).PenWire.SetLineCap(
                System.Drawing.Drawing2D.LineCap.Flat,
                System.Drawing.Drawing2D.LineCap.Flat,
                System.Drawing.Drawing2D.DashCap.Flat);

            // Fit to margins honoring aspect ratio for preview or printing
            RectangleF bounds = GetRealMarginBounds(e, _printDocument1.PrintController.IsPreview);
            _hdlView.PrintRect = new RectangleF(bounds.Left, bounds.Top, bounds.Width, bounds.Height);

            // DoWork computes the hidden-lines drawing, and Print draws it on the page's graphics.
            _hdlView.DoWork();
            _hdlView.Print(e);

            #region Hack to print solid fill for filled Hatch

            // After this the index advances. Print-all continues while the index is below
            // GeneratedPages.Count, and a selection job continues while indexes remain.
            DrawingHelpers.ChangeHatchSolidHackBackToSolid(ViewportLayout1);

            #endregion

            // Restore the view saved before printing.
            ViewportLayout1.RestoreView(cam);

            // Move on to the next sheet.
            _indexOfSheetCurrentlyPrinting++;

            // print additional pages if needed
            e.HasMorePages = (_printAll && _indexOfSheetCurrentlyPrinting < GeneratedPages.Count) || 
                           (_printPageSelection && _indexes.Count > 0);
        }

        #endregion printing0
    }
}
