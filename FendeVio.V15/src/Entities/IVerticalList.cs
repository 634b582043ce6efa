/*
 * COM-visible indexed list of MetaVertical items. DispId -4 on GetEnumerator lets COM clients
 * iterate it with For Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("EBC5ACCD-C91D-4BD3-B6DF-9897DFC932FE")]
    [ComVisible(true)]
    public interface IVerticalList
    {
        MetaVertical this[int index] { get; set; }

        int Count { get; }

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
