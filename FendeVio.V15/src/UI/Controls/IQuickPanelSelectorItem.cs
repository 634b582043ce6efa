/*
 * COM-visible selectable panel entry with a panel number, a selection flag and a PropertyChanged
 * event.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("0EB699B3-B79B-4B64-8DFB-91692398E0B4")]
    [ComVisible(true)]
    public interface IQuickPanelSelectorItem
    {
        int PanelNumber { get; set; }

        bool IsSelected { get; set; }

        event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}
