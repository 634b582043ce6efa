/*
 * Tests the documents pane that the editor shows when no document is open. Each test builds a
 * DocumentsEmptyStateViewModel through Create, which wires reflection proxies for the job list,
 * the roaming user settings and the current user id. Each test then makes the pane visible and
 * reads the jobs it lists. Any service member the view model calls outside the few answered here
 * throws, so the tests also pin down which calls the pane makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.DocumentsEmptyState;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

public class EditorDocumentsEmptyStateTests
{
    /// <summary>
    /// Ids run from "j{start}" to "j{start+count-1}", and LastModified grows by one day per index,
    /// so a higher index is always a newer job; for example, Jobs("other", 10, 2) gives j2 to j11,
    /// with j11 the newest.
    /// </summary>
    private static List<JobMetadata> Jobs(string owner, int count, int start) =>
        Enumerable.Range(start, count).Select(i => new JobMetadata(null)
        {
            Id = "j" + i, Name = "Job " + i, Owner = owner, LastModified = new DateTime(2026, 1, 1).AddDays(i),
        }).ToList();

    private static DocumentsEmptyStateViewModel Create(List<JobMetadata> jobs, string userId, RoamingUserSettings? settings, List<RoamingUserSettings> saved)
    {
        // Property reads reach a DispatchProxy as their getter methods, which is why names like
        // "get_Jobs" are matched; any other member throws NotSupportedException with its name,
        // failing the test.
        var jobsService = Proxy<IJobsService>((name, _) => name == "GetByDatasetIdJobMetadataAsync" ? Task.FromResult(jobs) : throw new NotSupportedException(name));
        var api = Proxy<IApiClient>((name, _) => name == "get_Jobs" ? jobsService : throw new NotSupportedException(name));
        var userSettings = Proxy<IUserSettingsService>((name, args) =>
        {
            if (name == "get_RoamingUserSettings") return settings;
            // Every settings write is appended to saved, so a test can count how often the pane
            // stored the user's choice.
            if (name == "UpdateRoamingUserSettings") { saved.Add((RoamingUserSettings)args![0]!); return null; }
            throw new NotSupportedException(name);
        });
        var permissions = Proxy<IUserPermissionsService>((name, _) => name == "get_CurrentUserId" ? userId : throw new NotSupportedException(name));
        return new DocumentsEmptyStateViewModel(new EventAggregator(), api, new UpdatesPanelTests.Logger(), new RecordingMessageDialog(),
            new MemoryLocalSettings(), userSettings, permissions);
    }

    [Fact]
    public void Showing_the_pane_lists_my_newest_jobs_and_the_toggle_shows_all_five_then_ten()
    {
        // Two of my jobs, j0 and j1, are older than all ten of the other owner's jobs, j2 to j11.
        var jobs = Jobs("me", 2, 0).Concat(Jobs("other", 10, 2)).ToList();
        var settings = new RoamingUserSettings("me");
        var saved = new List<RoamingUserSettings>();
        var vm = Create(jobs, "me", settings, saved);

        vm.OnVisibilityChanged(true);

        Assert.True(vm.ShowMyJobsOnly);
        // Only my two jobs are listed, newest first, and there are too few to offer the expand
        // toggle.
        Assert.Equal(new[] { "j1", "j0" }, vm.VisibleJobs.Select(j => j.Id));
        Assert.True(vm.ShowRecentModeToggle);
        Assert.False(vm.ShowExpandToggle);

        vm.ToggleRecentModeCommand.Execute();

        Assert.Equal("All Jobs", vm.RecentSectionTitle);
        // Switching to all jobs lists the newest five of all twelve, from j11 down to j7, and that
        // choice is written to the settings once.
        Assert.Equal(new[] { "j11", "j10", "j9", "j8", "j7" }, vm.VisibleJobs.Select(j => j.Id));
        Assert.False(settings.EditorSettings.DocumentsPaneShowOnlyMyJobs);
        Assert.Single(saved);
        Assert.True(vm.ToggleExpandCommand.CanExecute());

        vm.ToggleExpandCommand.Execute();

        // Expanding raises the list from five to ten jobs.
        Assert.Equal(10, vm.VisibleJobs.Count);
    }

    [Fact]
    public void A_user_owning_no_job_sees_all_jobs_without_the_choice_being_saved()
    {
        var saved = new List<RoamingUserSettings>();
        var vm = Create(Jobs("other", 3, 0), "me", new RoamingUserSettings("me"), saved);

        vm.OnVisibilityChanged(true);

        // The pane falls back to all jobs, hides the mode toggle and, because this was not the
        // user's own choice, saves nothing.
        Assert.False(vm.ShowMyJobsOnly);
        Assert.Equal(3, vm.VisibleJobs.Count);
        Assert.False(vm.ShowRecentModeToggle);
        Assert.Empty(saved);
    }

    internal static T Proxy<T>(Func<string, object?[]?, object?> handler)
    {
        // FakeApi's Handler gets each intercepted MethodInfo and its arguments; only the method
        // name is passed on to the test's handler.
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
