/*
 * Keeps one fixed list of named glass positions and hands out every one except Flush.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models
{
    public class GlassPosition
    {
        public static IEnumerable<GlassPosition> GetPositions()
        {
            // ToList snapshots the list before filtering, but the entries are the same shared
            // objects. Setting Position on one therefore changes what later calls return.
            return _positions.ToList().Where(x => x.Position != "Flush");
        }

        private static List<GlassPosition> _positions =
            new List<GlassPosition>
            {
                    new GlassPosition() { Position = "Other" },
                    new GlassPosition() { Position = "Center" },
                    new GlassPosition() { Position = "Flush" },
                    new GlassPosition() { Position = "Offset" },
                    new GlassPosition() { Position = "Front" },
                    new GlassPosition() { Position = "Back" },
            };
        public string? Position { get; set; }

    }
}
