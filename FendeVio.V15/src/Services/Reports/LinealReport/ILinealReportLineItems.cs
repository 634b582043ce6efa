/*
 * COM collection of lineal report line items with count, index access and the -4 enumerator.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.LinealReport
{
    [Guid("fa5b704a-2a7d-4ae1-98c0-3d00100e37c8")]
    [ComVisible(true)]
    public interface ILinealReportLineItems
    {
        int Count { get;}

        LinealReportLineItem this[int index] { get; set; }

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
