/*
 * COM collection of optimized cut list report items; dispatch id -4 marks GetEnumerator as the
 * enumerator that COM For Each uses.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.CutList
{
    [Guid("58bd804c-41e3-450a-ad08-5db918dfb296")]
    [ComVisible(true)]
    public interface IOptimizedCutListReportItems
    {
        int Count { get; }

        OptimizedCutListReportItem this[int index] { get; set; }

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
