/*
 * Tests the proposal page view-model: loading and saving the report options, holding the print
 * while proposal images are regenerated or the job has errors, and the image mode choice kept in
 * roaming settings. The first test runs the program's ReportService over a settings service that
 * always returns the same roaming settings object, so options saved by one page are read by the
 * next. The other tests drive the page over recording report and settings services, and over the
 * proposal image status event published on a shared event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.UI.Proposal;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The proposal page: the proposal report's options, kept in the user's roaming report profile
/// (report 21) through the program's ReportService, and the print that is held back while the
/// proposal's elevation images are being made or the job has errors.
/// </summary>
public class ProposalTests
{
    /// <summary>
    /// A navigation context for the proposal view, with no region and no parameters.
    /// </summary>
    private static NavigationContext Nav() => new(null, new Uri("ProposalView", UriKind.Relative));

    [Fact]
    public void Proposal_options_saved_on_the_page_come_back_on_the_next_visit()
    {
        var roaming = new RoamingUserSettings("u1");
        var settings = Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On(nameof(IUserSettingsService.GetRoamingUserSettings), _ => Task.FromResult(roaming));
        var events = new EventAggregator();
        // ReportService receives only the settings service and the event aggregator; its other
        // constructor arguments are null.
        var reports = new ReportService(null, settings, null, null, null, null, events, null);
        var logger = new UpdatesPanelTests.Logger();
        // Each call builds a new page over the same report service, settings and logger, so the
        // second visit can only see options that were saved.
        ProposalViewModel Page() => new(null, reports, Fake.Of<IReportReadinessService>(), logger, settings, events)
        {
            QuickToaster = new Notifier(_ => { }),
        };

        // A proposal never saved shows every section, in fractional units.
        var first = Page();
        first.OnNavigatedTo(Nav());
        Assert.Empty(logger.Caught);
        Assert.True(first.ShowGlass && first.ShowEntrances && first.ShowPartsPerElevation && first.ShowPartsPrice && first.IncludeElevationDrawings);
        Assert.Equal("Fractional", first.UnitFormat);

        // Three sections and the unit format change while ShowEntrances and ShowPartsPerElevation
        // stay on, so the second visit checks both changed and unchanged values.
        first.ShowGlass = false;
        first.ShowPartsPrice = false;
        first.IncludeElevationDrawings = false;
        first.UnitFormat = "Decimal";
        // Save writes the roaming settings exactly once.
        first.SaveCommand.Execute();
        Assert.Empty(logger.Caught);
        Assert.Single(settingsFake.Calls, c => c.Name == nameof(IUserSettingsService.SaveRoamingUserSettings));

        var second = Page();
        second.OnNavigatedTo(Nav());
        Assert.Empty(logger.Caught);
        Assert.False(second.ShowGlass);
        Assert.False(second.ShowPartsPrice);
        Assert.False(second.IncludeElevationDrawings);
        Assert.True(second.ShowEntrances);
        Assert.True(second.ShowPartsPerElevation);
        Assert.Equal("Decimal", second.UnitFormat);
    }

    [Fact]
    public void Printing_waits_for_the_proposal_images_and_stops_on_job_errors()
    {
        // The readiness prompt reads this flag on every call, so the test can flip it between
        // prints.
        var jobHasErrors = true;
        var reports = Fake.Of<IReportService>(out var reportsFake);
        // The report service says a regeneration is already running and gives its message.
        reportsFake
            .On(nameof(IReportService.GetReportPersistedOptionsOrEmpty), _ => Task.FromResult(new ReportOptions()))
            .On(nameof(IReportService.GetSupportedReportOptions), _ => new List<SupportedReportOption>())
            .On("get_IsRegeneratingProposalImages", _ => true)
            .On("get_ProposalImageStatusMessage", _ => "Regenerating proposal elevation images..");
        var readiness = Fake.Of<IReportReadinessService>(out var readinessFake);
        readinessFake.On(nameof(IReportReadinessService.JobHasErrorsPrompt), _ => jobHasErrors);
        var events = new EventAggregator();
        var vm = new ProposalViewModel(null, reports, readiness, new UpdatesPanelTests.Logger(), Fake.Of<IUserSettingsService>(), events);

        // A regeneration already running when the page opens holds the print.
        vm.OnNavigatedTo(Nav());
        Assert.True(vm.IsBusy);
        Assert.Equal("Regenerating proposal elevation images..", vm.BusyMessage);
        Assert.False(vm.PrintCommand.CanExecute());

        // A blank status ends it, keeping the last message.
        var status = events.GetEvent<JobFramingSystemsChangedEventArgs.ProposalImageStatusEvent>();
        status.Publish("");
        Assert.False(vm.IsBusy);
        Assert.Equal("Regenerating proposal elevation images..", vm.BusyMessage);
        Assert.True(vm.PrintCommand.CanExecute());

        // The user is told of the job's errors, and nothing prints.
        vm.PrintCommand.Execute();
        // JobHasErrorsPrompt returned true, so ShowReport was never called.
        Assert.DoesNotContain(reportsFake.Calls, c => c.Name == nameof(IReportService.ShowReport));

        jobHasErrors = false;
        // With the errors cleared and entrances hidden, the print goes through once, and its
        // custom parameters carry the page's switches: ShowEntrances false and ShowGlass still
        // true.
        vm.ShowEntrances = false;
        vm.PrintCommand.Execute();
        var (_, args) = Assert.Single(reportsFake.Calls, c => c.Name == nameof(IReportService.ShowReport));
        Assert.Equal(CalvobexReport.ProposalReport, args![0]);
        var options = ((ReportOptions)args[1]!).CustomParameters;
        Assert.Equal(false, options["ShowEntrances"]!.Value);
        Assert.Equal(true, options["ShowGlass"]!.Value);

        // A page the user left no longer follows the image status.
        vm.OnNavigatedFrom(Nav());
        status.Publish("Regenerating proposal elevation images..");
        // A new non-empty status after OnNavigatedFrom leaves IsBusy false, so the page has
        // stopped handling the event.
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public void Choosing_proposal_images_turns_on_custom_layers_with_the_personal_proposal_set_saving_only_a_change()
    {
        // The user starts with a team drawing set named Office.
        var roaming = new RoamingUserSettings("u1")
        {
            ProposalDrawingSettingsName = "Office",
            ProposalDrawingSettingsSourceKind = DrawingSettingsSourceKind.Team,
        };
        // get_RoamingUserSettings reads current on every call, so setting it to null later makes
        // the settings look as if they had not loaded.
        RoamingUserSettings? current = roaming;
        var writes = 0;
        var settings = Fake.Of<IUserSettingsService>(out var settingsFake);
        // writes counts every UpdateRoamingUserSettings call.
        settingsFake.On("get_RoamingUserSettings", _ => current)
            .On(nameof(IUserSettingsService.UpdateRoamingUserSettings), _ => writes++);
        var vm = new ProposalViewModel(null, Fake.Of<IReportService>(), Fake.Of<IReportReadinessService>(), new UpdatesPanelTests.Logger(), settings, new EventAggregator());
        var bare = vm.ProposalImageModeOptions.Single(o => !o.UseCustomLayerSettings);
        var proposal = vm.ProposalImageModeOptions.Single(o => o.UseCustomLayerSettings);
        // The page starts on the bare mode, which does not use custom layer settings.
        Assert.Same(bare, vm.SelectedProposalImageMode);

        vm.SelectedProposalImageMode = proposal;
        Assert.Same(proposal, vm.SelectedProposalImageMode);
        Assert.True(roaming.UseCustomProposalLayerSettings);
        Assert.Equal(("Proposal", DrawingSettingsSourceKind.Personal), (roaming.ProposalDrawingSettingsName, roaming.ProposalDrawingSettingsSourceKind));
        // Choosing proposal images turns custom layers on and switches to the personal set named
        // Proposal, with two writes.
        Assert.Equal(2, writes);

        // Choosing it again, or a null from the combo box rebinding, writes nothing.
        vm.SelectedProposalImageMode = proposal;
        vm.SelectedProposalImageMode = null!;
        Assert.Equal(2, writes);
        Assert.Same(proposal, vm.SelectedProposalImageMode);

        // Going back to bare turns custom layers off but keeps the Proposal set name, which brings
        // the writes to 3.
        vm.SelectedProposalImageMode = bare;
        Assert.False(roaming.UseCustomProposalLayerSettings);
        Assert.Equal("Proposal", roaming.ProposalDrawingSettingsName);
        Assert.Equal(3, writes);

        // Before the roaming settings load, the page shows bare images and changes nothing.
        current = null;
        vm.SelectedProposalImageMode = proposal;
        // With no roaming settings loaded, the choice is refused: the selection stays bare and
        // nothing is written.
        Assert.Same(bare, vm.SelectedProposalImageMode);
        Assert.Equal(3, writes);
    }
}
