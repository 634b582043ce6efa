/*
 * Borderless banner form with a title, a message, an action button and a close button. The
 * three-argument constructor sets both texts, lays the controls out left to right, and keeps the
 * URI that the action button opens. On load the window slides in, and each paint draws a coloured
 * border and a left bar.
 */
using Microsoft.InteropFormTools;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FendeVioCore
{
	[DesignerGenerated]
	[InteropForm]
	public class LicenseExpiringForm : Form
	{
		/// <summary>
		/// Flag values for the user32 AnimateWindow call declared below; OnLoad combines activate,
		/// slide and top-to-bottom.
		/// </summary>
		public const int AW_ACTIVATE = 0x20000;
		public const int AW_HIDE = 0x10000;
		public const int AW_BLEND = 0x80000;
		public const int AW_CENTER = 0x10;
		public const int AW_SLIDE = 0x40000;
		public const int AW_HOR_POSITIVE = 0x1;
		public const int AW_HOR_NEGATIVE = 0x2;
		public const int AW_VER_POSITIVE = 0x4;
		public const int AW_VER_NEGATIVE = 0x8;
		private string Uri;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int AnimateWindow(IntPtr hwnd, int duration, int flags);
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if ((disposing && components != null))
					components.Dispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		IContainer components;
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblMessage = new System.Windows.Forms.Label();
			this.actionButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// lblTitle
			//
			this.lblTitle.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblTitle.AutoSize = true;
			this.lblTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblTitle.Font = new System.Drawing.Font("Segoe UI Semibold", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, Convert.ToByte(0));
			this.lblTitle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTitle.Location = new System.Drawing.Point(10, 9);
			this.lblTitle.Margin = new System.Windows.Forms.Padding(0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(124, 20);
			this.lblTitle.TabIndex = 7;
			this.lblTitle.Text = "License Expiring!";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// lblMessage
			//
			this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblMessage.AutoSize = true;
			this.lblMessage.BackColor = System.Drawing.Color.Transparent;
			this.lblMessage.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Convert.ToByte(0));
			this.lblMessage.ForeColor = System.Drawing.Color.Black;
			this.lblMessage.Location = new System.Drawing.Point(144, 9);
			this.lblMessage.Margin = new System.Windows.Forms.Padding(0);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(298, 20);
			this.lblMessage.TabIndex = 8;
			this.lblMessage.Text = "Your FendeVio license will expire in 3 days.";
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// actionButton
			//
			this.actionButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.actionButton.Location = new System.Drawing.Point(446, 5);
			this.actionButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
			this.actionButton.Name = "actionButton";
			this.actionButton.Size = new System.Drawing.Size(95, 30);
			this.actionButton.TabIndex = 9;
			this.actionButton.Text = "Renew";
			this.actionButton.UseVisualStyleBackColor = true;
			//
			// closeButton
			//
			this.closeButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.closeButton.AutoSize = true;
			this.closeButton.Location = new System.Drawing.Point(728, 9);
			this.closeButton.Margin = new System.Windows.Forms.Padding(0);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(25, 23);
			this.closeButton.TabIndex = 10;
			this.closeButton.Text = "X";
			this.closeButton.UseVisualStyleBackColor = true;
			//
			// LicenseExpiringForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(7f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(762, 40);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.actionButton);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, Convert.ToByte(0));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "LicenseExpiringForm";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "LicenseExpiringForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private Label _lblTitle;

		internal virtual Label lblTitle
		{
			get
			{
				return _lblTitle;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_lblTitle = value;
			}
		}

		private Label _lblMessage;

		internal virtual Label lblMessage
		{
			get
			{
				return _lblMessage;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_lblMessage = value;
			}
		}

		private Button _actionButton;

		internal virtual Button actionButton
		{
			get
			{
				return _actionButton;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Unhooks the handler from the previous button before hooking the new one, so
				// reassigning the property leaves neither a double subscription nor a stale button
				// still wired.
				EventHandler value_Click = new EventHandler(this.actionButton_Click);
				if (_actionButton != null)
				{
					_actionButton.Click -= value_Click;
				}

				_actionButton = value;
				if (_actionButton != null)
				{
					_actionButton.Click += value_Click;
				}
			}
		}

		private Button _closeButton;

		internal virtual Button closeButton
		{
			get
			{
				return _closeButton;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value_Click = new EventHandler(this.closeButton_Click);
				if (_closeButton != null)
				{
					_closeButton.Click -= value_Click;
				}

				_closeButton = value;
				if (_closeButton != null)
				{
					_closeButton.Click += value_Click;
				}
			}
		}

		public LicenseExpiringForm()
		{
			InitializeComponent();

			Application.EnableVisualStyles();
			// Repaints the whole form on resize so the border drawn in OnPaint follows the new
			// size.
			this.ResizeRedraw = true;
		}

		[InteropFormInitializer()]
		public LicenseExpiringForm(string title, string message, string uri) : this()
		{
			lblTitle.Text = title;
			lblMessage.Text = message;
			// Must follow the text assignments: the labels auto-size, so their widths match the
			// new text only after it is set.
			UpdateControlPositions();
			Uri = uri;
		}

		[InteropFormMethod()]
		public int GetHandle()
		{
			// Reading Handle creates the window if it does not exist yet; the pointer is narrowed
			// to int for the COM caller.
			return (int)Handle;
		}

		private void UpdateControlPositions()
		{
			// Example: a 124-pixel title puts the message at 15 + 124 + 10 = 149, and a 298-pixel
			// message puts the button at 447, directly after it.
			lblTitle.Left = 15;
			int curLeft = lblTitle.Left + lblTitle.Width + 10;

			lblMessage.Left = curLeft;
			curLeft += lblMessage.Width;

			actionButton.Left = curLeft;
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			AnimateWindow(this.Handle, 200, AW_ACTIVATE | AW_SLIDE | AW_VER_POSITIVE);
			actionButton.Enabled = (actionButton.Visible == !string.IsNullOrWhiteSpace(Uri)); // FENDEVIO-2123 - prevent action button from being clickable if it's not visible/used
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			Color col = Color.FromArgb(255, 255, 206, 13);
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, col, ButtonBorderStyle.Solid);
			Brush solidBrush = new SolidBrush(col);
			// The six-pixel bar starts one pixel in so it sits inside the border.
			e.Graphics.FillRectangle(solidBrush, 1, 1, 6, Height - 2);
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void actionButton_Click(object sender, EventArgs e)
		{
			// Hands the stored URI to Process.Start for the system to open.
			System.Diagnostics.Process.Start(Uri);
		}
	}
}
