/*
 * Edits one CoverPageData record per job through text boxes built from TextProperties. Each box is
 * matched by name to the CoverPageData property of the same name through TypeDescriptor. Setting
 * JobId picks the record; ShowData pushes a record into the boxes, and ReadData pulls the boxes
 * back into CoverPageData, so ReadData must run before any write. The isNew flag, set when JobId
 * finds no record, decides whether Save inserts or updates. Save As Defaults stores a copy under
 * job id 0. Restore Defaults shows that copy for the current job without saving it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.UI.Forms.Cad
{
	/// <summary>
	/// Edits a job's cover page texts (through the Interop.CoverPageEditor proxy). Setting JobId loads
	/// the job's cover page, or a new one whose frame and glass schedules list the job's framing
	/// systems and glass. The Create buttons save the texts for the host, which draws the sheet from
	/// CoverPageData; the defaults are the cover page kept under job id 0.
	/// </summary>
	public class CoverPageEditor : Form
	{
		/// <summary>
		/// Job id 0 is used for the defaults row; FindOne, Insert and Update are called with it
		/// just as with a real job.
		/// </summary>
		private const int DefaultsJobId = 0;

		private readonly ICoverPageService coverPageService;
		private readonly ILiteService liteService;
		private readonly IFramingSystemService framingSystemService;
		private readonly IStockListItemService stockListItemService;
		/// <summary>
		/// Keys are the TextProperties names. Each must match a string property of CoverPageData,
		/// or ShowData and ReadData fail on a null descriptor or a bad cast.
		/// </summary>
		private readonly Dictionary<string, TextBox> textBoxes = new Dictionary<string, TextBox>();
		private int jobId;
		private bool isNew;

		private CheckBox is11x17CheckBox;

		/// <summary>The texts shown, by CoverPageData property.</summary>
		private static readonly string[] TextProperties =
		{
			"ProjectNameHeader1", "ProjectNameHeader2", "ProjectAddrHeader", "GlassShopHeader", "Project", "ProjectNumber",
			"Architect", "GeneralContractor", "GlazingContractor", "DrawnBy", "NumberOfSheets",
			"FrameScheduleHeader", "FrameSchedule", "GlassScheduleHeader", "GlassSchedule", "DoorHardwareHeader", "DoorHardware",
			"LegendsHeader", "Legends", "GeneralNotesHeader", "GeneralNotes", "ContractNotesHeader", "ContractNotes",
			"MiscNotesHeader", "MiscNotes", "IndexHeader", "Index"
		};

		public CoverPageEditor()
		{
			InitializeComponent();
			// With the parameterless constructor every service is null. Setting JobId then shows a
			// blank new page, because FindOne is skipped through ?. and FillSchedules checks each
			// service.
			CoverPageData = new CoverPageData();
		}

		public CoverPageEditor(ICoverPageService coverPageService, ILiteService liteService, IFramingSystemService framingSystemService, IStockListItemService stockListItemService)
			: this()
		{
			this.coverPageService = coverPageService;
			this.liteService = liteService;
			this.framingSystemService = framingSystemService;
			this.stockListItemService = stockListItemService;
		}

		public CoverPageData CoverPageData { get; private set; }

		public int JobId
		{
			get { return jobId; }
			set
			{
				jobId = value;
				CoverPageData found = coverPageService?.FindOne(value);
				isNew = found == null;
				if (isNew)
				{
					// Date has no box, so it is set only here, on a new page, and is otherwise
					// kept as loaded.
					found = new CoverPageData { JobId = value, Date = DateTime.Today };
					FillSchedules(found);
				}
				ShowData(found);
			}
		}

		public void CloseClicked()
		{
			Close();
		}

		public void CreateCoverPageClicked()
		{
			Save();
			DialogResult = DialogResult.OK;
			Close();
		}

		public void CreateTitleBlockClicked()
		{
			Save();
			DialogResult = DialogResult.Yes;
			Close();
		}

		public void SaveAsDefaultsClicked()
		{
			ReadData();
			// A copy is written so the defaults row gets id 0 while the shown record keeps the
			// current job's id.
			CoverPageData defaults = Copy(CoverPageData);
			defaults.JobId = DefaultsJobId;
			if (coverPageService.FindOne(DefaultsJobId) == null)
			{
				coverPageService.Insert(defaults);
			}
			else
			{
				coverPageService.Update(defaults);
			}
		}

		public void RestoreDefaultsClicked()
		{
			CoverPageData defaults = coverPageService.FindOne(DefaultsJobId);
			if (defaults == null)
			{
				MessageBox.Show("No cover page defaults have been saved yet.", "Cover Page");
				return;
			}

			// The loaded defaults object becomes CoverPageData under this job's id, so a later
			// Create saves its texts for this job. isNew is left as it was, so a job that had no
			// page is still inserted.
			defaults.JobId = jobId;
			ShowData(defaults);
		}

		/// <summary>The schedules of a new cover page: one line per framing system and per glass of the job.</summary>
		private void FillSchedules(CoverPageData data)
		{
			if (framingSystemService != null)
			{
				IEnumerable<string> systems = framingSystemService.FindByJobId(data.JobId)
					.Select(f => f.Description).Where(d => !string.IsNullOrWhiteSpace(d)).Distinct();
				data.FrameSchedule = string.Join(Environment.NewLine, systems);
			}

			if (liteService != null)
			{
				IEnumerable<string> glass = liteService.FindAllByJobId(data.JobId)
					.Select(l => string.IsNullOrWhiteSpace(l.Description) ? l.GlassType : l.Description)
					.Where(d => !string.IsNullOrWhiteSpace(d)).Distinct();
				data.GlassSchedule = string.Join(Environment.NewLine, glass);
			}
		}

		private void Save()
		{
			ReadData();
			if (isNew)
			{
				coverPageService.Insert(CoverPageData);
				// This is cleared after the first insert, so a second Save from the same editor
				// updates that row instead of inserting another.
				isNew = false;
			}
			else
			{
				coverPageService.Update(CoverPageData);
			}
		}

		private void ShowData(CoverPageData data)
		{
			CoverPageData = data;
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(CoverPageData));
			foreach (KeyValuePair<string, TextBox> box in textBoxes)
			{
				// A null value shows as an empty box. The cast throws if the property is not a
				// string.
				box.Value.Text = (string)properties[box.Key].GetValue(data) ?? string.Empty;
			}
			is11x17CheckBox.Checked = data.Is11x17;
		}

		private void ReadData()
		{
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(CoverPageData));
			foreach (KeyValuePair<string, TextBox> box in textBoxes)
			{
				properties[box.Key].SetValue(CoverPageData, box.Value.Text);
			}
			CoverPageData.Is11x17 = is11x17CheckBox.Checked;
			// The id is always rewritten from jobId, so the saved row belongs to the job chosen
			// through JobId whatever record was shown.
			CoverPageData.JobId = jobId;
		}

		private static CoverPageData Copy(CoverPageData data)
		{
			CoverPageData copy = new CoverPageData();
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(typeof(CoverPageData)))
			{
				// Read-only properties are skipped because setting them would throw. The copy is
				// shallow.
				if (!property.IsReadOnly)
				{
					property.SetValue(copy, property.GetValue(data));
				}
			}
			return copy;
		}

		/// <summary>
		/// Rows alternate label and box in two columns. Names ending in Header stay single-line,
		/// while Schedule, Notes, Legends, Index and DoorHardware get 60-pixel scrolling boxes.
		/// Buttons flow right to left, so Close sits at the right edge.
		/// </summary>
		private void InitializeComponent()
		{
			TableLayoutPanel table = new TableLayoutPanel
			{
				Dock = DockStyle.Fill,
				AutoScroll = true,
				ColumnCount = 2,
				Padding = new Padding(8)
			};
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			foreach (string name in TextProperties)
			{
				bool multiline = !name.EndsWith("Header") && (name.Contains("Schedule") || name.Contains("Notes") || name == "Legends" || name == "Index" || name == "DoorHardware");
				TextBox box = new TextBox { Dock = DockStyle.Fill, Multiline = multiline, Height = multiline ? 60 : 20, ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None };
				textBoxes.Add(name, box);
				table.Controls.Add(new Label { AutoSize = true, Text = name, Anchor = AnchorStyles.Left });
				table.Controls.Add(box);
			}

			is11x17CheckBox = new CheckBox { AutoSize = true, Text = "11x17 sheet" };
			table.Controls.Add(new Label());
			table.Controls.Add(is11x17CheckBox);

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
			Button closeButton = new Button { Text = "Close", Width = 90 };
			closeButton.Click += (s, e) => CloseClicked();
			Button coverPageButton = new Button { Text = "Create Cover Page", Width = 120 };
			coverPageButton.Click += (s, e) => CreateCoverPageClicked();
			Button titleBlockButton = new Button { Text = "Create Title Block", Width = 120 };
			titleBlockButton.Click += (s, e) => CreateTitleBlockClicked();
			Button saveDefaultsButton = new Button { Text = "Save As Defaults", Width = 110 };
			saveDefaultsButton.Click += (s, e) => SaveAsDefaultsClicked();
			Button restoreDefaultsButton = new Button { Text = "Restore Defaults", Width = 110 };
			restoreDefaultsButton.Click += (s, e) => RestoreDefaultsClicked();
			buttons.Controls.AddRange(new Control[] { closeButton, coverPageButton, titleBlockButton, saveDefaultsButton, restoreDefaultsButton });

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(640, 600);
			Controls.Add(table);
			Controls.Add(buttons);
			Name = "CoverPageEditor";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Cover Page";
		}
	}
}
