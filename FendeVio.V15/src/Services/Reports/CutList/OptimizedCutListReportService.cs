/*
 * Turns an optimized stock list into report rows. Each stock piece's cuts are split into rows of
 * at most eight. Every row repeats the part, stock length, stock number and yield, and totals only
 * the cuts on that row. CreateReportData wraps the rows with job, user, company and vendor
 * details.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Utilities;

namespace FendeVio.Services.Reports.CutList
{
    [ComVisible(true), Guid("E9BBA883-0998-4F13-9125-44DE3108A02B"), 
     ClassInterface(ClassInterfaceType.None), 
     ComDefaultInterface(typeof(IOptimizedCutListReportService))]
    public class OptimizedCutListReportService : IOptimizedCutListReportService
    {
        private const int CUTS_PER_ROW = 8;

        public OptimizedCutListReportData CreateReportData(Job job, User user, Company company, Vendor vendor, StockListItems optimizedCutList)
        {
            return new OptimizedCutListReportData
            {
                Company = company,
                User = user,
                Vendor = vendor,
                JobName = job.Name,
                FinishName = job.DefaultFinish,
                LineItems = GenerateLineItems(optimizedCutList, job.Parts)
            };
        }

        public OptimizedCutListReportItems GenerateLineItems(StockListItems stockListItems, PartDictionary partsById)
        {
            var lineItems = new OptimizedCutListReportItems();
            Part part = null;

            foreach (var item in stockListItems)
            {
                // Consecutive items with the same part reuse the last lookup instead of querying
                // the dictionary again.
                if (part == null || part.PartID != item.PartId)
                {
                    part = partsById[item.PartId];
                }

                // We split items that have more than the max number of cuts per row, into multiple lines for the report
                int lineCount = (int)Math.Ceiling((double)item.Cuts.Count / CUTS_PER_ROW);

                for (int lineNumber = 1; lineNumber <= lineCount; lineNumber++)
                {
                    double totalLengthOfCuts = 0;
                    var lineItem = new OptimizedCutListReportItem
                    {
                        PartNumber = part.PartNumber,
                        Description = part.Description,
                        StockLength = item.Length,
                        StockNumber = item.Number,
                        TotalStocks = item.TotalStocks,
                        Yield = Math.Round(item.Used / item.Length, 2),
                        Cuts = new OptimizedCutListReportCut[CUTS_PER_ROW]
                    };
                    OptimizedCutListReportCut[] cuts = lineItem.Cuts;


                    // Every line item except the last one (which could have fewer items),
                    // have CUTS_PER_ROW number of cuts
                    int itemCount = lineNumber < lineCount ? CUTS_PER_ROW : item.Cuts.Count % CUTS_PER_ROW;
                    if (itemCount == 0)
                    {
                        itemCount = CUTS_PER_ROW;
                    }
                    // Row 3 starts at index 16. The modulo below maps indexes 16 to 18 onto slots
                    // 0 to 2 of that row's array.
                    int start = CUTS_PER_ROW * (lineNumber - 1);
                    for (int i = start; i < (itemCount + start); i++)
                    {
                        var cut = item.Cuts[i];

                        totalLengthOfCuts += cut.CutLengthNumber;
                        var reportCut = new OptimizedCutListReportCut
                        {
                            UnderlyingItem = cut,
                        };
                        // Shows the cut length as a fraction followed by the elevation code in
                        // parentheses.
                        reportCut.Text = MeasurementUtils.ToFraction(reportCut.UnderlyingItem.CutLengthNumber, false, 64, true) + " (" + reportCut.UnderlyingItem.ElevationCode + ")";
                        cuts[i % CUTS_PER_ROW] = reportCut;
                    }
                    lineItem.TotalLengthOfCuts = totalLengthOfCuts;
                    lineItems.Add(lineItem);
                }
            }
            return lineItems;
        }
    }
}
