/*
 * A COM-exposed WinForms control that lists every door frame of a job in a Telerik grid, one row
 * per frame, with hardware parts as expandable child rows. The host calls Initialize with a Job,
 * which adds the child template and relation, restores a saved grid layout, builds the rows and
 * sets the edit button states; RefreshReport can later rebuild the rows from the same job. The
 * edit buttons raise events carrying the selected frame or door id, and Close saves the layout
 * before raising CloseClicked. Focus and validation events are raised by hand in WndProc and
 * ValidationHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Telerik.WinControls.UI;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UI.Utilities;
using Path = System.IO.Path;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// The COM class identity is ClassId, events are sourced from EntrancesReportViewEvents, and
	/// ClassInterfaceType.None means no class interface is generated, so clients reach members
	/// through the implemented interfaces.
	/// </summary>
	[Guid(EntrancesReportView.ClassId)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(EntrancesReportViewEvents))]
	public class EntrancesReportView : UserControl, IEntrancesReportView
	{
		private readonly ILog logger;

		/// <summary>
		/// Passed to GridLayoutService when loading and saving the layout; Initialize does not
		/// check it for null.
		/// </summary>
		private FileService fileService;

		/// <summary>
		/// Stays null until Initialize runs, and RefreshReport refuses to run while it is null.
		/// </summary>
		private Job job;

		#region COM

		/// <summary>
		/// Invoked during COM registration and unregistration; both hand the type to
		/// ComRegistration.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[ComRegisterFunction()]
		static void Register(Type t) => ComRegistration.RegisterControl(t);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[ComUnregisterFunction()]
		static void Unregister(Type t) => ComRegistration.UnregisterControl(t);

		public const string ClassId = "1C4B19AF-EE51-498E-B05E-6EEA41B2FD45";
		public const string InterfaceId = "6135C28F-5590-4FF6-83F8-2C0241879F13";
		public const string EventsId = "A668C0A1-9C28-46C5-928F-B3051E211F41";

		/// <summary>
		/// Pass-through declarations: reading or writing them acts exactly on the inherited base
		/// properties.
		/// </summary>
		public bool Visible { get => base.Visible; set => base.Visible = value; }
		public bool Enabled { get => base.Enabled; set => base.Enabled = value; }

		public event CloseClickedHandler CloseClicked;
		public delegate void CloseClickedHandler();

		public event EditDoorFrameClickedHandler EditDoorFrameClicked;
		public delegate void EditDoorFrameClickedHandler(int doorFrameId);

		public event EditDoorClickedHandler EditDoorClicked;
		public delegate void EditDoorClickedHandler(int doorId);

		public delegate void PrintReportClickedHandler();

		/// <summary>
		/// Exposes the colour as an OLE colour integer, converted both ways by
		/// ActiveXControlHelpers.
		/// </summary>
		public int ForegroundColor
		{
			get { return ActiveXControlHelpers.GetOleColorFromColor(this.ForeColor); }
			set { this.ForeColor = ActiveXControlHelpers.GetColorFromOleColor(value); }
		}

		public int BackgroundColor
		{
			get { return ActiveXControlHelpers.GetOleColorFromColor(this.BackColor); }
			set { this.BackColor = ActiveXControlHelpers.GetColorFromOleColor(value); }
		}

		/// <summary>
		/// Always reads as null; any non-null value shows a message and is discarded, and the base
		/// image is cleared either way.
		/// </summary>
		public override Image BackgroundImage
		{
			get { return null; }
			set
			{
				if (value != null)
				{
					MessageBox.Show("Setting the background image of an Interop UserControl is not supported, please use a PictureBox instead.", "Information");
				}

				base.BackgroundImage = null;
			}
		}

		#endregion

		private void EntrancesReportView_LostFocus(object sender, EventArgs e)
		{
			ActiveXControlHelpers.HandleFocus(this);
		}

		/// <summary>
		/// ControlAdded is subscribed after InitializeComponent, so the five designer controls,
		/// already added by then, do not pass through EntrancesReportView_ControlAdded.
		/// </summary>
		public EntrancesReportView() : base()
		{
			InitializeComponent();

			this.LostFocus += EntrancesReportView_LostFocus;
			this.ControlAdded += EntrancesReportView_ControlAdded;

			CloseButton.Click += CloseButton_Click;
			ClearFilterButton.Click += ClearFilter_Click;
			radGridView1.CurrentRowChanged += RadGridView1_CurrentRowChanged;

			EditDoorFrameButton.Click += EditDoorFrameButton_Click;
			EditDoorButton.Click += EditDoorButton_Click;

			logger = LogManager.GetLogger(nameof(EntrancesReportView));

			OnCreateControl();
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			// Each branch only adds work before the message reaches base.WndProc, so default
			// processing still happens for every message.
			if (m.Msg == 0x0007)
			{
				//WM_SETFOCUS
				//0x0007
				OnEnter(EventArgs.Empty);
			}
			else if (m.Msg == 0x0210 && (m.WParam.ToInt32() == 0x0201 || m.WParam.ToInt32() == 0x0204))
			{
				//WM_PARENTNOTIFY
				//0x0210
				//WM_LBUTTONDOWN
				//0x0201
				//WM_RBUTTONDOWN
				//0x0204
				if (!this.ContainsFocus)
				{
					OnEnter(EventArgs.Empty);
				}
			}
			else if (m.Msg == 0x0002 && !this.IsDisposed && !this.Disposing)
			{
				//WM_DESTROY 
				//0x0002
				Dispose();
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// Each child control added later gets ValidationHandler attached through the helper.
		/// </summary>
		private void EntrancesReportView_ControlAdded(object sender, ControlEventArgs e)
		{
			ActiveXControlHelpers.WireUpHandlers(e.Control, ValidationHandler);
		}

		internal void ValidationHandler(object sender, EventArgs e)
		{
			//We don't want to fire validation if we've already got the focus.
			//The validation event handler will focus the the control causing
			//us to re-enter this method by the RadControl's GotFocus event
			//blowing the stack :(
			if (this.ContainsFocus) { return; }
			// Leave is always raised here; Validating and Validated follow only when
			// CausesValidation is true, and a cancelled Validating puts focus back on the active
			// child instead of raising Validated.
			this.OnLeave(e);

			if (this.CausesValidation)
			{
				var cancelArgs = new CancelEventArgs(false);
				this.OnValidating(cancelArgs);

				if (cancelArgs.Cancel && this.ActiveControl != null)
				{
					this.ActiveControl.Focus();
				}
				else
				{
					this.OnValidated(e);
				}
			}
		}

		#region Public Implementation

		/// <summary>
		/// Each call adds another child template and relation, so it is meant to run once. The
		/// layout is loaded before the rows are bound, and the button states are set last so they
		/// reflect the first current row.
		/// </summary>
		public void Initialize(Job job, FileService fileService)
		{
			this.job = job ?? throw new ArgumentNullException("job", "The 'job' parameter cannot be null");
			this.fileService = fileService;

			var template = CreateChildTemplate();
			var relation = new GridViewRelation(radGridView1.MasterTemplate, template);
			// Names the EntrancesListItem property whose list supplies each row's child rows.
			relation.ChildColumnNames.Add("HardwareParts");
			radGridView1.Relations.Add(relation);

			this.radGridView1.AutoExpandGroups = true;

			LoadLayout();
			RefreshReport();
			UpdateEditButtonStates();
		}

		public void RefreshReport()
		{
			if (job == null)
			{
				throw new InvalidOperationException("Initialize must be called before calling the RefreshReport function.");
			}

			// A fresh list replaces the DataSource on every call, so rows always mirror the job's
			// current elevations and frames.
			var items = new List<EntrancesListItem>();

			//Loop through door frames to get parent info
			foreach (var elevation in job.Elevations)
			{
				foreach (var doorFrame in elevation.DoorFrames.Values)
				{
					var listItem = new EntrancesListItem()
					{
						Elevation = elevation,
						DoorFrame = doorFrame
					};

					//Check for items inside of the door frame.
					if (elevation.Doors.ContainsKey(doorFrame.Panel))
					{
						listItem.Door = elevation.Doors[doorFrame.Panel];
					}

					// Keeps only components under the four listed keys and yields one child row
					// per component part, looking the part up in job.Parts by PartId; the query
					// runs when AddRange enumerates it.
					var frameHardware = from kvp in listItem.DoorFrame.Components
															where (kvp.Key == 42) || (kvp.Key == 79) || (kvp.Key == 74) || (kvp.Key == 80)
															from cp in kvp.Value
															select new EntranceHardwareListItem { Part = job.Parts[cp.PartId], Quantity = cp.Quantity, ComponentDisplayName = ComponentTypes.GetDisplayName(cp.ComponentId) };
					listItem.HardwareParts.AddRange(frameHardware);
					// Door hardware is appended after frame hardware, so child rows list the
					// frame's parts first.
					AddDoorHardware(listItem);

					items.Add(listItem);
				}
			}

			radGridView1.DataSource = items;
		}

		/// <summary>
		/// Does nothing when the frame has no matched door; otherwise adds parts from the three
		/// listed door component keys.
		/// </summary>
		private void AddDoorHardware(EntrancesListItem item)
		{
			if (item.Door != null)
			{
				var hardwareParts = from kvp in item.Door.Components
														where kvp.Key == 95 || kvp.Key == 96 || kvp.Key == 75
														from cp in kvp.Value
														select new EntranceHardwareListItem { Part = job.Parts[cp.PartId], Quantity = cp.Quantity, ComponentDisplayName = ComponentTypes.GetDisplayName(cp.ComponentId) };

				item.HardwareParts.AddRange(hardwareParts);
			}
		}

		/// <summary>
		/// AutoGenerateColumns is off, so only these five columns appear, bound by name to
		/// EntranceHardwareListItem properties; Quantity keeps a fixed width of 80 and the rest
		/// best-fit their cells.
		/// </summary>
		private GridViewTemplate CreateChildTemplate()
		{
			var tmp = new GridViewTemplate();
			radGridView1.Templates.Add(tmp);

			tmp.AutoGenerateColumns = false;

			var decimalColumn = new GridViewDecimalColumn("Quantity");
			decimalColumn.Width = 80;
			tmp.Columns.Add(decimalColumn);

			var column = new GridViewTextBoxColumn("PartNumber");
			column.HeaderText = "Part Number";
			column.AutoSizeMode = BestFitColumnMode.AllCells;
			tmp.Columns.Add(column);

			column = new GridViewTextBoxColumn("Description");
			column.AutoSizeMode = BestFitColumnMode.AllCells;
			tmp.Columns.Add(column);

			column = new GridViewTextBoxColumn("PartType");
			column.AutoSizeMode = BestFitColumnMode.AllCells;
			column.HeaderText = "Part Type";
			tmp.Columns.Add(column);

			column = new GridViewTextBoxColumn("ComponentDisplayName");
			column.AutoSizeMode = BestFitColumnMode.AllCells;
			column.HeaderText = "Component";
			tmp.Columns.Add(column);

			tmp.BestFitColumns();

			return tmp;
		}

		/// <summary>
		/// Builds its own FileService rather than using the field, so the path resolves even before
		/// Initialize.
		/// </summary>
		public string GetGridLayoutFilePath()
		{
			FileService fileService = new FileService();

			return Path.Combine(fileService.GetLocalUserSettingsLocation(), "Grid Layouts", "EntrancesReport.json");
		}

		/// <summary>
		/// A missing file leaves the designer layout in place; any error is shown and logged, not
		/// rethrown.
		/// </summary>
		public void LoadLayout()
		{
			try
			{
				var filename = GetGridLayoutFilePath();

				if (System.IO.File.Exists(filename))
				{
					var gridLayout = new GridLayoutService(this.fileService);
					gridLayout.LoadLayout(this.radGridView1, filename);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error Loading Grid Layout");
				logger.Error(ex.ToString());
			}
		}

		public void SaveLayout()
		{
			try
			{
				var filename = GetGridLayoutFilePath();

				// Ensures the Grid Layouts folder exists before writing; this is harmless when it
				// already exists.
				System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filename));

				var gridLayout = new GridLayoutService(this.fileService);
				gridLayout.SaveLayout(this.radGridView1, filename);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error Saving Grid Layout");
				logger.Error(ex.ToString());
			}
		}

		#endregion

		#region UI Event Handlers

		private void CloseButton_Click(object sender, EventArgs e)
		{
			// The layout is written before the host is notified of the close.
			SaveLayout();
			CloseClicked?.Invoke();
		}

		private void ClearFilter_Click(object sender, EventArgs e)
		{
			var filterDescriptors = radGridView1.FilterDescriptors;
			// Removes from the end until the collection is empty, clearing every filter.
			while (filterDescriptors.Count > 0)
			{
				filterDescriptors.RemoveAt(filterDescriptors.Count - 1);
			}
		}

		private void RadGridView1_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
		{
			UpdateEditButtonStates();
		}

		private void UpdateEditButtonStates()
		{
			// With no rows the buttons keep whatever Enabled state they already had.
			if (radGridView1.RowCount > 0)
			{
				var listItem = radGridView1.CurrentRow.DataBoundItem as EntrancesListItem;
				EditDoorFrameButton.Enabled = listItem != null;
				EditDoorButton.Enabled = listItem?.Door != null;
			}
		}

		private void EditDoorFrameButton_Click(object sender, EventArgs e)
		{
			// A missing current row, or one not bound to an EntrancesListItem such as a group
			// header, ends the click without raising the event.
			var listItem = radGridView1.CurrentRow?.DataBoundItem as EntrancesListItem ?? null;
			if (listItem == null) { return; }

			EditDoorFrameClicked?.Invoke(listItem.DoorFrame.Id);
		}

		private void EditDoorButton_Click(object sender, EventArgs e)
		{
			var listItem = radGridView1.CurrentRow?.DataBoundItem as EntrancesListItem ?? null;
			if (listItem == null) { return; }

			// UpdateEditButtonStates enables this button only when the current row has a Door.
			EditDoorClicked?.Invoke(listItem.Door.Id);
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button CloseButton;
		private Telerik.WinControls.UI.RadGridView radGridView1;
		private System.Windows.Forms.Button ClearFilterButton;
		private System.Windows.Forms.Button EditDoorFrameButton;
		private System.Windows.Forms.Button EditDoorButton;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Master columns bind by FieldName to EntrancesListItem's computed properties, and the
		/// whole grid is read-only.
		/// </summary>
		private void InitializeComponent()
		{
			Telerik.WinControls.UI.GridViewTextBoxColumn descriptionColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn hingeColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn widthColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn heightColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn elevationNameColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn elevationCodeColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn panelNumberColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn swingColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn styleColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.TableViewDefinition tableViewDefinition = new Telerik.WinControls.UI.TableViewDefinition();
			this.CloseButton = new System.Windows.Forms.Button();
			this.radGridView1 = new Telerik.WinControls.UI.RadGridView();
			this.ClearFilterButton = new System.Windows.Forms.Button();
			this.EditDoorFrameButton = new System.Windows.Forms.Button();
			this.EditDoorButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).BeginInit();
			this.SuspendLayout();
			// 
			// CloseButton
			// 
			this.CloseButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.CloseButton.Location = new System.Drawing.Point(597, 373);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(90, 25);
			this.CloseButton.TabIndex = 0;
			this.CloseButton.Text = "Close";
			this.CloseButton.UseVisualStyleBackColor = true;
			// 
			// radGridView1
			// 
			this.radGridView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.radGridView1.AutoScroll = true;
			this.radGridView1.BackColor = System.Drawing.SystemColors.Control;
			this.radGridView1.Cursor = System.Windows.Forms.Cursors.Default;
			this.radGridView1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.radGridView1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radGridView1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.radGridView1.Location = new System.Drawing.Point(3, 34);
			// 
			// 
			// 
			this.radGridView1.MasterTemplate.AllowAddNewRow = false;
			descriptionColumn.EnableExpressionEditor = false;
			descriptionColumn.FieldName = "Description";
			descriptionColumn.HeaderText = "Description";
			descriptionColumn.Name = "Description";
			descriptionColumn.ReadOnly = true;
			descriptionColumn.Width = 200;
			hingeColumn.EnableExpressionEditor = false;
			hingeColumn.FieldName = "Hinge";
			hingeColumn.HeaderText = "Hinge";
			hingeColumn.Name = "Hinge";
			hingeColumn.ReadOnly = true;
			hingeColumn.Width = 38;
			widthColumn.EnableExpressionEditor = false;
			widthColumn.FieldName = "Width";
			widthColumn.HeaderText = "Width";
			widthColumn.Name = "Width";
			widthColumn.ReadOnly = true;
			widthColumn.Width = 38;
			heightColumn.EnableExpressionEditor = false;
			heightColumn.FieldName = "Height";
			heightColumn.HeaderText = "Height";
			heightColumn.Name = "Height";
			heightColumn.ReadOnly = true;
			heightColumn.Width = 42;
			elevationNameColumn.EnableExpressionEditor = false;
			elevationNameColumn.FieldName = "ElevationName";
			elevationNameColumn.HeaderText = "Elevation Name";
			elevationNameColumn.Name = "ElevationName";
			elevationNameColumn.ReadOnly = true;
			elevationNameColumn.Width = 86;
			elevationCodeColumn.EnableExpressionEditor = false;
			elevationCodeColumn.FieldName = "ElevationCode";
			elevationCodeColumn.HeaderText = "Elevation Code";
			elevationCodeColumn.Name = "ElevationCode";
			elevationCodeColumn.Width = 83;
			panelNumberColumn.EnableExpressionEditor = false;
			panelNumberColumn.FieldName = "PanelNumber";
			panelNumberColumn.HeaderText = "Panel #";
			panelNumberColumn.Name = "PanelNumber";
			panelNumberColumn.ReadOnly = true;
			panelNumberColumn.Width = 45;
			swingColumn.EnableExpressionEditor = false;
			swingColumn.FieldName = "Swing";
			swingColumn.HeaderText = "Swing";
			swingColumn.Name = "Swing";
			swingColumn.ReadOnly = true;
			swingColumn.Width = 38;
			styleColumn.EnableExpressionEditor = false;
			styleColumn.FieldName = "Style";
			styleColumn.HeaderText = "Frame Style";
			styleColumn.Name = "Style";
			styleColumn.ReadOnly = true;
			styleColumn.Width = 66;
			this.radGridView1.MasterTemplate.Columns.AddRange(new Telerik.WinControls.UI.GridViewDataColumn[] {
            descriptionColumn,
            hingeColumn,
            widthColumn,
            heightColumn,
            elevationNameColumn,
            elevationCodeColumn,
            panelNumberColumn,
            swingColumn,
            styleColumn});
			this.radGridView1.MasterTemplate.ViewDefinition = tableViewDefinition;
			this.radGridView1.Name = "radGridView1";
			this.radGridView1.ReadOnly = true;
			this.radGridView1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.radGridView1.Size = new System.Drawing.Size(684, 333);
			this.radGridView1.TabIndex = 1;
			// 
			// ClearFilterButton
			// 
			this.ClearFilterButton.Location = new System.Drawing.Point(3, 3);
			this.ClearFilterButton.Name = "ClearFilterButton";
			this.ClearFilterButton.Size = new System.Drawing.Size(90, 25);
			this.ClearFilterButton.TabIndex = 3;
			this.ClearFilterButton.Text = "Clear Filter";
			this.ClearFilterButton.UseVisualStyleBackColor = true;
			// 
			// EditDoorFrameButton
			// 
			this.EditDoorFrameButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.EditDoorFrameButton.Location = new System.Drawing.Point(6, 373);
			this.EditDoorFrameButton.Name = "EditDoorFrameButton";
			this.EditDoorFrameButton.Size = new System.Drawing.Size(121, 23);
			this.EditDoorFrameButton.TabIndex = 4;
			this.EditDoorFrameButton.Text = "Edit Door Frame";
			this.EditDoorFrameButton.UseVisualStyleBackColor = true;
			// 
			// EditDoorButton
			// 
			this.EditDoorButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.EditDoorButton.Location = new System.Drawing.Point(133, 373);
			this.EditDoorButton.Name = "EditDoorButton";
			this.EditDoorButton.Size = new System.Drawing.Size(121, 23);
			this.EditDoorButton.TabIndex = 5;
			this.EditDoorButton.Text = "Edit Door(s)";
			this.EditDoorButton.UseVisualStyleBackColor = true;
			// 
			// EntrancesReportView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.EditDoorButton);
			this.Controls.Add(this.EditDoorFrameButton);
			this.Controls.Add(this.ClearFilterButton);
			this.Controls.Add(this.radGridView1);
			this.Controls.Add(this.CloseButton);
			this.Name = "EntrancesReportView";
			this.Size = new System.Drawing.Size(691, 401);
			((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		#region Internal Classes

		/// <summary>
		/// One grid row per door frame; the display properties read through DoorFrame and
		/// Elevation, so both must be set, while Door may stay null.
		/// </summary>
		private class EntrancesListItem
		{
			public Elevation Elevation { get; set; }
			public DoorFrame DoorFrame { get; set; }
			public Door Door { get; set; }

			public string Description => this.DoorFrame.Description;
			public string Hinge => this.DoorFrame.Hinge;
			public string Swing => this.DoorFrame.Swing;
			public string ElevationName => this.Elevation.Name;
			public string ElevationCode => this.Elevation.Code;
			public int PanelNumber => this.DoorFrame.Panel;
			public string Style => this.DoorFrame.Style;
			public float Width => this.DoorFrame.Width;
			public float Height => this.DoorFrame.Height;
			/// <summary>
			/// Starts empty and is filled by RefreshReport and AddDoorHardware.
			/// </summary>
			public List<EntranceHardwareListItem> HardwareParts { get; set; } = new List<EntranceHardwareListItem>();
		}

		/// <summary>
		/// One child row per component part, with text columns read from Part and Quantity and
		/// ComponentDisplayName copied in when built.
		/// </summary>
		private class EntranceHardwareListItem
		{
			public Part Part { get; set; }

			public string PartNumber => this.Part.PartNumber;
			public string Description => this.Part.Description;
			public string PartType => this.Part.PartType;
			public int Quantity { get; set; }
			public string ComponentDisplayName { get; set; }
		}

		#endregion
	}
}
