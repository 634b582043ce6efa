/*
 * Prism event whose subscribers receive a RoamingUserSettings payload.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class EditorSettingsUpdatedEvent : PubSubEvent<RoamingUserSettings>
    {
    }
}
