/*
 * Pairs each entrance with the elevations that use it, so a list can show an entrance together
 * with where it is placed. Each ElevationEntranceReference takes its values from one elevation and
 * one of that elevation's entrance commands, and a JobEntranceListItem groups one Entrance with
 * those references.
 */
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Entrances;

public class ElevationEntranceReference
{
    public ElevationEntranceReference(Elevation elevation, EntranceCommand command)
    {
        // Values are copied when the object is built, so changing the elevation's or command's
        // code, name or start panel afterwards does not update this reference.
        ElevationCode = elevation.Code;
        EntranceCode = command.Code;
        ElevationName = elevation.Name;
        StartPanel = command.StartPanel;
    }
    public string ElevationCode { get; set; }
    public string EntranceCode { get; set; }
    
    public string ElevationName { get; set; }
    public int StartPanel { get; set; }
}

public class JobEntranceListItem
{
    public JobEntranceListItem(Entrance entrance, List<ElevationEntranceReference> elevationReferencesToEntrance)
    {
        System = entrance;
        Commands = elevationReferencesToEntrance;
    }

    public Entrance System { get; set; }
    public List<ElevationEntranceReference> Commands { get; set; }

    public string Description
    {
        get
        {
            // A null System and a System with a null Description both fall through to the fallback
            // text.
            if (System?.Description is not null)
                return System.Description;

            return "No Description";
        }
    }
}
