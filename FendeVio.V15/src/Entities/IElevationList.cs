/*
 * Ordered COM-visible list of Elevation objects. It supports lookup by id or by sort index,
 * sorting by sort index, conversion to an ElevationDictionary, and a query returning an IntList
 * for dirty elevations.
 */
using FendeVio.Entities.Lists;
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("73443A14-8188-4F83-BCDD-33F62978755A")]
    [ComVisible(true)]
    public interface IElevationList
    {
        Elevation this[int index] { get; set; }

        void Add(Elevation elevation);

        int Count { get; }

        void RemoveAt(int index);

        /// <summary>
        /// DispId -4 is the COM enumerator id, letting COM clients use For Each.
        /// </summary>
        [DispId(-4)]
        IEnumerator GetEnumerator();

        Elevation FindById(int id);

        ElevationDictionary ToDictionary();

        void SortBySortIndex();

        IntList GetDirtyElevations();

        Elevation GetBySortIndex(int index);
    }
}
