/*
 * Exposes a settable ActiveTabIndex to COM; with no InterfaceType attribute it defaults to a dual
 * interface.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Drawing
{
    [ComVisible(true)]
    [Guid("e59811a9-e126-4bd7-9778-45040b60bbd7")]
    public interface IGlassSelectionBehavior
    {
        int ActiveTabIndex { get; set; }
    }
}
