/*
 * Requests an optional fixed width for chosen panels of an elevation, with a flag for whether the
 * elevation width may change.
 */
using System.Collections;
using System.Collections.Generic;

namespace FendeVio.Models.Commands
{
    public class FixedWidthCommand : ElevationCommand
    {
        public const string CommandName = "FixedWidthCommand";

        public double? Width { get; set; }
        public IEnumerable<int> Panels { get; set; }
        public FixedWidthCommand()
        {
            base.CommandName = CommandName;
        }
        /// <summary>
        /// Only a null Panels collection means every panel; an empty collection that is not null is
        /// not treated as all.
        /// </summary>
        public bool AddToAllPanels => Panels == null;
        public bool AllowElevationWidthChange { get; set; }
        
    }
}
