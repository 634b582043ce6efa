/*
 * Drives VendorUpdateViewModel with a faked settings service and window manager. Navigating to it
 * with a list of catalog change sets fills its counts, title and one summary per resulting change
 * set. Running its close command saves the roaming settings and hands them to the window manager's
 * GoBack. A silent change set is folded into the next later set, and a silent set with none after
 * it stays a summary of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.UI.Vendors;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The vendor update window (UI/Main/UI/Vendors). The vendor manager, the vendor list and the edit
/// vendor screen get no test: every path of theirs builds a VendorViewModel (its UpdateWith sets a
/// BitmapImage) or an EditVendorViewModel/VendorWrapper (Visibility, BitmapImage), which needs WPF.
/// </summary>
public class VendorUpdatesTests
{
    [Fact]
    public void The_vendor_update_window_folds_silent_change_sets_into_the_next_one_and_totals_them()
    {
        // The same instance must come back from the save and from the GoBack call, which the
        // closing asserts check by reference.
        var settings = new RoamingUserSettings("u1");
        var saved = new List<RoamingUserSettings>();
        var userSettings = Fake.Of<IUserSettingsService>(out var settingsFake);
        // Each save is recorded so the test can count them, and both fakes return completed tasks
        // so the view model's awaits finish at once.
        settingsFake.On("GetRoamingUserSettings", _ => Task.FromResult(settings))
            .On("SaveRoamingUserSettings", a => { saved.Add((RoamingUserSettings)a![0]!); return Task.CompletedTask; });
        var window = Fake.Of<IWindowManager>(out var windowFake);
        var vm = new VendorUpdateViewModel(userSettings, new UpdatesPanelTests.Logger()) { WindowManager = window };
        // Every part is a new PartData with the given display number and the description Sill, so
        // its detail line reads as number, dash, Sill.
        static List<PartChangeData> Parts(params string[] numbers)
            => numbers.Select(n => new PartChangeData { New = new PartData { DisplayPartNumber = n, Description = "Sill" } }).ToList();
        // The sets are listed out of date order, so the view model sorts them itself. The earliest
        // set is silent and is folded into the non-silent set after it, while the latest set is
        // silent with nothing after it.
        var updates = new List<CatalogChangeSetData>
        {
            new() { VendorName = "Kawneer", IsMajorUpdate = true, Summary = "Prices", CreatedAt = new DateTime(2024, 3, 1), Parts = Parts("C"),
                    Finishes = new List<FinishPatchData> { new() { FriendlyName = "Dark Bronze" } } },
            new() { VendorName = "Kawneer", IsSilentUpdate = true, CreatedAt = new DateTime(2024, 1, 5), Parts = Parts("A") },
            new() { VendorName = "Kawneer", IsSilentUpdate = false, Summary = "Sills", CreatedAt = new DateTime(2024, 2, 1),
                    Parts = Parts("B"), Vendor = new VendorPatchData() },
            new() { VendorName = "Kawneer", IsSilentUpdate = true, Summary = "Late", CreatedAt = new DateTime(2024, 4, 1), Parts = Parts("D", "E") },
        };

        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("VendorUpdateView", UriKind.Relative),
            new NavigationParameters { { "updates", updates }, { "source", "openJobPrompt" } }));

        // Four sets become three: the earliest silent set merges into the next, leaving the
        // latest, the major and the merged set. Parts count across all sets, so one, one, one and
        // two make five.
        Assert.Equal(3, vm.TotalUpdates);
        Assert.Equal(5, vm.PartUpdates);
        Assert.Equal(1, vm.FinishUpdates);
        Assert.Equal(1, vm.VendorUpdates);
        Assert.Equal("Recent Vendor Updates (Kawneer)", vm.Title);
        Assert.Equal("Catalog Kawneer has been recently updated.", vm.HeaderText);
        // The earliest date comes from the merged set, not from the silent set folded into it.
        Assert.Equal(new DateTime(2024, 2, 1).ToString("MMM. dd, yyyy"), vm.EarliestUpdateDate);
        // Summaries run newest first.
        Assert.Equal(new[] { "Late", "Prices", "Sills" }, vm.WorkOrderSummaries.Select(w => w.WorkOrderSummary));
        Assert.Equal(new[] { "D - Sill", "E - Sill" }, vm.WorkOrderSummaries[0].PartDetails);
        // The merged set counts its two parts plus its vendor patch as three changes.
        Assert.Equal($"▸ {new DateTime(2024, 2, 1):MMM. dd, yyyy} - 3 changes", vm.WorkOrderSummaries[2].Summary);
        Assert.Equal(new[] { "A - Sill", "B - Sill" }, vm.WorkOrderSummaries[2].PartDetails);
        // Only the set marked IsMajorUpdate counts as major, and the other two count as minor.
        Assert.Equal("1 Major", vm.MajorUpdateCountText);
        Assert.Equal("2 Minor", vm.MinorUpdateCountText);
        Assert.Equal(", ", vm.CommaText);

        vm.CloseCommand.Execute();

        // Closing saves the settings exactly once, using the same instance the service returned,
        // and passes that instance to GoBack.
        Assert.Same(settings, Assert.Single(saved));
        Assert.Contains(windowFake.Calls, c => c.Name == "GoBack" && c.Args!.Length == 1 && ReferenceEquals(c.Args[0], settings));
    }
}
