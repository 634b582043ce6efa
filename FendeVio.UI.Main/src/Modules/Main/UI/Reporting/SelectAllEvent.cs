/*
 * Two payload-free Prism events, one for select-all and one for deselect-all.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Reporting
{
    public class SelectAllEvent : PubSubEvent
    {
    }

    public class DeselectAllEvent : PubSubEvent
    {
    }
}
