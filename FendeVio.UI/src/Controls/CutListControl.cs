/*
 * Hosts the job's cut list in a Telerik grid and exposes it to COM clients, whose event sink is
 * CutListControlEvents. The host supplies the CutListItems to bind and the CutListItemService that
 * stores changes, and passes the file and navigation services through Initialize. A committed row
 * edit or a delete writes to the service, raises ItemUpdated for each cut, and then raises
 * CutListUpdated asking for a recompile. Most buttons only raise events for the host to act on;
 * Delete is the exception and deletes directly.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Telerik.WinControls.UI;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.UI.Utilities;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// The job's cut list grid for the host, like the stock list: cut edits are stored through the
	/// cut list item service and reported through CutListControlEvents.
	/// </summary>
	[ComSourceInterfaces(typeof(CutListControlEvents))]
	[Guid(ClassId)]
	[ClassInterface(ClassInterfaceType.None)]
	public class CutListControl : GridControlBase, ICutListControl
	{
		/// <summary>
		/// These are fixed COM identities. Registered clients find the class, interface and event
		/// sink by these values, so changing one breaks them.
		/// </summary>
		public const string ClassId = "5A3E7C92-1D4F-4B86-8E20-9F6B2C1D7A45";
		public const string InterfaceId = "AAF9287B-7958-405F-B1DC-7093DB041416";
		public const string EventsId = "C0EA4D4D-65AC-4EB2-BBD9-73CF676E1536";

		private IFormNavigationService formNavigationService;
		private CutListItems _cutListItems;

		public delegate void ItemUpdatedHandler(int id, short cutListUpdateAction);
		public event ItemUpdatedHandler ItemUpdated;

		public delegate void SelectedItemChangedHandler();
		public event SelectedItemChangedHandler SelectedItemChanged;

		/// <summary>
		/// Every caller in this control passes true.
		/// </summary>
		public delegate void CutListUpdatedHandler(bool needsRecompile);
		public event CutListUpdatedHandler CutListUpdated;

		public delegate void AddCutClickedHandler();
		public event AddCutClickedHandler AddCutClicked;

		public delegate void PrintLinealReportClickedHandler();
		public event PrintLinealReportClickedHandler PrintLinealReportClicked;

		public delegate void ExportActionClickedHandler(string exportName);
		public event ExportActionClickedHandler ExportActionClicked;

		public delegate void CloseClickedHandler();
		public event CloseClickedHandler CloseClicked;

		public delegate void PropertyChangedHandler(string propertyName);
		public event PropertyChangedHandler PropertyChanged;

		public delegate void PrintCutListReportClickedHandler();
		public event PrintCutListReportClickedHandler PrintCutListReportClicked;

		public CutListControl()
		{
			// InitializeComponent must run first so that radGridView1 exists before it is handed
			// to the base class and the row helper.
			InitializeComponent();

			base.grid = radGridView1;
			logger = LogManager.GetLogger("CutListControl");
			fileService = new FileService();

			LostFocus += LostFocusHandlerForInterop;
			ControlAdded += ControlAddedHandlerForInterop;

			RadGridViewHelper gridViewHelper = new RadGridViewHelper();
			gridViewHelper.Attach(radGridView1);
			gridViewHelper.RowUpdated += gridViewHelper_RowUpdated;
			gridViewHelper.SelectedItemChanged += gridViewHelper_SelectedItemChanged;
			radGridView1.UserDeletingRow += radGridView1_UserDeletingRow;

			OnCreateControl();
		}

		/// <summary>
		/// Replaces the FileService created in the constructor, so from here on the grid layout
		/// path comes from the host's service.
		/// </summary>
		public void Initialize(CutListViewInjectionProxy fileService)
		{
			this.fileService = fileService.FileService;
			this.formNavigationService = fileService.FormNavigationService;
		}

		public CutListItems CutListItems
		{
			get { return _cutListItems; }
			set { SetDataSource(ref _cutListItems, value); }
		}

		/// <summary>
		/// Must be set before a row is edited, deleted or reset, because those paths call it
		/// without a null check.
		/// </summary>
		public CutListItemService CutListItemService { get; set; }

		private CutListItem _selectedItem;

		public CutListItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				// Uses reference comparison, so PropertyChanged fires only when a different item
				// is selected.
				if (_selectedItem == value) return;
				_selectedItem = value;
				PropertyChanged?.Invoke("SelectedItem");
			}
		}

		protected override string GetGridLayoutFilePath()
		{
			return Path.Combine(fileService.GetLocalUserSettingsLocation(), "Grid Layouts", "CutList.json");
		}

		/// <summary>
		/// Deletes the selected cuts from the job and from the list; the host recompiles.
		/// </summary>
		public void DeleteSelectedItems()
		{
			// The selection is copied to an array first because the loop removes items from the
			// bound list. If the service throws partway, the cuts already handled stay deleted.
			var items = radGridView1.SelectedRows.Select(r => r.DataBoundItem as CutListItem).Where(i => i != null).ToArray();
			if (items.Length == 0) return;

			foreach (var item in items)
			{
				CutListItemService.DeleteOne(item.Id);
				_cutListItems.Remove(item);
				ItemUpdated?.Invoke(item.Id, (short)CutListUpdateAction.RemovedItem);
			}

			// Unbinding and rebinding makes the grid show the list without the removed cuts.
			radGridView1.DataSource = null;
			radGridView1.DataSource = _cutListItems;
			CutListUpdated?.Invoke(true);
		}

		/// <summary>
		/// Drops the manual edits of the selected cuts: the saved records are deleted, so the next
		/// compile generates the cuts again.
		/// </summary>
		public void ResetSelectedItems()
		{
			// Only cuts with Save set are stored records. They stay in the list here and are
			// replaced when the host recompiles.
			var items = radGridView1.SelectedRows.Select(r => r.DataBoundItem as CutListItem).Where(i => i != null && i.Save).ToArray();
			if (items.Length == 0) return;

			foreach (var item in items)
			{
				CutListItemService.DeleteOne(item.Id);
				ItemUpdated?.Invoke(item.Id, (short)CutListUpdateAction.RemovedItem);
			}

			CutListUpdated?.Invoke(true);
		}

		public CutListItems GetItemsInGridOrder()
		{
			var items = new CutListItems();
			// ChildRows follows the grid's current sort and filter, so rows hidden by a filter are
			// left out. Rows not bound to a CutListItem are skipped.
			foreach (var row in radGridView1.ChildRows)
			{
				if (row.DataBoundItem is CutListItem item) items.Add(item);
			}
			return items;
		}

		private void gridViewHelper_SelectedItemChanged(object sender, CurrentRowChangedEventArgs e)
		{
			SelectedItem = (CutListItem)e.CurrentRow.DataBoundItem;
			SelectedItemChanged?.Invoke();
		}

		/// <summary>
		/// An edited cut is kept as a manual record: inserted the first time, updated afterwards.
		/// </summary>
		private void gridViewHelper_RowUpdated(object sender, RowValidatedEventArgs e)
		{
			var item = e.Row.DataBoundItem as CutListItem;
			// Without the RowHasChanges check, a row that was only visited would be stored as a
			// manual edit.
			if (item == null || !((RadGridViewHelper)sender).RowHasChanges) return;

			item.Save = true;
			item.EditDate = DateTime.Now;
			// An Id of 0 means the cut was never stored, so it is inserted and reported as
			// AddedItem. A cut with a stored Id is updated and reported as UpdatedItem.
			if (item.Id == 0)
			{
				CutListItemService.Insert(item);
				ItemUpdated?.Invoke(item.Id, (short)CutListUpdateAction.AddedItem);
			}
			else
			{
				CutListItemService.Update(item);
				ItemUpdated?.Invoke(item.Id, (short)CutListUpdateAction.UpdatedItem);
			}
			CutListUpdated?.Invoke(true);
		}

		private void radGridView1_UserDeletingRow(object sender, GridViewRowCancelEventArgs e)
		{
			// Deletes go through DeleteSelectedItems, which also stores them.
			e.Cancel = true;
			// Errors from the service are shown in a message box and logged instead of escaping
			// the grid's event.
			try
			{
				DeleteSelectedItems();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error deleting one or more cuts: " + ex.Message);
				logger.Error(ex.ToString());
			}
		}

		#region Component Designer generated code

		private IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only Length, Qty and Label are editable, and the Id column is bound but hidden.
		/// AllowAddNewRow is off, so new cuts come only through the host's AddCutClicked.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			var columns = new[]
			{
				Column(new GridViewTextBoxColumn(), "ElevationName", "Elevation", 90, true),
				Column(new GridViewTextBoxColumn(), "PartNumber", "Part Number", 90, true),
				Column(new GridViewTextBoxColumn(), "Description", "Description", 160, true),
				Column(new GridViewTextBoxColumn(), "CutLengthString", "Length", 75, false),
				Column(new GridViewDecimalColumn { DataType = typeof(int), DecimalPlaces = 0 }, "Quantity", "Qty", 50, false),
				Column(new GridViewTextBoxColumn(), "Label", "Label", 60, false),
				Column(new GridViewTextBoxColumn(), "Finish", "Finish", 75, true),
				Column(new GridViewTextBoxColumn(), "Status", "Status", 75, true),
				Column(new GridViewCheckBoxColumn(), "Save", "Edited", 50, true),
				Column(new GridViewDecimalColumn { DataType = typeof(int), IsVisible = false }, "Id", "Id", 50, true)
			};
			this.radGridView1 = new RadGridView();
			this.AddCutButton = new Button();
			this.DeleteButton = new Button();
			this.ExportButton = new Button();
			this.PrintReportButton = new Button();
			this.PrintLinealReportButton = new Button();
			this.CloseButton = new Button();
			((ISupportInitialize)(this.radGridView1)).BeginInit();
			this.SuspendLayout();
			this.radGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.radGridView1.Location = new System.Drawing.Point(0, 0);
			this.radGridView1.MasterTemplate.AllowAddNewRow = false;
			this.radGridView1.MasterTemplate.AutoGenerateColumns = false;
			this.radGridView1.MasterTemplate.EnableFiltering = true;
			this.radGridView1.MasterTemplate.MultiSelect = true;
			this.radGridView1.MasterTemplate.Columns.AddRange(columns);
			this.radGridView1.Name = "radGridView1";
			this.radGridView1.Size = new System.Drawing.Size(900, 390);
			Button(this.AddCutButton, "Add Cut", 0, AnchorStyles.Left, (s, e) => AddCutClicked?.Invoke());
			Button(this.DeleteButton, "Delete Cut", 96, AnchorStyles.Left, (s, e) => DeleteSelectedItems());
			Button(this.ExportButton, "Export Cut List", 192, AnchorStyles.Left, (s, e) => ExportActionClicked?.Invoke("CutList"));
			Button(this.PrintReportButton, "Print Cut List", 516, AnchorStyles.Right, (s, e) => PrintCutListReportClicked?.Invoke());
			Button(this.PrintLinealReportButton, "Print Lineal Report", 612, AnchorStyles.Right, (s, e) => PrintLinealReportClicked?.Invoke());
			Button(this.CloseButton, "Close", 810, AnchorStyles.Right, (s, e) => CloseClicked?.Invoke());
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.radGridView1);
			this.Name = "CutListControl";
			this.Size = new System.Drawing.Size(900, 426);
			((ISupportInitialize)(this.radGridView1)).EndInit();
			this.ResumeLayout(false);
		}

		private static GridViewDataColumn Column(GridViewDataColumn column, string name, string header, int width, bool readOnly)
		{
			column.FieldName = name;
			column.Name = name;
			column.HeaderText = header;
			column.Width = width;
			column.ReadOnly = readOnly;
			return column;
		}

		/// <summary>
		/// Places a 90 by 25 button at the given left offset, in the row below the 390-high grid.
		/// Right-anchored buttons follow the right edge when the control is resized.
		/// </summary>
		private void Button(Button button, string text, int left, AnchorStyles side, EventHandler click)
		{
			button.Anchor = AnchorStyles.Bottom | side;
			button.Location = new System.Drawing.Point(left, 398);
			button.Size = new System.Drawing.Size(90, 25);
			button.Text = text;
			button.UseVisualStyleBackColor = true;
			button.Click += click;
			this.Controls.Add(button);
		}

		private RadGridView radGridView1;
		private Button AddCutButton;
		private Button DeleteButton;
		private Button ExportButton;
		private Button PrintReportButton;
		private Button PrintLinealReportButton;
		private Button CloseButton;

		#endregion
	}
}
