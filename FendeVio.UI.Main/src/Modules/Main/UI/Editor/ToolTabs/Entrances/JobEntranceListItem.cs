using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Entrances
{
    /// <summary>
    /// Snapshot of one entrance command's placement. The values are copied when it is built and do
    /// not follow later changes to the elevation or the command.
    /// </summary>
    public class ElevationEntranceReference
    {
        public ElevationEntranceReference(Elevation elevation, EntranceCommand command)
        {
            this.ElevationCode = elevation.Code;
            this.EntranceCode = command.Code;
            this.ElevationName = elevation.Name;
            this.StartPanel = command.StartPanel;
        }
        public string ElevationCode { get; set; }
        public string EntranceCode { get; set; }
        public string ElevationName { get; set; }
        public int StartPanel { get; set; }
    }
    /// <summary>
    /// One entrance in the job, paired with every elevation command that places it.
    /// </summary>
    public class JobEntranceListItem
    {
        public JobEntranceListItem(Entrance entrance, List<ElevationEntranceReference> elevationReferencesToEntrance)
        {
            this.System = entrance;
            this.Commands = elevationReferencesToEntrance;
        }

        public Entrance System { get; set; }
        // We include all the entrance references separately, because these are the ones that are REFERENCED by the entrance, which may include entrance commands from different elevations
        public List<ElevationEntranceReference> Commands { get; set; }

        /// <summary>
        /// Falls back to "No Description" when the entrance or its description is null.
        /// </summary>
        public string Description => this.System?.Description ?? "No Description";
    }
}
