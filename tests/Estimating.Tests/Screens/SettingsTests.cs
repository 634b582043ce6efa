/*
 * Exercises the settings hub built from its three real tab view models. It uses faked
 * user-settings and team-link services, a recording dialog and a live event aggregator. Hub
 * gathers that wiring and the call records, so each test can open a tab through navigation
 * parameters and read what was saved or published. The last test instead runs two teams against a
 * server started for the test, to link them through real hub sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Api.Models.Hubs;
using FendeVio.Api.Models.Notifications;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.Models.Teams;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Modules.Main.UI.Settings.Hub;
using FendeVio.UI.Common.Settings;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The settings hub with its three tabs, as the module composes it.</summary>
public class SettingsTests
{
    private sealed class Hub
    {
        /// <summary>
        /// The object GetTeamWbpSettingsAsync returns. Tests edit it through the team tab, then
        /// read the object passed to UpdateTeamWbpSettingsAsync.
        /// </summary>
        public readonly TeamWbpSettings Team = new("dataset-1", 0.125) { HandingConvention = HandingConvention.DoorHanding };
        public readonly Fake Settings, Links;
        public readonly EventAggregator Events = new();
        public readonly RecordingMessageDialog Dialog = new();
        public readonly UpdatesPanelTests.Logger Logger = new();
        public readonly SettingsHubViewModel ViewModel;
        /// <summary>
        /// Counts TeamSettingsUpdatedEvent publications, which lets tests tell a completed team
        /// save from a declined one.
        /// </summary>
        public int TeamUpdates;

        public Hub()
        {
            var settings = Fake.Of<IUserSettingsService>(out Settings);
            Settings.On("GetTeamWbpSettingsAsync", _ => Task.FromResult<TeamWbpSettings?>(Team));
            var links = Fake.Of<ITeamLinkService>(out Links);
            Events.GetEvent<TeamSettingsUpdatedEvent>().Subscribe(() => TeamUpdates++);
            var general = new EditorSettingsViewModel(settings, Dialog, Events, Fake.Of<IAppService>(), Logger,
                formSettingsService: null!, Fake.Of<IThemeManager>(), new MemoryLocalSettings(), Fake.Of<IUserPermissionsService>());
            // The hub receives tab view models that are already built. Tests reach them through
            // TeamTab and TeamLinksTab, and all the tabs share one settings fake, one event
            // aggregator and one dialog.
            ViewModel = new SettingsHubViewModel(Logger, general,
                new EditTeamWbpSettingsViewModel(Logger, settings, Events, Dialog),
                new TeamLinksViewModel(links, Events, Dialog, Logger));
        }

        /// <summary>
        /// Passes the tab as a "Tab" navigation parameter to OnNavigatedTo, which chooses the
        /// selected tab and the title from it.
        /// </summary>
        public void Open(SettingsHubTab tab) =>
            ViewModel.OnNavigatedTo(new NavigationContext(null, new Uri("SettingsHubView", UriKind.Relative), new NavigationParameters { { "Tab", tab } }));

        /// <summary>
        /// Single throws unless exactly one update call was made, so reading Saved also asserts
        /// that there was one save.
        /// </summary>
        public TeamWbpSettings Saved => (TeamWbpSettings)Settings.Calls.Single(c => c.Name == "UpdateTeamWbpSettingsAsync").Args![0]!;
    }

    [Fact]
    public void The_team_tab_saves_a_new_saw_blade_thickness_for_the_team()
    {
        var hub = new Hub();
        hub.Open(SettingsHubTab.Team);
        hub.ViewModel.TeamTab.TeamSettings!.SawBladeThickness = 0.25;

        hub.ViewModel.SaveTeamCommand.Execute();

        Assert.Equal("Team Settings", hub.ViewModel.Title);
        Assert.Equal(0.25, hub.Saved.SawBladeThickness);
        Assert.Equal("dataset-1", hub.Saved.DatasetId);
        Assert.Equal(1, hub.TeamUpdates);
        Assert.Empty(hub.Logger.Caught);
    }

    /// <summary>
    /// Boundary cases: zero is rejected, exactly four is allowed, and 4.01, just over the limit, is
    /// rejected.
    /// </summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(4, true)]
    [InlineData(4.01, false)]
    public void A_saw_blade_must_be_thicker_than_zero_and_at_most_four(double thickness, bool canSave)
    {
        var hub = new Hub();
        hub.Open(SettingsHubTab.Team);
        hub.ViewModel.TeamTab.TeamSettings!.SawBladeThickness = thickness;

        Assert.Equal(canSave, hub.ViewModel.TeamTab.SaveCommand.CanExecute());
    }

    [Fact]
    public void Save_is_requeried_when_the_loaded_saw_blade_thickness_is_edited()
    {
        var hub = new Hub();
        hub.Open(SettingsHubTab.Team);
        var save = hub.ViewModel.TeamTab.SaveCommand;
        var requeried = 0;
        save.CanExecuteChanged += (_, _) => requeried++;

        hub.ViewModel.TeamTab.TeamSettings!.SawBladeThickness = 0;

        // The Save button re-reads CanExecute only when told, so without this it stays enabled.
        Assert.Equal(1, requeried);
        Assert.False(save.CanExecute());
    }

    [Fact]
    public void Declining_a_new_handing_convention_saves_nothing()
    {
        var hub = new Hub();
        hub.Open(SettingsHubTab.Team);
        // The recording dialog, left with its default answer, declines the confirmation that a
        // handing change asks for. So neither the update call nor the team event happens.
        hub.ViewModel.TeamTab.TeamSettings!.HandingConvention = HandingConvention.HingeHanding;

        hub.ViewModel.SaveTeamCommand.Execute();

        Assert.DoesNotContain(hub.Settings.Calls, c => c.Name == "UpdateTeamWbpSettingsAsync");
        Assert.Equal(0, hub.TeamUpdates);
    }

    [Fact]
    public void An_unknown_tab_parameter_opens_the_general_tab()
    {
        var hub = new Hub();
        // A plain int 1 is passed instead of a SettingsHubTab value, and the hub falls back to
        // index 0 with the general "Settings" title.
        hub.ViewModel.OnNavigatedTo(new NavigationContext(null, new Uri("SettingsHubView", UriKind.Relative), new NavigationParameters { { "Tab", 1 } }));

        Assert.Equal(0, hub.ViewModel.SelectedTabIndex);
        Assert.Equal("Settings", hub.ViewModel.Title);
    }

    [Fact]
    public void Team_links_show_live_links_and_reload_on_a_pushed_change_only_while_open()
    {
        var hub = new Hub();
        // l2 is revoked, so only l1 is expected after the first load.
        var links = new List<TeamLink> { Link("l1", revoked: false), Link("l2", revoked: true) };
        hub.Links.On("GetLinks", _ => Task.FromResult<List<TeamLink>?>(links));
        hub.Open(SettingsHubTab.TeamLinks);

        Assert.Equal(new[] { "l1" }, hub.ViewModel.TeamLinksTab.Links.Select(l => l.Id));

        // Opening subscribes to TeamLinkChangedEvent. The change's type and id are not matched
        // against the list, and any change reloads from GetLinks, which now includes l3.
        hub.ViewModel.Opening();
        links.Add(Link("l3", revoked: false));
        hub.Events.GetEvent<TeamLinkChangedEvent>().Publish(new TeamLinkChange(TeamLinkChangeType.Removed, "l9", null));
        Assert.Equal(new[] { "l1", "l3" }, hub.ViewModel.TeamLinksTab.Links.Select(l => l.Id));

        // After Closed the event no longer reloads, so l4, added to the backing list, never
        // appears and the count stays at two.
        hub.ViewModel.Closed();
        links.Add(Link("l4", revoked: false));
        hub.Events.GetEvent<TeamLinkChangedEvent>().Publish(new TeamLinkChange(TeamLinkChangeType.Removed, "l9", null));
        Assert.Equal(2, hub.ViewModel.TeamLinksTab.Links.Count);
    }

    [Fact]
    public async Task Accepting_an_invite_on_the_team_links_tab_links_the_teams_at_the_hub()
    {
        await using var server = await Server.StandIn.StartAsync();
        var (_, datasetA) = await server.SessionAsync("team-a", "session-a");
        var (_, datasetB) = await server.SessionAsync("team-b", "session-b");
        var teamA = new TeamLinkService(await server.HubAsync(datasetA.Id, "session-a"));
        var teamB = new TeamLinkService(await server.HubAsync(datasetB.Id, "session-b"));
        // Team A sends an invite using the code team B generated, which creates the pending invite
        // that team B's tab lists after LoadAsync.
        Assert.True((await teamA.SendInvite(new TeamLinkSendInviteRequest((await teamB.GetLinkCode()).Code))).Success);
        var tab = new TeamLinksViewModel(teamB, new EventAggregator(), new RecordingMessageDialog(), new UpdatesPanelTests.Logger());
        await tab.LoadAsync();
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
        // CollectionChanged handler. The task completes when the first link arrives, or the wait
        // fails after 15 seconds.
        var linked = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        tab.Links.CollectionChanged += (_, _) => { if (tab.Links.Count > 0) linked.TrySetResult(); };

        tab.AcceptInviteCommand.Execute(Assert.Single(tab.Invites));
        await linked.Task.WaitAsync(TimeSpan.FromSeconds(15));

        Assert.Equal("team-a", Assert.Single(tab.Links).TargetTeamId);
        Assert.Empty(tab.Invites);
        Assert.Equal("team-b", Assert.Single(await teamA.GetLinks()).TargetTeamId);
    }

    private static TeamLink Link(string id, bool revoked) =>
        new(id, "team-1", "company-1", "team-2", "company-2", "Shop", "Linked Glass", DateTime.UtcNow, "me") { Revoked = revoked };
}
