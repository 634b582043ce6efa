/*
 * Tests the patch notes window. On navigation it loads the latest update post, stores in local
 * settings the id of the post it counts as seen, and reads the suppress option from roaming
 * settings. Open sets up an API whose update posts service returns the given summaries and latest
 * post, a settings service that records every roaming settings update, and an in-memory local
 * store that the tests read back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.PatchNotes;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The patch notes window: reading the release notes, remembering the one seen, and the suppress option.</summary>
public class PatchNotesTests
{
    private static IApiClient Api(List<UpdatePostSummary> summaries, UpdatePost latest)
    {
        // GetLatestAsync wraps the latest post in an UpdatePostView, and the window reads the body
        // from it.
        var posts = Fake.Of<IUpdatePostsService>(out var fake);
        fake.On("GetSummariesAsync", _ => Task.FromResult(summaries))
            .On("GetLatestAsync", _ => Task.FromResult(new UpdatePostView { Post = latest }));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_UpdatePosts", _ => posts);
        return api;
    }

    private static (PatchNotesViewModel Vm, MemoryLocalSettings Local, List<RoamingUserSettings> Saved) Open(
        List<UpdatePostSummary> summaries, UpdatePost latest)
    {
        var roaming = new RoamingUserSettings("u1");
        var saved = new List<RoamingUserSettings>();
        var settings = Fake.Of<IUserSettingsService>(out var fake);
        // Each UpdateRoamingUserSettings call is recorded with the settings object it was given.
        fake.On("get_RoamingUserSettings", _ => roaming)
            .On("UpdateRoamingUserSettings", args => { saved.Add((RoamingUserSettings)args![0]!); return null; });
        var local = new MemoryLocalSettings();
        var vm = new PatchNotesViewModel(Api(summaries, latest), settings, local, new UpdatesPanelTests.Logger());
        // The window loads everything in OnNavigatedTo, so the tests can read the results straight
        // after it.
        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("PatchNotesView", UriKind.Relative), new NavigationParameters()));
        return (vm, local, saved);
    }

    /// <summary>
    /// Reads the last-seen post id stored in the local settings.
    /// </summary>
    private static string? LastSeen(MemoryLocalSettings local) =>
        (string?)local.LoadLocalSetting(LocalSettingConstants.LastSeenUpdatePostId, null!);

    [Fact]
    public void Opening_shows_the_latest_notes_marks_them_seen_and_the_suppress_option_is_saved()
    {
        var (vm, local, saved) = Open(
            new List<UpdatePostSummary> { new() { Id = "2", IsPublished = true }, new() { Id = "1", IsPublished = true } },
            new UpdatePost { Id = "2", IsPublished = true, MarkdownBody = "Faster cut lists" });

        Assert.Equal("Faster cut lists", vm.Updates.MarkdownBody);
        // The latest post, id 2, is published, so it is marked seen; opening writes nothing to
        // roaming settings.
        Assert.Equal("2", LastSeen(local));
        Assert.False(vm.SuppressOnUpdates);
        Assert.Empty(saved);

        // Turning the option on writes the roaming settings once, with the suppress flag set.
        vm.SuppressOnUpdates = true;

        Assert.True(Assert.Single(saved).EditorSettings.SuppressPatchNotesWindowOnUpdates);
    }

    [Fact]
    public void An_unpublished_latest_post_marks_the_first_published_summary_seen_and_none_published_marks_nothing()
    {
        var draft = new UpdatePost { Id = "3", IsPublished = false, MarkdownBody = "draft" };

        // The latest post, id 3, is a draft, so the first published summary in list order, id 2,
        // is marked seen.
        var (_, local, _) = Open(
            new List<UpdatePostSummary> { new() { Id = "3" }, new() { Id = "2", IsPublished = true } }, draft);
        Assert.Equal("2", LastSeen(local));

        // With only the draft available, no id is stored.
        var (_, none, _) = Open(new List<UpdatePostSummary> { new() { Id = "3" } }, draft);
        Assert.Null(LastSeen(none));
    }
}
