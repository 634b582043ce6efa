/*
 * COM list of parts report items with count, index, add and remove, the -4 enumerator, and SortBy
 * and Filter, both returning PartsReportListItems.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [Guid("766e188d-f59d-493b-b495-84e6659cd848")]
    [ComVisible(true)]
    public interface IPartsReportList
    {
        int Count { get; }

        void Add(PartsReportListItem li);

        bool Remove(PartsReportListItem li);

        void RemoveAt(int index);

        [DispId(-4)]
        IEnumerator GetEnumerator();

        PartsReportListItem this[int index] { get; set; }

        PartsReportListItems SortBy(ref string[] properties);

        PartsReportListItems Filter(PartsReportListFilter parameters);
    }
}
