/*
 * Declares Prism event types; PanelSelectionIsActiveChangedEvent delivers a single IsActive flag
 * to its subscribers.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor
{
    internal class AutomaticSpliceAddedEvent
    {

    }

    public class PanelSelectionIsActiveChangedEvent : PubSubEvent<PanelSelectionIsActiveChangedEventArgs>
    {
        
    }

    public class PanelSelectionIsActiveChangedEventArgs
    {
        public bool IsActive { get; set; }
    }
}
