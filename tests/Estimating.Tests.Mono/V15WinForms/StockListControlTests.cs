using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Processing;
using FendeVio.UI.Controls;
using Telerik.WinControls.UI;

namespace Estimating.Tests.Mono.V15WinForms
{
    /// <summary>
    /// FendeVio.UI's stock list control, filled from a job's cut list through FendeVio.V15's optimizer, as the host
    /// fills it (Initialize, then StockListItems).
    /// </summary>
    internal static class StockListControlTests
    {
        public static IEnumerable<KeyValuePair<string, Action>> All()
        {
            yield return Check.Test("StockListControlShowsTheOptimizedStocksOfAJob", StockListControlShowsTheOptimizedStocksOfAJob);
        }

        /// <summary>
        /// Five 100" mullion cuts fit two to a 288" stock (three stocks) and one 200" sill cut needs
        /// one 252" stock: the grid shows the four stocks, part by part, numbered "n of N".
        /// </summary>
        private static void StockListControlShowsTheOptimizedStocksOfAJob()
        {
            using (V15Jobs jobs = new V15Jobs())
            {
                Job job = V15Jobs.NewJob();
                CutListItems cuts = new CutListItems
                {
                    V15Jobs.NewCut(job, 7, 100, 5),
                    V15Jobs.NewCut(job, 9, 200, 1)
                };
                OptimizationService optimizer = new OptimizationService(new VendorSettingsService(jobs.Provider)) { Job = job };
                StockListItems stocks = optimizer.OptimizeAllCuts(new StockListItems(), cuts, job.Parts);

                StockListControl control = new StockListControl();
                control.Initialize(new CutListViewInjectionProxy(new FileService(), null), job);
                // The host sinks the control's events before it fills it.
                int selectionChanges = 0;
                control.SelectedItemChanged += () => selectionChanges++;
                control.StockListItems = stocks;
                using (Form form = V15Jobs.Show(control))
                {
                    RadGridView grid = V15Jobs.GridOf(control);
                    List<GridViewRowInfo> rows = grid.Rows.ToList();

                    Check.Equal(4, rows.Count, "rows");
                    Check.Equal("ALU-2000 1/3, ALU-2000 2/3, ALU-2000 3/3, ALU-2050 1/1",
                        string.Join(", ", rows.Select(r => r.Cells["PartNumber"].Value + " " + r.Cells["Number"].Value + "/" + r.Cells["TotalStocks"].Value)),
                        "stocks");
                    Check.Equal(2.0, (double)rows[0].Cells["QuantityOfCuts"].Value - CleanupCuts(stocks[0]), "cuts on the first stock");
                    Check.Equal(1.0, (double)rows[2].Cells["QuantityOfCuts"].Value - CleanupCuts(stocks[2]), "cuts on the last mullion stock");
                    Check.Equal(false, rows[0].Cells["IsFromInventory"].Value, "from inventory");
                    Check.True(grid.DisplayedRowCount(false) > 0, "rows shown on screen");
                    Check.True(selectionChanges > 0 && ReferenceEquals(stocks[0], control.SelectedItem), "the first stock selected");
                }
            }
        }

        private static double CleanupCuts(StockListItem stock)
        {
            return (stock.CleanupFromStart > 0 ? 1 : 0) + (stock.CleanupFromEnd > 0 ? 1 : 0);
        }
    }
}
