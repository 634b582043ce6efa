using Prism.Events;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Published by the job cut list when its selected row changes while it follows the active
    /// elevation; the elevation drawing highlights the cut. Empty args clear the highlight.
    /// </summary>
    public class CutListItemSelectedForHighlightEvent : PubSubEvent<CutListItemSelectedForHighlightArgs>
    {
    }

    public class CutListItemSelectedForHighlightArgs
    {
        /// <summary>The cut's key (see CutListItem.Key); null for no selection.</summary>
        public string? Key { get; set; }

        /// <summary>The elevation that holds the cut; null for no selection.</summary>
        public string? ElevationId { get; set; }
    }
}
