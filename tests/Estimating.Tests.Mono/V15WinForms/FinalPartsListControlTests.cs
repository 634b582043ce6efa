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
    /// FendeVio.UI's final parts control, filled from a job as the host fills it: the job's optimized stocks
    /// and its stored manual adjustments, through FendeVio.V15's misc part generator and final parts service.
    /// </summary>
    internal static class FinalPartsListControlTests
    {
        public static IEnumerable<KeyValuePair<string, Action>> All()
        {
            yield return Check.Test("FinalPartsListControlSumsTheStocksAndAdjustmentsOfAJob", FinalPartsListControlSumsTheStocksAndAdjustmentsOfAJob);
            yield return Check.Test("FinalPartsListControlEditedTotalCountsTheStoredAdjustments", FinalPartsListControlEditedTotalCountsTheStoredAdjustments);
        }

        /// <summary>
        /// Three mullion stocks and one sill stock from the optimizer, plus a stored manual
        /// adjustment of two more sills (listed as a manual adjustment): the grid shows one total per part (3 and 3), and the sill
        /// total's child rows are the optimizer's and the adjustment.
        /// </summary>
        private static void FinalPartsListControlSumsTheStocksAndAdjustmentsOfAJob()
        {
            using (V15Jobs jobs = new V15Jobs())
            {
                FinalPartsListControl control = NewFilledControl(jobs, out StockListItems stocks);
                using (Form form = V15Jobs.Show(control))
                {
                    RadGridView grid = V15Jobs.GridOf(control);
                    List<GridViewRowInfo> rows = grid.Rows.ToList();

                    Check.Equal(4, stocks.Count, "optimized stocks");
                    Check.Equal("ALU-2000 x3, ALU-2050 x3",
                        string.Join(", ", rows.Select(r => r.Cells["PartNumber"].Value + " x" + r.Cells["Quantity"].Value)),
                        "final parts");
                    GridViewRowInfo sill = rows[1];
                    Check.Equal("Optimizer 1, Manual Adjustment 2",
                        string.Join(", ", sill.ChildRows.Select(c => c.Cells["AddedBy"].Value + " " + c.Cells["Quantity"].Value)),
                        "sources of the sill total");
                    Check.Equal(9.75m, (decimal)rows[1].Cells["UnitPrice"].Value, "sill unit price");
                    // Priced by the package (the job's default): 3 packages of 1 at 9.75.
                    Check.Equal(29.25m, (decimal)rows[1].Cells["TotalPrice"].Value, "sill total");
                }
            }
        }

        /// <summary>
        /// The sill total (the optimizer's 1 and the stored adjustment of 2) edited to 5: the new
        /// adjustment makes up only the difference, so the optimizer's and the stored rows add up to 5.
        /// </summary>
        private static void FinalPartsListControlEditedTotalCountsTheStoredAdjustments()
        {
            using (V15Jobs jobs = new V15Jobs())
            {
                FinalPartsListControl control = NewFilledControl(jobs, out StockListItems stocks);
                using (Form form = V15Jobs.Show(control))
                {
                    V15Jobs.GridOf(control).Rows.ToList()[1].Cells["Quantity"].Value = 5f;

                    float stored = control.MiscJobPartService.FindByJobId(control.Job.Id).Where(p => p.PartId == 9).Sum(p => p.Quantity);
                    Check.Equal(5f, 1 + stored, "the sill's optimizer and stored rows");
                }
            }
        }

        /// <summary>
        /// The job of V15Jobs with its finish in the catalog, cut and optimized, a manual adjustment
        /// stored, and the control initialized with the services as the host passes them.
        /// </summary>
        internal static FinalPartsListControl NewFilledControl(V15Jobs jobs, out StockListItems stocks)
        {
            Job job = V15Jobs.NewJob();
            job.Settings = new JobSettings();
            FinishService finishService = new FinishService(jobs.Provider);
            finishService.Insert(new Finish { Name = "Mill", PartSuffix = "" });
            Finish mill = finishService.Find().Single(f => f.Name == "Mill");
            Check.Equal(0, mill.Index, "index of the first finish of the catalog (the parts' price column)");
            job.Finishes = new List<Finish> { mill };

            CutListItems cuts = new CutListItems { V15Jobs.NewCut(job, 7, 100, 5), V15Jobs.NewCut(job, 9, 200, 1) };
            OptimizationService optimizer = new OptimizationService(new VendorSettingsService(jobs.Provider)) { Job = job };
            stocks = optimizer.OptimizeAllCuts(new StockListItems(), cuts, job.Parts);

            MiscJobPartService miscJobPartService = new MiscJobPartService(jobs.Provider);
            miscJobPartService.InsertOrReplace(new MiscPart
            {
                JobId = job.Id, PartId = 9, PartNumber = "ALU-2050", Description = "Sill", PartType = "Metal",
                Quantity = 2, PackageQuantity = 1, StockLength = 252f, UnitPrice = 9.75m, Multiplier = 1f,
                FinishName = "Mill", AddedBy = "Manual", Save = true
            });

            PartService partService = new PartService(jobs.Provider);
            JobPartService jobPartService = new JobPartService(jobs.Provider, finishService);
            AppService appService = new AppService { CatalogConnection = jobs.Vendor };
            FinalPartsService finalPartsService = new FinalPartsService(partService, jobPartService, miscJobPartService, finishService, appService);
            MiscPartListGenerator generator = new MiscPartListGenerator(miscJobPartService) { Job = job };

            FinalPartsListControl control = new FinalPartsListControl();
            control.MiscJobPartService = miscJobPartService;
            control.JobPartService = jobPartService;
            // The host sinks the control's events before it fills it.
            control.SelectedItemChanged += () => { };
            control.Initialize(generator, finalPartsService, job, stocks, finishService, new FileService(),
                new VendorService(jobs.Provider), new PartTypeService(jobs.Provider), partService, new JobService(jobs.Provider),
                null, null, null, jobs.VendorPath);
            return control;
        }
    }
}
