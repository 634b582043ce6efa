/*
 * Tests of the splice configuration view model. A helper builds the view model over services that
 * answer fixed values, navigates it to a splice request, and hands back the window manager's
 * recorded calls and the error logger. Stored offsets are signed, and the face cover's is measured
 * from the splice line. The screen shows each offset as a size plus a direction, with the face
 * cover's given relative to the pressure plate. Saving turns these back into signed values and
 * passes them to GoBack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The splice configuration dialog of a framing system: the stored signed offsets are shown as
/// sizes with a direction, the splice is drawn, and saving hands back the signed model.
/// </summary>
public class SpliceConfigurationTests
{
    /// <summary>
    /// Returns three things: the view model after navigation, the recorder of window manager calls
    /// (saves are read from it), and the logger whose Caught list holds every exception the view
    /// model reported. The vendor lookup echoes the requested id back with a fixed name, so the
    /// request's vendor id "v1" becomes the displayed vendor.
    /// </summary>
    private static (SpliceConfigurationViewModel Vm, Fake Windows, UpdatesPanelTests.Logger Logger) Open(SpliceConfigType type, SpliceConfigurationModel model)
    {
        var settings = Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On("get_RoamingUserSettings", _ => new RoamingUserSettings("u1"));
        var vendors = Fake.Of<IVendorsService>(out var vendorsFake);
        vendorsFake.On("GetByIdAsync", a => Task.FromResult(new Vendor((string)a![0]!, "Acme Glass")));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_Vendors", _ => vendors);
        var logger = new UpdatesPanelTests.Logger();
        var vm = new SpliceConfigurationViewModel(new EventAggregator(), settings, api, logger);
        vm.WindowManager = Fake.Of<IWindowManager>(out var windows);
        // Navigation is the only input the view model gets here; the stored model and the splice
        // type both travel in the "request" parameter.
        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("SpliceConfigurationView", UriKind.Relative), new NavigationParameters
        {
            { "request", new SpliceConfigurationNavigationRequest(model, hasFaceCapSplice: true, hasPressurePlateSplice: true, "v1", type) },
        }));
        return (vm, windows, logger);
    }

    [Fact]
    public void A_vertical_splice_shows_offsets_by_direction_is_drawn_and_saves_the_signed_model()
    {
        // Pressure plate 1/4" up; face cover stored from the splice line at 1/8", i.e. 1/8" down from the plate.
        var stored = new SpliceConfigurationModel { BackMemberGap = 0.5, PressurePlateGap = 0.25, PressurePlateOffset = 0.25, FaceCoverGap = 0.125, FaceCoverOffset = 0.125 };

        var (vm, windows, logger) = Open(SpliceConfigType.Vertical, stored);

        Assert.Empty(logger.Caught);
        Assert.Equal("Acme Glass", vm.Vendor.Name);
        Assert.Equal((0.25, OffsetDirection.UpOrRight), (vm.PressurePlateOffset, vm.PressurePlateOffsetDirection));
        Assert.Equal((0.125, OffsetDirection.DownOrLeft), (vm.FaceCoverOffset, vm.FaceCoverOffsetDirection));
        Assert.Equal(new[] { "Up", "Down" }, vm.OffsetDirections.Select(d => d.DisplayText));
        Assert.NotEmpty(vm.Entities);

        // Only the plate's direction is flipped. The plate saves as -0.25, and the face cover,
        // still 0.125 below the plate, saves as -0.25 - 0.125 = -0.375. The gaps pass through
        // unchanged.
        vm.PressurePlateOffsetDirection = OffsetDirection.DownOrLeft;
        vm.SaveCommand.Execute();

        var saved = (SpliceConfigurationModel)Assert.Single(windows.Calls, c => c.Name == "GoBack").Args![0]!;
        Assert.Equal((0.5, 0.25, -0.25, 0.125, -0.375),
            (saved.BackMemberGap, saved.PressurePlateGap, saved.PressurePlateOffset, saved.FaceCoverGap, saved.FaceCoverOffset));
    }

    [Fact]
    public void A_horizontal_splice_offers_right_and_left_and_draws_its_members_as_boxes()
    {
        var (vm, _, logger) = Open(SpliceConfigType.HorizontalPressurePlateAndCover,
            new SpliceConfigurationModel { BackMemberGap = 0.5, PressurePlateGap = 0.25, PressurePlateOffset = -0.125, FaceCoverGap = 0.125, FaceCoverOffset = -0.125 });

        Assert.Empty(logger.Caught);
        Assert.Equal(new[] { "Right", "Left" }, vm.OffsetDirections.Select(d => d.DisplayText));
        // The plate is stored at -0.125 and shows as 0.125 Left. The face cover, also at -0.125,
        // sits 0 from the plate, and a zero offset shows with the UpOrRight direction.
        Assert.Equal((0.125, OffsetDirection.DownOrLeft), (vm.PressurePlateOffset, vm.PressurePlateOffsetDirection));
        Assert.Equal((0.0, OffsetDirection.UpOrRight), (vm.FaceCoverOffset, vm.FaceCoverOffsetDirection));
        // Pressure plates, face covers and back members: two boxes each.
        Assert.Equal(6, vm.Entities.OfType<Mesh>().Count());
    }
}
