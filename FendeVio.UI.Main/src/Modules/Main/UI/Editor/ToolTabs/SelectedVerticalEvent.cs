/*
 * Prism event carrying a vertical selection: its number, MetaVertical metadata, related Eyeshot
 * entities, parent command id and the selection action.
 */
using devDept.Eyeshot;
using Prism.Events;
using FendeVio.Core.Metadata;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class SelectedVerticalEvent : PubSubEvent<SelectedVerticalEventArgs>
{
}

public class SelectedVerticalEventArgs
{
    public string ParentCommandId { get; set; }
    public int VerticalNumber { get; set; }
    public EntityList Entities { get; set; }
    public MetaVertical MetaVertical { get; set; }
    public SelectAction Action { get; set; }
}
