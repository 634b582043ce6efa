/*
 * Checks the entrance editor in two ways. Saving a new job entrance gives it local ids and the
 * job's dataset id, and it goes back through the window manager. Picking a catalog door frame
 * fetches the full frame from the parent vendor's catalog. Every dependency is a recording fake,
 * so results are read from the GoBack call and from the view model's properties.
 */
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

public class EditEntranceTests
{
    [Fact]
    public async Task A_new_job_entrance_is_saved_with_its_own_frame_and_leaf_ids_and_handed_back()
    {
        // The frame and leaf carry catalog ids, so the test can tell whether the save gave them
        // new ones.
        var frame = new DoorFrame("Frame") { Id = "catalog-frame" };
        var leaf = new DoorLeaf { Id = "catalog-leaf", Description = "Leaf" };
        var entrance = new Entrance { Id = "e1", Description = "D1", DoorFrame = frame, DoorFrameId = frame.Id, DoorLeaf1 = leaf, DoorLeaf1Id = leaf.Id };
        var app = Fake.Of<IAppService>(out var appFake);
        // The app service supplies "job-dataset", which every saved object must carry.
        appFake.On("get_DatasetId", _ => "job-dataset");
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        var logger = Fake.Of<IErrorLogger>(out var loggerFake);

        var vm = new EditEntranceViewModel(logger, Fake.Of<IEventAggregator>(), Fake.Of<IApiClient>(), Fake.Of<IMapper>(),
            app, Fake.Of<IDataCacheClient>(), Fake.Of<IMessageDialog>())
        {
            Scope = ObjectScope.Job,
            Mode = ModificationMode.Create,
            Vendor = new Vendor("v1", "Vendor"),
            WindowManager = windows,
            Entrance = new EntranceDataRow(entrance),
        };

        // SaveAction finishes by calling GoBack with the saved entrance.
        await vm.SaveAction();

        // The save path routes failures to the logger's Catch, so no Catch call means the save did
        // not fail.
        Assert.DoesNotContain(loggerFake.Calls, c => c.Name == "Catch");
        var saved = (Entrance)windowsFake.Calls.Single(c => c.Name == "GoBack").Args![0]!;
        // A new job entrance is never sent to the service: it gets a local id.
        Assert.NotEqual("e1", saved.Id);
        Assert.NotNull(saved.Id);
        Assert.Equal("v1", saved.VendorId);
        Assert.Equal("job-dataset", saved.DatasetId);
        // The frame gets a fresh id in place; the leaf is copied first, so the picked leaf keeps its id.
        Assert.NotEqual("catalog-frame", saved.DoorFrameId);
        Assert.Equal(saved.DoorFrame.Id, saved.DoorFrameId);
        Assert.Equal("job-dataset", saved.DoorFrame.DatasetId);
        Assert.NotEqual("catalog-leaf", saved.DoorLeaf1Id);
        Assert.Equal("catalog-leaf", leaf.Id);
        Assert.Equal("job-dataset", saved.DoorLeaf1.DatasetId);
    }

    [Fact]
    public async Task A_catalogue_frame_picked_for_an_entrance_is_fetched_from_the_parent_vendors_catalogue()
    {
        // The full frame belongs to the parent vendor's catalog, not to "v1".
        var full = new DoorFrame("Catalogue frame") { Id = "pf1", VendorId = "parent" };
        var frames = Fake.Of<IDoorFramesService>(out var framesFake);
        // GetPredefinedAsync returns the frame only when its second argument is "parent". This
        // proves the lookup uses the vendor's ParentId rather than its own id.
        framesFake.On(nameof(IDoorFramesService.GetPredefinedAsync), a => Task.FromResult(a![1] as string == "parent" ? full : null));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_DoorFrames", _ => frames);
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        // The dialog returns a bare picked row holding only the id "pf1".
        windowsFake.On(nameof(IWindowManager.ShowDialog), _ => new DoorFrame("Picked row") { Id = "pf1" });

        var vm = new EditEntranceViewModel(Fake.Of<IErrorLogger>(), Fake.Of<IEventAggregator>(), api, Fake.Of<IMapper>(),
            Fake.Of<IAppService>(), Fake.Of<IDataCacheClient>(), Fake.Of<IMessageDialog>())
        {
            Scope = ObjectScope.Catalog,
            Vendor = new Vendor("v1", "Vendor") { ParentId = "parent" },
            WindowManager = windows,
            Entrance = new EntranceDataRow(new Entrance { Id = "e1" }),
        };

        await vm.SelectDoorFrameAction();

        // The entrance ends up with the fetched full frame, not the picked row, and the id is set
        // both on the entrance and on the view model.
        Assert.Same(full, vm.Entrance.DoorFrame);
        Assert.Equal(("pf1", "pf1"), (vm.Entrance.DoorFrameId, vm.DoorFrameId));
    }
}
