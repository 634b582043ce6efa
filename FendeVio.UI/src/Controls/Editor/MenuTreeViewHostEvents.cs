/*
 * Declares an IDispatch-only callback with one notification, at DispId 1, that passes the clicked
 * menu item's string key.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace FendeVio.UI.Controls.Editor
{
    [Guid("0BD37DDF-F70A-42B5-A4EA-0B06B9A5AC4D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface MenuTreeViewHostEvents
    {
        [DispId(1)]
        void MenuItemClicked(string key);


    }
}
