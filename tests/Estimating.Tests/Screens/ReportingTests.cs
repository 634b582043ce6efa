/*
 * Builds the report options view model over a faked report service and a faked region manager,
 * then navigates to it with a report id as the ReportId parameter. It checks how each supported
 * option gets its value: a persisted custom parameter wins, and otherwise the parameter's default
 * expression is parsed. The landscape flag is placed first. It then edits one option, saves, and
 * inspects the ReportOptions handed to SaveReportPersistedOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.UI.Reporting;
using FendeVio.UI.Main.Reports;
using Prism.Regions;
using Telerik.Reporting;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The report options pane: each option a report supports, shown with its stored value or else its
/// default, and saved back under the report.
/// </summary>
public class ReportingTests
{
    /// <summary>
    /// Returns a region manager whose Regions indexer hands back, for any name, a region with a
    /// faked views collection. That is enough for the view model to look up its region without a
    /// running shell.
    /// </summary>
    private static IRegionManager OptionsRegion()
    {
        var region = Fake.Of<IRegion>(out var regionFake);
        regionFake.On("get_Views", _ => Fake.Of<IViewsCollection>());
        var regions = Fake.Of<IRegionCollection>(out var regionsFake);
        regionsFake.On("get_Item", _ => region);
        var manager = Fake.Of<IRegionManager>(out var managerFake);
        managerFake.On("get_Regions", _ => regions);
        return manager;
    }

    [Fact]
    public void Report_options_show_stored_values_else_defaults_and_save_back_under_the_report()
    {
        int reportId = (int)CalvobexReport.FinalParts;
        var stored = new ReportOptions();
        stored.CustomParameters.Add("_landscape", true);
        // Copies is stored as a long, yet it is shown and saved as the int 3. A boxed long would
        // not equal a boxed int, so the integer option converts the stored number.
        stored.CustomParameters.Add("Copies", 3L);
        stored.CustomParameters.Add("Title", "Lobby parts");
        var reports = Fake.Of<IReportService>(out var reportsFake);
        // Default expressions appear both with and without a space after the equals sign ("= True"
        // and "=False"). Copies has no default, so its value can only come from the stored
        // options.
        reportsFake
            .On(nameof(IReportService.GetReportDefinition), _ => new ReportDefinition(CalvobexReport.FinalParts, "Final Parts", false, true, true, "FinalParts.trdp", "FinalPartsLandscape.trdp"))
            .On(nameof(IReportService.GetReportPersistedOptionsOrEmpty), _ => Task.FromResult(stored))
            .On(nameof(IReportService.GetSupportedReportOptions), _ => new List<SupportedReportOption>
            {
                new(new ReportParameter("ShowPrices", ReportParameterType.Boolean, "= True")),
                new(new ReportParameter("HideZeroRows", ReportParameterType.Boolean, "=False")),
                new(new ReportParameter("Copies", ReportParameterType.Integer, null)),
                new(new ReportParameter("Title", ReportParameterType.String, "Parts")),
                new(new ReportParameter("Notes", ReportParameterType.String, "See drawings")),
            });
        var logger = new UpdatesPanelTests.Logger();
        var vm = new ReportOptionsViewModel(reports, null, logger) { RegionManager = OptionsRegion() };

        vm.OnNavigatedTo(new NavigationContext(null, new Uri("ReportOptionsView", UriKind.Relative),
            new NavigationParameters { { "ReportId", reportId } }));

        Assert.Empty(logger.Caught);
        Assert.Equal("Final Parts", vm.ReportName);
        var values = vm.Options.ToDictionary(o => o.Name, o => o.Value);
        // The orientation comes first when the report has both layouts.
        Assert.Equal("_landscape", vm.Options[0].Name);
        Assert.Equal(true, values["_landscape"]);
        Assert.Equal(true, values["ShowPrices"]);
        Assert.Equal(false, values["HideZeroRows"]);
        Assert.Equal(3, values["Copies"]);
        Assert.Equal("Lobby parts", values["Title"]);
        Assert.Equal("See drawings", values["Notes"]);

        vm.Options.Single(o => o.Name == "ShowPrices").Value = false;
        vm.SaveOptionsCommand.Execute();

        var (_, args) = Assert.Single(reportsFake.Calls, c => c.Name == nameof(IReportService.SaveReportPersistedOptions));
        Assert.Equal(reportId, args![0]);
        var saved = ((ReportOptions)args[1]!).CustomParameters;
        // Six entries means the five supported options plus the landscape flag, saved back even
        // when unchanged.
        Assert.Equal(6, saved.Count);
        Assert.Equal(false, saved["ShowPrices"]!.Value);
        Assert.Equal(3, saved["Copies"]!.Value);
    }
}
