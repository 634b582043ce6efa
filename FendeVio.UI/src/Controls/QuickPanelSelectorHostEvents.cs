/*
 * Declares an IDispatch-only callback with one argument-free notification that the selected items
 * changed.
 */
using System;

using System.Runtime.InteropServices;
namespace FendeVio.UI.Controls
{
    [Guid("8C5F7C37-B38E-4F3E-9CEA-26203AAF2988")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface QuickPanelSelectorHostEvents
    {
        [DispId(1)]
        void SelectedItemsChanged();
    }
}
