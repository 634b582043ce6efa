using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.CutList;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The stock list's rows over an optimized job, as LoadItems wraps them (the view model's
/// constructor takes a grid command, so it needs WPF and is not built here).
/// </summary>
public class StockListTests
{
    [Fact]
    public async Task Rows_of_an_optimized_job_show_used_length_yield_and_inventory_bars()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Inventory.Add(new InventoryItem(CoreJobBuilder.Mullion, 240f));
        var (engine, _, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var elevation = cache.Elevations["e1"];
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        engine.UpdateCutListsForMultipleElevations(new List<ElevationDataCache> { elevation }, cache);

        engine.OptimizeAll(cache);
        var rows = cache.StockList.Select(s => new StockItemWrapper(s)).ToList();

        // The two 98.25" mullions go on the 240" bar held in inventory: 196.5" used, 81.875 %.
        var mullion = Assert.Single(rows, r => r.PartNumber == CoreJobBuilder.Mullion);
        Assert.True(mullion.IsInventoryItem);
        Assert.Equal(2, mullion.Cuts);
        Assert.Equal(196.5, mullion.Used, 6);
        Assert.Equal(81.875, mullion.Yield, 6);
        Assert.Equal(240 - 196.5 - 2 * 0.125, mullion.Drop, 6);
        // Bought bars: the pieces, the drop and the waste make up the bar's length.
        Assert.All(rows.Where(r => r.PartNumber != CoreJobBuilder.Mullion), r =>
        {
            Assert.False(r.IsInventoryItem);
            Assert.Equal(r.Length, r.Used + r.Drop + r.Waste, 6);
            Assert.Equal(r.Used / r.Length * 100, r.Yield, 6);
        });
    }
}
