/*
 * Prism event whose payload tells whether to highlight verticals and, separately, jambs.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class HighlightAllVerticalsEvent : PubSubEvent<HighlightVerticalsEventArgs>
{
}

public class HighlightVerticalsEventArgs
{
    public bool Highlight { get; set; }
    public bool HighlighJambs { get; set; }
}
