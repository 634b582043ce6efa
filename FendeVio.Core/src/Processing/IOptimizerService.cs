using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    public interface IOptimizerService
    {
        double SawBladeThickness { get; set; }
        List<StockListItem> OptimizeAll(IEnumerable<CutListItem> cutList, IEnumerable<StockListItem> allStocksInInventory, Dictionary<string, Part> jobPartsByPartNumber, JobDataCache jobDataCache);
        List<StockListItem> OptimizeForLabor(List<CutListItem> cutList, Part part, IEnumerable<StockListItem> stocksInInventory, List<CutLengthError> cutLengthErrors, JobDataCache jobDataCache);
    }
}
