using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.UI.Common.Prism;
using Xunit;

namespace Estimating.Tests.Screens;

public class NewElevationTests
{
    [Fact]
    public void A_catalog_frame_picked_for_the_new_entrance_is_fetched_by_id_and_drops_the_old_leaf()
    {
        var fresh = new DoorFrame("Fresh") { Id = "f1", DatasetId = "d1" };
        var frames = Fake.Of<IDoorFramesService>(out var framesFake);
        framesFake.On(nameof(IDoorFramesService.GetByIdAsync), args => Task.FromResult((DoorFrame)((string)args![0]! == "f1" ? fresh : null!)));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_DoorFrames", _ => frames);
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        windowsFake.On(nameof(IWindowManager.ShowDialog), _ => new DoorFrame("Picked row") { Id = "f1", DatasetId = "d1" });
        var logger = Fake.Of<IErrorLogger>(out var loggerFake);

        // The services this path does not use stay null (the constructor only keeps them).
        var ctor = typeof(NewElevationViewModel).GetConstructors().Single();
        var args = ctor.GetParameters().Select(p =>
            p.ParameterType == typeof(IApiClient) ? api : p.ParameterType == typeof(IErrorLogger) ? (object)logger : null).ToArray();
        var vm = (NewElevationViewModel)ctor.Invoke(args);
        vm.WindowManager = windows;
        vm.VendorId = "v1";
        vm.NewEntrance = new EntranceDataRow(new Entrance { DoorLeaf1 = new DoorLeaf { Id = "old-leaf" }, DoorLeaf1Id = "old-leaf" });

        vm.SelectDoorFrameCommand.Execute();

        Assert.DoesNotContain(loggerFake.Calls, c => c.Name.StartsWith("Catch"));
        Assert.Equal("DoorFramesPickerView", windowsFake.Calls.Single(c => c.Name == "ShowDialog").Args![0]);
        Assert.Same(fresh, vm.NewEntrance.DoorFrame);
        Assert.Equal("f1", vm.NewEntrance.DoorFrameId);
        Assert.Null(vm.NewEntrance.DoorLeaf1);
        Assert.Null(vm.NewEntrance.DoorLeaf1Id);
        Assert.True(vm.HasSelectedDoorFrame);
        Assert.False(vm.IsBusy);
    }
}
