using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Processing
{
  public class OptimizerService : IOptimizerService
  {
    private readonly IErrorListService _errorList;
    private readonly IEventAggregator _eventAggregator;

    public OptimizerService(IErrorListService errorList, IEventAggregator eventAggregator)
    {
      _errorList = errorList;
      _eventAggregator = eventAggregator;
    }

    public double SawBladeThickness { get; set; }

    /// <summary>
    /// Cuts are grouped by part number, and every part number in the cut list must be a key of
    /// jobPartsByPartNumber, otherwise the lookup throws KeyNotFoundException.
    /// </summary>
    public List<StockListItem> OptimizeAll(IEnumerable<CutListItem> cutList, IEnumerable<StockListItem> allStocksInInventory, Dictionary<string, Part> jobPartsByPartNumber, JobDataCache jobDataCache)
    {
      var cutGroupings = cutList.GroupBy(c => c.PartNumber);
      var stocks = new List<StockListItem>();
      var errors = new List<string>();
      var cutLengthErrors = new List<CutLengthError>();

      // E033 and E003 are cleared before each run so that only errors from this pass stay listed.
      _errorList.RemoveErrorsByCode("E033");

      foreach (var grouping in cutGroupings) {
        var cuts = grouping.ToList();
        var part = jobPartsByPartNumber[grouping.Key];

        // Only purchased parts are fitted to stock; any other handling raises E033 and the group
        // is skipped.
        if (part.Handling != PartHandling.Optimize) {
          string cutSource = grouping.All(cli => cli.State == CutListItemState.Added) ? "Cut List (Added)" : "Unknown Source";
          _errorList.AddJobError("E033", ErrorSeverity.Error, part.PartNumber, cutSource, part.Handling);
          continue;
        }

        var stocksInInventory = allStocksInInventory.Where(s => s.PartNumber == part.PartNumber);
        var stocksForPart = OptimizeForLabor(cuts, part, stocksInInventory, cutLengthErrors, jobDataCache);

        // A null result is recorded as a failure message in errors.
        if (stocksForPart != null)
          stocks.AddRange(stocksForPart);
        else
          errors.Add($"Optimization failed for cuts of \"{part.PartNumber}\".");
      }

      // Add cut length errors
      var cutLengthErrorGroupings = cutLengthErrors.GroupBy(c => new { c.ElevationId, c.PartNumber, c.Length });
      _errorList.RemoveErrorsByCode("E003");
      // Cuts that share elevation, part and length are reported as one E003 error whose labels are
      // joined, such as "A1, A2".
      foreach (var cleGrouping in cutLengthErrorGroupings) {
        var firstError = cleGrouping.FirstOrDefault();
        var cutLengthErrorList = cleGrouping.ToList();
        var labels = string.Join(", ", cutLengthErrorList.Select(l => l.Label));
        _errorList.AddElevationError(firstError.ElevationId, "E003", ErrorSeverity.Error, cleGrouping.Key.PartNumber, labels, cleGrouping.Key.Length, firstError.StockLength, firstError.CleanUpStart, firstError.CleanUpEnd, firstError.AmountTooLong);
      }

      // Determine if any cut length errors had assembly types that can be fixed by splicing
      if (cutLengthErrorGroupings.Any(g => g.First().Cut.AssemblyType == AssemblyType.Frame
                                        || g.First().Cut.AssemblyType == AssemblyType.Window
                                        || g.First().Cut.AssemblyType == AssemblyType.Screen)) {

        // Splicing is triggered once per run, with the cut length errors regrouped by elevation
        // alone.
        var newCutLengthErrorGroupings = cutLengthErrors.GroupBy(c => new { c.ElevationId });
        _eventAggregator.GetEvent<AutomaticSpliceEvent>().Publish(new AutomaticSpliceEventArgs(newCutLengthErrorGroupings));
      }

      return stocks;
    }

    /// <summary>
    /// Best-fit-decreasing style packing: the longest cuts go first into the shortest stock that
    /// still has room, and a new stock is opened when none fits.
    /// </summary>
    public List<StockListItem> OptimizeForLabor(
      List<CutListItem> cutList,
      Part part,
      IEnumerable<StockListItem> stocksInInventory,
      List<CutLengthError> cutLengthErrors,
      JobDataCache jobDataCache)
    {
      // A positive blade kerf is required because every added cut also consumes blade thickness.
      if (SawBladeThickness <= 0)
        throw new ArgumentException("Value must be > 0", "sawBladeThickness");

      cutList = cutList.OrderByDescending(c => c.Length).ToList();

      List<StockListItem> stocksToCutFrom;
      if (stocksInInventory != null) {
        stocksToCutFrom = stocksInInventory.OrderBy(s => s.Length).ToList();
        // Inventory stocks may still hold cuts from an earlier run, so they are reset before
        // reuse.
        EnsureInventoryStocksAreCleared(stocksToCutFrom);
      } else {
        stocksToCutFrom = new List<StockListItem>();
      }

      foreach (var cut in cutList) {
        (var cleanUpStart, var cleanUpEnd) = part.GetCleanUpCuts(jobDataCache.Model);

        //Check if the cut is too long for the part
        if (((part.Length) - (cleanUpStart + cleanUpEnd)) < cut.Length) {
          cutLengthErrors.Add(new CutLengthError(cut, part.Length, cleanUpStart, cleanUpEnd));
          continue;
        }

        for (int i = 0; i < cut.Quantity; i++) {
          var stock = FindAStockThatHasAvailableSpaceForThisCut(stocksToCutFrom, cut, cleanUpEnd);

          if (stock == null) {
            stock = new StockListItem(part) { FinishName = cut.Finish?.Name };
            // A new stock loses its start clean-up as a cut, and that cut takes kerf like any
            // other.
            if (cleanUpStart > 0) {
              var cleanUpCut = new CutListItem(part.PartNumber, null, "CleanUpCut") { Length = cleanUpStart };
              stock.AddCut(cleanUpCut, SawBladeThickness);
            }
            stocksToCutFrom.Add(stock);
          }

          // Each piece of a cut of several gets its own copy, so it carries its own place on its bar.
          stock.AddCut(cut.Quantity > 1 ? cut.DeepCopy() : cut, SawBladeThickness);
        }
      }

      // Stocks are numbered from 1 in list order, and each one records the total count so it can
      // be shown as "n of N".
      var stockNumber = 1;
      foreach (var s in stocksToCutFrom) {
        s.StockNumber = stockNumber;
        stockNumber++;
        s.StockNumberOf = stocksToCutFrom.Count;
      }

      return stocksToCutFrom;
    }

    /// <summary>
    /// Returns the first stock in list order whose drop, after keeping the end clean-up, still fits
    /// the cut and whose pieces are all in the cut's finish. Returns null when no stock fits.
    /// </summary>
    private StockListItem FindAStockThatHasAvailableSpaceForThisCut(IEnumerable<StockListItem> stocks, CutListItem cut, double cleanUpCutEnd)
    {
      foreach (var s in stocks)
        if ((s.Drop - cleanUpCutEnd) >= cut.Length && s.Pieces.All(c => c.Label == "CleanUpCut" || c.Finish?.Id == cut.Finish?.Id))
          return s;
      return null;
    }

    /// <summary>
    /// Inventory Stocks may be used to cut from. If they are it's important to ensure they don't already have cuts assigned to them before
    /// attempting to add cut to them.
    /// </summary>
    /// <param name="stocksInInventory"></param>
    private void EnsureInventoryStocksAreCleared(IEnumerable<StockListItem> stocksInInventory)
    {
      foreach (var s in stocksInInventory) {
        s.Drop = s.Length;
        s.Cuts.Clear();
        s.CutPieces = "";
      }
    }
  }
}
