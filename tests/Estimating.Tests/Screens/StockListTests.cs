/*
 * Checks the stock list rows and the two stock dialogs against a job built by CoreJobBuilder. The
 * first test runs the engine over one elevation and wraps each optimized bar in a
 * StockItemWrapper, as the list shows it. DialogJob supplies a job with a vendor and a finish,
 * plus a faked app service and catalog that hand it out. The dialog tests navigate each view model
 * with a request, run its Save command and read the argument passed to the faked window manager's
 * GoBack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.UI.Common.Prism;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The stock list's rows over an optimized job, as LoadItems wraps them (the view model's
/// constructor takes a grid command, so it needs WPF and is not built here), and the inventory
/// dialog its Inventory window opens, and the stock item dialog.
/// </summary>
public class StockListTests
{
    [Fact]
    public async Task Rows_of_an_optimized_job_show_used_length_yield_and_inventory_bars()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        // A 240" mullion bar in inventory, so the optimizer has a held bar to place the mullions
        // on before buying any.
        job.Inventory.Add(new InventoryItem(CoreJobBuilder.Mullion, 240f));
        var (engine, _, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var elevation = cache.Elevations["e1"];
        // The engine steps run in this order: the elevation's metadata, then its cut lists, then
        // OptimizeAll, which fills the cache's StockList read below.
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
        // Each of the two cuts takes 0.125, so the drop is 240 - 196.5 - 0.25 = 43.25.
        Assert.Equal(240 - 196.5 - 2 * 0.125, mullion.Drop, 6);
        // Bought bars: the pieces, the drop and the waste make up the bar's length.
        Assert.All(rows.Where(r => r.PartNumber != CoreJobBuilder.Mullion), r =>
        {
            Assert.False(r.IsInventoryItem);
            // For a bought bar, the pieces, drop and waste add back to the bar's length.
            Assert.Equal(r.Length, r.Used + r.Drop + r.Waste, 6);
            // Yield is the used share of the length as a percentage, e.g. 196.5 / 240 * 100 =
            // 81.875.
            Assert.Equal(r.Used / r.Length * 100, r.Yield, 6);
        });
    }

    /// <summary>A job with a vendor and finish, the app service and catalog that hand it out.</summary>
    private static (Job job, IAppService app, IDataCacheClient catalog) DialogJob()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.Vendor = new Vendor("v1", "Acme Glass");
        job.Finish = new Finish("f1", "v1", "Clear Anodized");
        job.FinishId = job.Finish.Id;
        job.Finishes.Add(job.Finish);
        var app = Fake.Of<IAppService>(out var appFake);
        // The dialogs read the job and the dataset id from the app service, so both getters are
        // stubbed.
        appFake.On("get_Job", _ => job).On("get_DatasetId", _ => "d1");
        var catalog = Fake.Of<IDataCacheClient>(out var catalogFake);
        // A new list of the job's parts each call, which becomes the dialog's PartNumbers checked
        // below.
        catalogFake.On("GetParts", _ => Task.FromResult(new List<Part>(job.Parts)));
        return (job, app, catalog);
    }

    [Fact]
    public void A_new_inventory_bar_saves_only_with_a_part_number_and_goes_back_as_typed()
    {
        var (job, app, catalog) = DialogJob();
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        var vm = new AddInventoryItemViewModel(null!, null!, new RecordingMessageDialog(), app,
            Fake.Of<IJobOperationsService>(), new EventAggregator(), new MemoryLocalSettings(), catalog) { WindowManager = windows };

        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("AddInventoryItemView", UriKind.Relative), new NavigationParameters
        {
            { "request", new AddInventoryItemNavigationRequest("v1", new ObservableCollection<Elevation>(job.Elevations)) }
        }));

        // The finish name comes from the job's finish.
        Assert.Equal("Clear Anodized", vm.Finish);
        Assert.Equal(job.Parts.Select(p => p.PartNumber), vm.PartNumbers);
        // Save stays disabled while the new item has no part number.
        Assert.False(vm.SaveCommand.CanExecute());
        vm.InventoryItem.PartNumber = CoreJobBuilder.Mullion;
        vm.InventoryItem.Length = 240f;
        vm.InventoryItem.Note = "rack 3";
        Assert.True(vm.SaveCommand.CanExecute());
        vm.SaveCommand.Execute();

        // GoBack's first argument is what the dialog hands back to the list.
        var item = Assert.IsType<InventoryItemWrapper>(windowsFake.Calls.Single(c => c.Name == "GoBack").Args![0]);
        Assert.Same(vm.InventoryItem, item);
        // The typed values reach the wrapped model unchanged.
        Assert.Equal((CoreJobBuilder.Mullion, 240f, "rack 3"), (item.Model.PartNumber, item.Model.Length, item.Model.Note));
    }

    [Fact]
    public void A_stock_item_opened_for_edit_shows_that_item_and_saves_it_back()
    {
        var (job, app, catalog) = DialogJob();
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        var vm = new AddStockItemViewModel(null!, new RecordingMessageDialog(), app, null!,
            Fake.Of<IJobOperationsService>(), new EventAggregator(), new MemoryLocalSettings(), catalog) { WindowManager = windows };
        // An existing bar: part number, 240" length and zeros for the other two values.
        var bar = new StockItemWrapper(new StockListItem(CoreJobBuilder.Mullion, 240.0, 0, 0));

        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("AddStockItemView", UriKind.Relative), new NavigationParameters
        {
            { "request", new AddStockItemNavigationRequest("v1", new ObservableCollection<Elevation>(job.Elevations), bar) }
        }));

        // The request's bar becomes the dialog's item as the same instance, so edits land on the
        // list's row.
        Assert.Same(bar, vm.StockItem);
        // The bar already has a part number, so Save is enabled with no typing.
        Assert.True(vm.SaveCommand.CanExecute());
        vm.SaveCommand.Execute();
        Assert.Same(bar, windowsFake.Calls.Single(c => c.Name == "GoBack").Args![0]);
    }
}
