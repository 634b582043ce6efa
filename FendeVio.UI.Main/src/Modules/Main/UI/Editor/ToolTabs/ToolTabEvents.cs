/*
 * Prism pub-sub events for tool tab activation and hints. The activated and show-hint events carry
 * the active tool view model and a hint message; the deactivated and hide events carry nothing.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    public class ToolTabActivatedEvent : PubSubEvent<ToolTabActivatedEventArgs> { }
    public class ToolTabDeactivatedEvent : PubSubEvent { }

    public class ForceShowHintEvent : PubSubEvent<ToolTabActivatedEventArgs> { }
    public class ForceHideHintEvent : PubSubEvent { }

    public class ToolTabActivatedEventArgs {
        public ActiveToolViewModel ActiveToolTab { get; set; }
        public string HintMessage { get; set; }
    }
}
