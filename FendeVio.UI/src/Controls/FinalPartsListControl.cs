/*
 * Runs a WinForms control, also exposed to COM, that shows a job's final parts list in a two-level
 * grid. Each top row is a summed FinalPartsSumItem, and its child rows are the MiscPart source
 * items behind that total, reached through the SourceItems relation. Initialize must run first: it
 * stores every service, checks the job's default finish against the catalog, loads the saved
 * layout, pins the summary row and calls RecompileFinalParts, which compiles misc parts, builds
 * MiscPartList and rebinds the grid to its sums. Edits to part-level columns write through to the
 * job part, the in-memory Job and MiscPartList, while quantity edits and deletions become saved
 * MiscPart adjustment rows stored through MiscJobPartService. Print and export actions rebuild
 * report line items from the grid's top-level rows; printing leaves them in ReportPartList and
 * raises PrintReportClicked for the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Mappers;
using FendeVio.Services.Processing;
using FendeVio.Services.Reports.FinalParts;
using FendeVio.UI.Utilities;
using FendeVio.Data.Services.MSAccess;
using FendeVio.UIFramework.Dialogs;
using Telerik.WinControls.UI;
using System.Drawing;
using FendeVio.Services.Exports;
using FendeVio.Utilities;
using FendeVio.Controls.Hardware;
using Telerik.WinControls.UI.Data;
using Telerik.WinControls.Data;
using Telerik.WinControls;
using log4net;

namespace FendeVio.UI.Controls
{
    [Guid(ClassId)]
    [ComSourceInterfaces(typeof(FinalPartsListControlEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class FinalPartsListControl : GridControlBase, IFinalPartsListControl, INotifyPropertyChanged
    {
        /// <summary>
        /// COM class identity, applied to the class through the Guid attribute.
        /// </summary>
        public const string ClassId = "8C00DD76-9A9D-4F8C-B894-83041A6D67EB";
        public const string InterfaceId = "15A7C883-F0A8-401B-A12D-FC4D3BA0F501";
        public const string EventsId = "B02A164B-178B-4B4F-B121-69B2A5E6BDE0";
        private User user;
        
        /// <summary>
        /// Optimized stock list supplied to Initialize and passed to CreateFinalPartsList on every
        /// recompile.
        /// </summary>
        private StockListItems optimizedStocks;

        private IJobMapper jobMapper;
        private IFormNavigationService formNavigationService;
        private IVendorService vendorService;
        private IMiscPartListGenerator miscPartListGenerator;
        private IFinalPartsService finalPartsService;
        private IPartTypeService partTypeService;
        private IPartService partService;
        private IJobService jobService;
        private IFinishService finishService;
        /// <summary>
        /// Finish catalog loaded once in Initialize. It is used to check the job's default finish,
        /// to choose the finish index for unit price edits and to resolve finish names on report
        /// items.
        /// </summary>
        private List<Finish> finishes;
        /// <summary>
        /// Bold face for zero-price cells in FormatCells, created once in the constructor rather
        /// than on every formatting call.
        /// </summary>
        private Font boldFont;

        
        /// <summary>
        /// Database path from Initialize; the text it contains decides which vendor-specific export
        /// menu items stay visible.
        /// </summary>
        private string dbFilePath;

        /// <summary>
        /// Report type codes. The three print handlers pass the literals 0, 1 and 2 to
        /// PrintReportClicked, matching these values in order.
        /// </summary>
        private const int FULL_REPORT_ID = 0;
        private const int BASIC_REPORT_ID = 1;
        private const int NO_PARTS_REPORT_ID = 2;
        private const string ReportErrorMessageFormat = "Error generating report data: {0}";
        private const string ReportErrorCaption = "Final Parts Report Error";

        /// <summary>
        /// Raised with no arguments right after SelectedItem has been set from the grid's current
        /// row.
        /// </summary>
        public event SelectedItemChangedHandler SelectedItemChanged;
        /// <summary>
        /// Raised only after ReportPartList has been rebuilt, so a handler can read the items for
        /// the requested report type.
        /// </summary>
        public event PrintReportClickedHandler PrintReportClicked;
        /// <summary>
        /// Raised by the Close button, and also by Initialize when the job's default finish is not
        /// in the catalog.
        /// </summary>
        public event CloseClickedHandler CloseClicked;
        public event AddHardwareHandler AddHardwareClicked;
        public event PropertyChangedEventHandler PropertyChanged;


        public delegate void SelectedItemChangedHandler();

        public delegate void PrintReportClickedHandler(int reportType);

        public delegate void CloseClickedHandler();

        public delegate void AddHardwareHandler();

        /// <summary>
        /// Runs when the assembly is registered for COM and passes the type to ComRegistration;
        /// Unregister below is its counterpart.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction()]
        static void Register(Type t) {
            ComRegistration.RegisterControl(t);
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction()]
        static void Unregister(Type t) {
            ComRegistration.UnregisterControl(t);
        }


        /// <summary>
        /// Builds the designer controls and then wires the grid's formatting, editing, deletion and
        /// selection handlers. No data appears until Initialize is called. OnCreateControl is
        /// invoked directly at the end instead of waiting for it to happen as part of normal
        /// control creation.
        /// </summary>
        public FinalPartsListControl() {
            InitializeComponent();
            boldFont = new Font("Segoe UI", 8.25f, FontStyle.Bold);
            // grid is the base-class field; it is pointed at the same RadGridView the designer
            // created.
            this.grid = radGridView1;
            this.grid.CellFormatting += FormatCells;
            
            this.logger = LogManager.GetLogger("FinalPartsListControl");
            
            this.LostFocus += new System.EventHandler(LostFocusHandlerForInterop);
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(ControlAddedHandlerForInterop);

            InitializeTooltips();

            // The helper reports row updates, cell validation and current-row changes, and each is
            // routed to a handler in this class.
            var gridViewHelper = new RadGridViewHelper();
            gridViewHelper.Attach(this.radGridView1);
            gridViewHelper.RowUpdated += gridViewHelper_RowUpdated;
            gridViewHelper.CellValidating += gridViewHelper_CellValidating;
            gridViewHelper.SelectedItemChanged += gridViewHelper_SelectedItemChanged;

            this.radGridView1.RowFormatting += radGridView1_RowFormatting;
            // FormatCells was subscribed first. For Quantity, TotalPrice and PackagesToOrder it
            // clears the local ForeColor, and this handler then sets red for negative values, so
            // its red is not undone. Reversing the order would wipe the red.
            this.radGridView1.CellFormatting += this.RadGridView1_CellFormatting;
            this.radGridView1.UserDeletingRow += this.radGridView1_UserDeletingRow;
            this.radGridView1.CellValueChanged += this.radGridView1_CellValueChanged;
            this.radGridView1.CellBeginEdit += this.radGridView1_CellBeginEdit;

            this.radGridView1.GroupSummaryEvaluate += radGridView1_GroupSummaryEvaluate;

            // Adds the child template now, before any data arrives through Initialize.
            this.AddGridViewTemplateForSourceRows();

            this.OnCreateControl();
        }

        // Button events
        private void EditPartClicked(object sender, EventArgs e) {
            try {
                if (sender == null) return;

                // Only the first selected row is used. Summed and child rows both bind MiscPart
                // instances, so either kind can be edited here.
                var selectedMiscPart = this.radGridView1.SelectedRows.FirstOrDefault().DataBoundItem as MiscPart;
                if (selectedMiscPart == null) return;

                // The job part is found by PartId in Job.Parts, so the selected row must refer to
                // a part of this job.
                var selectedPart = this.Job.Parts[selectedMiscPart.PartId];

                Part resultPart = null;
                var _params = new DialogParameters();
                _params.Add("mode", "edit");
                _params.Add("jobId", this.Job.Id);
                _params.Add("partNumber", selectedPart.PartNumber);
                _params.Add("isStockLengthEditable", false);
                // ShowDialog hands back its result through the callback. resultPart is read right
                // after the call returns and stays null when no Part comes back.
                this.formNavigationService.ShowDialog("PartDetailsView", _params, (part) =>
                {
                    resultPart = part as Part;
                });

                // update job part
                if (resultPart != null) {
                    // The edited part replaces the Job.Parts entry stored under its own PartID.
                    this.Job.Parts[resultPart.PartID] = resultPart;
                }

                // Recompiles even when the dialog returned nothing, rebuilding MiscPartList and
                // the grid from the current Job.
                this.RecompileFinalParts();
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A UnitPrice or Package Price cell holding 0 is drawn red and bold. Every other cell has
        /// its local colour and font cleared, because cell elements are reused while scrolling and
        /// would otherwise keep an earlier highlight.
        /// </summary>
        private void FormatCells(object sender, CellFormattingEventArgs e) {
            var cellName = e.CellElement.ColumnInfo.Name;
            if ((cellName == "UnitPrice" && (decimal)e.CellElement.RowInfo.Cells["UnitPrice"].Value == 0) || (cellName == "Package Price" && (decimal)e.CellElement.RowInfo.Cells["Package Price"].Value == 0)) {
                e.CellElement.ForeColor = Color.Red;
                e.CellElement.Font = boldFont;
            }
            else {
                e.CellElement.ResetValue(VisualElement.ForeColorProperty, ValueResetFlags.Local);
                e.CellElement.ResetValue(VisualElement.FontProperty, ValueResetFlags.Local);
            }
        }

        // Grid Methods
        private void AddGridViewTemplateForSourceRows() {
            // create relation between parent and child rows to show details for items 
            // used to generate final parts grid
            var template = new GridViewTemplate();

            // Quantity is the only editable child column. radGridView1_CellBeginEdit further
            // blocks it on unsaved rows.
            var quantityColumn = new GridViewDecimalColumn("Quantity");
            quantityColumn.DecimalPlaces = 0;
            template.Columns.Add(quantityColumn);
            quantityColumn.Width = 75;

            var addedByColumn = new GridViewTextBoxColumn("AddedBy");
            addedByColumn.ReadOnly = true;
            addedByColumn.Width = 250;
            template.Columns.Add(addedByColumn);

            var saveColumn = new GridViewCheckBoxColumn("Save");
            saveColumn.IsVisible = false;
            saveColumn.ReadOnly = true;
            template.Columns.Add(saveColumn);

            var noteColumn = new GridViewTextBoxColumn("Note");
            noteColumn.ReadOnly = true;
            noteColumn.Width = 500;
            template.Columns.Add(noteColumn);

            template.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            template.AutoGenerateColumns = false;
            template.AllowAddNewRow = false;
            template.AllowColumnChooser = false;
            // Row deletion is allowed on child rows. The UserDeletingRow event this produces is
            // cancelled and handled by DeleteSelectedItems.
            template.AllowDeleteRow = true;

            radGridView1.MasterTemplate.Templates.Add(template);

            // Object-relational hierarchy: each master row's child rows are read from the
            // SourceItems collection of its bound item.
            GridViewRelation relation = new GridViewRelation(radGridView1.MasterTemplate, template);
            relation.ChildColumnNames.Add("SourceItems");

            this.radGridView1.Relations.Add(relation);
        }
        /// <summary>
        /// Colours negative values red in three columns. The casts follow each column's data type:
        /// float for Quantity, decimal for TotalPrice and int for PackagesToOrder.
        /// </summary>
        private void RadGridView1_CellFormatting(object sender, CellFormattingEventArgs e) {

            var columnName = e.Column.Name;

            // Null cells are left as they are.
            if (e.CellElement.RowInfo.Cells[columnName].Value == null) return;

            if (columnName == "Quantity") {
                var isNegative = (float)e.CellElement.RowInfo.Cells[columnName].Value < 0;
                this.FormatNegativeOrPositiveValue(e.CellElement, isNegative);
            }
            else if (columnName == "TotalPrice") {
                var isNegative = (decimal)e.CellElement.RowInfo.Cells[columnName].Value < 0;
                this.FormatNegativeOrPositiveValue(e.CellElement, isNegative);

            }
            else if (columnName == "PackagesToOrder") {
                var isNegative = (int)e.CellElement.RowInfo.Cells[columnName].Value < 0;
                this.FormatNegativeOrPositiveValue(e.CellElement, isNegative);

            }
        }

        /// <summary>
        /// Sets red for a negative value; otherwise it clears only the locally set ForeColor, which
        /// restores the theme colour on a reused cell element.
        /// </summary>
        private void FormatNegativeOrPositiveValue(GridCellElement gridCellElement, bool isNegative) {
            if (isNegative) {
                gridCellElement.ForeColor = Color.Red;
            }
            else {
                gridCellElement.ResetValue(VisualElement.ForeColorProperty, ValueResetFlags.Local);
            }
        }

        // UI Initialization Methods
        private void InitializeTooltips() {
            // Tooltips for the two add actions and the inventory checkbox; the delays are in
            // milliseconds.
            var help = new ToolTip
            {
                AutoPopDelay = 5000,
                InitialDelay = 300,
                ReshowDelay = 500,
                ShowAlways = false
            };

            help.SetToolTip(AddHardwareButton, "Add hardware and misc parts from other manufacturers");
            help.SetToolTip(AddButton, "Add a line item that adjusts (+/-) a quantity of parts, or manually adds new parts.");
            help.SetToolTip(FactorInInventory, "Check this option to show a material total that effectively removes items already in inventory. Use this for ordering material.");
        }
            
        // Properties
        public Job Job { get; set; }

        /// <summary>
        /// Filled by each print handler just before PrintReportClicked is raised, so the listener
        /// reads the report items from here.
        /// </summary>
        public FinalPartsReportItems ReportPartList { get; set; }

        /// <summary>
        /// Both services are assigned from outside this class. Saving adjustments, deleting rows
        /// and editing part-level columns all need them set beforehand.
        /// </summary>
        public MiscJobPartService MiscJobPartService { get; set; }
        public JobPartService JobPartService { get; set; }

        private MiscPart _selectedItem;
        /// <summary>
        /// Raises PropertyChanged only when a different instance is assigned.
        /// </summary>
        public MiscPart SelectedItem {
            get { return _selectedItem; }
            set {
                if (_selectedItem == value) return;
                _selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Result of the last RecompileFinalParts. Part-level edits write into its entries, and the
        /// catalog update walks it.
        /// </summary>
        public MiscPartList MiscPartList { get; private set; }

        /// <summary>
        /// Stores the job and every service, then prepares the grid. The finish check comes first.
        /// When DefaultFinish is missing from the catalog, a warning is shown, CloseClicked is
        /// raised and the method returns before the grid is filled and before the export items are
        /// adjusted. Any exception in the first block is shown in a message box, and the
        /// export-item block still runs after it.
        /// </summary>
        public void Initialize(MiscPartListGenerator miscPartListGenerator,
            FinalPartsService finalPartsService,
            Job job,
            StockListItems optimizedStocks,
            FinishService finishService,
            FileService fileService,
            VendorService vendorService,
            PartTypeService partTypeService,
            PartService partService,
            JobService jobService,
            FormNavigationService formNavigationService,
            User user,
            JobMapper jobMapper,
            string dbFilePath) {

            try {
                this.miscPartListGenerator = miscPartListGenerator;
                this.finalPartsService = finalPartsService;
                this.Job = job;
                this.user = user;

                this.optimizedStocks = optimizedStocks;
                this.finishService = finishService;
                // fileService is used by GetGridLayoutFilePath and by the export handlers that
                // open the file location.
                this.fileService = fileService;
                this.vendorService = vendorService;
                this.partTypeService = partTypeService;
                this.partService = partService;
                this.jobService = jobService;
                this.jobMapper = jobMapper;
                this.formNavigationService = formNavigationService;

                this.dbFilePath = dbFilePath;
                this.finishes = finishService.Find();
            
                // Exact, case-sensitive name comparison against the loaded catalog.
                if (!this.finishes.Any(f => f.Name == job.DefaultFinish)) {
                    // For Issue ID 1415 - Catch data where the job finish has been renamed and show message to tell them to recycle the finish. 
                    MessageBox.Show("The Job finish '" + job.DefaultFinish + "' does not match any finishes in the catalog. You must reapply the finish to the job from the Jobs list window to ensure accurate and consistent results.", "Finish Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.CloseClicked?.Invoke();
                    return;
                }

                // fill part type drop down list
                ((GridViewComboBoxColumn)this.radGridView1.Columns["PartType"]).DataSource = partTypeService.FindAll();
            
                // set summary row by units price value
                PriceByUnitsCheckbox.Checked = Job.Settings.ProratePackagePrices;

                // The layout is restored before the summary row is added and before the data is
                // bound. Setting PriceByUnitsCheckbox.Checked above raises CheckedChanged when the
                // value differs, which sets the TotalPrice expression and saves the job.
                this.LoadLayout();
            
                // add grid summary     
                this.AddGridSummaryRow();
                
                // Builds MiscPartList and binds its sums to the grid for the first time.
                this.RecompileFinalParts();
            }
            catch (Exception e) {
                MessageBox.Show("Error while loading Final Parts window: " + e.ToString());
            }

            try {
                // Each vendor-specific export item is hidden and disabled unless that vendor's
                // name appears in the database path; the match is case-sensitive. An exception
                // here only skips the remaining visibility changes.
                if (!this.dbFilePath.Contains("Trulite")) {
                    this.TruliteExportButton.Visibility = ElementVisibility.Collapsed;
                    this.TruliteExportButton.Enabled = false;
                }

                if (!this.dbFilePath.Contains("YKK")) {
                    this.YkkOrderExportButton.Visibility = ElementVisibility.Collapsed;
                    this.YkkOrderExportButton.Enabled = false;

                }
            } catch {
                //Ignore cosmetic button error
            }
        }

        // rad grid view helper methods
        private void AddGridSummaryRow() {
            // Builds one summary row that sums TotalPrice, TotalWeight and TotalPriceByUnit, and
            // pins it at the bottom. PriceByUnitsCheckbox_CheckedChanged removes this row and adds
            // a new one.
            GridViewSummaryRowItem summaryRowItem = new GridViewSummaryRowItem();

            summaryRowItem.Add(new GridViewSummaryItem("TotalPrice", "Total: {0:C}", GridAggregateFunction.Sum));
            summaryRowItem.Add(new GridViewSummaryItem("TotalWeight", "Total Weight: {0}", GridAggregateFunction.Sum));
            summaryRowItem.Add(new GridViewSummaryItem("TotalPriceByUnit", "Total (By Unit): {0:C}", GridAggregateFunction.Sum));

            radGridView1.BottomPinnedRowsMode = GridViewBottomPinnedRowsMode.Fixed;
            radGridView1.SummaryRowsBottom.Add(summaryRowItem);

            // SummaryRows[0] is taken to be the row just added, which holds while there is a
            // single bottom summary row.
            var summaryRow = radGridView1.MasterView.SummaryRows[0];
            summaryRow.IsPinned = true;
            summaryRow.PinPosition = PinnedRowPosition.Bottom;
        }

        /// <summary>
        /// Full rebuild. The generator compiles first, because CreateFinalPartsList reads
        /// GeneratedMiscParts and AddedMiscParts from it. The result replaces MiscPartList, and the
        /// grid is then rebound to its sums.
        /// </summary>
        public void RecompileFinalParts() {
            this.miscPartListGenerator.CompileMiscPartList();
            this.MiscPartList = this.finalPartsService.CreateFinalPartsList(this.Job, this.optimizedStocks, this.miscPartListGenerator.GeneratedMiscParts, this.miscPartListGenerator.AddedMiscParts);
            this.RefreshFinalPartsSumItems();
        }
        /// <summary>
        /// Rebinds the grid to per-part sums of the current MiscPartList without recompiling,
        /// passing the inventory checkbox state to GetFinalPartsItemSums.
        /// </summary>
        private void RefreshFinalPartsSumItems() {
            var currentlySelectedRow = this.radGridView1.SelectedRows.FirstOrDefault();
            var selectedPartNumber = (currentlySelectedRow?.DataBoundItem as MiscPart)?.PartNumber;
            var currentIsExpanded = false;
            if (currentlySelectedRow != null) {
                currentIsExpanded = currentlySelectedRow.IsExpanded;
            }
            
            var misc = this.finalPartsService.GetFinalPartsItemSums(this.MiscPartList, FactorInInventory.Checked);

            // Replacing DataSource rebuilds every grid row from the new sums.
            this.radGridView1.DataSource = misc;
        }

        /// <summary>
        /// Works on a snapshot of the selected rows. A summed row is handled as a whole by
        /// RemoveSumItem, and a child row by RemoveSourceItem. RecompileFinalParts runs once after
        /// the loop, and only when something changed, since it rebinds the grid.
        /// </summary>
        public void DeleteSelectedItems() {
        try {
            var modified = false;
            var gridRows = this.radGridView1.SelectedRows.ToArray();
            foreach (var gridRow in gridRows) {
                var databondItem = gridRow.DataBoundItem;
                var finalPartsSumItem = databondItem as FinalPartsSumItem;

                if (finalPartsSumItem != null) {
                    // The call sits before || so it runs for every row, even after modified is
                    // already true.
                    modified = this.RemoveSumItem(finalPartsSumItem) || modified;
                    continue;
                }

                var miscPart = databondItem as MiscPart;
                if (miscPart != null) {
                    modified = this.RemoveSourceItem(miscPart) || modified;
                }
            }

            if (modified) RecompileFinalParts();
        }
        catch (Exception ex) {
            MessageBox.Show("Error removing item(s): " + ex.Message);
        }
    }

        /// <summary>
        /// Brings a summed row to zero. Saved non-inventory rows are deleted, and then a saved
        /// negative copy of the first generated row cancels the generated amount. Example:
        /// generated 10 plus a saved +2 makes 12. The +2 is deleted and a -10 row is added, so the
        /// total becomes 0 and the row is drawn grey and struck out. Inventory rows are never
        /// touched.
        /// </summary>
        private bool RemoveSumItem(FinalPartsSumItem item) {
            var modified = false;

            // remove entire parts list item (set negative to 0 for every saved record)
            var saveItems = item.SourceItems.Where(mp => mp.Save && mp.AddedBy != "Inventory" );
            foreach (var savedItem in saveItems) {
                modified = this.RemoveSourceItem(savedItem) || modified;
            }

            // if there are no records then we need to just make a simple negative record to compensate for all the generated parts
            var positiveSaveItem = item.SourceItems.FirstOrDefault(mp => !mp.Save);
            if (positiveSaveItem != null) {
                // add a negative record to account for all the generated parts
                modified = this.AddANegativeQuantityAdjustmentFor0Sum(positiveSaveItem) || modified;
            }
            return modified;
        }

        /// <summary>
        /// Inventory rows are refused with a message and count as unchanged. An unsaved (generated)
        /// row is not stored, so it is cancelled with a saved negative copy. A saved row is deleted
        /// by its Id.
        /// </summary>
        private bool RemoveSourceItem(MiscPart finalPartListItem) {
            if (finalPartListItem.AddedBy == "Inventory") {
                MessageBox.Show("One or more items you are attempting to remove is from your inventory of stocks.\r\nYou must remove it from the stocks tab of the Optimizer window.");
                return false;
            }

            // if it's something manually added by a user that isn't in the generated parts list then we can just delete it
            if (!finalPartListItem.Save) {
                return this.AddANegativeQuantityAdjustmentFor0Sum(finalPartListItem);
            }

            this.MiscJobPartService.Delete(finalPartListItem.Id);

            return true;
        }

        /// <summary>
        /// Stores a saved deep copy with the quantity negated, so the pair sums to zero: a
        /// generated row of 7 gets a saved row of -7. Always reports a change.
        /// </summary>
        private bool AddANegativeQuantityAdjustmentFor0Sum(MiscPart finalPartListItem) {
            var itemCopy = finalPartListItem.DeepCopy();
            itemCopy.Save = true;
            itemCopy.Quantity = -itemCopy.Quantity;

            this.MiscJobPartService.InsertOrReplace(itemCopy);

            return true;
        }

        /// <summary>
        /// Per-user layout file: Grid Layouts\FinalPartsList.json under the local user settings
        /// location.
        /// </summary>
        protected override string GetGridLayoutFilePath() {
            return Path.Combine(fileService.GetLocalUserSettingsLocation(), "Grid Layouts", "FinalPartsList.json");
        }

        /// <summary>
        /// Styles each row by its state. A summed row with quantity 0 or less is grey and struck
        /// out. A summed row with any saved source row is bold, and other summed rows are reset. A
        /// child row is bold when it is saved. Row elements are reused while scrolling, so the
        /// reset branches clear styles left over from earlier rows.
        /// </summary>
        private void radGridView1_RowFormatting(object sender, RowFormattingEventArgs e) {
            var rowInfo = e.RowElement.RowInfo;

            var isSumItem = rowInfo.DataBoundItem as FinalPartsSumItem;
            if (isSumItem != null) {
                if (isSumItem.Quantity <= 0) {
                    this.MakeRowTextGray(e);
                }
                else if (isSumItem.SourceItems.Any(i => i.Save)) {
                    MakeRowTextBold(e);
                }
                else {
                    ResetRowStylesToDefaults(e);
                }
                return;
            }

            if (RowWasModifiedByUser(rowInfo)) {
                MakeRowTextBold(e);
            } else {
                ResetRowStylesToDefaults(e);
            }
            
        }

        /// <summary>
        /// True only for a bound MiscPart with Save set. Summed rows never reach this check,
        /// because RowFormatting returns earlier for them.
        /// </summary>
        private static bool RowWasModifiedByUser(GridViewRowInfo rowInfo) {
            var isMiscPart = rowInfo.DataBoundItem as MiscPart;
            return isMiscPart != null && isMiscPart.Save;
        }

        private static void MakeRowTextBold(RowFormattingEventArgs e) {
            e.RowElement.Font = new Font(e.RowElement.Font, FontStyle.Bold);
            e.RowElement.ForeColor = Color.Black;
        }

        /// <summary>
        /// Applies strikeout as well as grey text.
        /// </summary>
        private void MakeRowTextGray(RowFormattingEventArgs e) {
            e.RowElement.Font = new Font(e.RowElement.Font, FontStyle.Strikeout);
            e.RowElement.ForeColor = Color.Gray;
        }

        /// <summary>
        /// Clears the local font style, font and colour so the row falls back to the theme.
        /// </summary>
        private static void ResetRowStylesToDefaults(RowFormattingEventArgs e) {
            e.RowElement.ResetValue(VisualElement.CustomFontStyleProperty, ValueResetFlags.Local);
            e.RowElement.ResetValue(VisualElement.FontProperty, ValueResetFlags.Local);
            e.RowElement.ResetValue(VisualElement.ForeColorProperty, ValueResetFlags.Local);
        }

        /// <summary>
        /// Routes an edited value by column and by kind of row. Description, PackageQuantity,
        /// Multiplier, UnitPrice, PartType and Supplier exist only on summed rows and are written
        /// to the job part. Any other edit on a summed row, such as Quantity, becomes a manual
        /// adjustment row. Edits on child rows go to SaveManualEditToFinalPartRow.
        /// </summary>
        private void radGridView1_CellValueChanged(object sender, GridViewCellEventArgs e) {
            try {
                // Typing in the filter row also raises this event, but those values are filter
                // criteria, not data.
                if (e.Row is GridViewFilteringRowInfo) { return; }

                var columnName = e.Column.Name;

                // Save is hidden and read-only, so a change to it is not treated as a user edit.
                if (columnName == "Save") { return; }
                
                if (columnName == "Description" || columnName == "PackageQuantity" || columnName == "Multiplier" || columnName == "UnitPrice" || columnName == "PartType" || columnName == "Supplier") {
                    var miscPartSumItem = (FinalPartsSumItem)e.Row.DataBoundItem;
                    this.UpdateAJobPartProperty(miscPartSumItem, columnName);
                    return;
                }

                var sumItem = e.Row.DataBoundItem as FinalPartsSumItem;
                if (sumItem != null) {
                    this.AddOrModifyLineItemAdjustment(sumItem);
                    // The new adjustment was appended to SourceItems, so the child rows are
                    // redrawn to show it without a full rebind.
                    VisuallyRefreshChildRows(e);
                    return;
                }

                var finalPartListItem = e.Row.DataBoundItem as MiscPart;
                if (finalPartListItem != null) {
                    SaveManualEditToFinalPartRow(columnName, e, finalPartListItem);
                }
            }
            catch (Exception ex) {
                MessageBox.Show("Error while updating value for cell: " + ex.ToString());
            }
        }

        /// <summary>
        /// An edit on a child row: saved rows (manual adjustments and added parts) are stored and the
        /// totals rebuilt; generated rows are not stored, they are made again by every compile.
        /// </summary>
        private void SaveManualEditToFinalPartRow(string columnName, GridViewCellEventArgs e, MiscPart finalPartListItem) {
            if (!finalPartListItem.Save) return;

            this.MiscJobPartService.InsertOrReplace(finalPartListItem);
            this.RefreshFinalPartsSumItems();
        }

        /// <summary>
        /// Writes one part-level column from a summed row to three places: the stored job part
        /// through JobPartService, every MiscPartList entry with the same PartId, and the matching
        /// Job.Parts entry. The grid is not rebound here; the summed row already holds the new
        /// value.
        /// </summary>
        private void UpdateAJobPartProperty(MiscPart miscPartSumItem, string columnName) {
        var finalPartsInSum = this.MiscPartList;

        // Reloaded from the service on every edit, so each update starts from the stored job part
        // rather than from the Job.Parts object.
        var jobPart = this.JobPartService.FindOne(miscPartSumItem.PartId, this.Job.Id);
        if (columnName == "Description") {
            jobPart.Description = miscPartSumItem.Description;
            this.JobPartService.Update(jobPart, this.Job.Id);

            // update the generated parts if this was selected
            foreach (var peFinalPart in finalPartsInSum) {
                if (peFinalPart.PartId == jobPart.PartID) {
                    peFinalPart.Description = miscPartSumItem.Description;
                }
            }
            this.Job.Parts[jobPart.PartID].Description = jobPart.Description;
        }
        else if (columnName == "PackageQuantity") {
            jobPart.PackageQuantity = miscPartSumItem.PackageQuantity;
            this.JobPartService.Update(jobPart, this.Job.Id);

            foreach (var peFinalPart in finalPartsInSum) {
                if (peFinalPart.PartId == jobPart.PartID) {
                    // List entries get 1 in place of 0 while the job part keeps the 0. So entering
                    // 0 stores 0, but the entries in the list use a package size of 1.
                    peFinalPart.PackageQuantity = (jobPart.PackageQuantity != 0) ? jobPart.PackageQuantity : 1;
                }
            }

            this.Job.Parts[jobPart.PartID].PackageQuantity = jobPart.PackageQuantity;
        }
        else if (columnName == "Multiplier") {
            jobPart.Multiplier = miscPartSumItem.Multiplier;
            this.JobPartService.Update(jobPart, this.Job.Id);
            
            foreach (var peFinalPart in finalPartsInSum) {
                if (peFinalPart.PartId == jobPart.PartID) {
                    peFinalPart.Multiplier = jobPart.Multiplier;
                }
            }

            this.Job.Parts[jobPart.PartID].Multiplier = jobPart.Multiplier;
        }
        else if (columnName == "UnitPrice") {

            // Lookup old finish index and use it to allow user to enter a new price. Trying to find a match for the selected finish name first,
            // finding any other index that mathes a finish or just defaulting to index 0. This allows users to change prices even if they
            // change a finish - for example if they change a mill finish to an anodized finish they would typically just want a new price
            // for what is now the anodized finish, even though the misc part line from the generator may have originally had a value for 
            // the mill finish that didn't make sense with the anodized finish.

            // Try to find the finish in the miscPart finish name column. This often will not match anything if the misc part was generated by the optimizer.
            var index = this.finishes.FirstOrDefault(f => f.Name == miscPartSumItem.FinishName)?.Index ?? -1;


        // If we didn't find anything try to find a default finish to
        // use when we don't have a match.
        if (index == -1) {
            index = this.finishes.FirstOrDefault(f => f.Name == "Mill")?.Index ?? -1;
        }

        // If we didn't find the Mill finish, assume Mill will be coming back as index 0.
        if (index == -1) {
            index = 0;
        }

        // Linear search for the finish at the chosen index; its Name is needed for a new
        // PartFinish and for the row's FinishName.
        Finish targetFinish = null;
        foreach (var item in this.finishes) {
            if (item.Index == index) {
                targetFinish = item;
                break;
            }
        }

        // When the job part has no finish at this index, one is added both to the stored part and,
        // as a separate object, to Job.Parts; otherwise the price at that index is replaced in
        // both. Example: the row's finish is not in the catalog, Mill sits at index 2 and the part
        // has no index-2 entry yet, so a PartFinish with index 2 and the entered price is added.
        if (!jobPart.Finishes.Any(f => f.Index == targetFinish.Index)) {
                jobPart.Finishes.Add(new PartFinish() { FinishName = targetFinish.Name, Index = index, UnitPrice = miscPartSumItem.UnitPrice });
                this.JobPartService.Update(jobPart, this.Job.Id);
                this.Job.Parts[jobPart.PartID].Finishes.Add(new PartFinish() { FinishName = targetFinish.Name, Index = index, UnitPrice = miscPartSumItem.UnitPrice });
            }
            else {
                jobPart.SetPrice(index, miscPartSumItem.UnitPrice);
                this.JobPartService.Update(jobPart, this.Job.Id);
                this.Job.Parts[jobPart.PartID].SetPrice(index, miscPartSumItem.UnitPrice);
            }

            foreach (var finalPart in finalPartsInSum) {
                if (finalPart.PartId == jobPart.PartID) {
                    finalPart.UnitPrice = miscPartSumItem.UnitPrice;
                }
            }

            // The row now shows the finish whose price was just set.
            miscPartSumItem.FinishName = targetFinish.Name;
        }
        else if (columnName == "PartType") {
            jobPart.PartType = miscPartSumItem.PartType;
            this.JobPartService.Update(jobPart, this.Job.Id);

            foreach (var finalPart in finalPartsInSum) {
                if (finalPart.PartId == jobPart.PartID) {
                    finalPart.PartType = jobPart.PartType;
                }
            }

            this.Job.Parts[jobPart.PartID].PartType = jobPart.PartType;
        }
        else if (columnName == "Supplier") {
            jobPart.Supplier = miscPartSumItem.Supplier;
            this.JobPartService.Update(jobPart, this.Job.Id);

            foreach (var finalPart in finalPartsInSum) {
                if (finalPart.PartId == jobPart.PartID) {
                    finalPart.Supplier = jobPart.Supplier;
                }
            }

            this.Job.Parts[jobPart.PartID].Supplier = jobPart.Supplier;
        }
        }

        /// <summary>
        /// Invalidates each child row and refreshes every cell's view so that values changed in the
        /// bound objects are drawn.
        /// </summary>
        private static void VisuallyRefreshChildRows(GridViewCellEventArgs e) {
            foreach (var childRow in e.Row.ChildRows) {
                childRow.InvalidateRow();
                foreach (GridViewCellInfo cell in childRow.Cells) {
                    cell.ViewInfo.Refresh();
                }
            }
        }

        /// <summary>
        /// Turns an edited total on a summed row into one new saved row, leaving earlier adjustment
        /// rows as they are. The generated, inventory and saved quantities are all read before the
        /// new row is appended, so the new row is not counted in its own calculation.
        /// </summary>
        private void AddOrModifyLineItemAdjustment(FinalPartsSumItem sumItem) {
            var unitCount = this.GetGeneratedQuantity(sumItem);
            var existingInventory = -this.GetInventoryQuantity(sumItem);
            var existingAdjustments = sumItem.SourceItems.Where(mp => mp.Save && mp.AddedBy != "Inventory").Sum(mp => mp.Quantity);

            // The first source row serves as the template for the part, finish and price fields.
            // The copy's note is cleared, it is marked as saved and it is labelled as a manual
            // adjustment.
            var itemCopy = sumItem.SourceItems.First().DeepCopy();
            itemCopy.Note = null;
            itemCopy.Save = true;
            itemCopy.AddedBy = "Manual Adjustment";
            // Appended to SourceItems so the child list shows it before the next recompile.
            sumItem.SourceItems.Add(itemCopy);
            
            // The new row's quantity is chosen so generated + inventory + saved rows + this
            // adjustment equals the edited total. Example: generated 10, inventory -4, no saved
            // rows, user sets the total to 3:
            // existingInventory is 4, so the quantity is (3 + 4) - 10 = -3, and 10 - 4 - 3 = 3.
            itemCopy.Quantity = (sumItem.Quantity + existingInventory) - unitCount - existingAdjustments;

            this.MiscJobPartService.InsertOrReplace(itemCopy);
        }

        /// <summary>
        /// Generated quantity is the quantity of the first unsaved source row, or 0 when the sum
        /// has none.
        /// </summary>
        private float GetGeneratedQuantity(FinalPartsSumItem sumItem) {
            var posItem = sumItem.SourceItems.FirstOrDefault(mp => !mp.Save);

            // alternatively we could use optimizerReportPartList.StockID = 'new'
            return posItem?.Quantity ?? 0;
        }

        /// <summary>
        /// Quantity of the first row added by inventory, or 0 when there is none.
        /// </summary>
        private float GetInventoryQuantity(FinalPartsSumItem sumItem) {
            var invItem = sumItem.SourceItems.FirstOrDefault(mp => mp.AddedBy == "Inventory");

            return invItem?.Quantity ?? 0;
        }

        /// <summary>
        /// Summed and child rows both bind MiscPart instances, so either can become SelectedItem.
        /// SelectedItemChanged is raised after the PropertyChanged that the setter raises for a new
        /// instance.
        /// </summary>
        private void gridViewHelper_SelectedItemChanged(object sender, CurrentRowChangedEventArgs e) {
            this.SelectedItem = (MiscPart)e.CurrentRow.DataBoundItem;
            this.SelectedItemChanged?.Invoke();
        }

        /// <summary>
        /// Rejects a blank description, a negative package quantity or a negative multiplier by
        /// cancelling the edit and setting the row's ErrorText. A valid value clears ErrorText, and
        /// zero is accepted for both numbers.
        /// </summary>
        private void gridViewHelper_CellValidating(object sender, CellValidatingEventArgs e) {
            var column = e.Column as GridViewDataColumn;
            if (column.Name == "Description") {
                var value = (string)e.Value;
                if (string.IsNullOrWhiteSpace(value) || value.Trim() == string.Empty) {
                    e.Cancel = true;
                    ((GridViewDataRowInfo)e.Row).ErrorText = "Description cannot be empty";
                }
                else {
                    ((GridViewDataRowInfo)e.Row).ErrorText = string.Empty;
                }
            }

            if (column.Name == "PackageQuantity") {
                var value = (int)e.Value;
                if (value < 0) {
                    e.Cancel = true;
                    ((GridViewDataRowInfo)e.Row).ErrorText = "Package Quantity cannot be negative.";
                }
                else {
                    ((GridViewDataRowInfo)e.Row).ErrorText = string.Empty;
                }
            }

            if (column.Name == "Multiplier") {
                var value = (float)e.Value;
                if (value < 0) {
                    e.Cancel = true;
                    ((GridViewDataRowInfo)e.Row).ErrorText = "Multiplier cannot be negative.";
                }
                else {
                    ((GridViewDataRowInfo)e.Row).ErrorText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Clears the grid's Tag after each row update.
        /// </summary>
        private void gridViewHelper_RowUpdated(object sender, RowValidatedEventArgs e) {
            this.radGridView1.Tag = null;
        }

        /// <summary>
        /// The grid never removes a row by itself. The delete is cancelled and turned into
        /// adjustments or deletions over all selected rows.
        /// </summary>
        private void radGridView1_UserDeletingRow(object sender, GridViewRowCancelEventArgs e) {
            e.Cancel = true;
            DeleteSelectedItems();        
        }

        private void ClearFilterButton_Click(object sender, EventArgs e) {
            this.radGridView1.FilterDescriptors.Clear();
        }

        private void radGridView1_GroupSummaryEvaluate(object sender, GroupSummaryEvaluationEventArgs e) {
        }

        /// <summary>
        /// Applies one multiplier from a dialog to every top-level part row. Each bound row gets
        /// the value, and its PartId is collected. Each id is then saved with UpdateMultiplier and
        /// copied into Job.Parts when the key exists, and the list is recompiled.
        /// </summary>
        private void ChangeMultipliersToolButton_Click(object sender, EventArgs e) {
            double? multiplier = null;
            this.formNavigationService.ShowDialog("ChangeMultipliersView", (result) => {
                multiplier = result as double?;
            });

            if (multiplier == null) return;  // canceled dialog

            var multiplierValue = (float)multiplier;
            var updatedPartIds = new HashSet<int>();

            try {
                // Exceptions in this loop are swallowed; ids gathered before a failure are still
                // saved below.
                foreach (var gridRow in this.radGridView1.ChildRows) {
                        if (gridRow.DataBoundItem != null) {
                        var miscPart = (MiscPart)gridRow.DataBoundItem;
                        updatedPartIds.Add(miscPart.PartId);
                        miscPart.Multiplier = multiplierValue;
                        gridRow.InvalidateRow();
                    }
                }
            }
            catch {
            }


            foreach (var id in updatedPartIds) {
                JobPartService.UpdateMultiplier(this.Job.Id, id, multiplierValue);
                if (this.Job.Parts.ContainsKey(id)) this.Job.Parts[id].Multiplier = multiplierValue;
            }

            this.RecompileFinalParts();
        }

        /// <summary>
        /// Builds report items from the grid's top-level bound rows, grouped by PartId,
        /// StockLength, HardwareCat and FinishName with quantities summed. Printing and every
        /// export share this method.
        /// </summary>
        private FinalPartsReportItems GeneratePrintedReportLineItems() {
            var lineItems = new MiscPartList();
            foreach (var row in this.radGridView1.ChildRows) {
                if (row.DataBoundItem != null) lineItems.Add((MiscPart)row.DataBoundItem);
            }

            // Package quantity, unit price and part number come from the first row of each group.
            var modList = lineItems.GroupBy(i => new { i.PartId, i.StockLength, i.HardwareCat, i.FinishName }).Select(g =>
                new {
                    FinishName = g.Key.FinishName,
                    StockLength = g.Key.StockLength,
                    PartId = g.Key.PartId,
                    Quantity = g.Sum(i => i.Quantity),
                    PackageQuantity = g.First().PackageQuantity,
                    HardwareCat = g.Key.HardwareCat,
                    UnitPrice = g.FirstOrDefault().UnitPrice,
                    PartNumber = g.FirstOrDefault().PartNumber
                });

            
            var items = new FinalPartsReportItems();
            var partDictionary = this.Job.Parts;
            foreach (var item in modList) {

                // Report breaks if part quantity <= 0
                if (item.Quantity <= 0) { continue; }

                Part part = null;
                // Category 0 parts come from Job.Parts. Other categories get a Part built from the
                // first grid row with the same PartId and HardwareCat.
                if (item.HardwareCat == 0) {
                    part = partDictionary[item.PartId];
                }
                else {
                        part = this.GetPartFromMiscPart(lineItems.FirstOrDefault(p => p.PartId == item.PartId && p.HardwareCat == item.HardwareCat));
                }

                // Quantities round up. A total of 24.2 becomes 25, and with a package quantity of
                // 10 it needs ceil(24.2 / 10) = 3 packages; a package quantity of 0 or less
                // divides by 1. The unit price scales with stock length: a price of 10 for a 288
                // part at 144 stock gives 10 × 144 / 288 = 5, and the price is kept when either
                // length is 0. An unknown finish name becomes a Finish with only that Name.
                items.Add(new FinalPartsReportItem
                {
                    PartNumber = item.PartNumber,
                    Finish = this.finishes.FirstOrDefault(f => f.Name == item.FinishName) ?? new Finish() { Name = item.FinishName },
                    PartId = item.PartId, StockLength = item.StockLength, Quantity = (int)Math.Ceiling(item.Quantity),
                    Part = part, PackageQuantity = item.PackageQuantity,
                    PackagesToOrder = (int)Math.Ceiling(item.Quantity / (item.PackageQuantity > 0 ? item.PackageQuantity : 1)),
                    UnitPrice = (part.StockLength > 0 && item.StockLength > 0) ? item.UnitPrice * (decimal)item.StockLength / (decimal)part.StockLength : item.UnitPrice
                });
            }

            return items;
        }

        /// <summary>
        /// Builds a Part from a hardware row, with a single finish at index 0 that carries the
        /// row's finish name and unit price.
        /// </summary>
        private Part GetPartFromMiscPart(MiscPart miscPart) {
            return new Part {
                PartID = miscPart.PartId,
                PartNumber = miscPart.PartNumber, 
                PackageQuantity = miscPart.PackageQuantity,
                StockLength = miscPart.StockLength,
                PartType = miscPart.PartType,
                Description =  miscPart.Description,
                Multiplier = miscPart.Multiplier,
                Supplier = miscPart.Supplier,
                Weight = miscPart.Weight,
                Finishes = new List<PartFinish>{ new PartFinish{ Index = 0, FinishName =  miscPart.FinishName, UnitPrice = miscPart.UnitPrice}}
            };
        }

        private void CloseButton_Click(object sender, EventArgs e) {
            this.CloseClicked?.Invoke();
        }

        /// <summary>
        /// Opens the line-item dialog for this job and recompiles when it returns a result; any
        /// exception is swallowed.
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e) {
            try {
                var _params = new DialogParameters();
                _params.Add("jobId", this.Job.Id);

                this.formNavigationService.ShowDialog("FinalPartDetailsView", _params, (result) => {
                    if (result != null)
                        this.RecompileFinalParts();
                });
            }
            catch (Exception) {
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e) {
            this.DeleteSelectedItems();
        }

        /// <summary>
        /// Summed rows are editable; the template already leaves only Quantity editable on child
        /// rows.
        /// </summary>
        private void radGridView1_CellBeginEdit(object sender, GridViewCellCancelEventArgs e) {
            if (e.Row.DataBoundItem == null) return;

            var databondItem = e.Row.DataBoundItem;
            var finalPartsSumItem = databondItem as FinalPartsSumItem;
            
            if (finalPartsSumItem != null) {
                    return;
            }

            var miscPart = databondItem as MiscPart;
            // Quantity on an unsaved (generated) child row cannot be edited.
            if (e.Column.Name == "Quantity" && !miscPart.Save) {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Each print item rebuilds ReportPartList before raising PrintReportClicked with its
        /// report type: 0 here, 1 for the basic report and 2 for the report without prices. Errors
        /// are logged and shown.
        /// </summary>
        private void PrintReportFull_Click(object sender, EventArgs e) {
            try {
                this.ReportPartList = this.GeneratePrintedReportLineItems();
                this.PrintReportClicked?.Invoke(0);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), ReportErrorCaption);
            }
        }

        private void PrintReportSimplifiedButton_Click(object sender, EventArgs e) {
            try {
                this.ReportPartList = this.GeneratePrintedReportLineItems();
                this.PrintReportClicked?.Invoke(1);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), ReportErrorCaption);
            }
        }

        private void PrintReportNoPricesButton_Click(object sender, EventArgs e) {
            try {
                this.ReportPartList = this.GeneratePrintedReportLineItems();
                this.PrintReportClicked?.Invoke(2);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), ReportErrorCaption);
            }
        }

        /// <summary>
        /// Writes FinalParts.csv into the Jobs\&lt;job name&gt; folder beside the directory of the
        /// job's VendorPath, using the first vendor's name. Unlike the other exports, it does not
        /// open the file location afterwards.
        /// </summary>
        private void CsvExportButton_Click(object sender, EventArgs e) {
            try {
                var vendor = this.vendorService.FindFirst();
                var exportService = new FinalPartsExportService();

                var finalPartsItems = this.GeneratePrintedReportLineItems();

                // Final Parts List Export
                var exportFilePath = Path.Combine(Path.GetDirectoryName(this.Job.VendorPath), "Jobs", this.Job.Name, "FinalParts.csv");
                exportService.ExportCsvToFile(finalPartsItems, vendor.VendorName, this.Job.Name, exportFilePath);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), "Error During Export");
            }
        }

        /// <summary>
        /// Vendor-format text export written to the same Jobs folder; the location is opened
        /// afterwards.
        /// </summary>
        private void TruliteExportButton_Click(object sender, EventArgs e) {
            try {
                var finalPartsItems = this.GeneratePrintedReportLineItems();
                var exportService = new FinalPartsExportService();

                // Final Parts List Export for TRULITE Formatting
                var exportFilePath = Path.Combine(Path.GetDirectoryName(this.Job.VendorPath), "Jobs", this.Job.Name, "FinalParts (Trulite).txt");
                exportService.ExportTruliteCsvToFile(this.Job, finalPartsItems, exportFilePath);
                this.fileService.OpenFileLocation(exportFilePath);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), "Error During Trulite Export");
            }
        }

        /// <summary>
        /// Adds hardware chosen in the hardware list dialog. Each selected part becomes a saved
        /// MiscPart with quantity 1, HardwareCat 1 and the price for the finish chosen in the
        /// dialog. The list is recompiled once, after all the parts are stored.
        /// </summary>
        private void AddHardwareButton_Click(object sender, EventArgs e) {
            HardwareInsertPartResult partSelectionResult = null;

            var _params = new DialogParameters();
            _params.Add("mode", "select");
            this.formNavigationService.ShowDialog("HardwareListView", _params, (result) => {
                partSelectionResult = result as HardwareInsertPartResult;
            });

            if (partSelectionResult == null || !partSelectionResult.Parts.Any()) {
                return;
            }

            var suppliers = partSelectionResult.Suppliers;
            foreach (var part in partSelectionResult.Parts) {
                string supplier = null;
                // A supplier id missing from the dictionary leaves supplier null.
                suppliers.TryGetValue(part.SupplierId, out supplier);

                var newHardwareItem = new MiscPart {
                    ComponentType = "Hardware",
                    AddedBy = "Hrdwr - Added",
                    HardwareCat = 1,
                    Quantity = 1,
                    JobId = this.Job.Id,
                    Save = true,
                    Handling = PartHandling.ProrateLinearFt,
                    Supplier = supplier,
                    PartNumber = part.PartNumber,
                    PartId = part.PartID,
                    Description = part.Description,
                    UnitPrice = part.GetPriceOrDefault(partSelectionResult.Finish.Index),
                    Multiplier = part.Multiplier,
                    PackageQuantity = part.PackageQuantity,
                    PartType = part.PartType,
                    FinishName = partSelectionResult.Finish.Name,
                    Weight = part.Weight
                };
                MiscJobPartService.InsertOrReplace(newHardwareItem);
            }

            this.RecompileFinalParts();
        }

        /// <summary>
        /// Copies job-part edits back to the master catalog after the user confirms. Each PartId in
        /// MiscPartList that is present in Job.Parts is matched to a catalog part by part number.
        /// Only description, part type, package quantity and the finish list are copied; multiplier
        /// and supplier are not.
        /// </summary>
        private void UpdateMasterPartsFromFinalParts() {
            var result = MessageBox.Show("This will copy modifications made to parts in this job to the main catalog.\r\n\r\nIncluded Fields:\r\nDescription\r\nPart Type\r\nPackage Quantity\r\nPrices\r\n\r\nDo you want to continue?",
                "Overwrite Parts in Main Catalog?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result != DialogResult.OK) return;

            var updatedParts = new HashSet<string>();
            foreach (var part in this.MiscPartList) {
                if (!this.Job.Parts.ContainsKey(part.PartId)) continue;
                var jobPart = this.Job.Parts[part.PartId];
                // The set skips repeat updates when several list entries share a part number.
                if (updatedParts.Contains(jobPart.PartNumber)) continue;
                var masterPart = this.partService.FindOne(jobPart.PartNumber);
                if (masterPart == null) continue;

                masterPart.Description = jobPart.Description;
                masterPart.PartType = jobPart.PartType;
                masterPart.PackageQuantity = jobPart.PackageQuantity;
                // ToList gives the catalog part its own list, holding the job part's finish
                // entries.
                masterPart.Finishes = jobPart.Finishes.ToList();
                this.partService.Update(masterPart);

                updatedParts.Add(jobPart.PartNumber);
            }

            MessageBox.Show("The parts were successfully updated in the main catalog.");
        }

        private void UpdateMasterPartsButton_Click(object sender, EventArgs e) {
            try {
                this.UpdateMasterPartsFromFinalParts();
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format("Error while syncing job parts to catalog: {0}", ex.Message), "Error Updating Catalog Parts");
            }
        }

        private void GtsExportButton_Click(object sender, EventArgs e) {
            try {
                var finalPartsItems = this.GeneratePrintedReportLineItems();
                var exportService = new FinalPartsExportService();

                // Final Parts List Export for GTS Formatting
                var exportFilePath = Path.Combine(Path.GetDirectoryName(this.Job.VendorPath), "Jobs", this.Job.Name, "FinalParts (GTS).txt");
                exportService.ExportGtsCsvToFile(this.Job, finalPartsItems, exportFilePath);
                this.fileService.OpenFileLocation(exportFilePath);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), "Error During GTS Export");
            }
        }

        /// <summary>
        /// Switches how TotalPrice is computed and saves the choice in the job settings. Example:
        /// quantity 25, package quantity 10 (3 packages), unit price 2 and multiplier 1.5 give 3 ×
        /// 10 × 2 × 1.5 = 90 by package and 25 × 2 × 1.5 = 75 by unit. A negative quantity totals 0
        /// either way.
        /// </summary>
        private void PriceByUnitsCheckbox_CheckedChanged(object sender, EventArgs e) {
            if (PriceByUnitsCheckbox.Checked) {
                this.radGridView1.Columns["TotalPrice"].Expression = "IIF(Quantity < 0, 0, Quantity * UnitPrice * Multiplier) ";
            }
            else {
                this.radGridView1.Columns["TotalPrice"].Expression = "IIF(Quantity < 0, 0, PackagesToOrder * PackageQuantity * UnitPrice * Multiplier) ";
            }

            // The job is mapped to its model and written through jobService on every toggle,
            // including one caused by Initialize setting Checked.
            Job.Settings.ProratePackagePrices = PriceByUnitsCheckbox.Checked;
            this.jobService.Update(this.jobMapper.MapToModel(this.Job, false));

            // remove grid summary   
            var gridSummaryRow = this.radGridView1.SummaryRowsBottom.FirstOrDefault();
            // The old bottom summary row is removed before AddGridSummaryRow adds a new one, so
            // the new row is the one at SummaryRows[0].
            if (gridSummaryRow != null) {
                this.radGridView1.SummaryRowsBottom.Remove(gridSummaryRow);
            }

            // add grid summary     
            this.AddGridSummaryRow();
        }

        private void ExcludeInventoryCheckbox_CheckedChanged(object sender, EventArgs e) {
            // This was only getting triggered when the checkbox value changed so refreshing the sumItems
            this.RefreshFinalPartsSumItems();
        }

        /// <summary>
        /// Vendor-format CSV export written to the job's Jobs folder; the location is opened
        /// afterwards.
        /// </summary>
        private void YkkOrderExportButton_Click(object sender, EventArgs e) {
            try {
                var finalPartsItems = this.GeneratePrintedReportLineItems();
                var exportService = new FinalPartsExportService();

                // Final Parts List Export for YKK Formatting
                var exportFilePath = Path.Combine(Path.GetDirectoryName(this.Job.VendorPath), "Jobs", this.Job.Name, "YKK AP Order.csv");
                exportService.ExportYkkCsvToFile(Job, finalPartsItems, exportFilePath);
                this.fileService.OpenFileLocation(exportFilePath);
            }
            catch (Exception ex) {
                logger.Error(ex.ToString());
                MessageBox.Show(string.Format(ReportErrorMessageFormat, ex.Message), "Error while exporting to a YKK Order CSV file.");
            }
        }

        /// <summary>
        /// Selection is queued to the control's thread through BeginInvoke, so it runs after the
        /// current message finishes and can be requested from any thread.
        /// </summary>
        public void SelectPart(string partNumber) {
            this.BeginInvoke(() => {
                this._selectPart(partNumber);
            });
        }

        private void _selectPart(string partNumber) {
            // Only summed rows are searched, by exact part number. Nothing happens when the grid
            // is not bound to a MiscPart sequence or when no row matches.
            var sumItem = (this.radGridView1.DataSource as IEnumerable<MiscPart>)?.OfType<FinalPartsSumItem>().FirstOrDefault(i => i.PartNumber == partNumber);
            if (sumItem != null) {
                this.SelectRowByBoundItem(sumItem);
            }
        }

        /// <summary>
        /// Clears the selection and then looks for the instance by reference among the top-level
        /// rows and their child rows, selecting the first match and making it current. A top-level
        /// match ends the search before that row's children are checked.
        /// </summary>
        public void SelectRowByBoundItem(MiscPart boundItem) {
            radGridView1.ClearSelection();
            foreach (var parentRow in this.radGridView1.Rows) {
                if (ReferenceEquals(boundItem, parentRow.DataBoundItem)) {
                    parentRow.IsSelected = true;
                    radGridView1.CurrentRow = parentRow;
                    break;
                }
                foreach (var childRow in parentRow.ChildRows) {
                    if (ReferenceEquals(childRow.DataBoundItem, boundItem)) {
                        childRow.IsSelected = true;
                        radGridView1.CurrentRow = childRow;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property; SelectedItem uses it.
        /// </summary>
        private void RaisePropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
