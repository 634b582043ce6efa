/*
 * Gives the fixed choices for where glass sits. Each new list gets its own fresh copy of the four
 * options, in this order.
 */
using System.Collections.Generic;

namespace FendeVio.Entities.Lists
{
    public class GlassPositions : List<GlassPosition>
    {
        public GlassPositions()
        {
            this.Add(new GlassPosition {Position = "Center"});
            this.Add(new GlassPosition {Position = "Offset"});
            this.Add(new GlassPosition {Position = "Flush"});
            this.Add(new GlassPosition {Position = "Other"});
        }
    }

    public class GlassPosition
    {
        public string Position { get; set; }
    }
}
