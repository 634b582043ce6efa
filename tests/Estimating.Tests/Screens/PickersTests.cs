/*
 * Tests the door leaf picker's Select command: the chosen row holds only ids, so Select fetches
 * the full leaf from the door leaves service by the leaf's id and its vendor id, then goes back
 * with that leaf through the window manager.
 */
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.UI.Common.Prism;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

public class PickersTests
{
    [Fact]
    public void Picking_a_custom_leaf_returns_the_full_leaf_fetched_by_its_own_vendor()
    {
        var full = new DoorLeaf { Id = "leaf1", VendorId = "v1", DatasetId = "d1", Description = "Narrow stile" };
        var leaves = Fake.Of<FendeVio.Data.Contracts.IDoorLeavesService>(out var leavesFake);
        // GetByIdAsync returns the full leaf only for the pair leaf1 and v1; any other pair gets
        // null.
        leavesFake.On("GetByIdAsync", args => Task.FromResult(args![0] as string == "leaf1" && args[1] as string == "v1" ? full : null));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_DoorLeaves", _ => leaves);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new DoorLeavesPickerViewModel(new EventAggregator(), Fake.Of<IMessageDialog>(), Fake.Of<IUserSettingsService>(),
            api, Fake.Of<IAppService>(), Fake.Of<IDataCacheClient>(), logger, Fake.Of<ITelemetry>());
        vm.WindowManager = Fake.Of<IWindowManager>(out var windows);
        vm.Vendor = new Vendor("v1", "Acme Glass");
        // The row's leaf has no description, so the leaf the picker returns must be the fetched
        // one.
        vm.SelectedItem = new DoorLeafPickerRow(new DoorLeaf { Id = "leaf1", VendorId = "v1", DatasetId = "d1" });

        Assert.True(vm.SelectCommand.CanExecute());
        vm.SelectCommand.Execute();

        Assert.Empty(logger.Caught);
        var back = Assert.Single(windows.Calls, c => c.Name == "GoBack");
        // Assert.Same requires the very object the service returned.
        Assert.Same(full, back.Args![0]);
    }
}
