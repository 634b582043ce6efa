/*
 * Reads each ExcludeCommand from the elevation and sets IsExcluded on the matching vertical,
 * horizontal or receptor runs in the metadata. Verticals and horizontals are matched by parent
 * command plus a number, and receptor runs by position. Members are only flagged, never removed,
 * so later steps must check IsExcluded themselves.
 */
using System;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Marks members named by ExcludeCommands as excluded; the command's Type is the member's class
    /// name.
    /// </summary>
    public class ExcludeGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        private FramingSystem _framingSystem;

        /// <summary>
        /// The metadata object is changed in place, so every caller holding it sees the new flags.
        /// </summary>
        public ExcludeGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
        }

        public void ExcludeElements()
        {
            // Commands run in list order, and a duplicate command just sets the same flag again.
            foreach (var updateAssemblyCommand in _elevation.Commands.OfType<ExcludeCommand>())
            {
                // Type is compared as an exact, case-sensitive string, and a command with any
                // other Type is skipped without an error.
                if (updateAssemblyCommand.Type == "MetaVertical")
                {
                    // Only the first vertical with that parent and vertical number is flagged;
                    // with no match nothing changes.
                    var vert = _metadata.Verticals.FirstOrDefault(v =>
                        v.ParentCommandId == updateAssemblyCommand.ParentCommandId &&
                        v.VerticalNumber == updateAssemblyCommand.Number);
                    if (vert != null)
                    {
                        vert.IsExcluded = true;
                    }


                }
                else if (updateAssemblyCommand.Type == "MetaHorizontal")
                {
                    // Only the first horizontal with that parent and start panel is excluded.
                    var horiz = _metadata.Panels.SelectMany(p => p.Horizontals).FirstOrDefault(h =>
                        h.ParentCommandId == updateAssemblyCommand.ParentCommandId &&
                        h.StartPanelNumber == updateAssemblyCommand.Number);
                    if (horiz != null)
                    {
                        horiz.IsExcluded = true;
                    }
                }
                else if (updateAssemblyCommand.Type == "MetaReceptor")
                {
                    // Receptor runs are matched by exact X and Y equality on doubles, and every
                    // matching head and sill run is excluded.
                    var headReceptors = _metadata.HeadReceptor.ReceptorRuns.Where(r => r.X == updateAssemblyCommand.X && r.Y == updateAssemblyCommand.Y);
                    // Sill runs are searched separately from head runs, so one command can flag
                    // runs in both.
                    var sillReceptors = _metadata.SillReceptor.ReceptorRuns.Where(r => r.X == updateAssemblyCommand.X && r.Y == updateAssemblyCommand.Y);
                    foreach (var run in headReceptors)
                    {
                        run.IsExcluded = true;
                    }
                    foreach (var run in sillReceptors)
                    {
                        run.IsExcluded = true;
                    } 
                }
            }
        }
    }
}
