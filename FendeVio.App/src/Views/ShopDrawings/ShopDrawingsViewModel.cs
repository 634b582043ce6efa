/*
 * Turns a job's elevations into printable shop-drawing pages and exports them as DXF or DWG files.
 * Activate draws each elevation once into a VectorDraw block; GeneratePages then builds a layout
 * from the printer settings and places those blocks on elevation pages, optionally followed by
 * system-detail and detail pages from the shop drawing service. ExportTo writes each page through
 * a separate throwaway document on a background task. Changing most settings clears the pages, so
 * they must be generated again. The IsBusy flag guards generation and export, and Deactivate saves
 * the user settings and disposes the document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using FendeVio.App.Services.ShopDrawings;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Drawing;
using FendeVio.Services.IO;
using vdBlock = VectorDraw.Professional.vdPrimaries.vdBlock;

namespace FendeVio.App.Views.ShopDrawings
{
    public class ShopDrawingsViewModel : BindableBase
    {
        /// <summary>
        /// Paper coordinates are in hundredths of an inch, so a length in inches times this
        /// constant gives paper units; for example, a 0.5 inch padding becomes 50 units.
        /// </summary>
        private const int PAPER_UNITS_PER_INCH = 100;
        private readonly IShopDrawingService _shopDrawingService;
        private readonly IJobService _jobService;
        private readonly WindowNavigationService windowNavigationService;
        /// <summary>
        /// Loaded once in the constructor and attached to every page's title block when title
        /// blocks are included.
        /// </summary>
        private readonly Company companyInfo;

        public ShopDrawingsViewModel(IShopDrawingService shopDrawingService,
                                     IJobService jobService, ICompanyService companyService,
                                     WindowNavigationService windowNavigationService,
                                     IFileService fileService, IAppService appService)
        {
            _shopDrawingService = shopDrawingService;
            _jobService = jobService;
            this.windowNavigationService = windowNavigationService;
            ShopDrawingSettingsViewModel = new ShopDrawingSettingsViewModel(appService, fileService);
            // Subscribed for the lifetime of the view model; the handler decides whether a setting
            // change clears the pages or only redraws.
            ShopDrawingSettingsViewModel.PropertyChanged += OnShopDrawingSettingChanged;
            Pages.CollectionChanged += OnPagesCollectionChanged;
            companyInfo = companyService.FindFirst();
        }

        private void OnPagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // PagesAreReady is computed from Pages.Count, so it has no setter to raise its own
            // notification; each add, remove or clear re-announces it here.
            OnPropertyChanged("PagesAreReady");
        }

        #region Properties

        /// <summary>
        /// Filled by CreateElevationDrawingBlocks during Activate and kept sorted by elevation
        /// SortIndex; page generation reads these blocks and never redraws the elevations.
        /// </summary>
        public List<ElevationDrawing> ElevationDrawings { get; set; } = new List<ElevationDrawing>();
        public ObservableCollection<ShopDrawingPage> Pages { get; set; } = new ObservableCollection<ShopDrawingPage>();

        public User User { get; set; }
        public Job Job { get; set; }
        public string VendorLocation { get; set; }
        public vdDocumentComponent VectorDrawComponent { get; private set; }
        public ShopDrawingSettingsViewModel ShopDrawingSettingsViewModel { get; private set; }

        private List<Elevation> _elevations;
        public List<Elevation> Elevations
        {
            get { return _elevations; }
            set
            {
                if (_elevations != value)
                {
                    _elevations = value;
                    OnPropertyChanged("Elevations");
                }
            }
        }

        private ElevationModel _activeElevation;
        public ElevationModel ActiveElevation
        {
            get { return _activeElevation; }
            set
            {
                if (_activeElevation != value)
                {
                    _activeElevation = value;
                    OnPropertyChanged("ActiveElevation");
                }
            }
        }

        private DrawingSettings _drawingSettings;
        public DrawingSettings DrawingSettings
        {
            get { return _drawingSettings; }
            set
            {
                if (_drawingSettings != value)
                {
                    _drawingSettings = value;
                    OnPropertyChanged("DrawingSettings");
                }
            }
        }

        private ShopDrawingPage _selectedPage;
        public ShopDrawingPage SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                if (_selectedPage != value)
                {
                    _selectedPage = value;
                    OnPropertyChanged("SelectedPage");
                }
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                    // Re-evaluates CanGeneratePages so the generate command is disabled while a
                    // generation or export is running.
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
                    _busyMessage = value;
                    OnPropertyChanged("BusyMessage");
                }
            }
        }

        /// <summary>
        /// Not notified when ActiveElevation changes; the settings handler raises it after printer,
        /// paper or orientation changes.
        /// </summary>
        public bool CanShowPreview
        {
            get
            {
                return ActiveElevation != null &&
                       ShopDrawingSettingsViewModel.SelectedPrinter != null &&
                       ShopDrawingSettingsViewModel.SelectedPaperSize != null &&
                       ShopDrawingSettingsViewModel.Orientation != null;
            }
        }

        public bool PagesAreReady { get { return Pages.Count > 0; } }

        #endregion

        #region Commands

        private RelayCommand<string> _exportToCommand;
        public RelayCommand<string> ExportToCommand
        {
            get
            {
                return _exportToCommand ?? (_exportToCommand = new RelayCommand<string>(ExportTo));
            }
        }

        /// <summary>
        /// async void because it runs from a command; pages are numbered separately per kind, and
        /// each export awaits its background task before pageNumber is incremented, so the closure
        /// sees the right number. With {0:00}, page 1 is named "Elevation Page 01".
        /// </summary>
        public async void ExportTo(string fileType)
        {
            string directory = null;

            // Suggests the job's folder under the vendor location as the start point and creates
            // it first so the dialog can open there.
            var pathJob = Path.Combine(VendorLocation, "Jobs", Job.Name);
            Directory.CreateDirectory(pathJob);

            var dialogService = new OpenFileDialogService();
            directory = dialogService.ShowOpenDirectoryDialog("Select a Save Location",
                                                              pathJob + (pathJob.EndsWith("\\") ? string.Empty : "\\"));
            // A cancelled dialog returns null and nothing is exported.
            if (directory == null) return;

            Directory.CreateDirectory(directory);
            // Opens the chosen folder in the shell before any file is written, so files appear
            // there as each page finishes.
            Process.Start("\"" + directory + "\"");
            try
            {
                IsBusy = true;

                var pageNumber = 1;
                // Elevation pages are exported before detail pages; pages of other kinds, such as
                // system-detail pages, are matched by neither filter unless they derive from one
                // of these two types.
                foreach (var page in Pages.OfType<ElevationShopDrawingPage>())
                {
                    await Task.Run(() => ExportPage(directory, page, fileType,
                                                    string.Format("Elevation Page {0:00}", pageNumber)));
                    pageNumber++;
                }

                pageNumber = 1;
                foreach (var page in Pages.OfType<DetailShopDrawingPage>())
                {
                    await Task.Run(() => ExportPage(directory, page, fileType,
                                                    string.Format("Detail Page {0:00}", pageNumber)));
                    pageNumber++;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private RelayCommand _generatePagesCommand;
        public RelayCommand GeneratePagesCommand
        {
            get
            {
                return _generatePagesCommand ?? (_generatePagesCommand = new RelayCommand(
                    GeneratePagesExecute, CanGeneratePages));
            }
        }

        private bool CanGeneratePages()
        {
            return !IsBusy;
        }

        /// <summary>
        /// async void so it can be bound to a command; the finally block clears the busy state and
        /// message even if generation throws.
        /// </summary>
        public async void GeneratePagesExecute()
        {
            try
            {
                IsBusy = true;
                await GeneratePages();
            }
            finally
            {
                IsBusy = false;
                BusyMessage = null;
            }
        }

        /// <summary>
        /// Order matters: old inserts are disposed and layouts removed before the new layout is
        /// built, elevation pages are added first, then system details, then details, and the first
        /// page is selected last.
        /// </summary>
        public async Task GeneratePages()
        {
            BusyMessage = "Generating Pages for Elevations";

            DisposeOfPages();

            var doc = VectorDrawComponent.Document;
            doc.LayOuts.RemoveAll();
            // The layout is built on a background task; it only reads the settings view model and
            // the document.
            var layout = await Task.Run(() => CreateLayoutFromSettings());
            doc.LayOuts.Add(layout);

            GeneratePagesForElevations(doc, layout);

            if (ShopDrawingSettingsViewModel.IncludeSystemDetail)
            {
                BusyMessage = "Generating System Details";
                // Elevations holds Elevation items, and the cast requires each one to be an
                // ElevationModel at run time.
                var systemDetailDrawings = await _shopDrawingService.CompileSystemDetailDrawings(doc, Elevations.Cast<ElevationModel>().ToList());
                foreach (var page in _shopDrawingService.GenerateSystemDetailShopDrawingPages(doc, systemDetailDrawings))
                    Pages.Add(page);
            }

            if (ShopDrawingSettingsViewModel.IncludeDetails)
            {
                BusyMessage = "Generating Pages for Details";
                await _shopDrawingService.CompileDetailDrawings(doc, Elevations);
                foreach (var page in _shopDrawingService.GenerateDetailShopDrawingPages(doc, ShopDrawingSettingsViewModel.GetModelFromViewModel()))
                    Pages.Add(page);
            }

            SelectedPage = Pages.FirstOrDefault();
        }

        private RelayCommand _openXAttributesCommand;
        public RelayCommand OpenXAttributesCommand
        {
            get
            {
                return _openXAttributesCommand ?? (_openXAttributesCommand = new RelayCommand(
                    OpenXAttributes));
            }
        }

        /// <summary>
        /// The dialog result is compared with true, so a false or null result leaves the job and
        /// pages untouched.
        /// </summary>
        public void OpenXAttributes()
        {
            var success = windowNavigationService.OpenXAttributesDialog(Job.Id, _jobService);
            if (true == success)
            {
                // Reloads the saved job so the in-memory Job picks up the new attributes and
                // modification time without being replaced; the pages are then cleared, so
                // PagesAreReady turns false until they are generated again.
                var savedJob = _jobService.FindOne(Job.Id);
                Job.XAttributes = savedJob.XAttributes;
                Job.LastModified = savedJob.LastModified;
                Pages.Clear();
            }
        }

        private void OnShopDrawingSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Expanding or collapsing a settings section changes only the panel layout, so the
            // pages are kept.
            if (e.PropertyName == "ExpandDetailSheetSettings" || e.PropertyName == "ExpandElevationSheetSettings")
                return;

            if (e.PropertyName == "IncludeDetails")
            {
                DrawingSettings.DrawElevationBubbles = ShopDrawingSettingsViewModel.IncludeDetails;
                // RedrawThePreview runs first, and the else branch below then still clears the
                // pages because the property is not SelectedColorOption.
                RedrawThePreview();
            }

            if(e.PropertyName == nameof(ShopDrawingSettingsViewModel.ShowPanelNumbers))
            {
                DrawingSettings.DrawElevationBubbles = ShopDrawingSettingsViewModel.IncludeDetails;
                RedrawThePreview();
            }


            // A colour change only re-raises SelectedPage so the current page is drawn again with
            // the new palette; every other setting change discards the generated pages and
            // re-checks CanShowPreview.
            if (e.PropertyName == "SelectedColorOption")
            {
                OnPropertyChanged("SelectedPage");
            }
            else
            {
                Pages.Clear();
                OnPropertyChanged("CanShowPreview");
            }
        }

        /// <summary>
        /// The DrawingSettings setter ignores equal values, so setting null and then the same
        /// instance raises two change notifications and forces any binding to redraw.
        /// </summary>
        private void RedrawThePreview()
        {
            var ds = DrawingSettings;
            DrawingSettings = null;
            DrawingSettings = ds;
        }

        /// <summary>
        /// Each call starts a new document component. Any exception, including a null job or user,
        /// an empty elevation list at Elevations[0], or a null drawingSettings, is caught and shown
        /// in a message box, and IsBusy is reset.
        /// </summary>
        public async Task Activate(User user, Job job, DrawingSettings drawingSettings, string vendorLocation, bool generateOnOpen, IntList elevationIds)
        {
            VectorDrawComponent = new vdDocumentComponent();
            try
            {
                IsBusy = true;
                VendorLocation = vendorLocation;
                Job = job ?? throw new ArgumentNullException(nameof(job));
                User = user ?? throw new ArgumentNullException(nameof(user));
                // A clone is used, so preview changes such as the elevation-bubble flag do not
                // affect the caller's settings object.
                DrawingSettings = drawingSettings.Clone();

                if (elevationIds != null)
                {
                    // Keeps only the elevations whose Id is in elevationIds; a null list means
                    // every elevation in the job.
                    Elevations = job.Elevations.FindAll(e => elevationIds.Contains(e.Id));
                }
                else
                {
                    Elevations = job.Elevations;
                }
                ActiveElevation = Elevations[0];

                ShopDrawingSettingsViewModel.Activate();

                var doc = VectorDrawComponent.Document;
                // Blocks are drawn after the settings view model is activated, because
                // InitializeDocument reads its model.
                CreateElevationDrawingBlocks(job, doc);

                Job.XAttributes = _jobService.FindOne(Job.Id).XAttributes;

                // Pages are generated on open only when the printer, paper size, orientation and
                // active elevation are all set.
                if (generateOnOpen && CanShowPreview)
                {
                    await GeneratePages();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each elevation is drawn into model space, wrapped into a block named "Elevation" plus
        /// its SortIndex (for example "Elevation3"), and model space is then emptied so the next
        /// elevation starts from a clean model. Elevations with no assembly cuts get no block and
        /// no page.
        /// </summary>
        private void CreateElevationDrawingBlocks(Job job, vdDocument doc)
        {
            var drawingService = new ShopDrawingService();
            drawingService.InitializeDocument(doc, DrawingSettings, ShopDrawingSettingsViewModel.GetModelFromViewModel());

            var elevationDrawingService = new ElevationDrawingService();
            foreach (var elevation in Elevations)
            {
                if (elevation.AssemblyCuts.Count == 0)
                    continue;

                elevationDrawingService.DrawElevation(elevation, doc, DrawingSettings);
                var block = CreateBlockFromDrawing(doc, "Elevation" + elevation.SortIndex.ToString());
                doc.Model.Entities.RemoveAll();

                ElevationDrawings.Add(new ElevationDrawing
                {
                    Block = block,
                    Elevation = elevation
                });
            }
            // Elevations may be drawn in any order, so the list is sorted afterwards; page numbers
            // follow SortIndex order.
            ElevationDrawings.Sort((ed1, ed2) => ed1.Elevation.SortIndex.CompareTo(ed2.Elevation.SortIndex));
        }

        public void Deactivate()
        {
            var userSettingsStore = new UserSettingsStore();

            // Settings are saved only when a printer and paper size are chosen; otherwise the
            // stored settings stay as they were.
            if (ShopDrawingSettingsViewModel.SelectedPrinter != null && ShopDrawingSettingsViewModel.SelectedPaperSize != null)
            {
                userSettingsStore.SaveUserSettings(ShopDrawingSettingsViewModel.GetModelFromViewModel());
            }

            // The component owns the document and every block and insert in it, so it is disposed
            // last.
            VectorDrawComponent.Dispose();
        }

        /// <summary>
        /// Collects every model-space entity into a selection bound to the document and makes a
        /// block from it with its base point at the origin, then looks the block up by name.
        /// </summary>
        private vdBlock CreateBlockFromDrawing(vdDocument doc, string blockName)
        {
            vdSelection sel = new vdSelection();
            sel.SetUnRegisterDocument(doc);
            foreach (var ent in doc.Model.Entities)
            {
                sel.Add(ent);
            }
            doc.CommandAction.CmdMakeBlock(blockName, new gPoint(), sel);
            var block = doc.Blocks.FindName(blockName);

            return block;
        }

        /// <summary>
        /// Each page's inserts are disposed before the list is cleared; Pages.Clear elsewhere
        /// removes pages without disposing them.
        /// </summary>
        private void DisposeOfPages()
        {
            foreach (var page in Pages)
            {
                foreach (var drawing in page.Drawings)
                {
                    drawing.Insert.Dispose();
                }
            }
            Pages.Clear();
        }

        /// <summary>
        /// The scale is drawing units to inches; multiplying by PAPER_UNITS_PER_INCH gives paper
        /// units. Example: a block 240 wide at desiredScale 0.0833 needs 2000 units; on a
        /// 1000-unit-wide area it is too big, so the scale becomes 1000/240/100 ≈ 0.0417, and the
        /// block fills exactly 1000 units across.
        /// </summary>
        private vdInsert CreateBlockInsertForSingleElevation(vdDocument doc, vdLayout layout, Box printableArea, double desiredScale, vdBlock elevationBlock)
        {
            var bBox = elevationBlock.BoundingBox();
            var blockWidthOnPaper = bBox.Width * desiredScale * PAPER_UNITS_PER_INCH;
            var blockHeightOnPaper = bBox.Height * desiredScale * PAPER_UNITS_PER_INCH;

            double scale;
            // A zero scale means fit to the page, as does a block that overflows the area at the
            // chosen scale.
            if (desiredScale == 0 || BlockIsTooBigForPintableArea(printableArea, blockWidthOnPaper, blockHeightOnPaper))
            {
                // The printable area is passed first and the block box second, so this is true
                // when the area's width-to-height ratio exceeds the block's; the block is then
                // relatively taller and its height sets the scale.
                if (HeightTheIsLimitingFactor(printableArea.Width, printableArea.Height, bBox.Width, bBox.Height))
                {
                    scale = printableArea.Height / bBox.Height / PAPER_UNITS_PER_INCH;
                }
                else
                {
                    scale = printableArea.Width / bBox.Width / PAPER_UNITS_PER_INCH;
                }
            }
            else
            {
                scale = desiredScale;
            }

            // Shifts the insertion point by the scaled block midpoint so the block's centre lands
            // on the centre of the printable area; Z is offset by the scaled ZMax.
            var pageCenter = printableArea.MidPoint;
            var scaledXCorrection = bBox.MidPoint.x * scale * PAPER_UNITS_PER_INCH;
            var scaledYCorrection = bBox.MidPoint.y * scale * PAPER_UNITS_PER_INCH;
            var insertionPoint = new gPoint(pageCenter.x - scaledXCorrection,
                                            pageCenter.y - scaledYCorrection,
                                            -(bBox.ZMax * scale * PAPER_UNITS_PER_INCH));
            return new vdInsert(doc, elevationBlock, insertionPoint, 0, scale * PAPER_UNITS_PER_INCH, scale * PAPER_UNITS_PER_INCH, 1);
        }

        /// <summary>
        /// True if either dimension at the requested scale exceeds the printable area; both values
        /// are in paper units.
        /// </summary>
        private bool BlockIsTooBigForPintableArea(Box printableArea, double blockWidthOnPaper, double blockHeightOnPaper)
        {
            return printableArea.Width < blockWidthOnPaper || printableArea.Height < blockHeightOnPaper;
        }

        /// <summary>
        /// True when the second pair's width-to-height ratio is smaller than the first pair's.
        /// </summary>
        private bool HeightTheIsLimitingFactor(double drawingWidth, double drawingHeight, double printableAreaWidth, double printableAreaHeight)
        {
            return printableAreaWidth / printableAreaHeight < drawingWidth / drawingHeight;
        }

        /// <summary>
        /// Builds the preview layout from the settings view model; ExportPage configures its own
        /// layout in the same way from the saved settings model.
        /// </summary>
        private vdLayout CreateLayoutFromSettings()
        {
            var doc = VectorDrawComponent.Document;
            var settings = ShopDrawingSettingsViewModel;
            var layout = new vdLayout(doc, "Layout1");
            var printer = layout.Printer;
            printer.PrinterName = settings.SelectedPrinter;
            printer.SelectPaper(settings.SelectedPaperSize.PaperSize.PaperName);
            // 25.4 millimetres per inch over 100 paper units per inch ties the printer scale to
            // the paper unit used for placement.
            printer.PrintScale.Numerator = 25.4;
            printer.PrintScale.Denumerator = PAPER_UNITS_PER_INCH;
            printer.LandScape = settings.IsLandscape;
            printer.SetTotalMargin(settings.TopMargin);
            return layout;
        }

        public void GeneratePagesForElevations(vdDocument doc, vdLayout layout)
        {
            var printableArea = CalculatePrintableArea(layout);
            // The settings Scale divided by 12 is the drawing scale passed to the placement code;
            // a result of zero makes every elevation fit its page.
            var drawingScale = ShopDrawingSettingsViewModel.Scale / 12;

            var pageNumber = 0;
            var totalPages = ElevationDrawings.Count;
            // One page per elevation here. Other distributions let the service group several
            // drawings onto each page.
            if (ShopDrawingSettingsViewModel.ElevationDistribution == DrawingDistribution.OnePerPage)
            {
                var elevationPages = new List<ElevationShopDrawingPage>();
                foreach (var elevationDrawing in ElevationDrawings)
                {
                    var insert = CreateBlockInsertForSingleElevation(doc, layout, printableArea, drawingScale, elevationDrawing.Block);
                    var page = new ElevationShopDrawingPage(elevationDrawing.Elevation, insert, ++pageNumber);
                    page.DrawingArea = printableArea;
                    page.TotalSheets = totalPages;
                    if (ShopDrawingSettingsViewModel.IncludeTitleBlock)
                    {
                        page.TitleBlockFilePath = ShopDrawingSettingsViewModel.TitleBlockFilePath;
                        page.User = User;
                        page.Company = companyInfo;
                    }

                    elevationPages.Add(page);
                }

                foreach (var page in elevationPages)
                {
                    page.TotalSheets = elevationPages.Count;
                    Pages.Add(page);
                }
            }
            else
            {
                // The service decides how many elevations share a page, so the page count is only
                // known after grouping.
                var groupedPages = _shopDrawingService.GroupElevationDrawingsOnPages(ElevationDrawings, printableArea, drawingScale);
                foreach (var page in groupedPages)
                {
                    if (ShopDrawingSettingsViewModel.IncludeTitleBlock)
                    {
                        page.TitleBlockFilePath = ShopDrawingSettingsViewModel.TitleBlockFilePath;
                        page.User = User;
                        page.Company = companyInfo;
                    }

                    Pages.Add(page);
                }

                // Update TotalSheets property
                foreach (ElevationShopDrawingPage page in Pages)
                    page.TotalSheets = Pages.Count;
            }
        }

        /// <summary>
        /// Runs on a background task with its own document, so the preview document is not
        /// modified. The page's DrawingArea is swapped for this layout's printable area while
        /// drawing and then restored. Drawings[0] must exist, since its insert scale is read below.
        /// </summary>
        private void ExportPage(string directory, ShopDrawingPage page, string extension, string fileBasename)
        {
            using (var docComponent = new vdDocumentComponent())
            {
                var doc = docComponent.Document;
                var layout = doc.ActiveLayOut;

                var settings = ShopDrawingSettingsViewModel.GetModelFromViewModel();
                var printer = layout.Printer;
                printer.PrinterName = settings.PrinterName;
                printer.SelectPaper(settings.PaperName);
                printer.LandScape = settings.IsLandscape;
                printer.ColorPalette = (vdRender.ColorDisplay)settings.ColorDisplay;
                printer.PrintScale.Numerator = 25.4;
                printer.PrintScale.Denumerator = PAPER_UNITS_PER_INCH;
                printer.SetTotalMargin(settings.TopMargin);

                var printableArea = CalculatePrintableArea(layout);

                _shopDrawingService.InitializeDocument(doc, DrawingSettings, settings);

                var pda = page.DrawingArea;
                page.DrawingArea = printableArea;
                page.DrawToLayout(layout, settings);
                page.DrawingArea = pda;

                var d = layout.Document;
                var bb = layout.Entities.GetBoundingBox(false, true);
                var scale = page.Drawings[0].Insert.Xscale;

                d.CommandAction.CmdSelect("ALL");
                // Inserts were scaled by scale*100 to fit the paper; scaling everything by the
                // reciprocal around the lower-left corner of the bounding box puts the export back
                // in model units. For example, an insert Xscale of 4.167 gives a factor of about
                // 0.24.
                d.CommandAction.CmdScale(d.Selections.Last, new gPoint(bb.Left, bb.Bottom), 1 / scale, false);
                d.ZoomExtents();
                d.Version = "DXF2007";
                // These handlers are attached only around SaveAs and removed afterwards, so they
                // do not stay attached to the document after the export.
                d.OnSaveUnknownFileName += HandleSaveUnknownFileName;
                d.OnGetSaveFileFilterFormat += HandleGetSaveFileFilterFormat;
                d.GenericError += HandleGenericError;
                d.OnIsValidOpenFormat += HandleIsValidOpenFormat;
                d.OnPrompt += HandlePrompt;
                var filepath = Path.Combine(directory, fileBasename + "." + extension);
                d.SaveAs(filepath);
                d.OnSaveUnknownFileName -= HandleSaveUnknownFileName;
                d.OnGetSaveFileFilterFormat -= HandleGetSaveFileFilterFormat;
                d.GenericError -= HandleGenericError;
                d.OnIsValidOpenFormat -= HandleIsValidOpenFormat;
                d.OnPrompt -= HandlePrompt;
            }
        }

        private void HandlePrompt(object sender, ref string promptstr)
        {
            if (promptstr != null)
            {
                var str = promptstr.Trim();
                if (str == string.Empty)
                {
                    
                }
            }
        }

        /// <summary>
        /// Accepts .dwg and .dxf regardless of case and leaves the flag unchanged for other
        /// extensions.
        /// </summary>
        private void HandleIsValidOpenFormat(object sender, string extension, ref bool success)
        {
            if(extension.EndsWith(".dwg", StringComparison.InvariantCultureIgnoreCase) ||
                extension.EndsWith(".dxf", StringComparison.InvariantCultureIgnoreCase))
            {
                success = true;
            }
        }

        private void HandleGenericError(object sender, string membername, string errormessage)
        {
            
        }

        /// <summary>
        /// Supplies the save filter listing the DXF and DWG types.
        /// </summary>
        private void HandleGetSaveFileFilterFormat(ref string saveFilter)
        {
            saveFilter = "(DXF) *.dxf|*.dxf|(DWG) *.dwg|*.dwg||" +
                "?DXF?DWG";
        }

        /// <summary>
        /// Chooses the writer by file extension, ignoring case; any other extension leaves success
        /// false.
        /// </summary>
        private void HandleSaveUnknownFileName(object sender, string fileName, out bool success)
        {
            success = false;
            var doc = sender as vdDocument;
            if (fileName.EndsWith(".dwg", StringComparison.InvariantCultureIgnoreCase))
            {
                success = vdxFcnv.ConversionUtilities.SaveDwg(doc, fileName);
            }
            else if (fileName.EndsWith(".dxf", StringComparison.InvariantCultureIgnoreCase))
            {
                vdDXF.vdDXFSAVE save = new vdDXF.vdDXFSAVE();
                success = save.SaveDXF(doc, fileName);
            }
        }

        private bool IsValidFilename(string path)
        {
            var badchars = new string(Path.GetInvalidFileNameChars());
            foreach (var c in badchars)
            {
                if (path.IndexOf(c) != -1)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Starts from the printer's printable area and, when a title block file is set, shrinks
        /// each side by its title padding in inches times 100; for example, a 1 inch bottom padding
        /// raises the bottom edge by 100 units.
        /// </summary>
        private Box CalculatePrintableArea(vdLayout layout)
        {
            var printableArea = layout.Printer.GetPrintableArea();
            var settings = ShopDrawingSettingsViewModel;
            if (settings.IncludeTitleBlock && settings.TitleBlockFilePath != null)
            {
                printableArea = new Box(
                    new gPoint(printableArea.Left + (settings.TitlePaddingLeft * PAPER_UNITS_PER_INCH),
                               printableArea.Top - (settings.TitlePaddingTop * PAPER_UNITS_PER_INCH)),
                    new gPoint(printableArea.Right - (settings.TitlePaddingRight * PAPER_UNITS_PER_INCH),
                               printableArea.Bottom + (settings.TitlePaddingBottom * PAPER_UNITS_PER_INCH)));
            }

            return printableArea;
        }
        #endregion
    }

    public class ShopDrawingsNavigationRequest
    {
        public ShopDrawingsNavigationRequest(Job job, DrawingSettings drawingSettings)
        {

        }
    }
}
