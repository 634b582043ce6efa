/*
 * Tests how the two feedback forms handle input: the bug report's field validation, and how the
 * configuration issue report fills itself from a navigation request.
 */
using System;
using System.Linq;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Feedback;
using FendeVio.UI.Main.UI.Feedback;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The bug report and the system configuration issue report: collecting the form. Sending it runs in
/// the same method as the WPF MessageBox that confirms it, so that method cannot run without WPF.
/// </summary>
public class FeedbackTests
{
    [Fact]
    public void Bug_report_checks_subject_and_message_as_they_are_typed()
    {
        var vm = new BugReportViewModel(new UpdatesPanelTests.Logger(), Fake.Of<IApiClient>(), Fake.Of<IAppService>());

        // Each property set validates that field. Ninety-one characters is over the subject limit,
        // and clearing the message leaves it empty.
        vm.Subject = new string('x', 91);
        vm.Message = "The cut list is empty";
        vm.Message = "";

        Assert.NotEmpty(vm.GetErrors(nameof(BugReportViewModel.Subject)).Cast<string>());
        Assert.NotEmpty(vm.GetErrors(nameof(BugReportViewModel.Message)).Cast<string>());

        // Ninety characters is accepted, so the subject limit is 90.
        vm.Subject = new string('x', 90);
        vm.Message = "The cut list is empty";

        Assert.False(vm.HasErrors);
        Assert.True(vm.Validate());
    }

    [Fact]
    public void Configuration_issue_report_takes_vendor_and_subject_from_the_request_and_keeps_what_was_typed_for_a_missing_one()
    {
        var vm = new SystemConfigurationIssueReportViewModel(new UpdatesPanelTests.Logger(), Fake.Of<IApiClient>(), Fake.Of<IAppService>());
        vm.Subject = "typed subject";

        // A null field in the request keeps what the form already holds, so the typed subject
        // survives. The nullable predefined flag, however, is copied even when it is null.
        vm.OnNavigatedTo(Navigation(new SystemConfigurationIssueReportNavigationRequest("Acme Glass", null, false)));

        Assert.Equal(("Acme Glass", "typed subject", false), (vm.VendorName, vm.Subject, vm.IsPredefinedSystem));

        vm.OnNavigatedTo(Navigation(new SystemConfigurationIssueReportNavigationRequest(null, "Series 400", null)));

        Assert.Equal(("Acme Glass", "Series 400", (bool?)null), (vm.VendorName, vm.Subject, vm.IsPredefinedSystem));
    }

    /// <summary>
    /// Wraps the request as the "request" navigation parameter that the view model reads.
    /// </summary>
    private static NavigationContext Navigation(SystemConfigurationIssueReportNavigationRequest request) =>
        new(null!, new Uri("SystemConfigurationIssueReportView", UriKind.Relative), new NavigationParameters { { "request", request } });
}
