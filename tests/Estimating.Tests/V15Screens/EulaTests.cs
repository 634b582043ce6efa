/*
 * Checks the end-user license gate: LicenseAgreementService reports acceptance only after
 * EulaViewModel's agree command runs, and the don't-agree command clears it again; each command
 * also closes the dialog with true or false. Both objects share one non-roaming UserSettingsStore.
 * The test keeps the settings it finds and restores them in finally, so the stored settings
 * survive the test.
 */
using System.IO;
using FendeVio.Controls.Services;
using FendeVio.Controls.Settings;
using FendeVio.Services;
using FendeVio.Services.Settings;
using Xunit;

namespace Estimating.Tests.V15Screens
{
    public class EulaTests
    {
        // The EULA gate as FendeVio.Core binds it: LicenseAgreementService and EulaViewModel over the user settings store.
        [Fact]
        public void TheEulaCountsAsAcceptedOnlyAfterTheUserAgreesAndRefusingWithdrawsIt()
        {
            V15Screen.Install();
            var store = new UserSettingsStore { IsRoaming = false };
            // Whatever settings exist before the test, kept so they can be restored.
            var saved = store.LoadUserSettings<AppSettings>();
            try
            {
                // Fresh settings come first, so no earlier acceptance can make the first check
                // pass.
                store.SaveUserSettings(new AppSettings());
                var gate = new LicenseAgreementService(store, null);
                var eula = new EulaViewModel(store);
                object closedWith = null;
                eula.RequestClose += result => closedWith = result;

                Assert.False(gate.UserHasAcceptedTheEULA());

                eula.AgreeCommand.Execute(null);
                Assert.True(gate.UserHasAcceptedTheEULA());
                Assert.Equal(true, closedWith);

                eula.DontAgreeCommand.Execute(null);
                Assert.False(gate.UserHasAcceptedTheEULA());
                Assert.Equal(false, closedWith);
            }
            finally
            {
                // Restores the earlier settings, or blank ones if none were stored.
                store.SaveUserSettings(saved ?? new AppSettings());
            }
        }
    }
}
