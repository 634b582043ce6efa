/*
 * Prism event whose payload pairs a drawing viewport with a WPF Cursor for subscribers to use with
 * it.
 */
using System.Windows.Input;
using Prism.Events;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class ChangeCursorEvent : PubSubEvent<ChangeCursorEventArgs>
    {
    }

    public class ChangeCursorEventArgs
    {
        public DrawingViewportLayout Viewport { get; set; }
        public Cursor Cursor { get; set; }
    }
}
