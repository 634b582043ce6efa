// Stand-in for the Interop Forms Toolkit (Microsoft.InteropFormTools): only the members this tree calls.
// There is no COM host here: a proxy simply holds its form, and the attributes only mark members.
using System;
using System.Windows.Forms;

namespace Microsoft.InteropFormTools
{
    /// <summary>The toolkit's per-assembly helper; the tree only creates it.</summary>
    public class InteropToolbox
    {
    }

    /// <summary>Base of the COM proxies that wrap a WinForms form.</summary>
    public class InteropFormProxyBase
    {
        /// <summary>The wrapped form.</summary>
        public Form FormInstance { get; set; }

        /// <summary>Registers the current form and hooks the proxy's custom events to it.</summary>
        protected void RegisterFormInstance()
        {
            if (FormInstance != null)
            {
                HookCustomEvents();
            }
        }

        /// <summary>Releases the current form before a proxy replaces it.</summary>
        protected void UnregisterFormInstance()
        {
            if (FormInstance != null && !FormInstance.IsDisposed)
            {
                FormInstance.Dispose();
            }
            FormInstance = null;
        }

        /// <summary>A proxy with events of its own forwards them from the form here.</summary>
        protected virtual void HookCustomEvents()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InteropFormAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class InteropFormInitializerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InteropFormMethodAttribute : Attribute
    {
    }
}
