/*
 * Declares an IDispatch-only callback that passes a string label at DispId 1, the same shape as
 * ComponentSelectedEventHandler.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Drawing
{
    [ComVisible(true)]
    [Guid("027C7E3E-396D-47E4-8803-BD953FC85821")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGlassSelectionBehaviorEvents
    {
        [DispId(1)]
        void ComponentSelected(string label);
    }
}
