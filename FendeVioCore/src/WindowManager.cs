/*
 * Turns on Windows Forms visual styles and GDI+ text rendering. Any exception is recorded through
 * ProjectData, cleared at once, and not rethrown.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace FendeVioCore
{
	public class WindowManager
	{
		public WindowManager()
		{
		}

		public void EnableVisualStyles()
		{
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(defaultValue: false);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
		}
	}
}
