using Prism.Events;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Published by the job cut list when its selected row changes; the elevation drawing
    /// highlights the item. Empty args clear the highlight.
    /// </summary>
    public class CutListItemSelectedForHighlightEvent : PubSubEvent<CutListItemSelectedForHighlightArgs>
    {
    }

    public class CutListItemSelectedForHighlightArgs
    {
        /// <summary>The cut-list item's key; null for no selection.</summary>
        public string? Key { get; set; }

        /// <summary>The elevation that holds the item; null for no selection.</summary>
        public string? ElevationId { get; set; }
    }
}
