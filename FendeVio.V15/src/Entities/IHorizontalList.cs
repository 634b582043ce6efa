/*
 * COM-visible growable list of MetaHorizontal items. DispId -4 on GetEnumerator lets COM clients
 * iterate it with For Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("1D874A33-1E2B-44FF-98B5-F3069CCCDBF8")]
    [ComVisible(true)]
    public interface IHorizontalList
    {
        int Count { get; }

        void Add(MetaHorizontal list);

        MetaHorizontal this[int index] { get; set; }

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
