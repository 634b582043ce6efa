/*
 * Prism publish-subscribe event carrying the RoamingUserSettings to save.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class RequestSaveRoamingUserSettingsEvent : PubSubEvent<RoamingUserSettings>
    {
    }
}
