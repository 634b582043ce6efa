/*
 * Builds jobs holding labor rulesets with the Ruleset helper and answers service calls through
 * DispatchProxy handlers. The local Fake and Proxy pair gives strict handlers that throw on any
 * member they do not name, while Screens.Fake.Of gives replies member by member. Screen tests
 * follow the view models' order of construct, navigate or OpenConfig, edit and then execute a
 * command, and then check the job, the recorded patch calls and the logger's Caught list.
 * Validation, line item state and the ruleset merge are checked directly on their types. The last
 * test runs two labor tabs against a StandIn server session and flushes the JobUpdateDispatcher
 * before reading the saved job back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Estimating.Tests.Server;
using FendeVio.Core.Processing;
using FluentValidation;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.UI.Main.UI.Labor;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using Xunit;

namespace Estimating.Tests.Screens;

public class LaborTests
{
    /// <summary>Answers interface calls through a handler; anything it does not know fails.</summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// The default handler throws NotSupportedException naming the member, so a proxy left
        /// without a handler fails on its first call.
        /// </summary>
        public Func<MethodInfo, object?[]?, object?> Handler = (m, _) => throw new NotSupportedException(m.Name);
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => Handler(targetMethod!, args);
    }

    /// <summary>
    /// Creates a T proxy with this class's Fake as base and installs the handler; the cast goes
    /// through object because T and Fake are unrelated to the compiler.
    /// </summary>
    private static T Proxy<T>(Func<MethodInfo, object?[]?, object?> handler) where T : class
    {
        var proxy = DispatchProxy.Create<T, Fake>();
        ((Fake)(object)proxy).Handler = handler;
        return proxy;
    }

    /// <summary>
    /// The dataset id is fixed at "ds", and the rules become the line items in the order given.
    /// </summary>
    private static LaborRuleset Ruleset(string id, string name, params LaborRule[] rules) =>
        new(id, "ds", name) { LineItems = rules.ToList() };

    [Fact]
    public async Task Editing_a_job_ruleset_saves_it_to_the_job_and_marks_its_elevations_dirty()
    {
        var rulesetId = "64b000000000000000000001";
        var job = new Job
        {
            Name = "Lobby",
            Vendor = new Vendor("v1", "Vendor"),
            LaborRulesets = new List<LaborRuleset> { Ruleset(rulesetId, "Crew A", new LaborRule("Set frame", LaborCategory.Installation, LaborApplication.PerPanel, 10)) },
            Elevations = new List<Elevation>
            {
                new() { Id = "e1", Labor = new ElevationLaborRules { RulesetId = rulesetId } },
                new() { Id = "e2" },
            },
        };
        // Counts ProcessElevations calls; the postfix increment hands back the count from before
        // the call.
        var processed = 0;
        var updatedJobs = new List<Job>();
        // Strict handler: any member other than these three throws NotSupportedException.
        var app = Proxy<IAppService>((m, a) => m.Name switch
        {
            "get_Job" => job,
            "get_DatasetId" => "ds",
            "ProcessElevations" => Task.FromResult(processed++),
            _ => throw new NotSupportedException(m.Name),
        });
        // Only UpdateJob is allowed, and each call records the job it was given.
        var patch = Proxy<IJobPatchClient>((m, a) =>
        {
            if (m.Name != "UpdateJob") throw new NotSupportedException(m.Name);
            updatedJobs.Add((Job)a![0]!);
            return Task.CompletedTask;
        });
        var api = Proxy<IApiClient>((m, _) => m.Name == "get_JobPatchClient" ? patch : throw new NotSupportedException(m.Name));
        var logger = new UpdatesPanelTests.Logger();
        var vm = new JobLaborRulesetEditViewModel(app, new EventAggregator(), api, logger) { Toaster = new Notifier(_ => { }) };

        // configId names the job ruleset to open.
        vm.OnNavigatedTo(new NavigationContext(null, new Uri("JobLaborRulesetEditView", UriKind.Relative),
            new NavigationParameters { { "configId", rulesetId } }));
        Assert.Equal("Crew A", vm.CurrentConfiguration.Name);
        // Nothing is unsaved right after opening.
        Assert.False(vm.HasUnsavedChanges());

        // The edits change 10 minutes to 12 and add a Glaze rule, followed by a rule with a blank
        // label and no minutes.
        vm.CurrentConfiguration.LineItems[0].Minutes = 12;
        vm.CurrentConfiguration.LineItems.Add(new LaborRule("Glaze", LaborCategory.Glazing, LaborApplication.PerLite, 5));
        vm.CurrentConfiguration.LineItems.Add(new LaborRule(" ", default, default, null));
        Assert.True(vm.HasUnsavedChanges());

        vm.SaveCommand.Execute();
        // Task.Yield gives the save's remaining work a turn before the assertions run.
        await Task.Yield();

        Assert.Empty(logger.Caught);
        Assert.Equal("Saved", vm.SavedMessage);
        var saved = Assert.Single(job.LaborRulesets);
        Assert.Equal(rulesetId, saved.Id);
        // Only 12 and 5 are saved; the blank-labeled line is dropped.
        Assert.Equal(new double?[] { 12, 5 }, saved.LineItems.Select(r => r.Minutes));
        // Only e1, which references the ruleset, is marked dirty, and the elevations are processed
        // once.
        Assert.True(job.Elevations[0].IsDirty);
        Assert.False(job.Elevations[1].IsDirty);
        Assert.Equal(1, processed);
        // UpdateJob is called once, with the job itself.
        Assert.Same(job, Assert.Single(updatedJobs));
        Assert.False(vm.HasUnsavedChanges());
    }

    [Fact]
    public void Reopening_the_ruleset_being_edited_keeps_its_unsaved_edits()
    {
        var job = new Job { Name = "Lobby", Vendor = new Vendor("v1", "Vendor"), LaborRulesets = new List<LaborRuleset> { Ruleset("r1", "Crew A", new LaborRule("Set frame", LaborCategory.Installation, LaborApplication.PerPanel, 10)) } };
        var app = Screens.Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var vm = new JobLaborRulesetEditViewModel(app, new EventAggregator(), Screens.Fake.Of<IApiClient>(), new UpdatesPanelTests.Logger());

        // Opens the job ruleset by id without navigation.
        vm.OpenConfig("r1");
        vm.CurrentConfiguration.LineItems[0].Minutes = 12;
        // Opening the same id again keeps the working copy with 12 minutes.
        vm.OpenConfig("r1");

        Assert.Equal(12, vm.CurrentConfiguration.LineItems[0].Minutes);
        Assert.True(vm.HasUnsavedChanges());
    }

    [Fact]
    public void Syncing_the_open_job_to_the_defaults_shows_the_defaults_as_the_server_stored_them()
    {
        var job = new Job { Name = "Lobby", Elevations = new List<Elevation>() };
        var app = Screens.Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_DatasetId", _ => "ds");
        // While stored is null, GetByLocaleAsync returns null; the test sets it once the create
        // has been requested.
        LaborSettings? stored = null;
        // The create completes only when the test calls SetResult.
        var create = new TaskCompletionSource<LaborSettings>();
        var defaults = Screens.Fake.Of<FendeVio.Data.Contracts.IDefaultLaborSettingsService>(out var defaultsFake);
        defaultsFake.On("CreateAsync", _ => create.Task).On("GetByLocaleAsync", _ => Task.FromResult(stored));
        var api = Screens.Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_DefaultJobLaborConfigurations", _ => defaults).On("get_JobPatchClient", _ => Screens.Fake.Of<IJobPatchClient>())
            .On("get_LaborConfigurations", _ => Screens.Fake.Of<FendeVio.Data.Contracts.ILaborRulesetsService>());
        var settings = Screens.Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On("GetRoamingUserSettings", _ => Task.FromResult(new RoamingUserSettings("u1")));
        var dialog = Screens.Fake.Of<IMessageDialog>(out var dialogFake);
        dialogFake.On("Prompt", _ => true);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new LaborConfigurationsViewModel(logger, app, api, new EventAggregator(), settings, dialog) { Toaster = new Notifier(_ => { }) };
        // The defaults on show start with a weight limit of 75.
        vm.JobLaborDefaults = new JobLaborConfigurationViewModel(new LaborSettings { WeightLimitPerLaborer = 75 });

        // The server answers the create only later; awaits resume on this thread when it does.
        var context = System.Threading.SynchronizationContext.Current;
        // SetResult then runs the awaiting code synchronously, because this TaskCompletionSource
        // was made without RunContinuationsAsynchronously.
        System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        try
        {
            vm.SyncJobLaborSettingsCommand.Execute(true);
            // The settings sent to CreateAsync are captured, given Id d1 and returned as the
            // server's answer; GetByLocaleAsync returns that same object from then on.
            stored = (LaborSettings)Assert.Single(defaultsFake.Calls, c => c.Name == "CreateAsync").Args![0]!;
            stored.Id = "d1";
            create.SetResult(stored);
        }
        finally
        {
            // The previous context comes back even if an assertion fails.
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }

        Assert.Empty(logger.Caught);
        // The defaults on show take the stored Id d1 and keep the weight limit of 75.
        Assert.Equal(("d1", 75d), (vm.JobLaborDefaults.Id, vm.JobLaborDefaults.WeightLimitPerLaborer));
    }

    [Fact]
    public void The_labor_hub_opens_on_the_tab_it_was_asked_for()
    {
        // job is a captured local, so setting it to null later changes what get_Job returns.
        Job? job = new Job { Name = "Lobby", Vendor = new Vendor("v1", "Vendor"), LaborRulesets = new List<LaborRuleset> { Ruleset("r1", "Crew A"), Ruleset("r2", "Crew B") } };
        var app = Screens.Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var api = Screens.Fake.Of<IApiClient>();
        var settings = Screens.Fake.Of<IUserSettingsService>();
        var dialog = Screens.Fake.Of<IMessageDialog>();
        var events = new EventAggregator();
        var logger = new UpdatesPanelTests.Logger();
        var labor = Screens.Fake.Of<FendeVio.Reports.Data.IFendeVioReportDataSource>(out var source);
        source.On("GetLabor", _ => new List<FendeVio.Reports.Data.LaborReportDataItem>());
        // The hub is built from five tab view models that share the app, API, events and logger.
        var hub = new LaborHubViewModel(app, logger,
            new LaborSettingsViewModel(logger, app, api, events, settings, dialog),
            new JobLaborOverviewViewModel(app, events, api, logger, Screens.Fake.Of<ILaborRulesetOptionService>(), settings),
            new JobLaborCurrentSettingsViewModel(logger, app, api, events, dialog),
            new JobLaborRulesetEditViewModel(app, events, api, logger),
            new ElevationLaborReportViewModel(app, labor, events, logger));
        // Prism calls a navigated view's view model through INavigationAware (the region itself needs WPF).
        var navigated = Assert.IsAssignableFrom<INavigationAware>(hub);
        // Navigates the hub to LaborHubView with the given parameters.
        void Open(NavigationParameters parameters) =>
            navigated.OnNavigatedTo(new NavigationContext(null, new Uri("LaborHubView", UriKind.Relative), parameters));

        // (Each tab change queues a WPF dispatcher resync, which this test run cannot load: the hub
        // logs that after the tab is set.)
        Open(LaborHubNavigation.Create(LaborHubTab.JobRulesets, "r1"));
        // SelectedTabIndex holds the tab enum's integer value.
        Assert.Equal((int)LaborHubTab.JobRulesets, hub.SelectedTabIndex);
        // Asked again for the open tab, the hub opens the ruleset named.
        Open(LaborHubNavigation.Create(LaborHubTab.JobRulesets, "r2"));
        // A second request for the open tab opens r2 in the job rulesets editor.
        Assert.Equal("Crew B", hub.JobRulesets.CurrentConfiguration.Name);

        Open(LaborHubNavigation.Create(LaborHubTab.LaborBreakdown));
        Assert.Equal((int)LaborHubTab.LaborBreakdown, hub.SelectedTabIndex);

        // Without an open job, a job's tab gives way to the rulesets.
        job = null;
        Open(LaborHubNavigation.Create(LaborHubTab.JobSettings));
        // JobSettings falls back to the LaborRulesets tab.
        Assert.Equal((int)LaborHubTab.LaborRulesets, hub.SelectedTabIndex);
    }

    [Fact]
    public void A_ruleset_needs_a_name_unique_line_labels_and_an_id_to_update()
    {
        var validator = new LaborRulesetValidator();
        // A null id passes the default rules.
        var good = Ruleset(null, "Crew", new LaborRule("A", LaborCategory.Fabrication, LaborApplication.PerCut, 1));
        Assert.True(validator.Validate(good).IsValid);

        var unnamed = Ruleset(null, "", new LaborRule("A", LaborCategory.Fabrication, LaborApplication.PerCut, 1));
        // An empty name gives exactly one error, the name message.
        Assert.Equal("Please give your \"Selected Labor Config\" a name", validator.Validate(unnamed).Errors.Single().ErrorMessage);

        // Labels A, B, A give one error naming the duplicate A once.
        var twice = Ruleset(null, "Crew", new LaborRule("A", LaborCategory.Fabrication, LaborApplication.PerCut, 1),
            new LaborRule("B", LaborCategory.Glazing, LaborApplication.PerLite, 1), new LaborRule("A", LaborCategory.Misc, LaborApplication.PerHead, 2));
        Assert.Equal("Labor line items must have unique names. Duplicate name(s): 'A'", validator.Validate(twice).Errors.Single().ErrorMessage);

        var blankLabel = Ruleset(null, "Crew", new LaborRule("", LaborCategory.Fabrication, LaborApplication.PerCut, 1));
        Assert.False(validator.Validate(blankLabel).IsValid);

        // The Update rule set also requires an Id, so the null-id ruleset that passed above fails
        // there.
        Assert.Contains(validator.Validate(good, o => o.IncludeRuleSets("Update", "default")).Errors, e => e.PropertyName == "Id");
    }

    [Fact]
    public void An_elevation_line_item_is_modified_by_new_minutes_excluded_by_delete_and_restored()
    {
        var deleted = new List<ElevationLaborLineItemViewModel>();
        // The item starts Unmodified at its original 10 minutes, and OnDeleted receives the item
        // when it is deleted.
        var item = new ElevationLaborLineItemViewModel { OriginalMinutes = 10, Minutes = 10, LineItemState = LaborLineItemState.Unmodified, OnDeleted = deleted.Add };

        // Minutes that differ from the original make the item Modified and overridden.
        item.Minutes = 15;
        Assert.Equal(LaborLineItemState.Modified, item.LineItemState);
        Assert.True(item.IsOverridden);

        // Delete makes it Excluded, calls OnDeleted once and disables delete.
        item.DeleteCommand.Execute();
        Assert.Equal(LaborLineItemState.Excluded, item.LineItemState);
        Assert.True(item.IsDeleted);
        Assert.Single(deleted);
        Assert.False(item.DeleteCommand.CanExecute());

        // Restore returns it to Unmodified and puts back the original 10 minutes.
        item.RestoreCommand.Execute();
        Assert.Equal(LaborLineItemState.Unmodified, item.LineItemState);
        Assert.Equal(10, item.Minutes);

        // An item the elevation added is no template item: deleting it keeps it Added for the owner to drop.
        var added = new ElevationLaborLineItemViewModel { Minutes = 3, LineItemState = LaborLineItemState.Added, OnDeleted = deleted.Add };
        // A minute change on an Added item keeps it Added.
        added.Minutes = 4;
        Assert.Equal(LaborLineItemState.Added, added.LineItemState);
        added.DeleteCommand.Execute();
        Assert.Equal(LaborLineItemState.Added, added.LineItemState);
        // Restore stays disabled, since there is no template item to restore.
        Assert.False(added.RestoreCommand.CanExecute());
    }

    [Fact]
    public void An_elevation_line_items_restore_and_delete_buttons_are_told_when_its_state_changes()
    {
        var item = new ElevationLaborLineItemViewModel { OriginalMinutes = 10, Minutes = 10, LineItemState = LaborLineItemState.Unmodified };
        var restoreChanged = 0;
        var deleteChanged = 0;
        // Counts change notices for each command.
        item.RestoreCommand.CanExecuteChanged += (_, _) => restoreChanged++;
        item.DeleteCommand.CanExecuteChanged += (_, _) => deleteChanged++;

        item.Minutes = 15;
        // The change from Unmodified to Modified raises one notice on each command.
        Assert.Equal((1, 1), (restoreChanged, deleteChanged));

        item.DeleteCommand.Execute();
        // Delete moves the item to Excluded, raising one more notice on each.
        Assert.Equal((2, 2), (restoreChanged, deleteChanged));
    }

    [Fact]
    public void An_elevations_labor_is_its_ruleset_overlaid_with_its_own_changes()
    {
        // The ruleset order is Cut, Set, Glaze, and Set has no minutes.
        var rulesets = new List<LaborRuleset>
        {
            Ruleset("r1", "Crew", new LaborRule("Cut", LaborCategory.Fabrication, LaborApplication.PerCut, 2),
                new LaborRule("Set", LaborCategory.Installation, LaborApplication.PerPanel, null),
                new LaborRule("Glaze", LaborCategory.Glazing, LaborApplication.PerLite, 4)),
        };
        // The modifications come in a different order, Glaze, Cut, Caulk, with Caulk new to the
        // elevation.
        var labor = new ElevationLaborRules
        {
            RulesetId = "r1",
            LineItems =
            {
                new LaborRuleModification("Glaze", LaborCategory.Glazing, LaborApplication.PerLite, 4, LaborLineItemState.Excluded),
                new LaborRuleModification("Cut", LaborCategory.Fabrication, LaborApplication.PerCut, 3, LaborLineItemState.Modified),
                new LaborRuleModification("Caulk", LaborCategory.Misc, LaborApplication.PerElevation, 30, LaborLineItemState.Added),
            },
        };

        var merged = JobProcessingEngine.MergeLaborConfigAndModifications(labor, rulesets);

        // The result follows ruleset order, with added items after it.
        Assert.Equal(new[] { "Cut", "Set", "Glaze", "Caulk" }, merged.Select(m => m.Label));
        Assert.Equal(new[] { LaborLineItemState.Modified, LaborLineItemState.Unmodified, LaborLineItemState.Excluded, LaborLineItemState.Added }, merged.Select(m => m.State));
        // Cut's modification replaces 2 with 3, Set's missing minutes come out as 0, Glaze is
        // Excluded but keeps 4, and Caulk is Added with 30.
        Assert.Equal(new double[] { 3, 0, 4, 30 }, merged.Select(m => m.Minutes));

        // With an unknown ruleset id, only the Added items remain.
        labor.RulesetId = "gone";
        Assert.Equal("Caulk", Assert.Single(JobProcessingEngine.MergeLaborConfigAndModifications(labor, rulesets)).Label);
    }

    [Fact]
    public async Task A_ruleset_opened_from_the_labor_rules_tab_and_edited_on_the_job_rulesets_tab_is_saved_to_the_server()
    {
        // Starts the StandIn server for this test; await using disposes it at the end.
        await using var server = await StandIn.StartAsync();
        // The session gives an API client and the dataset to use.
        var (api, dataset) = await server.SessionAsync("team-a", "session-1");
        var rulesetId = "64b000000000000000000001";
        var created = await api.Jobs.CreateAsync(new Job
        {
            Name = "Lobby",
            LaborRulesets = new List<LaborRuleset> { Ruleset(rulesetId, "Crew A", new LaborRule("Set frame", LaborCategory.Installation, LaborApplication.PerPanel, 10)) },
            Elevations = new List<Elevation> { new() { Id = "e1", Code = "A", Labor = new ElevationLaborRules { RulesetId = rulesetId } } },
        });
        // Reads the created job back before any edit.
        var opened = await api.Jobs.GetByJobIdAsync(created.Id);
        var dispatcher = (JobUpdateDispatcher)api.JobPatchClient;
        // The dispatcher is given the job as read back, before any edit.
        dispatcher.SetSavedJobState(opened);
        var app = Screens.Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => opened.Job).On("get_DatasetId", _ => dataset.Id);
        var events = new EventAggregator();
        var logger = new UpdatesPanelTests.Logger();
        var rules = new JobLaborOverviewViewModel(app, events, api, new UpdatesPanelTests.Logger(), Screens.Fake.Of<ILaborRulesetOptionService>(), Screens.Fake.Of<IUserSettingsService>());
        var rulesets = new JobLaborRulesetEditViewModel(app, events, api, logger) { Toaster = new Notifier(_ => { }) };
        // The hub hands the ruleset the labor rules tab names to its job rulesets tab
        // (LaborHubViewModel.OnNavigatedTo, whose tab switch needs WPF's dispatcher).
        rules.RegionManager = Screens.Fake.Of<IRegionManager>(out var regions);
        // RequestNavigate's arguments are read by position: index 1 is the target view and index 2
        // the parameters. The handler checks the tab and opens the named ruleset as the hub would.
        regions.On("RequestNavigate", a =>
        {
            var parameters = (NavigationParameters)a![2]!;
            Assert.Equal(("LaborHubView", LaborHubTab.JobRulesets), ((string)a[1]!, parameters[LaborHubNavigation.Tab]));
            rulesets.OpenConfig((string)parameters[LaborHubNavigation.ConfigId]);
            return null;
        });
        // The rules tab is opened on the LaborRules tab.
        rules.OnNavigatedTo(new NavigationContext(null, new Uri("LaborHubView", UriKind.Relative), LaborHubNavigation.Create(LaborHubTab.LaborRules)));

        // Editing the selected config navigates, so the rulesets tab opens it, and the job has
        // just this one ruleset.
        rules.EditSelectedConfigCommand.Execute();
        Assert.Same(rulesets.SelectedJobConfig, Assert.Single(rulesets.JobLaborConfigurations));
        rulesets.CurrentConfiguration.LineItems[0].Minutes = 12;
        rulesets.SaveCommand.Execute();
        await Task.Yield();
        // FlushAsync is awaited before the read-back and must return true.
        Assert.True(await dispatcher.FlushAsync());

        Assert.Empty(logger.Caught);
        // The job is read from the server, not from the local copy.
        var saved = (await api.Jobs.GetByJobIdAsync(created.Id)).Job;
        Assert.Equal(12, Assert.Single(Assert.Single(saved.LaborRulesets).LineItems).Minutes);
    }
}
