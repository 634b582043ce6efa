using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FendeVio.UI
{
	/// <summary>
	/// Registers a control class as an ActiveX control, called by the controls' ComRegisterFunction
	/// and ComUnregisterFunction when the assembly is registered for COM.
	/// </summary>
	[ComVisible(false)]
	public static class ComRegistration
	{
		/// <summary>
		/// Adds the keys that mark the class as a control a COM host may insert: Control,
		/// MiscStatus, TypeLib and Version under its CLSID.
		/// </summary>
		public static void RegisterControl(Type t)
		{
			try
			{
				using (RegistryKey classKey = Registry.ClassesRoot.CreateSubKey(ClassKeyName(t)))
				{
					using (classKey.CreateSubKey("Control"))
					{
					}

					using (RegistryKey miscStatus = classKey.CreateSubKey("MiscStatus"))
					{
						// OLEMISC_RECOMPOSEONRESIZE | OLEMISC_CANTLINKINSIDE | OLEMISC_INSIDEOUT
						// | OLEMISC_ACTIVATEWHENVISIBLE | OLEMISC_SETCLIENTSITEFIRST
						miscStatus.SetValue("", "131457");
					}

					using (RegistryKey typeLib = classKey.CreateSubKey("TypeLib"))
					{
						typeLib.SetValue("", Marshal.GetTypeLibGuidForAssembly(t.Assembly).ToString("B"));
					}

					using (RegistryKey version = classKey.CreateSubKey("Version"))
					{
						Version assemblyVersion = t.Assembly.GetName().Version;
						version.SetValue("", assemblyVersion.Major + "." + assemblyVersion.Minor);
					}
				}
			}
			catch (Exception ex)
			{
				throw new ComRegistrationException("Registering " + t.FullName + " as a control failed.", ex);
			}
		}

		/// <summary>
		/// Removes the keys RegisterControl added; the class key itself is left to the registration
		/// tool.
		/// </summary>
		public static void UnregisterControl(Type t)
		{
			try
			{
				using (RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(ClassKeyName(t), true))
				{
					if (classKey == null)
					{
						return;
					}

					foreach (string name in new[] { "Control", "MiscStatus", "TypeLib", "Version" })
					{
						classKey.DeleteSubKeyTree(name, false);
					}
				}
			}
			catch (Exception ex)
			{
				throw new ComRegistrationException("Unregistering " + t.FullName + " as a control failed.", ex);
			}
		}

		private static string ClassKeyName(Type t)
		{
			return @"CLSID\" + t.GUID.ToString("B");
		}
	}
}
