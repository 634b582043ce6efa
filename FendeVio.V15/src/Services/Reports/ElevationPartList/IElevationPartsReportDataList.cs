/*
 * COM list of elevation parts report data with add, remove, count and index access; -4 marks the
 * enumerator for For Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [Guid("49d83905-deae-4702-ae59-aef8097db3fd")]
    [ComVisible(true)]
    public interface IElevationPartsReportDataList
    {
        ElevationPartsReportData this[int index] { get; set; }
        int Count { get; }

        void Add(ElevationPartsReportData value);

        void RemoveAt(int index);

        bool Remove(ElevationPartsReportData value);

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
