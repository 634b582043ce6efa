/*
 * COM collection of metal recap line items with count, index access and the -4 enumerator for For
 * Each.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.MetalRecap
{
    [Guid("344b5846-a1d2-4305-bf9f-6c18b7a9c6f4")]
    [ComVisible(true)]
    public interface IMetalRecapLineItems
    {
        int Count { get; }
        MetalRecapLineItem this[int index] { get; set; }
        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
