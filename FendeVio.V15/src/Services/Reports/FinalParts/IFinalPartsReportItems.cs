/*
 * COM collection of final parts report items with count, index access and the -4 enumerator for
 * For Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.FinalParts
{
    [Guid("0e7a45a1-40ef-45c3-be8f-14967eb76ddd")]
    [ComVisible(true)]
    public interface IFinalPartsReportItems
    {
        int Count { get; }

        FinalPartsReportItem this[int index] { get; set; }

        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
