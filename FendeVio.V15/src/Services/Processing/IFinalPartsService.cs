/*
 * Builds the final parts list from a job, the optimized stocks, and the generated and added misc
 * parts, and sums items, optionally factoring in inventory.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Processing
{
    [Guid("9cba8431-7c5c-4a80-ace4-25681f1315d8")]
    [ComVisible(true)]
    public interface IFinalPartsService
    {
        MiscPartList CreateFinalPartsList(Job job, StockListItems optimizedStocks, MiscPartList generatedMiscParts, MiscPartList addedMiscParts);
        MiscPartList GetFinalPartsItemSums(MiscPartList miscPartList, bool factorInInventory);
    }
}
