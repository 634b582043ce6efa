/*
 * Prism pub/sub event whose payload is the list of Eyeshot entities in DrawingFinishedEventArgs.
 */
using devDept.Eyeshot.Entities;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class DrawingFinishedEvent : PubSubEvent<DrawingFinishedEventArgs>
{
}
