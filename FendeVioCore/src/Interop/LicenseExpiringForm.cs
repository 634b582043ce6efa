/*
 * COM-visible proxy around the Windows Forms license-expiring banner. The constructor registers a
 * default form. Initialize unregisters it and registers a new one built from title, message and
 * URI, so it has to run before the banner shows that content. GetHandle reads the window handle of
 * whichever form is current.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.InteropFormTools;

namespace FendeVioCore.Interop
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class LicenseExpiringForm : InteropFormProxyBase
    {
        public LicenseExpiringForm()
        {
            FormInstance = new global::FendeVioCore.LicenseExpiringForm();
            RegisterFormInstance();
        }

        [DebuggerStepThrough]
        public virtual void Initialize(string title, string message, string uri)
        {
            UnregisterFormInstance();
            FormInstance = new global::FendeVioCore.LicenseExpiringForm(title, message, uri);
            RegisterFormInstance();
        }

        [DebuggerStepThrough]
        public virtual int GetHandle()
        {
            global::FendeVioCore.LicenseExpiringForm self = (global::FendeVioCore.LicenseExpiringForm)FormInstance;
            return self.GetHandle();
        }
    }
}
