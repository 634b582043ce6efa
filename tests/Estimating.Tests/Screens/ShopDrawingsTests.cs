/*
 * Tests the shop drawing settings view model over a DispatchProxy settings service backed by one
 * Settings instance. That instance holds personal and team layer profiles and counts roaming
 * settings writes. Create returns the view model together with those settings. Each test can then
 * compare the view model's selection with what is stored and how many writes happened.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.ShopDrawings;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

public class ShopDrawingsTests
{
    private sealed class Settings
    {
        /// <summary>
        /// The stored choice is the team profile "Office" with custom layer settings on. The
        /// personal profiles are deliberately listed out of name order.
        /// </summary>
        public RoamingUserSettings Roaming { get; } = new("u1")
        {
            UseCustomShopDrawingLayerSettings = true,
            DrawingSettingsConfigurations = new List<RoamingDrawingSettings> { new() { Name = "Bold" }, new() { Name = "Archive" } },
            ShopDrawingSettingsSourceKind = DrawingSettingsSourceKind.Team,
            ShopDrawingSettingsName = "Office",
        };
        public TeamWbpSettings Team { get; } = new("t1", null) { DrawingSettingsConfigurations = new List<RoamingDrawingSettings> { new() { Name = "Office" } } };
        /// <summary>
        /// Incremented by each UpdateRoamingUserSettings call, so tests can prove whether a
        /// selection was saved.
        /// </summary>
        public int RoamingWrites { get; set; }
    }

    private static (ShopDrawingSettingsViewModel Vm, Settings Settings) Create()
    {
        var settings = new Settings();
        // The property and the async method for team settings both answer with the same Team
        // object.
        var service = DispatchProxy<IUserSettingsService>((name, _) => name switch
        {
            "get_RoamingUserSettings" => settings.Roaming,
            "get_TeamWbpSettings" => settings.Team,
            "GetTeamWbpSettingsAsync" => Task.FromResult<TeamWbpSettings?>(settings.Team),
            "UpdateRoamingUserSettings" => Count(settings),
            _ => null,
        });
        return (new ShopDrawingSettingsViewModel(null!, service, new EventAggregator(), new UpdatesPanelTests.Logger()), settings);
    }

    private static object? Count(Settings settings)
    {
        settings.RoamingWrites++;
        return null;
    }

    [Fact]
    public void Shop_drawing_settings_list_personal_then_team_profiles_and_reselect_the_stored_one_without_saving()
    {
        var (vm, settings) = Create();

        // Each source gets a divider heading followed by its profiles sorted by name, so Bold,
        // Archive becomes Archive, Bold.
        Assert.Equal(new[] { "Personal", "Archive", "Bold", "Team", "Office" }, vm.LayerProfileOptions.Select(o => o.DisplayName));
        Assert.Equal(new[] { true, false, false, true, false }, vm.LayerProfileOptions.Select(o => o.IsDivider));
        Assert.Equal("Office", vm.SelectedLayerProfile!.ProfileName);
        Assert.Equal(DrawingSettingsSourceKind.Team, vm.SelectedLayerProfile.SourceKind);
        Assert.Same(settings.Team.DrawingSettingsConfigurations![0], vm.GetActiveLayerSettings());
        // Restoring the stored selection at construction writes nothing, so RoamingWrites is still
        // zero.
        Assert.Equal(0, settings.RoamingWrites);
    }

    [Fact]
    public void Choosing_a_profile_saves_it_but_a_divider_is_not_taken()
    {
        var (vm, settings) = Create();
        var office = vm.SelectedLayerProfile;

        // Choosing a divider is refused and the Office profile stays selected, again without a
        // write.
        vm.SelectedLayerProfile = vm.LayerProfileOptions.First(o => o.IsDivider);
        Assert.Same(office, vm.SelectedLayerProfile);
        Assert.Equal(0, settings.RoamingWrites);

        vm.SelectedLayerProfile = vm.LayerProfileOptions.Single(o => o.ProfileName == "Bold");
        Assert.Equal(1, settings.RoamingWrites);
        Assert.Equal(DrawingSettingsSourceKind.Personal, settings.Roaming.ShopDrawingSettingsSourceKind);
        Assert.Equal("Bold", settings.Roaming.ShopDrawingSettingsName);
        Assert.Same(settings.Roaming.DrawingSettingsConfigurations![0], vm.GetActiveLayerSettings());
    }

    [Fact]
    public void With_custom_layers_off_the_active_layers_are_the_main_drawing_settings_and_nothing_is_saved()
    {
        var (vm, settings) = Create();

        // Turning custom layers off is saved once. After that, choosing a profile neither writes
        // nor changes the stored name.
        vm.UseCustomLayerSettings = false;
        Assert.Equal(1, settings.RoamingWrites);
        Assert.False(settings.Roaming.UseCustomShopDrawingLayerSettings);

        vm.SelectedLayerProfile = vm.LayerProfileOptions.Single(o => o.ProfileName == "Archive");
        Assert.Equal(1, settings.RoamingWrites);
        Assert.Equal("Office", settings.Roaming.ShopDrawingSettingsName);
        // Compared by Name, so only the profile, not its instance, is checked against the main
        // drawing settings.
        Assert.Equal(settings.Roaming.GetDrawingSettings().Name, vm.GetActiveLayerSettings().Name);
    }

    /// <summary>
    /// Routes each proxied call to handler with the method name and arguments. Members the handler
    /// does not match get null.
    /// </summary>
    private static T DispatchProxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
