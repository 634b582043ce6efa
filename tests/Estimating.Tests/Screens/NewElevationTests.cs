/*
 * Tests the new-elevation screen in three cases: picking a catalog door frame for a new entrance,
 * saving a job's first elevation, and editing a punched opening so it reuses another of the job's
 * entrances. The screen is set up through OnNavigatedTo, which reads a CreateEditElevationRequest
 * from the "request" parameter and picks create or edit mode; this has to happen before the tests
 * set any property. The job and cache come from an IAppService that answers get_Job and
 * get_JobDataCache, and saves go through the API's job patch client. The results are read from the
 * job objects themselves and from the calls recorded on the window manager and patch client.
 */
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class NewElevationTests
{
    [Fact]
    public void A_catalog_frame_picked_for_the_new_entrance_is_fetched_by_id_and_drops_the_old_leaf()
    {
        // This is the frame the service returns for id f1; the dialog returns a different object
        // with the same id, so Assert.Same later shows that the frame was fetched by id and not
        // taken from the picker row.
        var fresh = new DoorFrame("Fresh") { Id = "f1", DatasetId = "d1" };
        var frames = Fake.Of<IDoorFramesService>(out var framesFake);
        // GetByIdAsync returns the frame only for id f1; any other id gets null.
        framesFake.On(nameof(IDoorFramesService.GetByIdAsync), args => Task.FromResult((string)args![0]! == "f1" ? fresh : null!));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_DoorFrames", _ => frames);
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        // ShowDialog returns the picked row as the dialog's result.
        windowsFake.On(nameof(IWindowManager.ShowDialog), _ => new DoorFrame("Picked row") { Id = "f1", DatasetId = "d1" });
        var logger = Fake.Of<IErrorLogger>(out var loggerFake);

        // The services this path does not use stay null (the constructor only keeps them).
        var ctor = typeof(NewElevationViewModel).GetConstructors().Single();
        // Each constructor parameter gets the API or the logger by its type, and null otherwise;
        // the cast to object gives the conditional a common type for the two interfaces.
        var args = ctor.GetParameters().Select(p =>
            p.ParameterType == typeof(IApiClient) ? api : p.ParameterType == typeof(IErrorLogger) ? (object)logger : null).ToArray();
        var vm = (NewElevationViewModel)ctor.Invoke(args);
        // WindowManager is a settable property and not a constructor argument, so it is assigned
        // after Invoke.
        vm.WindowManager = windows;
        vm.VendorId = "v1";
        // The entrance starts with a door leaf so the test can check that choosing a new frame
        // clears it.
        vm.NewEntrance = new EntranceDataRow(new Entrance { DoorLeaf1 = new DoorLeaf { Id = "old-leaf" }, DoorLeaf1Id = "old-leaf" });

        // The command opens the picker through ShowDialog, fetches the chosen frame by id, stores
        // the frame and its id on the entrance, and clears leaf 1 and its id.
        vm.SelectDoorFrameCommand.Execute();

        // Errors reach this logger through methods whose names start with Catch, so no recorded
        // call may have such a name.
        Assert.DoesNotContain(loggerFake.Calls, c => c.Name.StartsWith("Catch"));
        Assert.Equal("DoorFramesPickerView", windowsFake.Calls.Single(c => c.Name == "ShowDialog").Args![0]);
        Assert.Same(fresh, vm.NewEntrance.DoorFrame);
        Assert.Equal("f1", vm.NewEntrance.DoorFrameId);
        Assert.Null(vm.NewEntrance.DoorLeaf1);
        Assert.Null(vm.NewEntrance.DoorLeaf1Id);
        Assert.True(vm.HasSelectedDoorFrame);
        // IsBusy must be false again once the fetch has finished.
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public void A_first_elevation_of_a_job_saves_once_a_framing_system_is_picked()
    {
        // A job with one framing system and no elevations, so the new elevation is its first.
        var job = new Job { Id = "j1", VendorId = "v1" };
        job.FramingSystems.Add(new FramingSystem { Id = "fs1", Description = "Storefront 451" });
        var app = Fake.Of<IAppService>(out var appFake);
        var cache = new JobDataCache(job);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var patch = Fake.Of<IJobPatchClient>(out var patchFake);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        var logger = new UpdatesPanelTests.Logger();
        // The navigation service and the message dialog (shown only on a mark clash) stay null: their types load WPF.
        var vm = new NewElevationViewModel(null!, app, null!, logger,
            new EventAggregator(), Fake.Of<IJobOperationsService>(), api, Fake.Of<IUserSettingsService>(), Fake.Of<ILocalUserSettingsService>(),
            Fake.Of<ILaborRulesetOptionService>()) { WindowManager = windows };

        // A Create request with no elevation starts a blank elevation.
        vm.OnNavigatedTo(new NavigationContext(null, new System.Uri("NewElevationView", System.UriKind.Relative),
            new NavigationParameters { { "request", new CreateEditElevationRequest(mode: ModificationMode.Create) } }));
        // A mark alone is not enough to save; a framing system must also be chosen.
        vm.Elevation.Mark = "A";

        // Nothing preselects a system for a job without elevations.
        Assert.False(vm.SaveCommand.CanExecute());
        // The job has one system, so FramingSystemSelections holds one entry; Assert.Single checks
        // this and returns that entry to select.
        vm.FramingSystemSelection = Assert.Single(vm.FramingSystemSelections);
        Assert.True(vm.SaveCommand.CanExecute());
        // Save adds the elevation to the job, sends the job through UpdateJob, and goes back with
        // the saved elevation.
        vm.SaveCommand.Execute();

        Assert.Empty(logger.Caught);
        var saved = Assert.Single(job.Elevations);
        // The saved elevation's Code holds the mark, and its FrameId holds the chosen system's id.
        Assert.Equal(("A", "fs1"), (saved.Code, saved.FrameId));
        // Comparing object arguments with == tests reference equality, so UpdateJob must receive
        // this very job instance.
        Assert.Contains(patchFake.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
        Assert.Contains(windowsFake.Calls, c => c.Name == nameof(IWindowManager.GoBack) && c.Args!.Single() == saved);
    }

    [Fact]
    public void Editing_a_punched_opening_to_reuse_another_job_entrance_changes_the_jobs_elevation()
    {
        var job = new Job { Id = "j1", VendorId = "v1" };
        // Stored ids are ObjectIds: the edit works on a BSON deep copy.
        string NewId() => MongoDB.Bson.ObjectId.GenerateNewId().ToString();
        // The entrances differ only in width, 36 or 72; each is 84 high with no transom, so the
        // opening's new width shows which entrance it took.
        Entrance EntranceOf(double width) => new Entrance
        {
            Id = NewId(),
            DoorFrame = new DoorFrame("Frame") { Id = NewId(), FrameType = DoorFrameType.FrameWithoutTransom, Width = width, Height = 84 },
        };
        job.Entrances.Add(EntranceOf(36));
        job.Entrances.Add(EntranceOf(72));
        // The opening starts at the first entrance's size, 36 by 84, and its single
        // EntranceCommand points at that entrance.
        var opening = new Elevation { Id = NewId(), Code = "A", Name = "Opening", ElevationType = ElevationTypesEnum.PunchedOpening, OriginalWidth = 36, OriginalHeight = 84 };
        opening.Commands.Add(new EntranceCommand { EntranceId = job.Entrances[0].Id });
        job.Elevations.Add(opening);
        var app = Fake.Of<IAppService>(out var appFake);
        var cache = new JobDataCache(job);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => Fake.Of<IJobPatchClient>());
        var logger = new UpdatesPanelTests.Logger();
        var vm = new NewElevationViewModel(null!, app, null!, logger,
            new EventAggregator(), Fake.Of<IJobOperationsService>(), api, Fake.Of<IUserSettingsService>(), Fake.Of<ILocalUserSettingsService>(),
            Fake.Of<ILaborRulesetOptionService>()) { WindowManager = Fake.Of<IWindowManager>() };

        // An Edit request carries the opening being edited.
        vm.OnNavigatedTo(new NavigationContext(null, new System.Uri("NewElevationView", System.UriKind.Relative),
            new NavigationParameters { { "request", new CreateEditElevationRequest(opening, ModificationMode.Edit) } }));
        // The reuse option is turned on before the job's second entrance is chosen.
        vm.UseExistingEntrance = true;
        vm.SelectedEntrance = job.Entrances[1];
        vm.SaveCommand.Execute();

        Assert.Empty(logger.Caught);
        // The assertions read the job's original opening object, so Save must carry the edit back
        // from the copy onto it: its one entrance command now points at the second entrance.
        Assert.Equal(job.Entrances[1].Id, opening.Commands.OfType<EntranceCommand>().Single().EntranceId);
        // The width follows the new entrance from 36 to 72, and IsDirty marks the opening as
        // changed.
        Assert.Equal((72d, true), (opening.OriginalWidth, opening.IsDirty));
    }
}
