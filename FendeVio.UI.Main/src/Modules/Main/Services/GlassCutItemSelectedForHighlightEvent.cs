using Prism.Events;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Published by the glass cuts table when its selected row changes; the elevation drawing
    /// highlights the cut. Empty args clear the highlight.
    /// </summary>
    public class GlassCutItemSelectedForHighlightEvent : PubSubEvent<GlassCutItemSelectedForHighlightArgs>
    {
    }

    public class GlassCutItemSelectedForHighlightArgs
    {
        /// <summary>The cut's key (see GlassCut.Key); null for no selection.</summary>
        public string? Key { get; set; }

        /// <summary>The elevation that holds the cut; null for no selection.</summary>
        public string? ElevationId { get; set; }
    }
}
