/*
 * Prism pub-sub events for the exclude tool. One asks for excludable elements to be highlighted,
 * with Highlight defaulting to true; the other carries the selected excludable objects and their
 * drawing entities.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    public class HighlightExcludableElementsEvent : PubSubEvent<HighlightExcludableEventArgs>
    {
    }

    public class HighlightExcludableEventArgs
    {
        public bool Highlight = true;
    }
    
    public class SelectedExcludablesEvent : PubSubEvent<SelectedExcludablesEventArgs>
    {
    }

    public class SelectedExcludablesEventArgs
    {
        public List<object> SelectedExcludables { get; set; }
        public IEnumerable<Entity> Entities { get; set; }
    }
}
