/*
 * Turns the non-rectangular glass lites of a job's elevations into paged drawing sheets that can
 * be viewed, exported and printed. When ModelReady becomes true, OnModelReady resets the viewport
 * and calls LoadGlass. LoadGlass draws each lite through DrawIndividualGlass into a GlassData,
 * wraps it in a block and places references on sheets: one lite per page, packed in rows per
 * elevation, or scaled to fit when no scale is set. Each placed page is recorded as a PrintPage
 * and published as GeneratedPages, and title blocks follow using the set of scaled sheet names.
 * Printing runs through guarded entry points and PrintDocument events that render each sheet with
 * a hidden-lines paper view, sharing the settings snapshot taken in OnModelReady.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using FendeVio.Core.Drawing;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Services.Drawings;
using FendeVio.Modules.Main.Services.ShopDrawings;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.GlassDrawings;
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.UI.Main.UI.GlassDrawings;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
using ToastNotifications;
using ToastNotifications.Messages;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using FendeVio.Core;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.UI.Main.Modules.CADst.Views;

#pragma warning disable 1591

namespace FendeVio.Modules.Main.UI.GlassDrawings {
    /// <summary>
    /// GlassDrawingView
    /// </summary>
    public partial class GlassDrawingView : System.Windows.Controls.UserControl, System.IDisposable {
        private const string EYESHOT_SERIAL_NUMBER = "YOUR-EYESHOT-SERIAL-NUMBER";
        
        /// <summary>
        /// Snapshot of UserGlassDrawingSettings taken in OnModelReady. Layout, coloring and all
        /// print paths read it. It stays null until the model is first ready, and the print checks
        /// allow for that through null-conditional access.
        /// </summary>
        FendeVio.Models.UserGlassDrawingSettings settings;
        
        System.Drawing.Printing.PrintDocument printDocument1;
        
        /// <summary>
        /// Drawing scale derived as SelectedScale / 12. It sizes line types and block references,
        /// and a value of zero selects the scale-to-fit layout in LoadGlass.
        /// </summary>
        double _scale;
        
        /// <summary>
        /// Next page number to hand out. Each PrintPage takes the current value and post-increments
        /// it, the packed layout also puts it in sheet names, and LoadGlass resets it to 1.
        /// </summary>
        int _pageNumber;
        
        /// <summary>
        /// Pages produced by the layout methods, in creation order; GeneratedPages is built from
        /// their sheets.
        /// </summary>
        System.Collections.Generic.List<FendeVio.Modules.Main.UI.ShopDrawings.PrintPage> _glassPageData;
        
        /// <summary>
        /// Page margin in inches, taken from TopMargin alone and applied to all four sides in the
        /// layout math. It is also passed to PageSetup as margin * 100, in hundredths of an inch.
        /// </summary>
        double margin;
        
        /// <summary>
        /// Names of sheets whose glass was resized to fit instead of drawn at the selected scale;
        /// the title-block scale callback writes "TO FIT" for these.
        /// </summary>
        readonly System.Collections.Generic.HashSet<string> _scaledSheets;
        
        /// <summary>
        /// Page size in inches: the settings' paper size, which is in hundredths of an inch,
        /// divided by 100 and swapped when landscape.
        /// </summary>
        double _pageWidth;
        
        double _pageHeight;
        
        /// <summary>
        /// Zero-based index into ViewportLayout2.Sheets of the sheet being printed. PrintHDL resets
        /// it to 0, and every printDocument1_PrintPage call that gets past page setup advances it
        /// by one.
        /// </summary>
        int indexOfSheetCurrentlyPrinting;
        
        /// <summary>
        /// Hidden-lines paper view, rebuilt for every printed page.
        /// </summary>
        devDept.Eyeshot.Control.HiddenLinesViewOnPaper hdlView;
        
        /// <summary>
        /// printAll and printPageSelection choose the mode read by printDocument1_PrintPage; when
        /// both are false, only the active sheet prints.
        /// </summary>
        bool printAll;
        
        bool printPageSelection;
        
        /// <summary>
        /// Remaining sheet indexes for a selection print. It holds the caller's own list, and
        /// printDocument1_PrintPage removes each index as it prints, so the list is empty when the
        /// job ends.
        /// </summary>
        System.Collections.Generic.List<int> _indexes;
        
        public static readonly System.Windows.DependencyProperty JobProperty =
            System.Windows.DependencyProperty.Register("Job", typeof(Job), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(null));
        
        /// <summary>
        /// Sheets exposed for binding. Each LoadGlass run replaces this with a new collection
        /// instead of changing the existing one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GeneratedPagesProperty = System.Windows.DependencyProperty.Register("GeneratedPages", typeof(System.Collections.ObjectModel.ObservableCollection<devDept.Eyeshot.Sheet>), typeof(GlassDrawingView));
        
        public static readonly System.Windows.DependencyProperty MetadataProperty =
            System.Windows.DependencyProperty.Register("Metadata", typeof(FendeVio.Modules.Main.Services.ShopDrawings.DrawingMetadata), typeof(GlassDrawingView));
        
        /// <summary>
        /// Read once per rebuild into settings by OnModelReady, so a new value takes effect only on
        /// the next rebuild.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UserGlassDrawingSettingsProperty =
            System.Windows.DependencyProperty.Register("UserGlassDrawingSettings", typeof(FendeVio.Models.UserGlassDrawingSettings), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(null));
        
        /// <summary>
        /// All user-facing messages go through this notifier with null-conditional calls, so they
        /// are skipped when it is unset.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ParentToasterProperty = System.Windows.DependencyProperty.Register("ParentToaster", typeof(ToastNotifications.Notifier), typeof(GlassDrawingView));
        
        public static readonly System.Windows.DependencyProperty DrawingBlocksAreReadyProperty =
            System.Windows.DependencyProperty.Register("DrawingBlocksAreReady", typeof(bool), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(false, OnDrawingBlocksAreReadyChanged));
        
        public static readonly System.Windows.DependencyProperty DrawingSheetsAreReadyProperty = System.Windows.DependencyProperty.Register("DrawingSheetsAreReady", typeof(bool), typeof(GlassDrawingView));
        
        public static readonly System.Windows.DependencyProperty ActiveSheetProperty =
            System.Windows.DependencyProperty.Register("ActiveSheet", typeof(devDept.Eyeshot.Sheet), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(null, OnActiveSheetChanged));
        
        /// <summary>
        /// A change to true triggers OnModelReady, which rebuilds every sheet; a change to false
        /// does nothing.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ModelReadyProperty =
            System.Windows.DependencyProperty.Register("ModelReady", typeof(bool), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(false, OnModelReadyChanged));
        
        /// <summary>
        /// Holds the sheet to display; any change calls DrawPage, which casts the value to a Sheet.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PageProperty =
            System.Windows.DependencyProperty.Register("Page", typeof(object), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(null, OnPageChanged));
        
        public static readonly System.Windows.DependencyProperty IsInvertedProperty = System.Windows.DependencyProperty.Register("IsInverted", typeof(bool), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(false));
        
        public static readonly System.Windows.DependencyProperty IsFractionProperty =
            System.Windows.DependencyProperty.Register("IsFraction", typeof(bool), typeof(GlassDrawingView), new System.Windows.PropertyMetadata(false));
        
        /// <summary>
        /// _printLock makes the check and set of _isPrinting one step across the three print entry
        /// points. The flag is volatile because printDocument1_EndPrint and the error paths clear
        /// it outside the lock.
        /// </summary>
        readonly object _printLock = new object();
        
        volatile bool _isPrinting = false;
        
        /// <summary>
        /// GlassDrawingView Constructor
        /// </summary>
        public GlassDrawingView() {
            this._pageNumber = 1;
            this._glassPageData = new System.Collections.Generic.List<FendeVio.Modules.Main.UI.ShopDrawings.PrintPage>();
            this._scaledSheets = new System.Collections.Generic.HashSet<string>();
            this._indexes = new System.Collections.Generic.List<int>();
            this.InitializeComponent();
            // The print document lives as long as the control. PrintPage draws one sheet per call
            // and EndPrint clears the busy flag, so both handlers are attached once, here.
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            this.printDocument1.EndPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_EndPrint);
            // The viewport control is created before its paper color, line types and toolbar are
            // configured below.
            this.ViewportLayout2.CreateControl();
            this.ViewportLayout2.PaperColor = (System.Windows.Media.Brush)(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(((byte)(255)), ((byte)(255)), ((byte)(255)), ((byte)(255)))));
            // Line types and hatch patterns start at scale 1; OnModelReady rebuilds them with the
            // drawing scale.
            FendeVio.Modules.Main.Services.Drawings.DrawingHelpers.SetLineTypes(this.ViewportLayout2.LineTypes, this.ViewportLayout2.HatchPatterns, 1F);
            this.ViewportLayout2.Invalidate();
            // Panning moves to the right mouse button. The first toolbar's pan button, when there
            // is one, gets a tooltip that says so.
            this.ViewportLayout2.Pan.MouseButton = new devDept.Eyeshot.Control.MouseButton();
            this.ViewportLayout2.Pan.MouseButton.Button = devDept.Eyeshot.Control.mouseButtonsZPR.Right;
            devDept.Eyeshot.Control.ToolBar toolBar = this.ViewportLayout2.ToolBars.FirstOrDefault();
            devDept.Eyeshot.Control.PanToolBarButton panButton = toolBar?.Buttons.OfType<devDept.Eyeshot.Control.PanToolBarButton>().FirstOrDefault(); 
            if (panButton != null)
            {
                panButton.ToolTip = "Pan - Hold Right Mouse Button Over Drawing To Pan.";
                panButton.ToolTipText = "Pan - Hold Right Mouse Button Over Drawing To Pan.";
            }
        }
        
        /// <summary>
        /// Runs when the print job finishes or is cancelled. Clearing _isPrinting here is what lets
        /// the next print start, and the toast reports whether e.Cancel was set.
        /// </summary>
        private void printDocument1_EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            _isPrinting = false;
            if (!e.Cancel)
            {
                this.ParentToaster?.ShowSuccess("Print Complete");
            }
            else
            {
                this.ParentToaster?.ShowWarning("Print job was cancelled");
            }
        }
        
        /// <summary>
        /// Set to true by Dispose.
        /// </summary>
        public bool IsDisposing { get; set; }
        
        public IErrorLogger ErrorLogger {
            get;
            set;
        }
        
        public IMessageDialog MessageDialog {
            get;
            set;
        }
        
        public Job Job {
            get {
                return ((Job)(this.GetValue(JobProperty)));
            }
            set {
                this.SetValue(JobProperty, value);
            }
        }
        
        /// <summary>
        /// _scale divided by 12 again. It is zero exactly when _scale is zero, which LoadGlass
        /// treats as the scale-to-fit case.
        /// </summary>
        public double ScaledWithUnits {
            get {
                return (_scale / 12);
            }
        }

        private bool OriginalGlassPatternIsSet { get; set; }
        
        private FendeVio.Models.FillPatterns OriginalGlassPattern { get; set; }
        
        public FendeVio.Models.UserGlassDrawingSettings UserGlassDrawingSettings {
            get {
                return ((FendeVio.Models.UserGlassDrawingSettings)(this.GetValue(UserGlassDrawingSettingsProperty)));
            }
            set {
                this.SetValue(UserGlassDrawingSettingsProperty, value);
            }
        }
        
        public bool IsFraction {
            get {
                return ((bool)(this.GetValue(IsFractionProperty)));
            }
            set {
                this.SetValue(IsFractionProperty, value);
            }
        }

        internal System.Collections.ObjectModel.ObservableCollection<devDept.Eyeshot.Sheet> GeneratedPages {
            get {
                return ((System.Collections.ObjectModel.ObservableCollection<devDept.Eyeshot.Sheet>)(this.GetValue(GeneratedPagesProperty)));
            }
            set {
                this.SetValue(GeneratedPagesProperty, value);
            }
        }
        
        internal FendeVio.Modules.Main.Services.ShopDrawings.DrawingMetadata Metadata {
            get {
                return ((FendeVio.Modules.Main.Services.ShopDrawings.DrawingMetadata)(this.GetValue(MetadataProperty)));
            }
            set {
                this.SetValue(MetadataProperty, value);
            }
        }
        
        internal ToastNotifications.Notifier ParentToaster {
            get {
                return ((ToastNotifications.Notifier)(this.GetValue(ParentToasterProperty)));
            }
            set {
                this.SetValue(ParentToasterProperty, value);
            }
        }
        
        internal bool DrawingBlocksAreReady {
            get {
                return ((bool)(this.GetValue(DrawingBlocksAreReadyProperty)));
            }
            set {
                this.SetValue(DrawingBlocksAreReadyProperty, value);
            }
        }
        
        private static void OnDrawingBlocksAreReadyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            GlassDrawingView control = ((GlassDrawingView)(d));
        }
        
        internal bool DrawingSheetsAreReady {
            get {
                return ((bool)(this.GetValue(DrawingSheetsAreReadyProperty)));
            }
            set {
                this.SetValue(DrawingSheetsAreReadyProperty, value);
            }
        }
        
        public devDept.Eyeshot.Sheet ActiveSheet {
            get {
                return ((devDept.Eyeshot.Sheet)(this.GetValue(ActiveSheetProperty)));
            }
            set {
                this.SetValue(ActiveSheetProperty, value);
            }
        }
        
        private static void OnActiveSheetChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            GlassDrawingView control = ((GlassDrawingView)(d));
        }
        
        internal bool ModelReady {
            get {
                return ((bool)(this.GetValue(ModelReadyProperty)));
            }
            set {
                this.SetValue(ModelReadyProperty, value);
            }
        }
        
        private static void OnModelReadyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            GlassDrawingView control = ((GlassDrawingView)(d));
            // DataContext must already be a GlassDrawingsViewModel when ModelReady turns true,
            // because it is cast directly and passed to OnModelReady.
            GlassDrawingsViewModel viewModel = ((GlassDrawingsViewModel)(control.DataContext));
            
            // Check if the new value is true.
            if((bool)e.NewValue == true)
            {
                control.OnModelReady(viewModel);
            }
        }
        
        internal object Page {
            get {
                return this.GetValue(PageProperty);
            }
            set {
                this.SetValue(PageProperty, value);
            }
        }
        
        private static void OnPageChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            // Any new Page value becomes the viewport's active sheet at once, through DrawPage.
            GlassDrawingView control = ((GlassDrawingView)(d));
            control.DrawPage(control.IsInverted);
        }
        
        public bool IsInverted {
            get {
                return ((bool)(this.GetValue(IsInvertedProperty)));
            }
            set {
                this.SetValue(IsInvertedProperty, value);
            }
        }
        
        /// <summary>
        /// Rebuilds the whole drawing, and the order matters. Collections are cleared and units set
        /// first, and line types are scaled by _scale. Layers and the reflection block exist before
        /// LoadGlass creates glass blocks, sheets and pages. Layer colors and block units are fixed
        /// once all blocks exist. Title blocks come last, so they see every sheet and the complete
        /// _scaledSheets set. An exception is logged through ErrorLogger and leaves the drawing
        /// partly built.
        /// </summary>
        void OnModelReady(GlassDrawingsViewModel viewModel)
        {
            try
            {
                // set page height and width
                settings = this.UserGlassDrawingSettings;
                // Only TopMargin is read; the layout uses this one value on all four sides.
                this.margin = (settings.TopMargin);
                this._scale = (settings.SelectedScale / 12);
                // Paper sizes are in hundredths of an inch, the same values SetupPrintDocument
                // passes to PaperSize. For example, 850 x 1100 gives an 8.5 x 11 inch page, and
                // landscape swaps it to 11 x 8.5.
                if (settings.IsLandscape) {
                    this._pageWidth = (settings.PaperHeight / 100d);
                    this._pageHeight = (settings.PaperWidth / 100d);
                }
                else {
                    this._pageWidth = (settings.PaperWidth / 100d);
                    this._pageHeight = (settings.PaperHeight / 100d);
                }
            
                // Clear the viewport.
                this.ViewportLayout2.Layers.Clear();
                // Layers, sheets, blocks, line types and hatch patterns from a previous run are
                // discarded, so the same block and sheet names can be created again.
                this.ViewportLayout2.Sheets.Clear();
                this.ViewportLayout2.Blocks.Clear();
                this.ViewportLayout2.LineTypes.Clear();
                this.ViewportLayout2.HatchPatterns.Clear();
            
                // set units to Inches 
                this.ViewportLayout2.RootBlock.Units = devDept.Geometry.linearUnitsType.Inches;
                // Line types and hatch patterns are rebuilt with the drawing scale instead of the
                // 1 used in the constructor.
                DrawingHelpers.SetLineTypes(this.ViewportLayout2.LineTypes, this.ViewportLayout2.HatchPatterns, (Single)this._scale);

                // Add the design layers.
                DrawingHelpers.AddLayersForGlassDrawings(this.ViewportLayout2.Layers);
            

                // Add the default font to all title blocks.
                this.ViewportLayout2.ApplyDefaultFont(viewModel.RoamingDrawingSettings);

                // Add the reflection block.
                DrawingHelpers.AddGlassReflectionBlock(this.ViewportLayout2.Blocks);

                // Builds every glass block, sheet and PrintPage. It needs settings, margin, page
                // size and _scale, which are all set above.
                this.LoadGlass();
              
                DrawingHelpers.ColorLayersBlack(this.ViewportLayout2.Layers, settings.ColorDisplay, true);

                // Convert all blocks to inches.
                foreach(var block in this.ViewportLayout2.Blocks) {
                    // Each block, including those LoadGlass just created, is marked as inches to
                    // match the sheets.
                    block.Units = devDept.Geometry.linearUnitsType.Inches;
                }

                // Title blocks are added only when the settings ask for them, and after LoadGlass
                // so every sheet exists.
                if(settings.IncludeTitleBlock) {
                    AddTitleBlocks();
                } 
            }
            catch(Exception ex) {
                // ErrorLogger must be assigned, because it is called here without a null check.
                ErrorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Builds one GlassData for each non-rectangular lite that yields at least one entity,
        /// walking the lites of each non-null elevation; rectangular lites are skipped. For each
        /// kept lite, DrawIndividualGlass produces the entities. Their extents are recorded for
        /// later layout, and a block name is built from the elevation name, its code and the lite's
        /// location label.
        /// </summary>
        private List<GlassData> InitializeGlassData(DrawingService drawingService, DrawingMetadata elevMetadata, Job job)
        {            
            var viewModel = (GlassDrawingsViewModel)this.DataContext;
            
            var glassDatas = new List<GlassData>();                            
            foreach (var metadata in elevMetadata.ElevationsMetadata.Where(em => em != null))
            {                
                // IsFraction follows the dimension format setting; any other format leaves the
                // previous value in place.
                if (settings.SelectedDimensionMeasurmentFormat == DimensionMeasurmentFormat.Fraction)
                    IsFraction = true;                
                else if (settings.SelectedDimensionMeasurmentFormat == DimensionMeasurmentFormat.Decimal)
                    IsFraction = false;

                // These lookups are rebuilt for each elevation. ToDictionary throws on a duplicate
                // Id, so product Ids and glass type Ids must be unique.
                var jobGlassDict = job.GlassProducts.ToDictionary(gp => gp.Id, gp => gp);
                var glassTypeNamesById = job.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);
                foreach (var lite in metadata.Lites.Where(l => l.IsNonRectangular))
                {                                        
                    // Fallback width and height come from the lite's first three points (pts[1] to
                    // pts[2] and pts[0] to pts[1]), so LitePoints needs at least three entries.
                    // DrawIndividualGlass replaces both values when the lite has an origin-zero
                    // region.
                    var pts = lite.LitePoints; 
                    var glassDrawingList = new List<Entity>();
                    DrawIndividualGlass(glassDrawingList, metadata, lite, pts[1].DistanceTo(pts[2]), pts[0].DistanceTo(pts[1]), glassTypeNamesById);

                    if (glassDrawingList.Any())
                    {
                        // The entities enter the viewport here and are cleared again once this
                        // lite's data is captured. As a result, the viewport holds no glass
                        // entities when the layout methods start placing block references.
                        this.ViewportLayout2.Entities.AddRange(glassDrawingList);
                        var eWrap = viewModel.ElevationWrappers.FirstOrDefault(e => e.Id == metadata.ElevationId);
                        var elevationName = eWrap?.Name ?? metadata.ElevationId;
                        // Elevation names longer than 18 characters are cut to 18 and trimmed; for
                        // example, "North Entrance Wall A" becomes "North Entrance Wal". The name,
                        // code and location label then form a sanitized block and sheet name
                        // shaped like "Name(Code) - Label".
                        if (elevationName.Length > 18)
                        {
                            elevationName = elevationName.Substring(0, 18);
                            elevationName = elevationName.Trim();
                        }

                        glassDatas.Add(new GlassData
                        {                            
                            Entities = glassDrawingList.ToList(),                            
                            LocationLabel = lite.LocationLabel,
                            BlockName = CADSheetNameSanitizer.SanitizeSheetName(elevationName + "(" + (eWrap?.Code ?? metadata.Code) + ") - " + lite.LocationLabel),                            
                            Height = glassDrawingList.Max(en => en.BoxMax.Y) - glassDrawingList.Min(en => en.BoxMax.Y),
                            Width = glassDrawingList.Max(en => en.BoxMax.X) - glassDrawingList.Min(en => en.BoxMax.X),
                            MinXValue = glassDrawingList.Min(en => en.BoxMax.X),
                            MinYValue = glassDrawingList.Min(en => en.BoxMax.Y),
                            Added = false,
                            ElevationId = metadata.ElevationId,
                        });

                        this.ViewportLayout2.Entities.Clear();
                    }             
                }
            }
            
            return glassDatas;
        }
        
        /// <summary>
        /// Builds one black outline from a lite's region on the WBP_Glass layer, tagged with the
        /// lite as EntityData. It returns an empty list when the lite has no region.
        /// </summary>
        private List<Entity> CreateLiteEntities(MetaLite metaLite, bool isMetric, bool dimensionMeasurmentFormat, Job job, RoamingDrawingSettings roamingDrawingSettings) {
            var entities = new List<Entity>();

            var region = metaLite.LiteRegion;
            if (region != null) {
                var lite = new devDept.Eyeshot.Entities.LinearPath(region.GetOutline());
                lite.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                lite.Color = System.Drawing.Color.Black;
                lite.EntityData = metaLite;
                lite.LayerName = "WBP_Glass";
                entities.Add(lite);
            }

            return entities;
        }

        /// <summary>
        /// Resets page state, collects the glass data and lays it out. With no scale, each lite
        /// gets its own scaled-to-fit page. Otherwise, pages hold one lite each or are packed per
        /// elevation, depending on ElevationDistribution. Both paths recolor the glass entities,
        /// refresh the viewport, publish the sheets of _glassPageData as GeneratedPages and zoom to
        /// fit.
        /// </summary>
        private void LoadGlass() {
            var drawingService = new DrawingService();
            
            // Page numbering, page records and the scaled-sheet set restart on every rebuild, so
            // numbers begin at 1 and "TO FIT" names from earlier runs do not carry over.
            this._pageNumber = 1;
            this._glassPageData.Clear();
            this._scaledSheets.Clear();
            
            var glassDatas = InitializeGlassData(drawingService, this.Metadata, this.Job);

            if (this.ScaledWithUnits == 0) {
                
                foreach (var glassData in glassDatas) {
                    // The false argument means these sheets get no NOT TO SCALE note and are not
                    // added to _scaledSheets.
                    CreateScaledToFitPage(this._pageWidth, this._pageHeight, glassData, false);
                    
                    SetEntityColors(glassData.Entities, this.ViewportLayout2.Layers);
                }
                
                this.ViewportLayout2.Invalidate();
                
                this.GeneratedPages = new System.Collections.ObjectModel.ObservableCollection<Sheet>(_glassPageData.Select(d => d.Sheet));

                this.ViewportLayout2.ZoomFit();
                return;
            }

            // Any distribution other than OnePerPage groups the lites by ElevationId, so each
            // elevation's glass starts on a fresh sheet.
            if (settings.ElevationDistribution == DrawingDistribution.OnePerPage) {
                GenerateGlassPerPage(glassDatas);
            }
            else {
                //Group glass by like elevation id
                foreach (var glassGroup in glassDatas.GroupBy(gd => gd.ElevationId).ToList()) {
                    GenerateMultiGlassPerPage(glassGroup);
                }
            }
            
            foreach (var g in glassDatas) {
                this.SetEntityColors(g.Entities, this.ViewportLayout2.Layers);
            }

            this.ViewportLayout2.Invalidate();
            
            this.GeneratedPages = new System.Collections.ObjectModel.ObservableCollection<Sheet>(_glassPageData.Select(d => d.Sheet));
            
            this.ViewportLayout2.ZoomFit();
        }
        
        /// <summary>
        /// Packs one elevation's glass onto as few sheets as fit, in rows starting at the top left.
        /// Each lite becomes a block, and its reference is scaled by _scale, briefly added and
        /// regenerated so its scaled BoxSize and BoxMin are known. Rows fill left to right until
        /// the next piece no longer fits; the row is then placed and the next row starts lower.
        /// When a new row has no height left, the sheet is closed with AddPrintPage and a new one
        /// opened. Pieces bigger than the whole usable area get their own scaled-to-fit page.
        /// </summary>
        private void GenerateMultiGlassPerPage(IEnumerable<GlassData> listGlassData) {
            // Sheet names combine the elevation name matched on the group's ElevationId with the
            // running page number, e.g. "Elev A - Page 3" before sanitizing. A missing name
            // interpolates as empty, leaving " - Page 3".
            var _el = this.Metadata.ElevationNames.FirstOrDefault(el => el.Item1 == listGlassData.FirstOrDefault()?.ElevationId)?.Item2;
            var name = $"{_el} - Page {_pageNumber}";
            name = CADSheetNameSanitizer.SanitizeSheetName(name);
            var sheet = new devDept.Eyeshot.Sheet(devDept.Geometry.linearUnitsType.Inches, this._pageWidth, this._pageHeight, name, angleProjectionType.First);
            this.ViewportLayout2.Sheets.Add(sheet);
            this.ViewportLayout2.ActiveSheet = sheet;
            
            var blockReferences = new List<BlockReference>();
            foreach (var glassData in listGlassData) {
                var glassBlock = new Block(glassData.BlockName, (devDept.Geometry.linearUnitsType)this.ViewportLayout2.ActiveSheet.Units);
                glassBlock.Entities.AddRange(glassData.Entities);
                this.ViewportLayout2.Blocks.Add(glassBlock);
                
                var glassBlockRef = new BlockReference(0, 0, 0, glassData.BlockName, 0);
                // Scaling before measuring means every fit test below works in paper inches.
                glassBlockRef.Scale(this._scale);
                this.ViewportLayout2.Entities.Add(glassBlockRef);
                // Regen makes BoxSize and BoxMin reflect the scaled geometry. The reference is
                // removed again, so it reaches the sheet only when its row is placed.
                this.ViewportLayout2.Entities.Regen();
                this.ViewportLayout2.Entities.Remove(glassBlockRef);
                blockReferences.Add(glassBlockRef);
            }
            
            
            // The usable area is the page minus the margin on both sides and the title paddings.
            // For example, an 11 x 8.5 page with a 0.5 margin and no padding leaves 10 x 7.5.
            var availableWidth = this._pageWidth - margin * 2 - (settings.TitlePaddingLeft + settings.TitlePaddingRight);
            var availableHeight = this._pageHeight - margin * 2 - (settings.TitlePaddingTop + settings.TitlePaddingBottom);
            
            var rowList = new List<BlockReference>();
            var glassOnList = new List<GlassData>();
            
            double rowHeight = 0;
            
            var xAvailable = availableWidth;
            var yAvailable = availableHeight;
            
            // Placement starts at the top left of the usable area, and yLocation moves down by
            // each row's height plus spacing.
            var xLocation = margin + settings.TitlePaddingLeft;
            var startXLocation = xLocation;
            var yLocation = this._pageHeight - margin - settings.TitlePaddingTop;
            var startYLocation = yLocation;
            foreach (var blockRef in blockReferences) {
                // The test is strict, so a piece exactly as wide or tall as the usable area goes
                // to the oversized branch.
                if (blockRef.BoxSize.X < availableWidth && blockRef.BoxSize.Y < availableHeight) {
                    // A piece joins the current row only when it is smaller than both the
                    // remaining width and the remaining height. Example with 10 available and 0.5
                    // spacing: widths 4 and 4 leave 5.5 and then 1.0, so a following 3-wide piece
                    // does not fit and closes the row.
                    if (xAvailable > blockRef.BoxSize.X && yAvailable > blockRef.BoxSize.Y) {
                        rowList.Add(blockRef);
                        glassOnList.Add(listGlassData.FirstOrDefault(d => d.BlockName == blockRef.BlockName));
                        rowHeight = Math.Max(blockRef.BoxSize.Y, rowHeight);
                        xAvailable -= blockRef.BoxSize.X + settings.ElevationSpacing;
                    }
                    else {
                        // To close a row, yLocation drops by the tallest piece so rows hang from
                        // the top. Each reference is then moved so its BoxMin sits at the current
                        // x and the row's bottom, with the spacing between pieces.
                        xLocation = startXLocation;
                        yLocation -= rowHeight;
                        foreach (var c in rowList) {
                            c.InsertionPoint =
                                new Point3D(xLocation - c.BoxMin.X, yLocation - c.BoxMin.Y);
                            this.ViewportLayout2.Entities.Add(c);
                            xLocation += c.BoxSize.X + settings.ElevationSpacing;
                        }

                        // The row height plus spacing is charged to the remaining height before
                        // the pending piece is tested again against an empty row.
                        yAvailable -= rowHeight + settings.ElevationSpacing;
                        rowHeight = 0;
                        xLocation = startXLocation;
                        yLocation -= settings.ElevationSpacing;

                        xAvailable = availableWidth;
                        rowList.Clear();
                        if (xAvailable > blockRef.BoxSize.X && yAvailable > blockRef.BoxSize.Y) {
                            rowList.Add(blockRef);
                            glassOnList.Add(listGlassData.FirstOrDefault(d => d.BlockName == blockRef.BlockName));
                            rowHeight = Math.Max(blockRef.BoxSize.Y, rowHeight);
                            xAvailable -= blockRef.BoxSize.X + settings.ElevationSpacing;
                        }
                        else {
                            // The empty row has no vertical room either, so the current sheet is
                            // recorded as a page and a fresh sheet opened, and the pending piece
                            // starts its first row. xAvailable was already reset above, so
                            // subtracting the piece width leaves the correct remaining width.
                            yLocation = startYLocation;
                            
                            AddPrintPage(sheet, glassOnList, rowList);
                            
                            rowList.Clear();
                            glassOnList.Clear();
                            
                            name = $"{_el} - Page {_pageNumber}";
                            name = CADSheetNameSanitizer.SanitizeSheetName(name);
                            sheet = new devDept.Eyeshot.Sheet(devDept.Geometry.linearUnitsType.Inches, this._pageWidth, this._pageHeight, name,
                                angleProjectionType.First);
                            this.ViewportLayout2.Sheets.Add(sheet);
                            this.ViewportLayout2.ActiveSheet = sheet;

                            yAvailable = availableHeight;
                            rowList.Add(blockRef);
                            xAvailable -= blockRef.BoxSize.X + settings.ElevationSpacing;
                            glassOnList.Add(listGlassData.FirstOrDefault(d => d.BlockName == blockRef.BlockName));
                            rowHeight = blockRef.BoxSize.Y;
                        }
                    }
                }
                else {
                    // Nothing was placed on the current sheet yet, so the empty sheet is dropped
                    // before the oversized pane gets its own sheet.
                    if(this.ViewportLayout2.Entities.Count == 0 && rowList.Count == 0) {
                        this.ViewportLayout2.Sheets.Remove(this.ViewportLayout2.ActiveSheet);
                    } 
                    else {
                        // Otherwise, the pending row is placed on the current sheet and that sheet
                        // is recorded as a page before the oversized piece is handled.
                        xLocation = startXLocation;
                        yLocation -= rowHeight;
                        foreach (var c in rowList) {
                            c.InsertionPoint = new Point3D(xLocation - c.BoxMin.X, yLocation - c.BoxMin.Y);
                            this.ViewportLayout2.Entities.Add(c);
                            xLocation += c.BoxSize.X + settings.ElevationSpacing;
                        }

                        AddPrintPage(sheet, glassOnList, rowList);
                    }
                                        
                    // The oversized piece gets its own sheet, scaled to fit with a NOT TO SCALE
                    // note and listed in _scaledSheets. Its block already exists, so
                    // CreateScaledToFitPage reuses it.
                    var glassDataCurrent = listGlassData.FirstOrDefault(d => d.BlockName == blockRef.BlockName);    
                    CreateScaledToFitPage(this._pageWidth, this._pageHeight, glassDataCurrent, true);
                    
                    // All row and space trackers reset and a fresh sheet opens for the pieces that
                    // follow; if none follow, the check after the loop removes it.
                    rowList.Clear();
                    glassOnList.Clear();
                    yAvailable = availableHeight;
                    xAvailable = availableWidth;
                    rowHeight = 0;
                    
                    yLocation = startYLocation;
                    name = $"{_el} - Page {_pageNumber}";
                    name = CADSheetNameSanitizer.SanitizeSheetName(name);
                    sheet = new devDept.Eyeshot.Sheet(devDept.Geometry.linearUnitsType.Inches, this._pageWidth, this._pageHeight, name, angleProjectionType.First);
                    this.ViewportLayout2.Sheets.Add(sheet);
                    this.ViewportLayout2.ActiveSheet = sheet;
                }
            }

            
            // After the last piece, an active sheet with no placed entities and no pending row is
            // removed instead of becoming an empty page.
            if (this.ViewportLayout2.Entities.Count == 0 && rowList.Count == 0) {
                this.ViewportLayout2.Sheets.Remove(this.ViewportLayout2.ActiveSheet);
                return;
            }
            
            // The last pending row is placed and its sheet recorded as a page.
            xLocation = startXLocation;
            yLocation -= rowHeight;
            foreach (var c in rowList) {
                c.InsertionPoint = new Point3D(xLocation - c.BoxMin.X, yLocation - c.BoxMin.Y);
                this.ViewportLayout2.Entities.Add(c);
                xLocation += c.BoxSize.X + settings.ElevationSpacing;
            }

            AddPrintPage(sheet, glassOnList, rowList);
        }
        
        /// <summary>
        /// Gives each lite its own sheet, named after its block. The glass is drawn at the selected
        /// scale when it fits the usable area. Otherwise it is drawn at the largest uniform scale
        /// that fits, the sheet joins _scaledSheets, and a NOT TO SCALE note is added when
        /// SelectedScale is positive. In both cases the glass is centered in the usable area and
        /// recorded as a PrintPage described by the elevation name.
        /// </summary>
        private void GenerateGlassPerPage(List<GlassData> listGlassData) {
            var viewModel = (GlassDrawingsViewModel)this.DataContext;
            
            var localMargin = this.margin;
            foreach (var glassData in listGlassData) {
                viewModel.ElevationWrappers.FirstOrDefault(e => e.Id == glassData.ElevationId);

                var sheet = new devDept.Eyeshot.Sheet(devDept.Geometry.linearUnitsType.Inches, this._pageWidth, this._pageHeight, glassData.BlockName, angleProjectionType.First);
                this.ViewportLayout2.Sheets.Add(sheet);
                this.ViewportLayout2.ActiveSheet = sheet;

                // create block and put entities in - this block is a valid viewport
                var glassBlock = new Block(glassData.BlockName, (devDept.Geometry.linearUnitsType)this.ViewportLayout2.ActiveSheet.Units);
                glassBlock.Entities.AddRange(glassData.Entities);
                this.ViewportLayout2.Blocks.Add(glassBlock);

                // create the block reference
                var glassBlockRef = new BlockReference(0, 0, 0, glassData.BlockName, 0); 
                this.ViewportLayout2.Entities.Add(glassBlockRef);

                this.ViewportLayout2.Entities.Regen();
                var bs = glassBlockRef.BoxSize;

                var availableWidth = this._pageWidth - localMargin * 2 - (settings.TitlePaddingLeft + settings.TitlePaddingRight);
                var availableHeight = this._pageHeight - localMargin * 2 - (settings.TitlePaddingTop + settings.TitlePaddingBottom);

                // bs / 12 * (_scale * 12) equals bs * _scale, the size at the selected scale. It
                // is checked against the usable area before the reference is scaled.
                var bigSheetScale = (bs / 12) * (this._scale * 12);
                double scale;
                if (bigSheetScale.X < availableWidth && bigSheetScale.Y < availableHeight) {
                    scale = this._scale;
                }
                else {
                    // The smaller ratio wins, so both dimensions fit. Example: a usable 10 x 7.5
                    // and an unscaled size of 40 x 20 give ratios 0.25 and 0.375, so the scale is
                    // 0.25 and the glass prints at 10 x 5.
                    if (availableWidth / bs.X > availableHeight / bs.Y) {
                        scale = (availableHeight / bs.Y);
                    }
                    else {
                        scale = (availableWidth / bs.X);
                    }

                    this._scaledSheets.Add(sheet.Name);
                            
                    if (settings.SelectedScale > 0) {
                        // The note is centered across the page with its baseline at margin -
                        // 0.125, but never below 0.125; a 0.5 margin puts it at 0.375.
                        var notToScaleTex = new devDept.Eyeshot.Entities.Text((this._pageWidth / 2),
                            Math.Max((margin - .125), .125),
                            "NOT TO SCALE", .1) { Alignment = devDept.Eyeshot.Entities.Text.alignmentType.BaselineCenter };
                        notToScaleTex.LayerName = "WBP_Glass";
                        this.ViewportLayout2.Entities.Add(notToScaleTex);
                    }
                }

                glassBlockRef.Scale(scale);
                this.ViewportLayout2.Entities.Regen();

                bs = glassBlockRef.BoxSize;
                // Translating by -BoxMin moves the lower-left corner to the usable area's corner,
                // and adding half the area minus half the box centers the piece. Example: a usable
                // width of 10 and a box 6 wide put its left edge 10/2 - 6/2 = 2 inches in from the
                // area's edge.
                var startX = -glassBlockRef.BoxMin.X + localMargin + settings.TitlePaddingLeft;
                var startY = -glassBlockRef.BoxMin.Y + localMargin + settings.TitlePaddingBottom;
                var centerY = availableHeight / 2;
                var centerX = availableWidth / 2;
                glassBlockRef.Translate(startX + centerX - (bs.X / 2),
                    startY + centerY - (bs.Y / 2), 0);

                this.ViewportLayout2.Entities.Regen();

                var pagey = new PrintPage {
                    Description = this.Metadata.ElevationNames.FirstOrDefault(el => el.Item1 == glassData.ElevationId)?.Item2,
                    PageNumber = _pageNumber++
                };
                pagey.Sheet = sheet;
                pagey.IncludeMargins = true;
                pagey.GlassOnPage.Add(glassData);
                this._glassPageData.Add(pagey);
            }
        }
        
        /// <summary>
        /// Puts one lite on its own sheet, scaled to fill the usable area whether that enlarges or
        /// shrinks it, and centers it the same way as GenerateGlassPerPage. The block is created
        /// only when none of that name exists, because the packing path has already registered one.
        /// With notToScaleWarning set, the sheet joins _scaledSheets and gets the NOT TO SCALE
        /// note. The result is recorded as a PrintPage.
        /// </summary>
        private void CreateScaledToFitPage(double pageWidth, double pageHeight, GlassData glassData, bool notToScaleWarning = false) {
            // Every page in eyeshot must have an eyeshot sheet
                    
            var viewModel = (GlassDrawingsViewModel)this.DataContext;

            var sheet = new devDept.Eyeshot.Sheet(devDept.Geometry.linearUnitsType.Inches, pageWidth, pageHeight, glassData.BlockName, angleProjectionType.First);
            this.ViewportLayout2.Sheets.Add(sheet);
            this.ViewportLayout2.ActiveSheet = sheet;

            if (!this.ViewportLayout2.Blocks.Contains(glassData.BlockName)) {
                // create block and put entities in - this block is a valid viewport
                var glassBlock = new Block(glassData.BlockName, (devDept.Geometry.linearUnitsType)this.ViewportLayout2.ActiveSheet.Units);
                glassBlock.Entities.AddRange(glassData.Entities);
                this.ViewportLayout2.Blocks.Add(glassBlock);
            }

            // create the block reference
            var glassBlockRef = new BlockReference(0, 0, 0, glassData.BlockName, 0); 
            this.ViewportLayout2.Entities.Add(glassBlockRef);

            this.ViewportLayout2.Entities.Regen();
            var bs = glassBlockRef.BoxSize;

            var availableWidth =
                pageWidth - margin * 2 - (settings.TitlePaddingLeft + settings.TitlePaddingRight);
            var availableHeight =
                pageHeight - margin * 2 - (settings.TitlePaddingTop + settings.TitlePaddingBottom);

            // Same smaller-ratio choice as GenerateGlassPerPage, but applied in every case, so a
            // small lite is enlarged to fill the page.
            if (availableWidth / bs.X > availableHeight / bs.Y) {
                var ratio = (availableHeight / bs.Y);
                glassBlockRef.Scale(ratio);
            }
            else {
                var ratio = (availableWidth / bs.X);
                glassBlockRef.Scale(ratio);
            }

            this.ViewportLayout2.Entities.Regen();
            bs = glassBlockRef.BoxSize;
            var startX = -glassBlockRef.BoxMin.X + margin + settings.TitlePaddingLeft;
            var startY = -glassBlockRef.BoxMin.Y + margin + settings.TitlePaddingBottom;
            var centerY = availableHeight / 2;
            var centerX = availableWidth / 2;
            glassBlockRef.Translate(startX + centerX - (bs.X / 2),
                startY + centerY - (bs.Y / 2), 0);
            
            if (notToScaleWarning) {
                this._scaledSheets.Add(sheet.Name);

                var notToScaleTex = new devDept.Eyeshot.Entities.Text(((this._pageWidth) / 2),
                    Math.Max((double)(margin - .125), (double).125),
                    "NOT TO SCALE", 0.1) { Alignment = devDept.Eyeshot.Entities.Text.alignmentType.BaselineCenter };
                notToScaleTex.LayerName = "WBP_Glass";
                this.ViewportLayout2.Entities.Add(notToScaleTex);
            }
            this.ViewportLayout2.Entities.Regen();

            var page = new PrintPage {
                Description = this.Metadata.ElevationNames.FirstOrDefault(el => el.Item1 == glassData.ElevationId)?.Item2,
                PageNumber = _pageNumber++
            };
            page.Sheet = sheet;
            page.IncludeMargins = true;
            page.GlassOnPage.Add(glassData);
            this._glassPageData.Add(page);
        }
        
        /// <summary>
        /// Hands title block placement to TitleBlockHelpers, along with a callback that gives each
        /// sheet's scale text. Scaled sheets get "TO FIT", and sheets whose name contains DETAILS
        /// in any case get DetailScale with a percent sign. All others get SelectedScale as plain
        /// text, or as a fraction from Fract.MakeFraction in fraction mode.
        /// </summary>
        private void AddTitleBlocks()
        {
            TitleBlockHelpers.AddTitleBlocks(
                this.ViewportLayout2,
                this.Job,
                this.ErrorLogger,
                this.MessageDialog,
                this.settings.TitleBlockFilePath,
                this.margin,
                IsFraction, 
                _scaledSheets,
                (sheetName) => {
                    if(_scaledSheets.Contains(sheetName)) {
                        return "TO FIT"; //Should be scaled to fit... 
                    }
                    if (sheetName.ToUpper().Contains("DETAILS")) {
                        return settings.DetailScale + "%";
                    }
                    if (!IsFraction) {
                        return settings.SelectedScale.ToString();
                    }
                    return Fract.MakeFraction(settings.SelectedScale);
                },
                1 /* Glass Drawing Check... */);
        }
        
        /// <summary>
        /// Prints every sheet through PrintHDL, without preview.
        /// </summary>
        public void PrintAll()
        {
            PrintHDL(new System.Drawing.Size(800, 600), false, false);
        }

        /// <summary>
        /// Thread-safe print entry point - prints only the currently active sheet
        /// </summary>
        internal void PrintActiveSheet()
        {
            // Validation runs first. The lock then makes checking and setting _isPrinting one
            // step, so a second request cannot start a second job. The flag is cleared by
            // printDocument1_EndPrint or, when Print throws, in the catch below.
            if (!CanStartPrint())
                return;

            lock (_printLock)
            {
                if (_isPrinting)
                {
                    this.ParentToaster?.ShowWarning("A print job is already in progress. Please wait for it to complete.");
                    return;
                }
                _isPrinting = true;
            }

            try
            {
                // With both mode flags false, printDocument1_PrintPage prints whatever sheet is
                // active and reports no further pages.
                printAll = false;
                printPageSelection = false;
                SetupPrintDocument();
                printDocument1.Print();
            }
            catch (Exception ex)
            {
                HandlePrintError(ex);
                _isPrinting = false;
            }
        }

        /// <summary>
        /// Thread-safe print entry point - prints selected sheets
        /// </summary>
        internal void PrintSelectionSheet(List<int> indexes)
        {
            if (!CanStartPrint())
                return;

            lock (_printLock)
            {
                if (_isPrinting)
                {
                    this.ParentToaster?.ShowWarning("A print job is already in progress. Please wait for it to complete.");
                    return;
                }
                _isPrinting = true;
            }

            try
            {
                printAll = false;
                // indexOfSheetCurrentlyPrinting is not reset here. printDocument1_PrintPage jumps
                // to the smallest remaining index whenever the current one is not in the list.
                printPageSelection = true;
                // The caller's list is stored as is, and printDocument1_PrintPage removes indexes
                // from it as they print.
                _indexes = indexes;
                SetupPrintDocument();
                printDocument1.Print();
            }
            catch (Exception ex)
            {
                HandlePrintError(ex);
                _isPrinting = false;
            }
        }

        /// <summary>
        /// Thread-safe print entry point - prints all sheets
        /// </summary>
        internal void PrintHDL(System.Drawing.Size printPreviewDlgClientSize, bool printPreview, bool fit)
        {
            if (!CanStartPrint())
                return;

            lock (_printLock)
            {
                if (_isPrinting)
                {
                    this.ParentToaster?.ShowWarning("A print job is already in progress. Please wait for it to complete.");
                    return;
                }
                _isPrinting = true;
            }

            try
            {
                printAll = true;
                printPageSelection = false;
                // All-sheets printing starts at sheet 0 and continues while the index is below
                // GeneratedPages.Count.
                indexOfSheetCurrentlyPrinting = 0;
                SetupPrintDocument();
                printDocument1.Print();
            }
            catch (Exception ex)
            {
                HandlePrintError(ex);
                _isPrinting = false;
            }
        }

        /// <summary>
        /// Comprehensive checks to prevent crashes when starting a print operation
        /// </summary>
        private bool CanStartPrint()
        {
            // Check target printer is selected and valid
            if (!ValidatePrinter())
                return false;

            // Check if title block file exists and is accessible
            if (!string.IsNullOrEmpty(settings?.TitleBlockFilePath))
            {
                // A missing or empty title block path passes this check. An existing file is
                // opened for reading and closed at once. An IOException whose message mentions
                // another process is reported as a locked file; any other failure is logged. Both
                // failures block printing.
                if (System.IO.File.Exists(settings.TitleBlockFilePath))
                {
                    try
                    {
                        // Test file access to see if it's locked
                        using (System.IO.File.OpenRead(settings.TitleBlockFilePath))
                        {
                            // File is accessible
                        }
                    }
                    catch (System.IO.IOException ex) when (ex.Message.Contains("being used by another process"))
                    {
                        this.ParentToaster?.ShowError("The Title Block file is currently in use by another program and cannot be opened for printing. Please close the file in any CAD program and try again.");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("GlassDrawings.Print.TitleBlockAccess"));
                        this.ParentToaster?.ShowError("Unable to access the Title Block file. Please check the file path and permissions.");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Validate that the target printer is properly configured and available
        /// </summary>
        private bool ValidatePrinter()
        {
            try
            {
                // A null settings snapshot also ends up here, because IsNullOrEmpty covers it, so
                // printing before the model is ready is refused.
                if (string.IsNullOrEmpty(settings?.PrinterName))
                {
                    this.ParentToaster?.ShowError("No printer selected. Please select a printer in the print settings.");
                    return false;
                }
                
                // Check if printer exists in system
                bool printerExists = false;
                // The name must match an installed printer, ignoring case, and a PrinterSettings
                // set to that name must then report IsValid.
                foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    if (string.Equals(printerName, settings.PrinterName, StringComparison.OrdinalIgnoreCase))
                    {
                        printerExists = true;
                        break;
                    }
                }
                
                if (!printerExists)
                {
                    this.ParentToaster?.ShowError($"The selected printer '{settings.PrinterName}' is not available. Please check your printer connection or select a different printer.");
                    return false;
                }

                // Additional validation - try to create PrinterSettings to check if printer is valid
                var testSettings = new System.Drawing.Printing.PrinterSettings();
                testSettings.PrinterName = settings.PrinterName;
                
                if (!testSettings.IsValid)
                {
                    this.ParentToaster?.ShowError($"The printer '{settings.PrinterName}' is not responding or has invalid settings. Please check the printer status.");
                    return false;
                }

                // Check if printer supports the document format we're using
                if (!testSettings.CanDuplex)
                {
                    // This is just a check - we don't set duplex so it's fine if printer doesn't support it
                }

                return true;
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.Message.Contains("handle is invalid") || ex.Message.Contains("The handle is invalid"))
            {
                // Win32 errors about an invalid handle get a connection hint without logging. Any
                // other exception is logged and reported in general terms.
                this.ParentToaster?.ShowError($"The printer '{settings?.PrinterName}' is not accessible. This may be due to a disconnected network printer, driver issues, or the printer being turned off. Please check your printer connection and try again.");
                return false;
            }
            catch (Exception ex)
            {
                ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("GlassDrawings.Print.ValidatePrinter"));
                this.ParentToaster?.ShowError($"Unable to validate printer '{settings?.PrinterName}'. Please check your printer settings and connection.");
                return false;
            }
        }

        /// <summary>
        /// Handle specific printing errors with user-friendly messages
        /// </summary>
        private void HandlePrintError(Exception ex)
        {
            // Win32 errors are always logged and mapped to a message by their text. An IOException
            // mentioning another process gets the title block message and is not logged. Anything
            // else is logged, and its message is shown.
            if (ex is System.ComponentModel.Win32Exception win32Ex)
            {
                if (win32Ex.Message.Contains("being used by another process"))
                {
                    this.ParentToaster?.ShowError("Print failed: A file required for printing is currently in use by another process. Please close any CAD programs that may have the title block file open and try again.");
                }
                else if (win32Ex.Message.Contains("handle is invalid") || win32Ex.Message.Contains("The handle is invalid"))
                {
                    this.ParentToaster?.ShowError($"Print failed: The printer '{settings?.PrinterName}' is not accessible. This may be due to a disconnected network printer, driver issues, or the printer being turned off. Please check your printer connection and try again.");
                }
                else
                {
                    this.ParentToaster?.ShowError($"Print failed: {ex.Message}. Please check your printer connection and settings.");
                }
                
                ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("GlassDrawings.Print"));
            }
            else if (ex is System.IO.IOException ioEx && ioEx.Message.Contains("being used by another process"))
            {
                this.ParentToaster?.ShowError("Print failed: The title block file is currently in use by another program. Please close the file and try again.");
            }
            else
            {
                ErrorLogger?.Catch2(ex, false, LogTailContext.BuildLogTailData("GlassDrawings.Print"));
                this.ParentToaster?.ShowError($"Print failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Setup print document with enhanced error handling
        /// </summary>
        private void SetupPrintDocument()
        {
            // Document margins are zeroed. The drawing's own margin comes from the sheet layout
            // and is passed to PageSetup as margin * 100.
            const int PaperZero = 0;
            this.printDocument1.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(PaperZero, PaperZero, PaperZero, PaperZero);
            // Color printing is on only for TrueColor. The paper size uses the same
            // hundredths-of-an-inch values as the layout, and Landscape matches the page swap done
            // in OnModelReady.
            this.printDocument1.DefaultPageSettings.Color = (settings.ColorDisplay == ColorDisplay.TrueColor);
            this.printDocument1.DefaultPageSettings.PaperSize = new System.Drawing.Printing.PaperSize(settings.PaperName, settings.PaperWidth, settings.PaperHeight);
            this.printDocument1.PrinterSettings.PrinterName = settings.PrinterName;
            this.printDocument1.DefaultPageSettings.Landscape = settings.IsLandscape;
        }
        
        public void DrawPage(bool isInverted) {
            // Page must hold a Sheet or null, because it is cast directly.
            this.ViewportLayout2.ActiveSheet = (devDept.Eyeshot.Sheet)this.Page;
            this.ViewportLayout2.Invalidate();
        }

        /// <summary>
        /// Asks for a target path with the given extension, defaulting the file name to the
        /// selected page's name, and returns null when the dialog is cancelled. Otherwise it writes
        /// the viewport's document through WriteAutodesk, using a temporary Design workspace that
        /// is disposed afterwards. It throws when the writer leaves anything in its log and returns
        /// the chosen path on success.
        /// </summary>
        public string ExportTo(string exportExtension, bool isInverted)
        {
            var viewModel = (GlassDrawingsViewModel)this.DataContext;

            // Create the file service and file dialog.
            IFileService fileService = new FileService();
            string filter = $"FendeVio Drawing Files (*.{exportExtension})|*.{exportExtension}|All files (*.*)|*.*";
            string initialDirectory = null;
            string defaultFileName = viewModel?.SelectedPage.Name;
            string filePath = fileService.SaveFileDialog(filter, defaultFileName, initialDirectory);

            // Return if no file path was chosen.
            if(filePath == null)
                return null;
            {
                using(var workspace = new Design()) {
                    workspace.RootBlock.Units = devDept.Geometry.linearUnitsType.Inches;
                    this.ViewportLayout2.RootBlock.Units = devDept.Geometry.linearUnitsType.Inches;

                    WriteFileAsync worker = new WriteAutodesk(new WriteAutodeskParams(workspace.Document, this.ViewportLayout2.Document,
                        false, false, 1, false), filePath);
                    worker.DoWork();
                    if(!string.IsNullOrEmpty(worker.Log)) throw new Exception("Error exporting drawings. WriteAutodesk: " + worker.Log);
                }
            }
            return filePath;
        }
        
        void SetEntityColors() {
            SetEntityColors(this.ViewportLayout2.Entities, this.ViewportLayout2.Layers);
        }

        /// <summary>
        /// In black-and-white mode, each given entity and layer turns black. Otherwise, only colors
        /// whose red, green and blue are all zero are reassigned Color.Black, regardless of alpha,
        /// and for entities only when they take their color by layer; other colors stay as they
        /// are.
        /// </summary>
        void SetEntityColors(IEnumerable<Entity> entities, IEnumerable<Layer> layers)
        {
            if (settings.ColorDisplay == ColorDisplay.BlackAndWhite) {
                foreach (var entity in entities) {
                    entity.Color = System.Drawing.Color.Black;
                }

                foreach (var layer in layers) {
                    layer.Color = System.Drawing.Color.Black;
                }
            }
            else {
                foreach (var entity in entities) {
                    var x = entity.ColorMethod;
                    if (entity.ColorMethod == colorMethodType.byLayer) {
                        if (entity.Color.R == System.Drawing.Color.Black.R) {
                            if (entity.Color.G == System.Drawing.Color.Black.G) {
                                if (entity.Color.B == System.Drawing.Color.Black.B) {
                                    entity.Color = System.Drawing.Color.Black;
                                }
                            }
                        }
                    }
                }

                foreach (var layer in layers) {
                    if (layer.Color.R == System.Drawing.Color.Black.R) {
                        if (layer.Color.G == System.Drawing.Color.Black.G) {
                            if (layer.Color.B == System.Drawing.Color.Black.B) {
                                layer.Color = System.Drawing.Color.Black;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Outlines each block reference on the active sheet with a rectangle from its BoxMin to
        /// its BoxMax, colored by layer.
        /// </summary>
        void DrawBoundingBoxesOnActiveSheet() {
            var layers = this.ViewportLayout2.Entities.OfType<BlockReference>().ToList();
            foreach (var l in layers) {
                this.ViewportLayout2.Entities.Add(new devDept.Eyeshot.Entities.LinearPath(Plane.XY, l.BoxMin, l.BoxMax) {
                    ColorMethod = colorMethodType.byLayer,
                    Color = System.Drawing.Color.Black
                });
            }
        }
        
        /// <summary>
        /// Records a finished sheet as a page described by the sheet name, with the next page
        /// number and all glass placed on that sheet.
        /// </summary>
        void AddPrintPage(Sheet sheet, List<GlassData> glass, List<BlockReference> rowList) {
            var pagey = new PrintPage { Description = sheet.Name, PageNumber = _pageNumber++};
            pagey.Sheet = sheet;
            pagey.IncludeMargins = true;
            pagey.GlassOnPage.AddRange(glass);
            this._glassPageData.Add(pagey);
        }
        
        public void Dispose() {
            IsDisposing = true;
            this.ViewportLayout2.Dispose();
        }
        
        /// <summary>
        /// Returns the margin bounds when previewing, otherwise the printer's real bounds
        /// </summary>
        internal static System.Drawing.Rectangle GetRealMarginBounds(System.Drawing.Printing.PrintPageEventArgs e, bool isPreview)
        {
            return isPreview ? e.MarginBounds : new PrinterBounds(e).Bounds;
        }

        /// <summary>
        /// PrintDocument calls this once per page until HasMorePages is false. It picks the sheet
        /// for the current mode, sets up the viewport's page and renders the active sheet into the
        /// print rectangle through a hidden-lines paper view. It then restores the hatch patterns
        /// and the saved camera, so the on-screen view is unchanged. Finally it advances the index
        /// and decides whether more pages follow.
        /// </summary>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
            if (printAll) {
                this.ViewportLayout2.ActiveSheet = this.ViewportLayout2.Sheets[indexOfSheetCurrentlyPrinting];
            }
            else if (printPageSelection) {
                // An empty selection prints nothing and leaves HasMorePages false, which ends the
                // job.
                if (_indexes.Count == 0) {
                    return;
                }

                // When the current index is not selected, the smallest remaining index prints
                // instead. Example: with a selection of [2, 5] and the index at 0, sheet 2 prints
                // and the index moves to 3. Sheet 5 prints next, the list empties and the job
                // stops.
                if (_indexes.Contains(indexOfSheetCurrentlyPrinting)) {
                    this.ViewportLayout2.ActiveSheet = this.ViewportLayout2.Sheets[indexOfSheetCurrentlyPrinting];
                    _indexes.Remove(indexOfSheetCurrentlyPrinting);
                }
                else {
                    var min = _indexes.Min();
                    indexOfSheetCurrentlyPrinting = min;
                    this.ViewportLayout2.ActiveSheet = this.ViewportLayout2.Sheets[indexOfSheetCurrentlyPrinting];
                    _indexes.Remove(indexOfSheetCurrentlyPrinting);
                }
            }
            
            var ps = new System.Drawing.Printing.PaperSize(settings.PaperName, settings.PaperWidth, settings.PaperHeight);
            // Solid hatches are switched for printing here and switched back once the page is
            // drawn.
            DrawingHelpers.ChangeHatchSolidToSolidHack(this.ViewportLayout2);
            this.ViewportLayout2.SetPrinterSettings(printDocument1.PrinterSettings, true);
            // PageSetup takes the margin in hundredths of an inch, so 0.5 becomes 50. If it
            // returns false, the handler returns with HasMorePages still false and the job ends.
            if (!this.ViewportLayout2.PageSetup(false, false, (int)(margin * 100), 
                ps, settings.IsLandscape))
                return;

            // The current camera is saved and ZoomFit applied so the whole sheet is captured;
            // RestoreView below brings the user's view back.
            this.ViewportLayout2.SaveView(out Camera camera);
            this.ViewportLayout2.ZoomFit();

            // Keeping entity colors and line weights and filling text and regions makes the paper
            // output follow the sheet's own colors, weights and solid fills.
            hdlView = new MyHiddenLinesViewOnPaper(new devDept.Eyeshot.Control.HiddenLinesViewSettingsEx(ViewportLayout2, default(devDept.Eyeshot.hiddenLinesViewType))
            {                
                FontAccuracy = 0.05,
                KeepEntityLineWeight = true,                
                KeepEntityColor = true,                
                FillTexts = true,
                FillRegions = true,           
            }, 1.0d);                        
                
            hdlView.Units = ViewportLayout2.ActiveSheet.Units;
            // Line weights are read in inches, and all three pens use flat caps, so lines stop at
            // their endpoints instead of extending past them.
            hdlView.LineWeightUnits = devDept.Geometry.lineWeightPrintingUnitsType.Inches;

            const System.Drawing.Drawing2D.LineCap startCap = System.Drawing.Drawing2D.LineCap.Flat, endCap = System.Drawing.Drawing2D.LineCap.Flat;
            const System.Drawing.Drawing2D.DashCap dashCap = System.Drawing.Drawing2D.DashCap.Flat;

            var hdlSettings = (devDept.Eyeshot.Control.HiddenLinesViewSettingsEx)hdlView.HdlViewSettings;
            hdlSettings.PenEdge.SetLineCap(startCap, endCap, dashCap);
            hdlSettings.PenSilhouette.SetLineCap(startCap, endCap, dashCap);
            hdlSettings.PenWire.SetLineCap(startCap, endCap, dashCap);

            System.Drawing.RectangleF printArea;

            // A preview uses the event's margin bounds, while real printing uses the bounds from
            // PrinterBounds. When neither the printable area nor the margin bounds has positive
            // size, the exception below ends the job and reaches HandlePrintError through Print.
            var marginBounds = GetRealMarginBounds(e, printDocument1.PrintController.IsPreview);
                
            if(printDocument1.DefaultPageSettings.PrintableArea.Width > 0 &&
               printDocument1.DefaultPageSettings.PrintableArea.Height > 0)
            {                                                                  
                // Try to use margins bounds.                        
                printArea = marginBounds;                                     

                if(RegionInfo.CurrentRegion.IsMetric) {                    
                    printArea = new RectangleF(marginBounds.Left, marginBounds.Top, marginBounds.Width, marginBounds.Height);                    
                } 

            }
            else if (e.MarginBounds.Width > 0 && e.MarginBounds.Height > 0)
            {
                printArea = marginBounds;
                if (RegionInfo.CurrentRegion.IsMetric)
                {
                    printArea = new RectangleF(marginBounds.Left, marginBounds.Top, marginBounds.Width, marginBounds.Height);
                }
            }
            else
            {
                throw new Exception("Invalid print area.");
            }                
                
            hdlView.PrintRect = new RectangleF(printArea.Left, printArea.Top, printArea.Width, printArea.Height);

            hdlView.DoWork();
                
            hdlView.Print(e);
                
            DrawingHelpers.ChangeHatchSolidHackBackToSolid(this.ViewportLayout2);
            this.ViewportLayout2.RestoreView(camera);
            
            // The index advances on every page that got this far. All-sheets printing continues
            // while the index is below GeneratedPages.Count, selection printing continues while
            // indexes remain, and active-sheet printing stops after one page.
            indexOfSheetCurrentlyPrinting++;
            e.HasMorePages = (printAll && indexOfSheetCurrentlyPrinting < this.GeneratedPages.Count) || 
                             (printPageSelection && _indexes.Count > 0);
        }
        
        /// <summary>
        /// Draws one lite with its origin at zero. It adds the outline from LiteRegionOriginZero
        /// and, as the settings ask, coordinate, length and angle notes for each side, a location
        /// label, a description block and a product label. Nothing is drawn when the lite has no
        /// such region or the region has no points in its second point list. When drawing goes
        /// ahead, the width and height arguments are replaced by the region's own measurements.
        /// </summary>
        void DrawIndividualGlass(IList<Entity> entities, ElevationMetadata metadata, MetaLite lite, double width, double height, Dictionary<string, string> glassTypeNamesById) {
            devDept.Eyeshot.Entities.LinearPath glassPath = null;

            if (lite.LiteRegionOriginZero != null) {
                var reg = lite.LiteRegionOriginZero;
                var regTopBottom = reg.GetTopBottomPoints();
                glassPath = new devDept.Eyeshot.Entities.LinearPath(reg.GetOutline());

                if (regTopBottom.Item2.Count == 0) {
                    return;
                }
                // Width is the distance between the first and last points of the region's second
                // point list; height is the region's box height.
                width = (regTopBottom.Item2.First()).DistanceTo(
                    (regTopBottom.Item2.Last()));
                height = (reg.BoxSize).Y;

                if (glassPath == null) return;
                glassPath.EntityData = lite;

                var irregularGlassDimensions = lite.NonRectangularGlassDimensions;
                var isArchVar = lite.IsArchedGlass;
                foreach (var side in irregularGlassDimensions) {
                    var line = new Line(side.StartPoint, side.EndPoint);
                    var sideMidLocation = line.MidPoint;

                    if (settings.ShowCoordinates) {
                        // Coordinates are rounded to four decimals and centered on the side's
                        // start point, at text height 1.
                        var x = $"{MathEx.RoundToPrecision((side.StartPoint).X, 4)}";
                        var y = $"{MathEx.RoundToPrecision((side.StartPoint).Y, 4)}";
                        var coordText = new devDept.Eyeshot.Entities.Text(((side.StartPoint).X),
                            ((side.StartPoint).Y),
                            $"({x}, {y})", 1.0) {
                            Alignment = devDept.Eyeshot.Entities.Text.alignmentType.MiddleCenter
                        };
                        coordText.LayerName = "WBP_GlassDimensions";
                        entities.Add(coordText);
                    }

                    if (settings.ShowLengths) {
                        // Lengths show as fractions in sixteenths when IsFraction is set,
                        // otherwise rounded to four decimals, and are centered on the side's
                        // midpoint.
                        var lenText = IsFraction
                            ? Fract.MakeFraction(side.Length, false, 16)
                            : $"{MathEx.RoundToPrecision(side.Length, 4)}";
                        var lenTex = new devDept.Eyeshot.Entities.Text(((sideMidLocation).X),
                            ((sideMidLocation).Y),
                            $"{lenText}", 1.0) {
                            Alignment = devDept.Eyeshot.Entities.Text.alignmentType.MiddleCenter
                        };
                        lenTex.LayerName = "WBP_GlassDimensions";
                        entities.Add(lenTex);
                    }

                    // Angle marks sit at each side's start vertex, between the vectors to the
                    // previous point and to the end point. When their angles differ by a right
                    // angle, in that order, the mark is a small square drawn with two lines;
                    // otherwise an AngularDim is added.
                    if (settings.ShowAngles) {
                        var tPoint2 = (new Line(side.PrevPoint, side.EndPoint).MidPoint);
                        var v2 = new Vector3D(side.StartPoint, side.PrevPoint);
                        var v3 = new Vector3D(side.StartPoint, side.EndPoint);

                        const double rightAngle = Math.PI / 2;
                        var angleOk = MathEx.AreApproximatelySame(v2.Angle - v3.Angle, rightAngle);
                        //Draw our simple theta
                        //First get a point on each line, the point that will be the tip of the point on the angle line.
                        //We need 2 because we will create an angle line between the the points with the vertex in between them.
                        var sv = (Point3D)side.StartPoint.Clone();
                        // The arm length is the smaller of the shorter vector and
                        // max(AngularDimSize, 2), halved for right angles. Example: lengths 10 and
                        // 3 with AngularDimSize 1 give min(3, 2) = 2, or 1 for a right angle.
                        var min = Math.Min(Math.Min(v2.Length, v3.Length),
                            Math.Max(settings.AngularDimSize, 2));
                        if (angleOk) {
                            min = min / 2;
                        }

                        GeneratorHelpers.TransformPointOnAngleAxis(v2.Angle, min, sv);
                        var ev = (Point3D)side.StartPoint.Clone();
                        GeneratorHelpers.TransformPointOnAngleAxis(v3.Angle, min, ev);
                        var line1 = new devDept.Eyeshot.Entities.Line(side.StartPoint, sv);
                        var line2 = new devDept.Eyeshot.Entities.Line(side.StartPoint, ev);
                        var arc = new devDept.Eyeshot.Entities.Arc(side.StartPoint, sv, ev);
                        if (angleOk) {
                            // The square's corner is found by stepping min along the perpendicular
                            // of v2 from the arc's start point. Two lines then join the arc's
                            // start, that corner and the arc's end.
                            var perpPoint = (Point3D)arc.StartPoint.Clone();
                            var perpVector = new Vector3D(v2.Y, -v2.X);
                            GeneratorHelpers.TransformPointOnAngleAxis(perpVector.Angle, min, perpPoint);
                            var perpLine = new devDept.Eyeshot.Entities.Line(arc.StartPoint, perpPoint);
                            perpLine.LayerName = "WBP_GlassDimensions";
                            entities.Add(perpLine);
                            var perpLineEnd = new devDept.Eyeshot.Entities.Line(perpPoint, arc.EndPoint);
                            perpLineEnd.LayerName = "WBP_GlassDimensions";
                            entities.Add(perpLineEnd);
                        }
                        else {
                            //Use Eyeshots angular line function to make a fancy angle
                            var angleDim = new AngularDim(Plane.XY, line1, line2, tPoint2,
                                arc.MidPoint, 1.0);
                            angleDim.LayerName = "WBP_GlassDimensions";
                            angleDim.ArrowheadSize = 1.0;
                            angleDim.LineWeight = 1f;
                            entities.Add(angleDim);
                        }
                    }
                }

                if (settings.ShowLiteLocations) {
                    // The label point is the middle of the lite with its glass bites included;
                    // AddLocationLabel then centers the text on it.
                    var x = (width + lite.LeftGlassBite + lite.RightGlassBite) / 2;
                    var y = (lite.Height + lite.BottomGlassBite + lite.TopGlassBite) / 2;
                    AddLocationLabel(lite, x, y, 2.0, entities);
                }

                if (settings.ShowGlassBlockDescription) {
                    AddBlockDescription(lite, metadata, Job, entities);
                }

                var jobGlass = metadata.JobGlass.FirstOrDefault(jg => jg.Id == lite.ProductId);
                if (settings.ShowGlassProductLabel) {
                    // With product labels on, the outline moves to the WBP_AssignedGlass layer,
                    // and a label is written 3 units in from the top-left bite corner. The label
                    // is the product's ShowLabel; failing that, the first character of its glass
                    // type name, or "-" when the type is unknown. It is "unassigned" when the lite
                    // has no matching job glass.
                    glassPath.LayerName = "WBP_AssignedGlass";
                    var by = 3.0d;
                    var ulp = "";
                    if (jobGlass != null) {
                        var defaultLabel = glassTypeNamesById.Keys.Contains(jobGlass.GlassTypeId) ? glassTypeNamesById[jobGlass.GlassTypeId] : "-";
                        ulp = jobGlass.ShowLabel == string.Empty || jobGlass.ShowLabel == null
                            ? defaultLabel.Substring(0, 1)
                            : jobGlass.ShowLabel;
                    }
                    else {
                        ulp = "unassigned";
                    }

                    var upperLabel = new devDept.Eyeshot.Entities.Text(lite.LeftGlassBite + by,
                        lite.Height - lite.TopGlassBite - by, ulp, 3.0) {
                        Alignment = devDept.Eyeshot.Entities.Text.alignmentType.BaselineLeft
                    };
                    upperLabel.LayerName = "WBP_AssignedGlassLabels";

                    entities.Add(upperLabel);
                }
            }
            
            // The outline is added after all the notes.
            if (glassPath != null)
                entities.Add(glassPath);

        }
        
        /// <summary>
        /// Fills the description template with values from the lite, its glass product and its
        /// elevation. The result is added as wrapping multiline text that starts just below the
        /// lite's origin.
        /// </summary>
        private void AddBlockDescription(MetaLite metaLite, ElevationMetadata metadata, Job job, IList<Entity> entities) {
            var elevation = job?.Elevations.FirstOrDefault(e => e.Id == metadata.ElevationId);
            var mark = elevation?.Code;
            var qty = elevation?.Quantity;
            var jobName = job?.Name;
            var elevationName = elevation?.Name;

            var blockDescriptionFormat = settings.GlassBlockDescriptionFormat;
            // A missing template is replaced by a default and written back into settings, so later
            // calls see the default as well.
            if (blockDescriptionFormat == null) {
                blockDescriptionFormat = settings.GlassBlockDescriptionFormat = "Elev: {Mark}\r\n" +
                                                                                "Loc: {LocationLabel} \r\n" + 
                                                                                "Desc: {ProductDescription}\r\n" +
                                                                                "Qty: {Quantity}";
            }
            
            // Product tokens take the product's description, show label and total thickness, or
            // "unassigned" when the lite has no product.
            if (metaLite.GlassProduct != null) {
                if (blockDescriptionFormat.Contains("{ProductDescription}")) {
                    blockDescriptionFormat = blockDescriptionFormat.Replace("{ProductDescription}", metaLite.GlassProduct.Description);
                }

                if (blockDescriptionFormat.Contains("{ShowLabel}")) {
                    blockDescriptionFormat = blockDescriptionFormat.Replace("{ShowLabel}", metaLite.GlassProduct.ShowLabel);
                }

                if (blockDescriptionFormat.Contains("{Thickness}")) {
                    blockDescriptionFormat = blockDescriptionFormat.Replace("{Thickness}", metaLite.GlassProduct.TotalMaterialThickness.ToString());
                }
            }
            else {
                if (blockDescriptionFormat.Contains("{ProductDescription}")) {
                    blockDescriptionFormat = blockDescriptionFormat.Replace("{ProductDescription}", "unassigned");
                }

                if (blockDescriptionFormat.Contains("{ShowLabel}")) {
                    blockDescriptionFormat = blockDescriptionFormat.Replace("{ShowLabel}", "unassigned");
                }
                
                if (blockDescriptionFormat.Contains("{Thickness}")) {
                    blockDescriptionFormat = blockDescriptionFormat.Replace("{Thickness}", "unassigned");
                }
            }

            // Replacing a token with null removes it, so a missing elevation or job leaves {Mark},
            // {JobName} and similar tokens blank. A null quantity also renders as an empty string.
            blockDescriptionFormat = 
                blockDescriptionFormat.Replace("{Code}", mark);
            
            blockDescriptionFormat = 
                blockDescriptionFormat.Replace("{Mark}", mark);
            
            blockDescriptionFormat = 
                blockDescriptionFormat.Replace("{Quantity}", qty.ToString());
            
            blockDescriptionFormat = 
                blockDescriptionFormat.Replace("{JobName}", jobName);
            
            blockDescriptionFormat = 
                blockDescriptionFormat.Replace("{ElevationName}", elevationName);
            
            blockDescriptionFormat = 
                blockDescriptionFormat.Replace("{ElevationDescription}", elevationName);

            blockDescriptionFormat =
                blockDescriptionFormat.Replace("{LocationLabel}", metaLite.LocationLabel ?? "N/A");

            // The text box is 100 wide for lites up to 100 wide, otherwise three quarters of the
            // lite's width, so a 160-wide lite gives 120. The text starts at y = -3, below the
            // glass.
            var quarterHeight = metaLite.Width * 0.75d;
            var textLength = metaLite.Width <= 100.00 ? 100 : quarterHeight;
            var verticalWriteLocation = -3;

            var text = new devDept.Eyeshot.Entities.MultilineText(0, verticalWriteLocation, 
                blockDescriptionFormat, textLength, 1.0, 1.5);

            text.Wrap = true;
            text.Color = System.Drawing.Color.White;
            text.Alignment = devDept.Eyeshot.Entities.Text.alignmentType.BaselineLeft;
            text.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            text.LayerName = "WBP_GlassDimensions";
            entities.Add(text);
        }

        /// <summary>
        /// Centers the label on labelX by estimating its width as character count times
        /// letterLength, then raises it 2.5 above labelY. For example, "A12" with letterLength 2 is
        /// shifted left by 3. A null label counts as zero characters, and the text height is 3.
        /// </summary>
        private void AddLocationLabel(MetaLite lite, double labelX, double labelY, double letterLength, IList<Entity> entities)
        {
            double transDownBroke = 2.5;
            var labelLength = (lite.LocationLabel ?? string.Empty).Count() * letterLength / 2;
            var x = labelX;
            var y = labelY;

            y += transDownBroke;

            devDept.Eyeshot.Entities.Text text = new devDept.Eyeshot.Entities.Text(x - labelLength, y, lite.LocationLabel, 3.0);
            
            text.LayerName = "WBP_GlassLocations";
            entities.Add(text);
        }
    }
}

#pragma warning restore 1591
