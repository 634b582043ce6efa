/*
 * Payload for DrawingFinishedEvent; the constructor stores the caller's list reference itself, not
 * a copy.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class DrawingFinishedEventArgs
{
    public DrawingFinishedEventArgs(List<Entity> entities)
    {
        Entities = entities;
    }
    public List<Entity> Entities { get; set; }
}
