/*
 * Optimizes cuts against inventory using a part dictionary and returns stock items, beside a float
 * saw thickness and a get-only OptimizedStocks.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Processing
{
    [Guid("d1b0c829-09ad-4511-883e-ac7b680342be")]
    [ComVisible(true)]
    public interface IOptimizationService
    {
        Job Job { get; set; }
        float SawThickness { get; set; }
        StockListItems OptimizeAllCuts(StockListItems inventory, CutListItems cutListItems, PartDictionary partsById);
        StockListItems OptimizedStocks { get; }
    }
}
