using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FendeVio.UI
{
	/// <summary>
	/// Helpers of the controls hosted as ActiveX controls: OLE colour conversion and the focus and
	/// validation wiring a COM host does not do for a WinForms control.
	/// </summary>
	[ComVisible(false)]
	internal static class ActiveXControlHelpers
	{
		public static int GetOleColorFromColor(Color color)
		{
			return ColorTranslator.ToOle(color);
		}

		public static Color GetColorFromOleColor(int oleColor)
		{
			return ColorTranslator.FromOle(oleColor);
		}

		/// <summary>
		/// Called when the control loses focus: once the focus has left the control and its
		/// children, the children are validated, as a WinForms form would do.
		/// </summary>
		public static void HandleFocus(UserControl control)
		{
			if (!control.ContainsFocus)
			{
				control.ValidateChildren();
			}
		}

		/// <summary>
		/// Hooks the handler to the LostFocus of a control added to the host control, and of its
		/// children, now and as they are added.
		/// </summary>
		public static void WireUpHandlers(Control control, EventHandler validationHandler)
		{
			if (control == null)
			{
				return;
			}

			control.LostFocus += validationHandler;
			control.ControlAdded += (sender, e) => WireUpHandlers(e.Control, validationHandler);
			foreach (Control child in control.Controls)
			{
				WireUpHandlers(child, validationHandler);
			}
		}
	}
}
