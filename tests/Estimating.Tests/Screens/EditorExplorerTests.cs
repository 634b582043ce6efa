/*
 * Tests the edit-job-details dialog that the editor opens on the active job. Open wires fakes for
 * the app service, the patch client, the permission context and the window manager, and records
 * every job published through JobUpdatedEvent. It then navigates the view model once so that it
 * loads the job the app service reports. The tests change fields and then check what Save writes
 * to the job, sends to the patch client, publishes and reprocesses, or why Save is refused.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.UI.Contacts;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The job explorer's edit-job-details dialog as the editor opens it on the active job.</summary>
public class EditorExplorerTests
{
    /// <summary>
    /// The second tuple element is the patch client's fake, so tests read the UpdateJob calls from
    /// it; App lets a test change the job that get_Job answers before navigating again.
    /// </summary>
    private static (EditJobDetailsViewModel Vm, Fake Api, Fake App, Fake Windows, List<Job> Published) Open(Job job, bool canEdit)
    {
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var patch = Fake.Of<IJobPatchClient>(out var patchFake);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var permissions = Fake.Of<IEditorPermissionContext>(out var permissionsFake);
        permissionsFake.On("get_CanEditActiveJob", _ => canEdit);
        var events = new EventAggregator();
        var published = new List<Job>();
        events.GetEvent<JobUpdatedEvent>().Subscribe(published.Add);
        var vm = new EditJobDetailsViewModel(app, api, events, new UpdatesPanelTests.Logger(), permissions)
        {
            WindowManager = Fake.Of<IWindowManager>(out var windows),
        };
        // Navigation loads the dialog's fields from the job that get_Job returns, so it must run
        // after those answers are set.
        vm.OnNavigatedTo(null);
        return (vm, patchFake, appFake, windows, published);
    }

    private static Job NewJob()
    {
        // The job's finish, Black (f1), is also the first entry of a two-finish list whose other
        // entry is Clear (f2), so the picker has something to change to.
        var black = new Finish("f1", "v1", "Black");
        return new Job
        {
            Id = "j1", Name = "Lobby", SawBladeThickness = 0.125, Finish = black,
            Finishes = new List<Finish> { black, new Finish("f2", "v1", "Clear") },
            Elevations = new List<Elevation> { new() { Id = "e1" } },
        };
    }

    [Fact]
    public void Saving_the_details_writes_them_to_the_job_sends_it_and_reprocesses_every_elevation()
    {
        var job = NewJob();
        var (vm, patch, app, windows, published) = Open(job, canEdit: true);

        Assert.Equal("Lobby", vm.Name);
        Assert.Equal("Black", vm.JobSelectedFinish.Name);
        vm.Name = "Lobby and stair";
        vm.JobSelectedFinish = vm.JobVendorFinishesList.Single(f => f.Name == "Clear");
        vm.SaveCommand.Execute();

        // Save copies the edited name and the chosen finish's id onto the same Job instance, sends
        // that instance to UpdateJob and publishes it.
        Assert.Equal("Lobby and stair", job.Name);
        Assert.Equal("f2", job.FinishId);
        Assert.Same(job, patch.Calls.Single(c => c.Name == "UpdateJob").Args![0]);
        Assert.Same(job, published.Single());
        // Every elevation is marked dirty and reprocessing is requested, and the dialog closes by
        // going back with the new name.
        Assert.True(job.Elevations.Single().IsDirty);
        Assert.Contains(app.Calls, c => c.Name == "ProcessElevations");
        Assert.Equal("Lobby and stair", windows.Calls.Single(c => c.Name == "GoBack").Args![0]);
    }

    [Fact]
    public void Reopened_on_another_job_the_dialog_lists_and_saves_only_that_jobs_finishes_and_contacts()
    {
        var first = NewJob();
        first.Developer = new Contact { Id = "c7", Name = "Harbor Developments" };
        var (vm, _, app, _, _) = Open(first, canEdit: true);
        var bronze = new Finish("f3", "v1", "Bronze");
        var second = new Job { Id = "j2", Name = "Annex", Finish = bronze, Finishes = new List<Finish> { bronze }, Elevations = new List<Elevation>() };
        // Swapping get_Job's answer and navigating again makes the same view model reopen on the
        // Annex job.
        app.On("get_Job", _ => second);

        vm.OnNavigatedTo(null);
        vm.SaveCommand.Execute();

        Assert.Equal(new[] { "Bronze" }, vm.JobVendorFinishesList.Select(f => f.Name));
        // The Bronze finish is the only one listed, and the developer picked on the first job is
        // not written onto the second.
        Assert.Null(second.Developer);
    }

    [Theory]
    [InlineData(5.0, true, "Saw blade thickness must be between 0 and 4.")]
    [InlineData(0.125, false, "You don't have permission to edit this job.")]
    public void Saving_is_refused_with_its_reason(double sawBlade, bool canEdit, string reason)
    {
        var (vm, patch, _, _, _) = Open(NewJob(), canEdit);
        vm.SawBladeThickness = sawBlade;

        Assert.Equal(reason, vm.SaveDisabledReason);
        Assert.False(vm.SaveCommand.CanExecute());
        // A refused save never reaches the patch client.
        Assert.Empty(patch.Calls);
    }

    [Fact]
    public void A_developer_made_from_the_dialog_is_listed_chosen_and_saved_with_the_job()
    {
        var job = NewJob();
        var (vm, patch, _, windows, _) = Open(job, canEdit: true);
        // The contact dialog answers with a newly made contact, c7.
        windows.On("ShowDialog", _ => new ContactViewModel(new Contact { Id = "c7", Name = "Harbor Developments" }));

        // "Developer" tells the command which role the new contact fills, so it becomes Developer
        // while Contractor stays empty.
        vm.AddDeveloperCommand.Execute("Developer");

        Assert.Equal("ContactItemView", windows.Calls.Single(c => c.Name == "ShowDialog").Args![0]);
        Assert.Same(vm.Developer, Assert.Single(vm.Contacts));
        Assert.Null(vm.Contractor);
        vm.SaveCommand.Execute();
        Assert.Equal(("c7", "Harbor Developments"), (job.Developer.Id, job.Developer.Name));
        Assert.Same(job, patch.Calls.Single(c => c.Name == "UpdateJob").Args![0]);
    }
}
