using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// Base of the user controls the VB6 host embeds as ActiveX controls: the members every control
	/// interface starts with (DispIds 1 to 6) and the focus and validation handling a COM host does
	/// not do for a WinForms control.
	/// </summary>
	[ComVisible(false)]
	public class ComExposedControl : UserControl
	{
		public new bool Visible
		{
			get { return base.Visible; }
			set { base.Visible = value; }
		}

		public new bool Enabled
		{
			get { return base.Enabled; }
			set { base.Enabled = value; }
		}

		/// <summary>
		/// Colors cross the COM boundary as OLE color integers.
		/// </summary>
		public int ForegroundColor
		{
			get { return ActiveXControlHelpers.GetOleColorFromColor(ForeColor); }
			set { ForeColor = ActiveXControlHelpers.GetColorFromOleColor(value); }
		}

		public int BackgroundColor
		{
			get { return ActiveXControlHelpers.GetOleColorFromColor(BackColor); }
			set { BackColor = ActiveXControlHelpers.GetColorFromOleColor(value); }
		}

		/// <summary>
		/// Background images are not shown on an interop control: reads give null, and a given
		/// image is cleared after telling the user.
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

		/// <summary>
		/// Registration as an ActiveX control, for a control that declares none of its own.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[ComRegisterFunction]
		static void Register(Type t) => ComRegistration.RegisterControl(t);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[ComUnregisterFunction]
		static void Unregister(Type t) => ComRegistration.UnregisterControl(t);

		/// <summary>
		/// Run by a control's constructor after InitializeComponent: hooks the focus and validation
		/// handling and creates the control for the host.
		/// </summary>
		protected void InitializeForInterop()
		{
			LostFocus += LostFocusHandlerForInterop;
			ControlAdded += ControlAddedHandlerForInterop;
			OnCreateControl();
		}

		protected void LostFocusHandlerForInterop(object sender, EventArgs e)
		{
			ActiveXControlHelpers.HandleFocus(this);
		}

		protected void ControlAddedHandlerForInterop(object sender, ControlEventArgs e)
		{
			ActiveXControlHelpers.WireUpHandlers(e.Control, ValidationHandler);
		}

		/// <summary>
		/// Leave and validation are raised by hand because the host does not run the WinForms
		/// validation chain for the control.
		/// </summary>
		internal void ValidationHandler(object sender, EventArgs e)
		{
			if (ContainsFocus)
			{
				return;
			}

			OnLeave(e);

			if (CausesValidation)
			{
				CancelEventArgs cancelArgs = new CancelEventArgs(false);
				OnValidating(cancelArgs);

				if (cancelArgs.Cancel && ActiveControl != null)
				{
					ActiveControl.Focus();
				}
				else
				{
					OnValidated(e);
				}
			}
		}

		/// <summary>
		/// The host does not raise Enter for an embedded control: WM_SETFOCUS and mouse clicks on
		/// child windows are turned into OnEnter, and WM_DESTROY disposes the control.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			const int WM_DESTROY = 0x0002;
			const int WM_SETFOCUS = 0x0007;
			const int WM_PARENTNOTIFY = 0x0210;
			const int WM_LBUTTONDOWN = 0x0201;
			const int WM_RBUTTONDOWN = 0x0204;

			if (m.Msg == WM_SETFOCUS)
			{
				OnEnter(EventArgs.Empty);
			}
			else if (m.Msg == WM_PARENTNOTIFY && (m.WParam.ToInt32() == WM_LBUTTONDOWN || m.WParam.ToInt32() == WM_RBUTTONDOWN))
			{
				if (!ContainsFocus)
				{
					OnEnter(EventArgs.Empty);
				}
			}
			else if (m.Msg == WM_DESTROY && !IsDisposed && !Disposing)
			{
				Dispose();
			}

			base.WndProc(ref m);
		}
	}
}
