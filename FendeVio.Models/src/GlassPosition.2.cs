/*
 * Keeps a fixed list of six named glass positions and hands callers all of them except "Flush".
 */
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models
{
    public class GlassPosition
    {
        public string Position { get; set; }

        /// <summary>
        /// Filters out "Flush", so callers get five positions; the entries are the shared static
        /// objects, so changing one's Position shows in later calls.
        /// </summary>
        public static IEnumerable<GlassPosition> GetPositions() =>
            _positions.ToList().Where(x => x.Position != "Flush");

        private static List<GlassPosition> _positions = new List<GlassPosition>
        {
            new GlassPosition { Position = "Other" },
            new GlassPosition { Position = "Center" },
            new GlassPosition { Position = "Flush" },
            new GlassPosition { Position = "Offset" },
            new GlassPosition { Position = "Front" },
            new GlassPosition { Position = "Back" }
        };
    }
}
