/*
 * Opens the label menu view model through navigation with a filter override, picks a large layout
 * with miter angles in field 8 and markers off, then generates labels. It checks that these
 * choices land in the roaming user settings passed to SaveRoamingUserSettings. It checks that the
 * large label report is shown with the same filter delegate and a DisplayMarker parameter, and
 * that cancelling goes back through the window manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.Reports;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The label menu as the cut list opens it (WindowManager.ShowDialog("LabelMenu") with the grid's
/// filter): the view model the navigation wires from the container, its choices saved and the label
/// report opened with them.
/// </summary>
public class LabelMenuTests
{
    [Fact]
    public void Generating_labels_saves_the_chosen_layout_and_opens_the_large_report_with_the_cut_list_filter()
    {
        var userSettings = Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On("get_RoamingUserSettings", _ => new RoamingUserSettings("u1"));
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => new Job { Name = "Lobby", Vendor = new Vendor("v1", "Acme Glass") });
        var reports = Fake.Of<IReportService>(out var reportsFake);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new LabelMenuViewModel(app, Fake.Of<IApiClient>(), new EventAggregator(), logger, userSettings,
            new MemoryLocalSettings(), reports) { WindowManager = Fake.Of<IWindowManager>(out var window) };
        // The filter keeps only the first item; a later assertion checks that this same delegate
        // instance reaches the report options, not a wrapper around it.
        Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>> filter = items => items.Take(1);
        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("LabelMenu", UriKind.Relative),
            new NavigationParameters { { LabelMenuViewModel.LabelFilterOverrideKey, filter } }));

        vm.IsLargeSize = true;
        vm.LargeField8Selection = vm.LabelFieldOptions.Single(o => o.Field == LabelField.MiterAngles);
        vm.ShowDisplayMarkers = false;
        vm.GenerateLabelsCommand.Execute();

        // An empty Caught list shows that no exception was logged while the labels were generated.
        Assert.Empty(logger.Caught);
        var saved = (RoamingUserSettings)settingsFake.Calls.Single(c => c.Name == "SaveRoamingUserSettings").Args![0]!;
        var labels = saved.ReportSettings.LabelReportSettings;
        Assert.Equal((LabelSize.Large, LabelField.MiterAngles, false), (labels.SelectedSize, labels.LargeField8, labels.DisplayMarkers));
        var (_, args) = reportsFake.Calls.Single(c => c.Name == "ShowReport");
        // The large report follows from IsLargeSize being set true above.
        Assert.Equal(CalvobexReport.LabelReportLarge, args![0]);
        var options = (FendeVio.UI.Main.Reports.ReportOptions)args[1]!;
        Assert.Same(filter, options.LabelSortAndFilterOverride);
        // The false set on ShowDisplayMarkers reaches the report as its DisplayMarker custom
        // parameter.
        Assert.Equal(false, options.CustomParameters["DisplayMarker"]!.Value);

        vm.CancelCommand.Execute();
        Assert.Contains(window.Calls, c => c.Name == "GoBack");
    }
}
