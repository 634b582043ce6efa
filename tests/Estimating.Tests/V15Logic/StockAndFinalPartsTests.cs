using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Processing;
using Xunit;

namespace Estimating.Tests.V15Logic
{
    /// <summary>Stock optimization and the final parts list of the job (six of the elevation).</summary>
    public class StockAndFinalPartsTests : IDisposable
    {
        readonly V15Root root = new V15Root();
        readonly int jobId;
        readonly Job job;
        readonly ICutListGenerator cutList;

        public StockAndFinalPartsTests()
        {
            jobId = root.AddJob(quantity: 6);
            job = root.LoadJob(jobId);
            cutList = root.Get<ICutListGenerator>();
            cutList.Job = job;
            cutList.CompileCutList();
        }

        public void Dispose() => root.Dispose();

        StockListItems Optimize()
        {
            var optimizer = root.Get<IOptimizationService>();
            optimizer.Job = job;
            return optimizer.OptimizeAllCuts(new StockListItems(), cutList.CompiledCutList, job.Parts);
        }

        [Fact]
        public void OptimizerPacksCutsOntoStockWithTheSawThickness()
        {
            var stocks = Optimize();

            // Twelve 48" heads: with the 1/8" kerf only five fit on a 288" bar (six would without it).
            var heads = stocks.Where(s => s.PartId == root.PartIds[1]).ToList();
            Assert.Equal(new[] { 5, 5, 2 }, heads.Select(s => s.Cuts.Count));
            Assert.Equal(new[] { 1, 2, 3 }, heads.Select(s => s.Number));
            Assert.All(heads, s => Assert.Equal(3, s.TotalStocks));
            Assert.Equal(288 - 5 * 48.125, heads[0].Drop, 6);
            Assert.All(cutList.CompiledCutList, c => Assert.Equal("Optimized", c.Status));
            // Six 84" verticals: three a bar.
            Assert.Equal(new[] { 3, 3 }, stocks.Where(s => s.PartId == root.PartIds[4]).Select(s => s.Cuts.Count));
            // Head, sill and horizontal take three bars each, the jambs and the vertical two each.
            Assert.Equal(3 * 3 + 3 * 2, stocks.Count);
        }

        [Fact]
        public void OptimizerKeepsCleanupCutsAndMarksACutTooLongForTheBar()
        {
            root.Get<IVendorSettingsService>().Save(new VendorSettings { StockCleanupCutLengthAtStart = 1, StockCleanupCutLengthAtEnd = 1 });
            var tooLong = new CutListItem { JobId = jobId, PartId = root.PartIds[3], CutLengthNumber = 287, Quantity = 1, Label = "N/A" };
            cutList.CompiledCutList.Add(tooLong);

            var stocks = Optimize();

            // 286" are left between the cleanups: still five heads a bar, and the bar starts one inch in.
            var head = stocks.First(s => s.PartId == root.PartIds[1]);
            Assert.Equal(1, head.CleanupFromStart);
            Assert.Equal(286 - 5 * 48.125, head.Drop, 6);
            Assert.Equal("Too Long", tooLong.Status);
            Assert.DoesNotContain(stocks, s => s.Cuts.Contains(tooLong));
        }

        [Fact]
        public void FinalPartsListSumsStockGeneratedAndManualParts()
        {
            root.Get<IMiscJobPartService>().InsertOrReplace(new MiscPart
            {
                JobId = jobId, PartId = root.PartIds[27], PartNumber = "MX-27", Quantity = 10, AddedBy = "Manual", Save = true, FinishName = "Clear",
            });
            var misc = root.Get<IMiscPartListGenerator>();
            misc.Job = job;
            misc.CompileMiscPartList();
            var stocks = Optimize();

            var finalParts = root.Get<IFinalPartsService>();
            var list = finalParts.CreateFinalPartsList(job, stocks, misc.GeneratedMiscParts, misc.AddedMiscParts);
            var sums = finalParts.GetFinalPartsItemSums(list, true).Cast<FinalPartsSumItem>().ToDictionary(s => s.PartNumber);

            // Bars: three of the head, two of each jamb and of the vertical, and so on.
            Assert.Equal(3, sums["SF-1"].Quantity);
            Assert.Equal(288, sums["SF-1"].StockLength);
            Assert.Equal(72m, sums["SF-1"].UnitPrice);
            Assert.Equal(3 * 7.2, sums["SF-1"].TotalWeight, 3);
            Assert.Equal(2, sums["SF-4"].Quantity);
            // Two "Per Head" a unit for six units, plus ten added by hand.
            Assert.Equal(12 + 10, sums["MX-27"].Quantity);
            Assert.Equal(2, sums["MX-27"].SourceItems.Count);
            // 58 ft of glazing vinyl a unit.
            Assert.Equal(6 * 58, sums["MX-24"].Quantity);
            Assert.Equal(5m, sums["MX-24"].UnitPrice);
        }

        [Fact]
        public void FinalPartsListDeductsInventoryStockOfAPartWithoutTheJobFinish()
        {
            // The job is in Bronze; the head comes only in Clear, and one of its three bars is taken from inventory.
            job.Finishes = new List<Finish> { new Finish { Name = "Clear", Index = 0 }, new Finish { Name = "Bronze", Index = 1 } };
            job.DefaultFinish = "Bronze";
            var stocks = Optimize();
            stocks.First(s => s.PartId == root.PartIds[1]).IsFromInventory = true;

            var finalParts = root.Get<IFinalPartsService>();
            var list = finalParts.CreateFinalPartsList(job, stocks, new MiscPartList(), new MiscPartList());
            var heads = finalParts.GetFinalPartsItemSums(list, true).Cast<FinalPartsSumItem>().Where(s => s.PartId == root.PartIds[1]);

            Assert.Equal(3 - 1, Assert.Single(heads).Quantity);
        }
    }
}
