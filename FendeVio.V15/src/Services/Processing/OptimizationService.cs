/*
 * Lays out the required cuts on stock lengths, one part at a time. OptimizeAllCuts loads vendor
 * settings, groups the cut list by part and sorts each group longest first. It then fills existing
 * inventory stocks before opening new ones, which is a first-fit-decreasing layout. The results
 * are numbered per part, sorted by part number and then stock number, and kept in OptimizedStocks.
 * Job must be set before the call, because stock fields and the finish column come from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using log4net;

namespace FendeVio.Services.Processing
{
    [ComVisible(true)]
    [Guid("5232AF6A-4FF8-41EF-9E87-3EB1660962E4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class OptimizationService : IOptimizationService
    {
        private readonly ILog logger;
        private readonly IVendorSettingsService vendorSettingsService;

        /// <summary>
        /// Passed to the constructor of every new StockListItem. Inventory stocks passed in are not
        /// given this value here.
        /// </summary>
        public float SawThickness { get; set; } = 0.125f;
        public OptimizationService(IVendorSettingsService vendorSettingsService)
        {
            logger = LogManager.GetLogger("OptimizationService");
            this.vendorSettingsService = vendorSettingsService;
        }

        public Job Job { get; set; }

        public VendorSettings VendorSettings { get; set; }

        public StockListItems OptimizedStocks { get; protected set; }

        public StockListItems OptimizeAllCuts(StockListItems inventory, CutListItems cutListItems, PartDictionary partsById)
        {
            try
            {
                // Vendor settings are reloaded on every call. The cleanup cut lengths for new
                // stocks and the too-long check come from them.
                VendorSettings = vendorSettingsService.Find();
                var allOptimizedStocks = new StockListItems();
                foreach (var group in cutListItems.GroupBy(cli => cli.PartId))
                {
                    var cutsToOptimizeForPart = group.ToList();
                    // Longest cuts go first, so long pieces claim stock before short ones fill the
                    // remaining gaps.
                    cutsToOptimizeForPart.Sort(CutLengthDesc);

                    var inventoryForPart = inventory.FindAll(i => i.PartId == group.Key);

                    var optimizedStocksForPart = OptimizeCutsOfPart(inventoryForPart, cutsToOptimizeForPart, partsById[group.Key]);

                    allOptimizedStocks.AddRange(optimizedStocksForPart);
                }

                // Sorts by part number and then by the per-part stock number from
                // OptimizeCutsOfPart, so each part's stocks appear as 1, 2, 3 and so on.
                allOptimizedStocks.Sort((s1, s2) =>
                                        {
                                            var result = s1.Part.PartNumber.CompareTo(s2.Part.PartNumber);
                                            if (result == 0)
                                            {
                                                result = s1.Number.CompareTo(s2.Number);
                                            }
                                            return result;
                                        });
                OptimizedStocks = allOptimizedStocks;
                return allOptimizedStocks;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                throw;
            }
        }

        private List<StockListItem> OptimizeCutsOfPart(List<StockListItem> inventoryItems, List<CutListItem> cutsToOptimize, Part part)
        {
            // The price column comes from the first elevation's FinishColumn, or 0 when the job
            // has no elevations. One unit price is then used for every stock of the part.
            int finishColumn = Job.Elevations.FirstOrDefault()?.FinishColumn ?? 0;
            float unitPrice = (float)part.GetPriceOrDefault(finishColumn);

            // set new StockListItems (stocks) part
            inventoryItems.ForEach(s =>
            {
                s.Part = part;
                s.PartNumber = part.PartNumber;
                s.Weight = part.Weight;
                s.Multiplier = part.Multiplier;
                s.JobId = Job.Id;
                s.FinishName = Job.DefaultFinish;
                s.Cost = unitPrice;
            });


            // This is the filtered inventory list itself, so new stocks are appended after the
            // inventory stocks. Later, shorter cuts try all of them.
            var currentStocks = inventoryItems;
            foreach (var cut in cutsToOptimize)
            {
                var quantity = cut.Quantity;

                // Returns how much of this cut's quantity is left after filling free space on
                // stocks already in the list.
                quantity = TryToApplyCutsToExistingStocks(currentStocks, cut, quantity, part);

                if (quantity > 0)
                {
                    // For example, with cleanup cuts of 1 and 1 and no stock length set, the stock
                    // is 288. A 287 cut needs 289 and is marked Too Long, while a 286 cut needs
                    // exactly 288 and passes.
                    var usableStockCleanupCutLength = part.DoesNotNeedCleanupCuts
                                                          ? 0
                                                          : VendorSettings.StockCleanupCutLengthAtStart + VendorSettings.StockCleanupCutLengthAtEnd;
                    var effectiveStockLength = part.StockLength > 0 ? part.StockLength : 288f;
                    if (effectiveStockLength < cut.CutLengthNumber + usableStockCleanupCutLength)
                    {
                        // A cut that cannot fit even on an empty stock is flagged and skipped. Any
                        // of its quantity already placed on existing stocks stays there, but its
                        // status becomes Too Long.
                        cut.Status = "Too Long";
                        continue;
                    }

                    // Each pass opens one new stock and fills it with as many of this cut as its
                    // Drop allows. Passes repeat until the quantity is used up.
                    do
                    {
                        quantity = ApplyCutsToNewStock(part, currentStocks, cut, quantity);

                    } while (quantity > 0);

                }
            }

            // remove stocks with no cuts on them
            currentStocks.RemoveAll(s => s.Cuts.Count == 0);

            // update the stock numbers across all stocks
            var number = 1;
            // The count is taken after empty stocks are removed. Numbering and TotalStocks
            // therefore cover only stocks that hold cuts, and unused inventory stocks are left out
            // of the result.
            var count = currentStocks.Count;
            currentStocks.ForEach(i =>
                                  {
                                      i.Number = number++;
                                      i.TotalStocks = count;
                                      // Cost is set again here because stocks created by
                                      // ApplyCutsToNewStock were not priced when they were made.
                                      i.Cost = unitPrice;
                                  });

            // update all cuts in all stocks, cut layout needs this info
            foreach (var stock in currentStocks)
            {
                // Each cut gets its stock number and the total stock count, which the cut layout
                // reads.
                stock.TotalStocks = count;
                foreach (var cut in stock.Cuts)
                {
                    cut.StockNumber = stock.Number;
                    cut.StocksRequired = stock.TotalStocks;
                }
            }

            return currentStocks;
        }

        /// <summary>
        /// Builds a stock of the part's length, or 288 when none is set, with start and end cleanup
        /// cuts unless the part skips them, plus the current saw thickness. Returns the quantity
        /// still left, and the caller loops until it is zero.
        /// </summary>
        private int ApplyCutsToNewStock(Part part, List<StockListItem> stocks, CutListItem cut, int quantity)
        {
            var stock = new StockListItem(part.StockLength > 0 ? part.StockLength : 288f, part.DoesNotNeedCleanupCuts ? 0 : VendorSettings.StockCleanupCutLengthAtStart, part.DoesNotNeedCleanupCuts ? 0 : VendorSettings.StockCleanupCutLengthAtEnd, SawThickness)
            {
                PartId = part.PartID,
                Part = part,
                PartNumber = part.PartNumber,
                Weight = part.Weight,
                Multiplier = part.Multiplier,
                JobId = Job.Id,
                FinishName = Job.DefaultFinish
            };
            // Drop is read again after each AddCut, so the stock takes cuts until its remaining
            // length is shorter than the cut.
            while (stock.Drop >= cut.CutLengthNumber && quantity > 0)
            {
                stock.AddCut(cut);
                quantity--;

                cut.Status = "Optimized";
            }
            stocks.Add(stock);

            return quantity;
        }

        /// <summary>
        /// Tries the stocks in list order, inventory first and then earlier new stocks. Each one is
        /// filled before moving to the next, and the loop stops once the quantity reaches zero.
        /// </summary>
        private int TryToApplyCutsToExistingStocks(List<StockListItem> stocks, CutListItem cut, int quantity, Part part)
        {

            foreach (var stock in stocks)
            {
                while (stock.Drop >= cut.CutLengthNumber && quantity > 0)
                {
                    stock.AddCut(cut);
                    quantity--;

                    cut.Status = "Optimized";
                }

                if (quantity == 0)
                {
                    break;
                }
            }

            return quantity;
        }

        private int CutLengthDesc(CutListItem cli1, CutListItem cli2)
        {
            // The arguments are compared in reverse to give descending order: for lengths 30 and
            // 40, 40 sorts first.
            return cli2.CutLengthNumber.CompareTo(cli1.CutLengthNumber);
        }
    }
}
