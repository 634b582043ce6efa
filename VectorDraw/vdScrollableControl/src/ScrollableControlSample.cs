using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using vdScrollableControl;

[assembly: PermissionSet(SecurityAction.RequestMinimum, Name="FullTrust")]
[assembly: CLSCompliant(true)]
[assembly: Guid("146d8567-ab40-4a82-8fbb-ac2e92448ff5")]
[assembly: AssemblyProduct("VectorDraw Components (8.x)")]
[assembly: ComVisible(false)]
