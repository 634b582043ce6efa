/*
 * Declares an IDispatch-only callback whose single method, at DispId 1, reports a tool tab button
 * click as a string.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace FendeVio.UI.Controls.Editor
{
    [Guid("DBCA6BB8-FA1E-4472-BB7A-10F427884BFB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ToolTabViewHostEvents
    {
        [DispId(1)]
        void ButtonClicked(string buttonClick);
        
    }
}
