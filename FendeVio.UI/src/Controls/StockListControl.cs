/*
 * Shows a job's stock list in a Telerik grid, as a WinForms control that COM clients can host, and
 * keeps inventory records in step with what the user edits or deletes. Editing a cell marks the
 * row as from inventory. When the row is committed, the helper's RowUpdated handler inserts it
 * through StockListItemService if its Id is 0, or updates it if any value changed, then raises
 * ItemUpdated and StockListUpdated for the host. Deleting never removes grid rows: inventory
 * records are deleted and their rows become plain job stock. Most buttons only raise events.
 * Printing and settings need Initialize to have run, and StockListItemService must be set before
 * any edit or delete reaches the database.
 */
using log4net;
using Microsoft.InteropFormTools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.UI.Utilities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// Exposed to COM with its events raised through StockListControlEvents. ClassId, InterfaceId
	/// and EventsId must stay fixed, or clients registered against them can no longer find the
	/// control.
	/// </summary>
	[ComSourceInterfaces(typeof(StockListControlEvents))]
	[Guid(ClassId)]
	[ClassInterface(ClassInterfaceType.None)]
	public class StockListControl : GridControlBase, IStockListControl
	{

		#region Private variables

		#region Declared Constants

		public new const string ClassId = "D6EDBDEF-B743-4ECE-B282-8ABDAAFAF29A";
		public new const string InterfaceId = "C75E8134-4813-4EEE-A02B-052B5E676FAF";
		public new const string EventsId = "09DFE5BF-2B0A-4F80-9B4C-450382BFC250";

		#endregion

		/// <summary>
		/// Set only by Initialize. The stock list print header reads its Name.
		/// </summary>
		private Job job;

		/// <summary>
		/// True only while Initialize runs.
		/// </summary>
		private bool isInitializing = false;

		/// <summary>
		/// Set only by Initialize. The Settings button uses it, so it is null until then.
		/// </summary>
		private IFormNavigationService formNavigationService;

		#region Data Model Declarations

		/// <summary>
		/// Backing field for StockListItems, written only through SetDataSource.
		/// </summary>
		private StockListItems _StockListItems;

		#endregion

		#endregion

		#region Events

		public delegate void SelectedItemChangedHandler();
		/// <summary>
		/// Raised after SelectedItem has been set to the new current row, so handlers can read it.
		/// </summary>
		public event SelectedItemChangedHandler SelectedItemChanged;

		public delegate void StockListItemUpdatedHandler(int id, short StockListUpdateAction);
		/// <summary>
		/// Raised after an inventory insert (action 0) or update (action 1), with the item's Id.
		/// </summary>
		public event StockListItemUpdatedHandler ItemUpdated;

		public delegate void CloseClickedHandler();
		public event CloseClickedHandler CloseClicked;

		public delegate void AddStockClickedHandler();
		public event AddStockClickedHandler AddStockPartClicked;

		public delegate void PrintCutListClickedHandler();
		public event PrintCutListClickedHandler PrintCutListClicked;

		public delegate void PrintStockListClickedHandler();
		public event PrintStockListClickedHandler PrintStockListClicked;

		public delegate void ExportClickedHandler();
		public event ExportClickedHandler ExportClicked;

		public delegate void StockListUpdatedHandler();
		/// <summary>
		/// Raised after a committed row edit that is not skipped as unchanged, after each delete
		/// pass, and when the settings dialog closes.
		/// </summary>
		public event StockListUpdatedHandler StockListUpdated;

		public delegate void PropertyChangedHandler(string propertyName);
		public event PropertyChangedHandler PropertyChanged;

		public delegate void PrintLinealReportClickedHandler();
		public event PrintLinealReportClickedHandler PrintLinealReportClicked;

		#endregion

		#region ComRegisterFunctions

		/// <summary>
		/// Called by COM registration tools during register and unregister, not by application
		/// code.
		/// </summary>
		[ComRegisterFunction()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		static void Register(Type t)
		{
			ComRegistration.RegisterControl(t);
		}

		[ComUnregisterFunction()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		static void Unregister(Type t)
		{
			ComRegistration.UnregisterControl(t);
		}

		#endregion

		#region Constructors

		public StockListControl()
		{
			// Must run first, since the lines below use radGridView1.
			InitializeComponent();

			base.grid = radGridView1;

			logger = LogManager.GetLogger("StockListControl");

			// A default FileService, so GetGridLayoutFilePath can build a path before Initialize
			// swaps in the injected one.
			fileService = new FileService();

			LostFocus += LostFocusHandlerForInterop;
			ControlAdded += ControlAddedHandlerForInterop;

			// set up the generic gridviewhelper
			RadGridViewHelper gridViewHelper = new RadGridViewHelper();

			// attach the gridview instance to the gridviewhelper instance
			gridViewHelper.Attach(this.radGridView1);

			// The helper supplies validation, commit and selection events, and records the initial
			// cell values that gridViewHelper_RowUpdated compares against.
			gridViewHelper.RowValidating += gridViewHelper_RowValidating;
			gridViewHelper.RowUpdated += gridViewHelper_RowUpdated;
			gridViewHelper.SelectedItemChanged += gridViewHelper_SelectedItemChanged;

			// Formatting, delete interception and edit marking are handled on the grid itself.
			radGridView1.RowFormatting += radGridView1_RowFormatting;
			radGridView1.UserDeletingRow += radGridView1_UserDeletingRow;
			radGridView1.CellValueChanged += radGridView1_CellValueChanged;

			OnCreateControl();
		}

		/// <summary>
		/// Supplies the injected services and the job. Call this before printing or opening
		/// settings, since both use the fields it sets.
		/// </summary>
		public new void Initialize(CutListViewInjectionProxy diProxy, Job job)
		{
			isInitializing = true;
			// The finally clears isInitializing even if reading from diProxy throws.
			try
			{
				this.fileService = diProxy.FileService;
				this.formNavigationService = diProxy.FormNavigationService;
				this.job = job;
			}
			finally
			{
				isInitializing = false;
			}
		}

		#endregion

		#region Properties

		public StockListItems StockListItems
		{
			get
			{
				return _StockListItems;
			}
			set
			{
				// The value goes to SetDataSource together with the backing field by ref, not
				// assigned here.
				SetDataSource(ref _StockListItems, value);
			}
		}

		//we need to allow controller to set this up.
		public StockListItemService StockListItemService { get; set; }

		/// <summary>
		/// Set from the grid's current row by gridViewHelper_SelectedItemChanged. Setting it from
		/// outside does not move the grid selection.
		/// </summary>
		public StockListItem SelectedItem { get; set; }

		#endregion

		#region Methods
		/// <summary>
		/// This gives the same path as GetStockListGridLayoutFilePath, but it uses the injected
		/// fileService rather than a new FileService.
		/// </summary>
		protected override string GetGridLayoutFilePath()
		{
			return Path.Combine(fileService.GetLocalUserSettingsLocation(), "Grid Layouts", "StockList.json");
		}

		//Actually delete the stock items from the proper places.
		//We do not ever remove stock from the job, only remove them from the inventory.
		public void DeleteSelectedItems()
		{
			// Takes a snapshot of the selection, so the loop does not walk the live collection
			// while rows are being changed.
			foreach (var row in radGridView1.SelectedRows.ToArray())
			{
				// The cast expects every selected row to be bound to a StockListItem.
				var sli = (StockListItem)row.DataBoundItem;
				if (sli.IsFromInventory)
				{
					// StockListItemService must already be set by the host, or this call fails.
					StockListItemService.DeleteOne(sli.Id);

					// The row stays in the job as plain stock. With Id reset to 0, a later edit
					// that sets IsFromInventory again goes through Insert, creating a new
					// inventory record.
					sli.Id = 0;
					sli.IsFromInventory = false;

					// Repaints the row so RowFormatting drops the bold style.
					row.InvalidateRow();
				}
			}
		}

		/// <summary>
		/// Usable before Initialize, since it never reads the injected fileService.
		/// </summary>
		public string GetStockListGridLayoutFilePath()
		{
			var app = new FileService();
			return Path.Combine(app.GetLocalUserSettingsLocation(), "Grid Layouts", "StockList.json");
		}
		#endregion


		#region RadGridView Events and Handlers

		private void radGridView1_RowFormatting(object sender, RowFormattingEventArgs e)
		{
			// The cast expects the IsFromInventory cell to hold a non-null bool.
			if((bool)e.RowElement.RowInfo.Cells["IsFromInventory"].Value)
			{
				// Builds a bold font from the row's current one and forces black text over the
				// theme colour.
				e.RowElement.Font = new Font(e.RowElement.Font, FontStyle.Bold);
				e.RowElement.ForeColor = Color.Black;
			} else
			{
				// Clears only local values, so the grid's theme styling returns for rows that are
				// not from inventory.
				e.RowElement.ResetValue(VisualElement.CustomFontStyleProperty, ValueResetFlags.Local);
				e.RowElement.ResetValue(VisualElement.FontProperty, ValueResetFlags.Local);
				e.RowElement.ResetValue(VisualElement.ForeColorProperty, ValueResetFlags.Local);
			}
		}

		private void radGridView1_CellValueChanged(object sender, GridViewCellEventArgs e)
		{
			// Edits in the filter row are not stock data and must not flag a row.
			if (e.Row is GridViewFilteringRowInfo)
				return;
			// Setting IsFromInventory below raises this event again. Returning here stops that
			// from looping.
			if (e.Column.Name == "IsFromInventory")
				return;
			//We need to allow updates if the StockListItem is from inventory
			e.Row.Cells["IsFromInventory"].Value = true;
			// Repaints so the row is shown in bold at once.
			e.Row.InvalidateRow();
		}

		/// <summary>
		/// A Cancel set by the validator goes back to the helper through the same event args.
		/// </summary>
		private void gridViewHelper_RowValidating(object sender, RowValidatingEventArgs e)
		{
			ValidateStockListItemFields(e);
		}

		/// <summary>
		/// Perform input validation on StockListItem fields
		/// </summary>
		/// <param name="e"></param>
		private static void ValidateStockListItemFields(RowValidatingEventArgs e)
		{
			// The cast gives null for an empty cell or any non-float value, and both are rejected.
			// Zero passes.
			var stockLength = e.Row.Cells["Length"].Value as float?;
			// Example: a Length of 96 or 0 passes, -3 gets the negative message, and a blank cell
			// fails the cast and gets the empty message.
			if (!stockLength.HasValue)
			{
				e.Row.ErrorText = "Empty value is not allowed";
				e.Cancel = true;
				return;
			}
			else if (stockLength.Value < 0)
			{
				e.Row.ErrorText = "Stock Length cannot be negative";
				e.Cancel = true;
				return;
			}
		}

		private void gridViewHelper_SelectedItemChanged(object sender, CurrentRowChangedEventArgs e)
		{
			// Expects e.CurrentRow to be non-null and bound to a StockListItem.
			SelectedItem = (StockListItem)e.CurrentRow.DataBoundItem;
			SelectedItemChanged?.Invoke();
		}

		//When a row has been updated:
		// If it is from Inventory, we update the StockListItem in the database
		private void gridViewHelper_RowUpdated(object sender, RowValidatedEventArgs e)
		{
			// These are the cell values captured when the edit began, keyed by column name.
			var initialValues = ((RadGridViewHelper)sender).InitialValues;

			var stockListItem = (e.Row.DataBoundItem as StockListItem);

			// Rows that are not bound to a StockListItem are ignored.
			if (stockListItem == null)
				return;

			// Only inventory rows reach the database. CellValueChanged has already set
			// IsFromInventory on any row the user edited, so a user edit normally lands here.
			if (stockListItem.IsFromInventory)
			{
				//If the stock doesn't yet exist, insert it into the database.
				if (stockListItem.Id == 0)
				{
					// An Id of 0 means no inventory record exists yet, either because the row was
					// never saved or because a delete reset it.
					StockListItemService.Insert(stockListItem);
					// The action code is 0 for an insert and 1 for an update. The Id is passed as
					// it stands after Insert.
					ItemUpdated?.Invoke(stockListItem.Id, 0);
				}
				else
				{
					// Starts true and is ANDed with each comparison, so one differing value is
					// enough to force the update.
					bool allInitialValuesAreEqual = true;
					//Go through each initial value and see if it is equal to the current value of the row
					foreach (var kvp in initialValues)
					{
						//If the initial value and current value are the same,
						//  we don't need to update the database.
						var valType = kvp.Value.GetType();

						// Only an Equals declared on the value's own type is used. Values whose
						// type declares none are skipped.
						MethodInfo methodInfo = valType.GetMethods().Where(x => x.Name == "Equals").FirstOrDefault(x => x.DeclaringType == valType);

						if (methodInfo != null)
						{
							// Example: an initial Length of 96f against a current 96f gives true
							// and keeps the flag, while 96f against 120f gives false and the
							// update runs. The current value is read from the column named by the
							// key.
							allInitialValuesAreEqual &= (bool)(dynamic)methodInfo.Invoke(kvp.Value, new object[] { e.Row.Cells[kvp.Key].Value });
						}
					}
					// When the values count as unchanged, this returns before StockListUpdated is
					// raised.
					if (allInitialValuesAreEqual)
						return;

					StockListItemService.Update(stockListItem);
					ItemUpdated?.Invoke(stockListItem.Id, 1);
				}
			}
			// Also raised for rows that are not from inventory, with nothing written to the
			// database.
			StockListUpdated?.Invoke();
			radGridView1.Tag = null;
		}

		private void radGridView1_UserDeletingRow(object sender, GridViewRowCancelEventArgs e)
		{
			// The grid is never allowed to remove the row. Only inventory records are deleted from
			// the database, and job stock stays listed.
			e.Cancel = true;
			try
			{
				// e.Rows holds every row in the user's delete, so a multi-row delete makes one
				// pass and raises StockListUpdated once.
				DeleteInventoryRows(e.Rows);
			}
			catch (Exception ex)
			{
				// The user sees only the exception message. The full exception text goes to the
				// log.
				MessageBox.Show("Error deleting one or more stocks from inventory: " + ex.Message);
				logger.Error(ex.ToString());
			}
		}

		/// <summary>
		/// If a delete throws, the remaining rows are skipped and StockListUpdated is not raised.
		/// Callers catch the error and show it.
		/// </summary>
		private void DeleteInventoryRows(IEnumerable<GridViewRowInfo> rows)
		{
			foreach (var row in rows)
			{
				DeleteIfFromInventory(row);
			}

			StockListUpdated?.Invoke();
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			CloseClicked?.Invoke();
		}

		private void ClearFilterButton_Click(object sender, EventArgs e)
		{
			// Removes every filter descriptor, so all column filters set in the filter row are
			// cleared at once.
			this.radGridView1.FilterDescriptors.Clear();
		}

		private void AddStockButton_Click(object sender, EventArgs e)
		{
			AddStockPartClicked?.Invoke();
		}

		private void PrintStockListButton_Click(object sender, EventArgs e)
		{
			GridPrintStyle printStyle = radGridView1.PrintStyle;
			// Repeats the column header on each page and scales the wide grid to the page width.
			printStyle.PrintHeaderOnEachPage = true;
			printStyle.FitWidthMode = PrintFitWidthMode.FitPageWidth;
			RadPrintDocument print_doc = new RadPrintDocument();
			print_doc.Landscape = true;
			print_doc.LeftFooter = "Page [Page #] of [Total Pages]";
			print_doc.RightFooter = "[Date Printed] [Time Printed]";
			print_doc.LeftHeader = "Optimized Stock List - " + this.job.Name;
			print_doc.HeaderFont = new Font("Calibri", 14);
			// Opens a preview instead of printing at once. The bracketed footer tokens are filled
			// in by the print document.
			radGridView1.PrintPreview(print_doc);
		}

		private void DeleteStockButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Same delete path as the grid's Delete key, applied to the current selection.
				DeleteInventoryRows(radGridView1.SelectedRows);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error deleting one or more stocks from inventory: " + ex.Message);
				logger.Error(ex.ToString());
			}
		}

		/// <summary>
		/// Like DeleteSelectedItems, this resets Id and IsFromInventory on the item.
		/// </summary>
		private void DeleteIfFromInventory(GridViewRowInfo row)
		{
			var spart = (StockListItem)row.DataBoundItem;
			if (spart.IsFromInventory)
			{
				// The Id is read before it is reset, so the service deletes the record this row
				// pointed to.
				StockListItemService.DeleteOne(spart.Id);
				spart.Id = 0;
				spart.IsFromInventory = false;
				row.InvalidateRow();
			}
		}

		private void ExportButton_Click(object sender, EventArgs e)
		{
			// Only raises the event. The host does the export.
			ExportClicked?.Invoke();
		}

		private void radMenuItem1_Click(object sender, EventArgs e)
		{
			// radMenuItem1 is the Print Cut List entry of the Print Reports split button.
			PrintCutListClicked?.Invoke();
		}

		private void PrintLinealReportButton_Click(object sender, EventArgs e)
		{
			PrintLinealReportClicked?.Invoke();
		}

		private void OpenSettingsButton_Click(object sender, EventArgs e)
		{
			try
			{
				// The callback raises StockListUpdated whatever result the dialog returns.
				formNavigationService.ShowDialog("VendorSettingsView", (result) =>
				{
					StockListUpdated?.Invoke();
				});
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error Opening Optimizer Settings");
				logger.Error(ex.ToString());
			}
		}
		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			// components owns the binding sources created in InitializeComponent, so disposing it
			// releases them.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the grid's fixed columns, each bound by FieldName to a StockListItem property,
		/// and lays out the buttons. Length is the only visible column left editable, which is why
		/// validation checks Length alone. Yield shows as a percentage: 0.875 displays as 87.5%.
		/// AllowAddNewRow is off, so rows come only from the data source, and MultiSelect is on, so
		/// a delete can cover several rows.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Telerik.WinControls.UI.GridViewComboBoxColumn gridViewComboBoxColumn1 = new Telerik.WinControls.UI.GridViewComboBoxColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn1 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewCheckBoxColumn gridViewCheckBoxColumn1 = new Telerik.WinControls.UI.GridViewCheckBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn1 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn2 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn3 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn4 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn5 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn6 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn7 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn8 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn9 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn10 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn2 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn11 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn3 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn12 = new Telerik.WinControls.UI.GridViewDecimalColumn();
			Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
			this.enumBinder1 = new Telerik.WinControls.UI.Data.EnumBinder();
			this.radGridView1 = new Telerik.WinControls.UI.RadGridView();
			this.stockListItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.cutListItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.ClearFilterButton = new System.Windows.Forms.Button();
			this.ExportButton = new System.Windows.Forms.Button();
			this.DeleteStockButton = new System.Windows.Forms.Button();
			this.AddStockButton = new System.Windows.Forms.Button();
			this.CloseButton = new System.Windows.Forms.Button();
			this.PrintReportsButton = new Telerik.WinControls.UI.RadSplitButton();
			this.radMenuItem1 = new Telerik.WinControls.UI.RadMenuItem();
			this.PrintLinealReportButton = new Telerik.WinControls.UI.RadMenuItem();
			this.OpenSettingsButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.stockListItemBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cutListItemBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.PrintReportsButton)).BeginInit();
			this.SuspendLayout();
			// 
			// enumBinder1
			// 
			this.enumBinder1.Source = typeof(FendeVio.Entities.CutListItemState);
			gridViewComboBoxColumn1.DataSource = this.enumBinder1;
			gridViewComboBoxColumn1.DataType = typeof(FendeVio.Entities.CutListItemState);
			gridViewComboBoxColumn1.DisplayMember = "Description";
			gridViewComboBoxColumn1.FieldName = "State";
			gridViewComboBoxColumn1.HeaderText = "State";
			gridViewComboBoxColumn1.IsAutoGenerated = true;
			gridViewComboBoxColumn1.Name = "State";
			gridViewComboBoxColumn1.ReadOnly = true;
			gridViewComboBoxColumn1.ValueMember = "Value";
			this.enumBinder1.Target = gridViewComboBoxColumn1;
			// 
			// radGridView1
			// 
			this.radGridView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.radGridView1.BackColor = System.Drawing.SystemColors.Control;
			this.radGridView1.Cursor = System.Windows.Forms.Cursors.Default;
			this.radGridView1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.radGridView1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radGridView1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.radGridView1.Location = new System.Drawing.Point(0, 34);
			// 
			// 
			// 
			this.radGridView1.MasterTemplate.AllowAddNewRow = false;
			this.radGridView1.MasterTemplate.AllowRowHeaderContextMenu = false;
			gridViewDecimalColumn1.DataType = typeof(int);
			gridViewDecimalColumn1.EnableExpressionEditor = false;
			gridViewDecimalColumn1.FieldName = "PartId";
			gridViewDecimalColumn1.HeaderText = "PartId";
			gridViewDecimalColumn1.IsAutoGenerated = true;
			gridViewDecimalColumn1.IsVisible = false;
			gridViewDecimalColumn1.Name = "PartId";
			gridViewCheckBoxColumn1.EnableExpressionEditor = false;
			gridViewCheckBoxColumn1.FieldName = "IsFromInventory";
			gridViewCheckBoxColumn1.HeaderText = "Inventory";
			gridViewCheckBoxColumn1.IsAutoGenerated = true;
			gridViewCheckBoxColumn1.MinWidth = 20;
			gridViewCheckBoxColumn1.Name = "IsFromInventory";
			gridViewCheckBoxColumn1.ReadOnly = true;
			gridViewCheckBoxColumn1.Width = 70;
			gridViewTextBoxColumn1.EnableExpressionEditor = false;
			gridViewTextBoxColumn1.FieldName = "PartNumber";
			gridViewTextBoxColumn1.HeaderText = "Part Number";
			gridViewTextBoxColumn1.IsAutoGenerated = true;
			gridViewTextBoxColumn1.Name = "PartNumber";
			gridViewTextBoxColumn1.ReadOnly = true;
			gridViewTextBoxColumn1.Width = 75;
			gridViewDecimalColumn2.DataType = typeof(int);
			gridViewDecimalColumn2.EnableExpressionEditor = false;
			gridViewDecimalColumn2.FieldName = "Number";
			gridViewDecimalColumn2.HeaderText = "Stock #";
			gridViewDecimalColumn2.IsAutoGenerated = true;
			gridViewDecimalColumn2.Name = "Number";
			gridViewDecimalColumn2.ReadOnly = true;
			gridViewDecimalColumn2.Width = 64;
			gridViewDecimalColumn3.DataType = typeof(int);
			gridViewDecimalColumn3.EnableExpressionEditor = false;
			gridViewDecimalColumn3.FieldName = "TotalStocks";
			gridViewDecimalColumn3.HeaderText = "Of";
			gridViewDecimalColumn3.IsAutoGenerated = true;
			gridViewDecimalColumn3.Name = "TotalStocks";
			gridViewDecimalColumn3.ReadOnly = true;
			gridViewDecimalColumn3.Width = 64;
			gridViewDecimalColumn4.DataType = typeof(float);
			gridViewDecimalColumn4.EnableExpressionEditor = false;
			gridViewDecimalColumn4.FieldName = "Length";
			gridViewDecimalColumn4.HeaderText = "Stock Length";
			gridViewDecimalColumn4.IsAutoGenerated = true;
			gridViewDecimalColumn4.Name = "Length";
			gridViewDecimalColumn4.Width = 73;
			gridViewDecimalColumn5.DataType = typeof(double);
			gridViewDecimalColumn5.EnableExpressionEditor = false;
			gridViewDecimalColumn5.FieldName = "Used";
			gridViewDecimalColumn5.HeaderText = "Used";
			gridViewDecimalColumn5.IsAutoGenerated = true;
			gridViewDecimalColumn5.Name = "Used";
			gridViewDecimalColumn5.ReadOnly = true;
			gridViewDecimalColumn5.Width = 64;
			gridViewDecimalColumn6.DataType = typeof(double);
			gridViewDecimalColumn6.EnableExpressionEditor = false;
			gridViewDecimalColumn6.FieldName = "Drop";
			gridViewDecimalColumn6.HeaderText = "Drop";
			gridViewDecimalColumn6.IsAutoGenerated = true;
			gridViewDecimalColumn6.Name = "Drop";
			gridViewDecimalColumn6.ReadOnly = true;
			gridViewDecimalColumn6.Width = 64;
			gridViewDecimalColumn7.DataType = typeof(double);
			gridViewDecimalColumn7.EnableExpressionEditor = false;
			gridViewDecimalColumn7.FieldName = "Yield";
			gridViewDecimalColumn7.FormatString = "{0:##.0%}";
			gridViewDecimalColumn7.HeaderText = "Yield %";
			gridViewDecimalColumn7.IsAutoGenerated = true;
			gridViewDecimalColumn7.Name = "Yield";
			gridViewDecimalColumn7.ReadOnly = true;
			gridViewDecimalColumn7.Width = 64;
			gridViewDecimalColumn8.DataType = typeof(double);
			gridViewDecimalColumn8.EnableExpressionEditor = false;
			gridViewDecimalColumn8.FieldName = "Weight";
			gridViewDecimalColumn8.FormatString = "{0:0.0}";
			gridViewDecimalColumn8.HeaderText = "Weight";
			gridViewDecimalColumn8.IsAutoGenerated = true;
			gridViewDecimalColumn8.Name = "Weight";
			gridViewDecimalColumn8.ReadOnly = true;
			gridViewDecimalColumn8.Width = 64;
			gridViewDecimalColumn9.DataType = typeof(float);
			gridViewDecimalColumn9.EnableExpressionEditor = false;
			gridViewDecimalColumn9.FieldName = "Cost";
			gridViewDecimalColumn9.FormatString = "{0:C}";
			gridViewDecimalColumn9.HeaderText = "Cost";
			gridViewDecimalColumn9.IsAutoGenerated = true;
			gridViewDecimalColumn9.Name = "Cost";
			gridViewDecimalColumn9.ReadOnly = true;
			gridViewDecimalColumn9.Width = 64;
			gridViewDecimalColumn10.DataType = typeof(double);
			gridViewDecimalColumn10.DecimalPlaces = 4;
			gridViewDecimalColumn10.EnableExpressionEditor = false;
			gridViewDecimalColumn10.FieldName = "Multiplier";
			gridViewDecimalColumn10.FormatString = "{0:0.0###}";
			gridViewDecimalColumn10.HeaderText = "Multiplier";
			gridViewDecimalColumn10.IsAutoGenerated = true;
			gridViewDecimalColumn10.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
			gridViewDecimalColumn10.MaxWidth = 100;
			gridViewDecimalColumn10.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147418112});
			gridViewDecimalColumn10.MinWidth = 0;
			gridViewDecimalColumn10.Name = "Multiplier";
			gridViewDecimalColumn10.ReadOnly = true;
			gridViewDecimalColumn10.Width = 64;
			gridViewTextBoxColumn2.EnableExpressionEditor = false;
			gridViewTextBoxColumn2.FieldName = "FinishName";
			gridViewTextBoxColumn2.HeaderText = "Finish";
			gridViewTextBoxColumn2.IsAutoGenerated = true;
			gridViewTextBoxColumn2.Name = "FinishName";
			gridViewTextBoxColumn2.ReadOnly = true;
			gridViewTextBoxColumn2.Width = 75;
			gridViewDecimalColumn11.DataType = typeof(double);
			gridViewDecimalColumn11.EnableExpressionEditor = false;
			gridViewDecimalColumn11.FieldName = "QuantityOfCuts";
			gridViewDecimalColumn11.HeaderText = "# of Cuts";
			gridViewDecimalColumn11.IsAutoGenerated = true;
			gridViewDecimalColumn11.Name = "QuantityOfCuts";
			gridViewDecimalColumn11.ReadOnly = true;
			gridViewDecimalColumn11.Width = 64;
			gridViewTextBoxColumn3.EnableExpressionEditor = false;
			gridViewTextBoxColumn3.FieldName = "CutsString";
			gridViewTextBoxColumn3.HeaderText = "Cut Pieces";
			gridViewTextBoxColumn3.IsAutoGenerated = true;
			gridViewTextBoxColumn3.Name = "CutsString";
			gridViewTextBoxColumn3.ReadOnly = true;
			gridViewTextBoxColumn3.Width = 75;
			gridViewDecimalColumn12.DataType = typeof(int);
			gridViewDecimalColumn12.EnableExpressionEditor = false;
			gridViewDecimalColumn12.FieldName = "Id";
			gridViewDecimalColumn12.HeaderText = "Id";
			gridViewDecimalColumn12.IsAutoGenerated = true;
			gridViewDecimalColumn12.IsVisible = false;
			gridViewDecimalColumn12.Name = "Id";
			gridViewDecimalColumn12.Width = 64;
			this.radGridView1.MasterTemplate.Columns.AddRange(new Telerik.WinControls.UI.GridViewDataColumn[] {
            gridViewDecimalColumn1,
            gridViewCheckBoxColumn1,
            gridViewTextBoxColumn1,
            gridViewDecimalColumn2,
            gridViewDecimalColumn3,
            gridViewDecimalColumn4,
            gridViewDecimalColumn5,
            gridViewDecimalColumn6,
            gridViewDecimalColumn7,
            gridViewDecimalColumn8,
            gridViewDecimalColumn9,
            gridViewDecimalColumn10,
            gridViewTextBoxColumn2,
            gridViewDecimalColumn11,
            gridViewTextBoxColumn3,
            gridViewDecimalColumn12});
			this.radGridView1.MasterTemplate.DataSource = this.stockListItemBindingSource;
			this.radGridView1.MasterTemplate.EnableFiltering = true;
			this.radGridView1.MasterTemplate.MultiSelect = true;
			this.radGridView1.MasterTemplate.ViewDefinition = tableViewDefinition1;
			this.radGridView1.Name = "radGridView1";
			this.radGridView1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.radGridView1.Size = new System.Drawing.Size(991, 390);
			this.radGridView1.TabIndex = 0;
			// 
			// stockListItemBindingSource
			// 
			this.stockListItemBindingSource.DataSource = typeof(FendeVio.Entities.StockListItem);
			// 
			// cutListItemBindingSource
			// 
			this.cutListItemBindingSource.DataSource = typeof(FendeVio.Entities.CutListItem);
			// 
			// ClearFilterButton
			// 
			this.ClearFilterButton.Location = new System.Drawing.Point(0, 3);
			this.ClearFilterButton.Name = "ClearFilterButton";
			this.ClearFilterButton.Size = new System.Drawing.Size(106, 25);
			this.ClearFilterButton.TabIndex = 2;
			this.ClearFilterButton.Text = "Clear Filter";
			this.ClearFilterButton.UseVisualStyleBackColor = true;
			this.ClearFilterButton.Click += new System.EventHandler(this.ClearFilterButton_Click);
			// 
			// ExportButton
			// 
			this.ExportButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.ExportButton.Location = new System.Drawing.Point(0, 430);
			this.ExportButton.Name = "ExportButton";
			this.ExportButton.Size = new System.Drawing.Size(125, 25);
			this.ExportButton.TabIndex = 3;
			this.ExportButton.Text = "Export to Saw Stop File";
			this.ExportButton.UseVisualStyleBackColor = true;
			this.ExportButton.Click += new System.EventHandler(this.ExportButton_Click);
			// 
			// DeleteStockButton
			// 
			this.DeleteStockButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.DeleteStockButton.Location = new System.Drawing.Point(207, 430);
			this.DeleteStockButton.Name = "DeleteStockButton";
			this.DeleteStockButton.Size = new System.Drawing.Size(90, 25);
			this.DeleteStockButton.TabIndex = 5;
			this.DeleteStockButton.Text = "Delete Stock";
			this.DeleteStockButton.UseVisualStyleBackColor = true;
			this.DeleteStockButton.Click += new System.EventHandler(this.DeleteStockButton_Click);
			// 
			// AddStockButton
			// 
			this.AddStockButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.AddStockButton.Location = new System.Drawing.Point(303, 430);
			this.AddStockButton.Name = "AddStockButton";
			this.AddStockButton.Size = new System.Drawing.Size(90, 25);
			this.AddStockButton.TabIndex = 6;
			this.AddStockButton.Text = "Add Stock";
			this.AddStockButton.UseVisualStyleBackColor = true;
			this.AddStockButton.Click += new System.EventHandler(this.AddStockButton_Click);
			// 
			// CloseButton
			// 
			this.CloseButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.CloseButton.Location = new System.Drawing.Point(901, 430);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(90, 25);
			this.CloseButton.TabIndex = 8;
			this.CloseButton.Text = "Close";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// PrintReportsButton
			// 
			this.PrintReportsButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.PrintReportsButton.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radMenuItem1,
            this.PrintLinealReportButton});
			this.PrintReportsButton.Location = new System.Drawing.Point(712, 430);
			this.PrintReportsButton.Name = "PrintReportsButton";
			this.PrintReportsButton.Size = new System.Drawing.Size(110, 25);
			this.PrintReportsButton.TabIndex = 11;
			this.PrintReportsButton.Text = "Print Reports";
			// 
			// radMenuItem1
			// 
			this.radMenuItem1.Name = "radMenuItem1";
			this.radMenuItem1.Text = "Print Cut List";
			this.radMenuItem1.UseCompatibleTextRendering = false;
			this.radMenuItem1.Click += new System.EventHandler(this.radMenuItem1_Click);
			// 
			// PrintLinealReportButton
			// 
			this.PrintLinealReportButton.Name = "PrintLinealReportButton";
			this.PrintLinealReportButton.Text = "Print Lineal Report";
			this.PrintLinealReportButton.UseCompatibleTextRendering = false;
			this.PrintLinealReportButton.Click += new System.EventHandler(this.PrintLinealReportButton_Click);
			// 
			// OpenSettingsButton
			// 
			this.OpenSettingsButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.OpenSettingsButton.Location = new System.Drawing.Point(589, 430);
			this.OpenSettingsButton.Name = "OpenSettingsButton";
			this.OpenSettingsButton.Size = new System.Drawing.Size(90, 25);
			this.OpenSettingsButton.TabIndex = 12;
			this.OpenSettingsButton.Text = "Settings";
			this.OpenSettingsButton.UseVisualStyleBackColor = true;
			this.OpenSettingsButton.Click += new System.EventHandler(this.OpenSettingsButton_Click);
			// 
			// StockListControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.OpenSettingsButton);
			this.Controls.Add(this.PrintReportsButton);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.AddStockButton);
			this.Controls.Add(this.DeleteStockButton);
			this.Controls.Add(this.ExportButton);
			this.Controls.Add(this.ClearFilterButton);
			this.Controls.Add(this.radGridView1);
			this.Name = "StockListControl";
			this.Size = new System.Drawing.Size(991, 458);
			((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.stockListItemBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cutListItemBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.PrintReportsButton)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Handed to the base class as grid in the constructor and used by every handler here.
		/// </summary>
		private Telerik.WinControls.UI.RadGridView radGridView1;
		private Telerik.WinControls.UI.Data.EnumBinder enumBinder1;
		private System.Windows.Forms.BindingSource cutListItemBindingSource;
		private System.Windows.Forms.BindingSource stockListItemBindingSource;
		private System.Windows.Forms.Button ClearFilterButton;
		private System.Windows.Forms.Button ExportButton;
		private System.Windows.Forms.Button DeleteStockButton;
		private System.Windows.Forms.Button AddStockButton;
		private System.Windows.Forms.Button CloseButton;
		/// <summary>
		/// Split button whose two menu items raise PrintCutListClicked and
		/// PrintLinealReportClicked.
		/// </summary>
		private Telerik.WinControls.UI.RadSplitButton PrintReportsButton;
		private Telerik.WinControls.UI.RadMenuItem radMenuItem1;
		private Telerik.WinControls.UI.RadMenuItem PrintLinealReportButton;
		private System.Windows.Forms.Button OpenSettingsButton;

		#endregion

	}
}
