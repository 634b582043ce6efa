/*
 * Stores a bulkhead of a given height and infill for the panels listed in PanelList. Two
 * single-range panel properties remain only for older stored data.
 */
using System.Collections.Generic;

namespace FendeVio.Models.Commands
{
    public class BulkheadCommand : ElevationCommand
    {
        public const string CommandName = "BulkheadCommand";

        public List<int> PanelList { get; set; }
        public double BulkheadHeight { get; set; }
        public PanelInfill Fill { get; set; }

        public BulkheadCommand()
        {
            base.CommandName = CommandName;
        }

        /// <summary>
        /// Marked obsolete so the compiler warns on new uses, but they stay public settable
        /// properties, so older records that carry them still load.
        /// </summary>
        [System.Obsolete("StartPanel and EndPanel are no longer used due to the older bulkhead logic creating excessive amounts of extra elevation command database entries but are kept for legacy support purposes")]
        public int StartPanel { get; set; }
        [System.Obsolete("StartPanel and EndPanel are no longer used due to the older bulkhead logic creating excessive amounts of extra elevation command database entries but are kept for legacy support purposes")]
        public int EndPanel { get; set; }
    }
}
