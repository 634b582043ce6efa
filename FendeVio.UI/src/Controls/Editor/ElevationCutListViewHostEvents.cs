/*
 * Defines an IDispatch-only callback interface, so late-bound clients match its two notifications
 * by DispId 1 and 2 rather than by name or vtable order.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace FendeVio.UI.Controls.Editor
{
    [Guid("688e2491-4a29-4ac0-9301-bff67a1a667c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ElevationCutListViewHostEvents
    {
        [DispId(1)]
        void ApplyAlternateVerticalFired();


        [DispId(2)]
        void CreateANewVerticalComponentFired();

    }
}
