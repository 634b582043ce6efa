/*
 * Reports whether the EULA has been accepted by reading the stored AppSettings, and asks for
 * acceptance by showing the EulaView dialog and turning its close result into a bool. The class is
 * exposed to COM with no generated class interface.
 */
using System;
using FendeVio.Services;
using FendeVio.Services.Settings;
using FendeVio.UIFramework.Dialogs;
using System.Runtime.InteropServices;

namespace FendeVio.Controls.Services
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]

    [Guid("7685F9A3-CA96-4199-9D2E-531441FABC1C")]
    public class LicenseAgreementService : ILicenseAgreementService
    {
        private readonly IUserSettingsStore userSettingsStore;
        private readonly IFormNavigationService formNavigationService;

        public LicenseAgreementService(IUserSettingsStore userSettingsStore, IFormNavigationService formNavigationService)
        {
            this.userSettingsStore = userSettingsStore;
            this.formNavigationService = formNavigationService;
        }

        public bool UserHasAcceptedTheEULA()
        {
            var userSettings = userSettingsStore.LoadUserSettings<AppSettings>() ?? new AppSettings();
            return userSettings.AcceptedEULA;
        }

        public bool PromptUserToAcceptTheEULA()
        {
            bool agreed = false;
            formNavigationService.ShowDialog("EulaView", new Action<object>(result =>
            {
                // Anything but a boxed true, including null, counts as refusal. The method returns
                // false unless this callback runs before ShowDialog returns.
                agreed = result as bool? == true;
            }));
            return agreed;
        }
    }
}
