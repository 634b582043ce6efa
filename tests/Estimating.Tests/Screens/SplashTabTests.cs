/*
 * Drives the start page view model. Opening fetches jobs, news and quick tips through Fake proxies
 * reached from the api fake's getters, and setting HideWelcomeTab saves the roaming user settings.
 * The settings fake's Calls list shows whether SaveRoamingUserSettings ran and with which object;
 * the test Logger's Caught list holds any exception Opening swallows. OptionSelected turns a
 * chosen job into a RequestOpenJobEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.SplashTab;
using Estimating.Tests.UiMain;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The start page: recent jobs, news, tips and the "don't show on startup" choice.</summary>
public class SplashTabTests
{
    [Fact]
    public void Opening_lists_the_eight_newest_jobs_and_only_a_change_of_the_startup_choice_is_saved()
    {
        // Ten jobs, each modified one day after the previous, so j9 is the newest and j0 the
        // oldest.
        var jobs = Enumerable.Range(0, 10).Select(i => new JobMetadata(null)
        {
            Id = "j" + i, Name = "Job " + i, LastModified = new DateTime(2026, 1, 1).AddDays(i),
        }).ToList();
        // The post listed second is expected first after Opening.
        var posts = new List<FeedPost> { new() { HeaderText = "older" }, new() { HeaderText = "newer" } };
        var tips = new List<QuickTip> { new() { Title = "tip", MediaLink = "https://docs.example/tip" } };
        var jobsService = Fake.Of<IJobsService>(out var jobsFake);
        jobsFake.On("GetByDatasetIdJobMetadataAsync", _ => Task.FromResult(jobs));
        var news = Fake.Of<INewsFeedService>(out var newsFake);
        newsFake.On("GetAllAsync", _ => Task.FromResult(posts));
        var quickTips = Fake.Of<IQuickTipsService>(out var tipsFake);
        tipsFake.On("GetAllAsync", _ => Task.FromResult(tips));
        var api = Fake.Of<IApiClient>(out var apiFake);
        // Each api getter is answered with its service fake; a call no fake answers returns its
        // return type's default.
        apiFake.On("get_Jobs", _ => jobsService).On("get_NewsFeed", _ => news).On("get_QuickTips", _ => quickTips);
        var settings = new RoamingUserSettings("me");
        // The saved choice is to hide the tab, so HideWelcomeTab must load as true and loading it
        // must not trigger a save.
        settings.EditorSettings.ShowSplashTabOnStartup = false;
        var userSettings = Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On("get_RoamingUserSettings", _ => settings);
        var events = new EventAggregator();
        var requests = new List<RequestOpenJobEventArgs>();
        events.GetEvent<RequestOpenJobEvent>().Subscribe(requests.Add);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new SplashTabViewModel(events, new RecordingMessageDialog(), api, userSettings, logger);

        vm.Opening();

        Assert.Empty(logger.Caught);
        Assert.True(vm.AJobExists);
        // Only the eight newest are kept, newest first; j1 and j0 drop off.
        Assert.Equal(new[] { "j9", "j8", "j7", "j6", "j5", "j4", "j3", "j2" }, vm.LastModifiedJobs.Select(j => j.Id));
        Assert.Equal("newer", vm.NewsFeedPosts[0].HeaderText);
        Assert.Equal("tip", vm.SelectedQuickTip.Title);
        Assert.True(vm.HideWelcomeTab);
        Assert.DoesNotContain(settingsFake.Calls, c => c.Name == "SaveRoamingUserSettings");

        vm.HideWelcomeTab = false;

        // Clearing HideWelcomeTab saves exactly once. The saved object has ShowSplashTabOnStartup
        // true while the object from get_RoamingUserSettings still holds false, so the save goes
        // through a different object.
        var saved = (RoamingUserSettings)settingsFake.Calls.Single(c => c.Name == "SaveRoamingUserSettings").Args![0]!;
        Assert.True(saved.EditorSettings.ShowSplashTabOnStartup);
        Assert.False(settings.EditorSettings.ShowSplashTabOnStartup);

        // Choosing a recent job publishes one open request carrying that job's Id.
        vm.OptionSelected("Job 9", vm.LastModifiedJobs[0]);

        var request = Assert.Single(requests);
        Assert.Equal("j9", request.JobId);
    }

    [Fact]
    public void A_failed_news_request_still_shows_the_saved_startup_choice_and_saves_a_later_change()
    {
        var jobsService = Fake.Of<IJobsService>(out var jobsFake);
        // No jobs, a news call that fails, and QuickTips left unanswered, so the api fake returns
        // null for it.
        jobsFake.On("GetByDatasetIdJobMetadataAsync", _ => Task.FromResult(new List<JobMetadata>()));
        var news = Fake.Of<INewsFeedService>(out var newsFake);
        newsFake.On("GetAllAsync", _ => Task.FromException<List<FeedPost>>(new System.Net.Http.HttpRequestException("No network")));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_Jobs", _ => jobsService).On("get_NewsFeed", _ => news);
        var settings = new RoamingUserSettings("me");
        settings.EditorSettings.ShowSplashTabOnStartup = false;
        var userSettings = Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On("get_RoamingUserSettings", _ => settings);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new SplashTabViewModel(new EventAggregator(), new RecordingMessageDialog(), api, userSettings, logger);

        vm.Opening();

        // The news failure is the one exception logged; the startup choice is still read from the
        // settings.
        Assert.Equal("No network", Assert.Single(logger.Caught).Message);
        Assert.True(vm.HideWelcomeTab);

        vm.HideWelcomeTab = false;

        var saved = (RoamingUserSettings)settingsFake.Calls.Single(c => c.Name == "SaveRoamingUserSettings").Args![0]!;
        // A later change is still saved, with the tab set to show on startup.
        Assert.True(saved.EditorSettings.ShowSplashTabOnStartup);
    }
}
