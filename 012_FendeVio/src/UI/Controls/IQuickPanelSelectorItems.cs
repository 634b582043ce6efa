using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    /// <summary>
    /// COM collection of panel selector items; DispId -4 enables For Each in the host.
    /// </summary>
    [Guid("9A6CFD1A-63B4-46BA-85EE-5751B914ADD3")]
    [ComVisible(true)]
    public interface IQuickPanelSelectorItems
    {
        QuickPanelSelectorItem this[int index] { get; set; }
        int Count { get; }
        void Add(QuickPanelSelectorItem value);
        void RemoveAt(int index);
        bool Remove(QuickPanelSelectorItem value);
        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
