/*
 * Shows a quick tip as a CustomNotification through a ToastNotifications Notifier, using default
 * MessageOptions.
 */
using ToastNotifications;
using ToastNotifications.Core;
using FendeVio.Modules.Main.Services;
using FendeVio.Models;

namespace FendeVio.UI.Common.UI
{
    public static class CustomMessageExtensions
    {
        public static void ShowCustomMessage(this Notifier notifier, QuickTip qt, string tipDisplaySetting, IUserSettingsService userSettingsService)
        {
            var options = new MessageOptions();

            // The notification is built inside the factory handed to Notify, not in this method.
            notifier.Notify(() => new CustomNotification(qt, options, tipDisplaySetting, userSettingsService));
        }
    }
}
