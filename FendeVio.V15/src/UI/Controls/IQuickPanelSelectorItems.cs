/*
 * COM list of QuickPanelSelectorItem that redeclares its IList<T> members with new, so COM, which
 * cannot see the generic base, finds them on this interface.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("9A6CFD1A-63B4-46BA-85EE-5751B914ADD3")]
    [ComVisible(true)]
    public interface IQuickPanelSelectorItems : System.Collections.Generic.IList<QuickPanelSelectorItem>
    {
        new QuickPanelSelectorItem this[int index] { get; set; }
        new int Count { get; }
        new void Add(QuickPanelSelectorItem value);
        new void RemoveAt(int index);
        new bool Remove(QuickPanelSelectorItem value);
        /// <summary>
        /// -4 makes this the For Each enumerator for COM; it returns the non-generic IEnumerator.
        /// </summary>
        [DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
