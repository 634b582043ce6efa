/*
 * COM list of elevation glass report data with add, remove and index access; dispatch id -4 on
 * GetEnumerator lets COM clients enumerate it with For Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationGlass
{
    [Guid("71B4BBDD-9381-4270-A0A4-722AE1DC7864")]
    [ComVisible(true)]
    public interface IElevationGlassReportDataList
    {
        ElevationGlassReportData this[int index] { get; set; }
        int Count { get; }
        void Add(ElevationGlassReportData value);
        void RemoveAt(int index);
        bool Remove(ElevationGlassReportData value);
        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
