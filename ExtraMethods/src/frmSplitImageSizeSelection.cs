/*
 * A size-picking dialog: the user takes a preset from the combo box or ticks the checkbox to type
 * a byte count, and the form-closed handler parses whichever input is active into ResultValue.
 * Load unchecks the box and preselects the second preset.
 */
using System;
using System.Windows.Forms;

namespace ExtraMethods
{
	public class frmSplitImageSizeSelection : Form
	{
		/// <summary>
		/// Filled on every close, including Cancel; it is 0 when the active text is not a valid
		/// int.
		/// </summary>
		public int ResultValue;

		private System.ComponentModel.IContainer components;

		private ComboBox comboValue;

		private Label label1;

		private Button butCancel;

		private Button butOk;

		private CheckBox checkManually;

		private TextBox textValue;

		public frmSplitImageSizeSelection()
		{
			this.InitializeComponent();
		}

		private void butCancel_Click(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.Cancel;
		}

		private void butOk_Click(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Only one input is enabled at a time, and this checkbox also decides which one the close
		/// handler reads.
		/// </summary>
		private void checkManually_CheckedChanged(object sender, EventArgs e)
		{
			if (this.checkManually.Checked)
			{
				MessageBox.Show("The size that you will type is in bytes", "Caution");
				this.comboValue.Enabled = false;
				this.textValue.Enabled = true;
				return;
			}
			this.comboValue.Enabled = true;
			this.textValue.Enabled = false;
		}

		private void frmSplitImageSizeSelection_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (this.checkManually.Checked)
			{
				try
				{
					// Text like "abc", an empty box or a number above int.MaxValue throws here and
					// yields 0.
					this.ResultValue = int.Parse(this.textValue.Text);
					return;
				}
				catch
				{
					this.ResultValue = 0;
					return;
				}
			}
			try
			{
				this.ResultValue = int.Parse(this.comboValue.Text);
			}
			catch
			{
				this.ResultValue = 0;
			}
		}

		private void frmSplitImageSizeSelection_Load(object sender, EventArgs e)
		{
			this.checkManually.Checked = false;
			// Index 1 preselects 16777214.
			this.comboValue.SelectedIndex = 1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.comboValue = new ComboBox();
			this.label1 = new Label();
			this.butCancel = new Button();
			this.butOk = new Button();
			this.checkManually = new CheckBox();
			this.textValue = new TextBox();
			base.SuspendLayout();
			this.comboValue.FormattingEnabled = true;
			this.comboValue.Items.AddRange(new object[]
			{
				"8388607",
				"16777214",
				"33554428",
				"67108856"
			});
			this.comboValue.Location = new System.Drawing.Point(54, 12);
			this.comboValue.Name = "comboValue";
			this.comboValue.Size = new System.Drawing.Size(174, 21);
			this.comboValue.TabIndex = 0;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Size : ";
			this.butCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.butCancel.DialogResult = DialogResult.Cancel;
			this.butCancel.Location = new System.Drawing.Point(153, 111);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(75, 23);
			this.butCancel.TabIndex = 2;
			this.butCancel.Text = "Cancel";
			this.butCancel.UseVisualStyleBackColor = true;
			this.butCancel.Click += new EventHandler(this.butCancel_Click);
			this.butOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.butOk.Location = new System.Drawing.Point(72, 111);
			this.butOk.Name = "butOk";
			this.butOk.Size = new System.Drawing.Size(75, 23);
			this.butOk.TabIndex = 3;
			this.butOk.Text = "OK";
			this.butOk.UseVisualStyleBackColor = true;
			this.butOk.Click += new EventHandler(this.butOk_Click);
			this.checkManually.AutoSize = true;
			this.checkManually.Location = new System.Drawing.Point(15, 50);
			this.checkManually.Name = "checkManually";
			this.checkManually.Size = new System.Drawing.Size(150, 17);
			this.checkManually.TabIndex = 4;
			this.checkManually.Text = "I can set a value Manually";
			this.checkManually.UseVisualStyleBackColor = true;
			this.checkManually.CheckedChanged += new EventHandler(this.checkManually_CheckedChanged);
			this.textValue.Enabled = false;
			this.textValue.Location = new System.Drawing.Point(15, 73);
			this.textValue.Name = "textValue";
			this.textValue.Size = new System.Drawing.Size(213, 20);
			this.textValue.TabIndex = 5;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = this.butCancel;
			base.ClientSize = new System.Drawing.Size(235, 143);
			base.Controls.Add(this.textValue);
			base.Controls.Add(this.checkManually);
			base.Controls.Add(this.butOk);
			base.Controls.Add(this.butCancel);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.comboValue);
			base.FormBorderStyle = FormBorderStyle.Fixed3D;
			base.Name = "frmSplitImageSizeSelection";
			base.ShowIcon = false;
			this.Text = "Size Selection";
			base.Load += new EventHandler(this.frmSplitImageSizeSelection_Load);
			base.FormClosed += new FormClosedEventHandler(this.frmSplitImageSizeSelection_FormClosed);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
