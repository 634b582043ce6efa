/*
 * COM-visible indexed list of MetaPanel items. DispId -4 on GetEnumerator lets COM clients iterate
 * it with For Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("268B5E6B-37D9-4D26-AB05-F1F92DADBD09")]
    [ComVisible(true)]
    public interface IPanelList
    {
        MetaPanel this[int index] { get; set; }

        int Count { get; }

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
