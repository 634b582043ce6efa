/*
 * Tests the framing systems picker view model. Open builds vendor "v1", whose parent catalogue is
 * "cat", and answers each systems query only for the expected vendor id. It also supplies pins and
 * the hide-catalogue roaming setting, then navigates in picker mode. Fake.Of records every call,
 * so tests read Calls to see what was fetched, saved or passed to GoBack. The last test runs
 * against a server session started by StartAsync and checks that an inline grid edit round-trips
 * through the real api.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.Server;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The framing systems list of a vendor: the vendor's own systems with its parent catalogue's
/// beside them, pins applied, a pick handing back the full system; hiding the catalogue.
/// </summary>
public class FramingSystemsPickerTests
{
    /// <summary>
    /// Catalogue systems carry vendor "cat" and no dataset, while own systems carry "v1" and
    /// dataset "d1". These are the vendor ids the systems fakes in Open answer for.
    /// </summary>
    private static FramingSystem Catalog(string id, string series) => new() { Id = id, VendorId = "cat", Series = series };
    private static FramingSystem Own(string id, string series) => new() { Id = id, VendorId = "v1", DatasetId = "d1", Series = series };

    /// <summary>
    /// Holds the view model together with the Fakes it was built on, so a test can inspect recorded
    /// calls after Open returns.
    /// </summary>
    private sealed class Setup
    {
        public FramingSystemsPickerViewModel Vm = null!;
        public Fake Systems = null!, Settings = null!, Windows = null!;
        public UpdatesPanelTests.Logger Logger = new();
    }

    private static Setup Open(List<FramingSystem> catalog, List<FramingSystem> own, bool hideCatalog = false, List<UserPin>? pins = null)
    {
        var s = new Setup();
        var systems = Fake.Of<IFramingSystemsService>(out s.Systems);
        // Each list query returns data only for its expected vendor id and an empty list for any
        // other. A lookup made under the wrong vendor therefore shows up as missing rows.
        s.Systems.On("GetAllPredefinedByVendorIdAsync", a => Task.FromResult(a![0] as string == "cat" ? catalog : new List<FramingSystem>()));
        s.Systems.On("GetAllByVendorIdAsync", a => Task.FromResult(a![0] as string == "v1" ? own : new List<FramingSystem>()));
        var vendors = Fake.Of<IVendorsService>(out var vendorsFake);
        // Any requested id gets a vendor named Acme Glass whose ParentId is "cat", the vendor
        // whose systems GetAllPredefinedByVendorIdAsync returns. The name also appears in the
        // window title.
        vendorsFake.On("GetByIdAsync", a => Task.FromResult(new Vendor((string)a![0]!, "Acme Glass") { ParentId = "cat" }));
        var userPins = Fake.Of<IUserPinsService>(out var pinsFake);
        // Without pins the pin service answers an empty list, so no row is pinned.
        pinsFake.On("GetByCategoryAsync", _ => Task.FromResult(pins ?? new List<UserPin>()));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_FramingSystems", _ => systems).On("get_Vendors", _ => vendors).On("get_UserPins", _ => userPins);
        var settings = Fake.Of<IUserSettingsService>(out s.Settings);
        // hideCatalog seeds the roaming setting that the toggle later flips and saves.
        s.Settings.On("get_RoamingUserSettings", _ => new RoamingUserSettings("u1") { FramingSystemsList_HideCalvobexSystems = hideCatalog });

        s.Vm = new FramingSystemsPickerViewModel(Fake.Of<IMessageDialog>(), new EventAggregator(), settings, api, Fake.Of<IAppService>(),
            s.Logger, Fake.Of<ITelemetry>(), Fake.Of<IDataCacheClient>(), null!);
        // The window manager is set before navigation so that a GoBack call lands on a recording
        // fake.
        s.Vm.WindowManager = Fake.Of<IWindowManager>(out s.Windows);
        s.Vm.OnNavigatedTo(new NavigationContext(null!, new Uri("FramingSystemsPickerView", UriKind.Relative),
            new NavigationParameters { { "request", new FramingSystemsPickerRequest("v1", isPickerMode: true) } }));
        return s;
    }

    [Fact]
    public void Picking_a_catalogue_system_lists_both_kinds_with_pins_and_returns_the_full_catalogue_system()
    {
        var full = Catalog("fs-cat", "FS-450 full");
        var s = Open(new List<FramingSystem> { Catalog("fs-cat", "FS-450") }, new List<FramingSystem> { Own("fs-own", "FS-600") },
            pins: new List<UserPin> { new() { ObjectId = "fs-own" } });
        // Registered after Open, so it only matters for the pick. It returns a different, fuller
        // object than the list row, which lets Assert.Same prove that the pick fetched the full
        // catalogue system.
        s.Systems.On("GetPredefinedAsync", a => Task.FromResult(a![0] as string == "fs-cat" ? full : null));

        Assert.Empty(s.Logger.Caught);
        Assert.Equal("Select Framing System (Acme Glass)", s.Vm.Title);
        // Catalogue rows come before own rows, and only fs-own is pinned, as the pins list says.
        Assert.Equal(new[] { "fs-cat", "fs-own" }, s.Vm.Items.Select(i => i.Id));
        Assert.Equal(new[] { true, false }, s.Vm.Items.Select(i => i.IsPredefined));
        Assert.Equal(new[] { false, true }, s.Vm.Items.Select(i => i.IsPinned));

        s.Vm.SelectedItem = s.Vm.Items[0];
        Assert.True(s.Vm.SelectCommand.CanExecute());
        s.Vm.SelectCommand.Execute();

        // Picking a catalogue system never calls GetAsync, the lookup used here for own systems.
        // The full system comes from GetPredefinedAsync.
        Assert.DoesNotContain(s.Systems.Calls, c => c.Name == "GetAsync");
        var back = Assert.Single(s.Windows.Calls, c => c.Name == "GoBack");
        Assert.Same(full, back.Args![0]);
    }

    [Fact]
    public void Hiding_the_catalogue_is_refused_without_own_systems_and_otherwise_removes_only_catalogue_rows()
    {
        // With no own systems the toggle is refused: the catalogue stays shown, its single row
        // stays, and no settings are saved.
        var empty = Open(new List<FramingSystem> { Catalog("fs-cat", "FS-450") }, new List<FramingSystem>());
        empty.Vm.CalvobexSystemsToggleCommand.Execute();
        Assert.True(empty.Vm.ShowCalvobexSystems);
        Assert.Single(empty.Vm.Items);
        Assert.DoesNotContain(empty.Settings.Calls, c => c.Name == "SaveRoamingUserSettings");

        // A fresh screen with one own system: the toggle now hides only the catalogue row and
        // saves the flag in the roaming settings.
        var s = Open(new List<FramingSystem> { Catalog("fs-cat", "FS-450") }, new List<FramingSystem> { Own("fs-own", "FS-600") });
        s.Vm.CalvobexSystemsToggleCommand.Execute();
        Assert.Empty(s.Logger.Caught);
        Assert.False(s.Vm.ShowCalvobexSystems);
        Assert.Equal(new[] { "fs-own" }, s.Vm.Items.Select(i => i.Id));
        var saved = (RoamingUserSettings)Assert.Single(s.Settings.Calls, c => c.Name == "SaveRoamingUserSettings").Args![0]!;
        Assert.True(saved.FramingSystemsList_HideCalvobexSystems);
    }

    [Fact]
    public async Task An_inline_edit_saves_the_edited_column_to_the_stand_in_and_keeps_what_the_grid_does_not_show()
    {
        // await using shuts the server down when the test ends, even when an assert fails.
        await using var server = await StandIn.StartAsync();
        var (api, dataset) = await server.SessionAsync("team-a", "session-1");
        var stored = await api.FramingSystems.CreateAsync(new FramingSystem { VendorId = "v1", DatasetId = dataset.Id, Description = "FS-450 Center", Series = "FS-450", Notes = "Thermal" });
        var logger = new UpdatesPanelTests.Logger();
        var vm = new FramingSystemsPickerViewModel(Fake.Of<IMessageDialog>(), new EventAggregator(), Fake.Of<IUserSettingsService>(), api,
            Fake.Of<IAppService>(), logger, Fake.Of<ITelemetry>(), Fake.Of<IDataCacheClient>(), null!);
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inline inside the
        // PropertyChanged handler. The test waits for IsBusy to drop back to false rather than
        // relying on Execute.
        var saved = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.IsBusy) && !vm.IsBusy) saved.TrySetResult(); };

        // The grid row holds its own copy; a field the grid does not show is stale there.
        var row = new FramingSystemRowWrapper(stored.DeepCopy()) { Description = "FS-450 Offset" };
        // Notes is changed only on the row's copy to mimic a column the grid does not show.
        row.Model.Notes = "stale";
        vm.SaveCommand.Execute(row);
        // A one-minute ceiling makes a hung save fail the test instead of blocking it.
        await saved.Task.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Empty(logger.Caught);
        var reread = await api.FramingSystems.GetAsync(stored.Id);
        Assert.Equal("FS-450 Offset", reread.Description);
        Assert.Equal("FS-450", reread.Series);
        // Notes reads back as "Thermal", so the save kept the stored value rather than the row's
        // stale copy, while the edited Description went through.
        Assert.Equal("Thermal", reread.Notes);
    }
}
