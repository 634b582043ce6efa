/*
 * Declares an IDispatch-only callback interface for the job parts report view, reporting print and
 * close clicks at DispIds 1 and 2.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("4C3800DD-20F1-41B0-894F-2A7E25AFDBBC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface JobPartsReportViewEvents
    {
        [DispId(1)]
        void PrintReportClicked();
        [DispId(2)]
        void CloseClicked();
    }
}
