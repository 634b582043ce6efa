/*
 * Checks the cover page designer's new-job default command and its profile-name validity rule.
 * Each test builds a designer whose roaming settings start with no cover page settings, on a
 * permission fake that grants or refuses team management. Two profiles, "Main" and "Alt", are
 * loaded. Executing the command with a known name stores that profile as the default and persists
 * the roaming settings through the settings service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Estimating.Tests.UiMain;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Main.UI.CoverPage;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The cover page designer's view model as the module creates it (the Eyeshot view is not needed).</summary>
public class CoverPageTests
{
    /// <summary>
    /// Returns the view model together with the roaming settings object and the settings fake, so
    /// tests can inspect both the stored default and the calls made to persist it.
    /// </summary>
    private static (CoverPageViewModel ViewModel, RoamingUserSettings Roaming, Fake Settings) Designer(bool canManageTeamSettings)
    {
        var roaming = new RoamingUserSettings("user-1") { CoverPageSettings = null };
        var settings = Fake.Of<IUserSettingsService>(out var settingsFake);
        settingsFake.On("get_RoamingUserSettings", _ => roaming);
        var permissions = Fake.Of<IEditorPermissionContext>(out var permissionsFake);
        permissionsFake.On("get_CanManageTeamSettings", _ => canManageTeamSettings);
        var vm = new CoverPageViewModel(Fake.Of<IAppService>(), new RecordingMessageDialog(), settings, fileService: null!,
            Fake.Of<IApiClient>(), new UpdatesPanelTests.Logger(), new EventAggregator(), permissions)
        {
            CoverPageProfiles = new ObservableCollection<CoverPageProfile> { new() { Name = "Main" }, new() { Name = "Alt" } },
        };
        return (vm, roaming, settingsFake);
    }

    [Fact]
    public void A_team_manager_makes_a_profile_the_default_for_new_jobs()
    {
        var (vm, roaming, settings) = Designer(canManageTeamSettings: true);

        vm.SetNewJobDefaultProfileCommand.Execute("Alt");

        // The cover page settings were null before, so the command creates them before storing
        // "Alt" as the default.
        Assert.Equal("Alt", roaming.CoverPageSettings.DefaultCoverPage.Name);
        Assert.Contains(settings.Calls, c => c.Name == "UpdateRoamingUserSettings");
    }

    [Fact]
    public void Without_team_permission_or_with_an_unknown_name_the_default_stays()
    {
        var (vm, roaming, _) = Designer(canManageTeamSettings: false);
        // Without team permission CanExecute is false, and executing anyway still leaves the
        // settings null.
        Assert.False(vm.SetNewJobDefaultProfileCommand.CanExecute("Alt"));
        vm.SetNewJobDefaultProfileCommand.Execute("Alt");
        Assert.Null(roaming.CoverPageSettings);

        var (manager, managerRoaming, _) = Designer(canManageTeamSettings: true);
        // Trace: "alt" differs from "Alt" only in case, and no profile is picked. The settings
        // object is still created, because reading DefaultCoverPage below would throw on null, but
        // its default stays null.
        manager.SetNewJobDefaultProfileCommand.Execute("alt");
        Assert.Null(managerRoaming.CoverPageSettings.DefaultCoverPage);
    }

    /// <summary>
    /// Cases: " main " matches "Main" after trimming and ignoring case, so it is rejected. "Main"
    /// renamed from itself is allowed. "Other" is new and allowed.
    /// </summary>
    [Theory]
    [InlineData(" main ", null, false)]
    [InlineData("Main", "Main", true)]
    [InlineData("Other", null, true)]
    public void Profile_names_must_differ_after_trimming_and_case(string name, string? originalName, bool valid)
    {
        var profiles = new List<CoverPageProfile> { new() { Name = "Main" } };

        Assert.Equal(valid, CoverPageViewModel.IsItValid(profiles, name, originalName));
    }
}
