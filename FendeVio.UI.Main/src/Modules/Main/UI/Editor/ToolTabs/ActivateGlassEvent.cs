/*
 * Prism pub/sub event with no payload, so subscribers receive only the notification.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class ActivateGlassEvent : PubSubEvent
    {
    }
}
