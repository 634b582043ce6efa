/*
 * A COM-exposed panel that shows one job: its name in a label and its parts in a read-only grid
 * with three bound columns. The host assigns Job and handles CloseClicked, which the Close button
 * raises with no arguments.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FendeVio.Entities;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// The quotes panel of a job for the host: it lists the job's parts to be quoted and raises
	/// CloseClicked; the host sends the quote.
	/// </summary>
	[Guid(ClassId)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(PeldavelQuotesControlEvents))]
	public class PeldavelQuotesControl : ComExposedControl, IPeldavelQuotesControl
	{
		public const string ClassId = "2F6A8C41-95D3-4E0B-B7A2-6C1E9D3F5A70";
		public const string InterfaceId = "416DCB0E-E04B-4FD0-8E45-10AE5341E1AE";
		public const string EventsId = "F93BECAF-81A7-4411-959E-E7574E1EAE63";

		public delegate void CloseClickedHandler();

		public event CloseClickedHandler CloseClicked;

		private Job job;

		public PeldavelQuotesControl()
		{
			InitializeComponent();
			InitializeForInterop();
		}

		/// <summary>Setting the job lists its parts.</summary>
		public Job Job
		{
			get { return job; }
			set
			{
				job = value;
				jobLabel.Text = job?.Name ?? string.Empty;
				// The parts are sorted by part number. A null job or null Parts sets DataSource to
				// null, which empties the grid. The values are copied into a new list, so parts
				// added or removed later do not appear until Job is set again.
				partsGrid.DataSource = job?.Parts?.Values.OrderBy(p => p.PartNumber).ToList();
			}
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			CloseClicked?.Invoke();
		}

		private Label jobLabel;
		private DataGridView partsGrid;
		private Button closeButton;

		private void InitializeComponent()
		{
			this.jobLabel = new Label();
			this.partsGrid = new DataGridView();
			this.closeButton = new Button();
			this.SuspendLayout();
			this.jobLabel.AutoSize = true;
			this.jobLabel.Location = new System.Drawing.Point(3, 8);
			this.jobLabel.Name = "jobLabel";
			this.partsGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.partsGrid.AutoGenerateColumns = false;
			this.partsGrid.ReadOnly = true;
			this.partsGrid.AllowUserToAddRows = false;
			this.partsGrid.Location = new System.Drawing.Point(3, 30);
			this.partsGrid.Name = "partsGrid";
			this.partsGrid.Size = new System.Drawing.Size(594, 330);
			this.partsGrid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "PartNumber", HeaderText = "Part Number", Name = "PartNumber" });
			this.partsGrid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Description", HeaderText = "Description", Name = "Description", Width = 250 });
			this.partsGrid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "PartType", HeaderText = "Part Type", Name = "PartType" });
			this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.closeButton.Location = new System.Drawing.Point(507, 368);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(90, 25);
			this.closeButton.Text = "Close";
			this.closeButton.Click += CloseButton_Click;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.jobLabel);
			this.Controls.Add(this.partsGrid);
			this.Controls.Add(this.closeButton);
			this.Name = "PeldavelQuotesControl";
			this.Size = new System.Drawing.Size(600, 396);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
