/*
 * Shows every glass type in an editable one-column grid bound to a BindingList and writes each
 * change immediately. A validated row is inserted when its Id is 0 and updated otherwise; Delete
 * removes the current row from the store and the list. There is no separate save step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.UI.Forms.Glass
{
	/// <summary>
	/// Lists the catalog's glass types (through the Interop.GlassTypesForm proxy) for adding, renaming
	/// and deleting; each change is written through the glass type service as it is made.
	/// </summary>
	public class GlassTypesForm : Form
	{
		private readonly IGlassTypeService glassTypeService;
		private readonly BindingList<GlassType> glassTypes;

		private DataGridView grid;
		private Button deleteButton;
		private Button closeButton;

		public GlassTypesForm(IGlassTypeService glassTypeService)
		{
			this.glassTypeService = glassTypeService;
			InitializeComponent();

			glassTypes = new BindingList<GlassType>(glassTypeService.Find().ToList());
			grid.DataSource = glassTypes;
		}

		private void Grid_RowValidated(object sender, DataGridViewCellEventArgs e)
		{
			// An index outside the list, such as the grid's empty new row, is ignored.
			if (e.RowIndex < 0 || e.RowIndex >= glassTypes.Count)
			{
				return;
			}

			GlassType glassType = glassTypes[e.RowIndex];
			// A row with a blank name is not written, so an added row stays unsaved, with Id 0,
			// until it is given a name.
			if (string.IsNullOrWhiteSpace(glassType.TypeName))
			{
				return;
			}

			if (glassType.Id == 0)
			{
				glassTypeService.Insert(glassType);
			}
			else
			{
				glassTypeService.Update(glassType);
			}
		}

		private void DeleteButton_Click(object sender, EventArgs e)
		{
			if (grid.CurrentRow?.DataBoundItem is GlassType glassType)
			{
				// A row that was never saved has Id 0 and is only taken out of the list.
				if (glassType.Id != 0)
				{
					glassTypeService.DeleteOne(glassType.Id);
				}
				glassTypes.Remove(glassType);
			}
		}

		private void InitializeComponent()
		{
			grid = new DataGridView
			{
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				Location = new Point(12, 12),
				Size = new Size(300, 260),
				AutoGenerateColumns = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect,
				MultiSelect = false
			};
			grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "TypeName", HeaderText = "Glass Type", Name = "TypeName", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
			grid.RowValidated += Grid_RowValidated;
			deleteButton = new Button { Anchor = AnchorStyles.Bottom | AnchorStyles.Left, Location = new Point(12, 282), Size = new Size(90, 26), Text = "Delete" };
			deleteButton.Click += DeleteButton_Click;
			closeButton = new Button { Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(222, 282), Size = new Size(90, 26), Text = "Close", DialogResult = DialogResult.OK };

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(324, 320);
			Controls.AddRange(new Control[] { grid, deleteButton, closeButton });
			CancelButton = closeButton;
			Name = "GlassTypesForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Glass Types";
		}
	}
}
