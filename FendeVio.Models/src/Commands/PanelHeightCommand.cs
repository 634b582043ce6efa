/*
 * Sets one height for the panels listed in Panels, which starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace FendeVio.Models.Commands
{
    public class PanelHeightCommand : ElevationCommand
    {
        public const string CommandName = "PanelHeightCommand";

        public PanelHeightCommand()
        {
            base.CommandName = CommandName;
        }

        public IEnumerable<int> Panels { get; set; } = new List<int>();
        public double Height { get; set; }
    }
}
