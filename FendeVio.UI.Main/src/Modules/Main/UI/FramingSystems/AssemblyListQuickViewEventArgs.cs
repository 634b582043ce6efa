/*
 * Argument types for the list view's routed events. The add and paste args go out with the
 * assembly type, plus the current item count for paste, and come back with a handler's Cancel flag
 * or NewAssembly, which the view reads after raising them. The delete and click args carry the
 * affected list item.
 */
using FendeVio.Models.Assemblies;
using System.Windows;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class AddingNewAssemblyEventArgs : RoutedEventArgs
    {
        public AssemblyType AssemblyType { get; }
        /// <summary>
        /// Set by a handler to stop the view from appending anything, even when NewAssembly is
        /// filled.
        /// </summary>
        public bool Cancel { get; set; }
        public object NewAssembly { get; set; }
        public object AssemblyList { get; set; }

        public AddingNewAssemblyEventArgs(RoutedEvent routedEvent, AssemblyType assemblyType) : base(routedEvent)
        {
            AssemblyType = assemblyType;
        }
    }

    public class AssemblyDeletedEventArgs : RoutedEventArgs
    {
        public object Assembly { get; set; }

        public AssemblyDeletedEventArgs(RoutedEvent routedEvent, object assembly) : base(routedEvent)
        {
            Assembly = assembly;
        }
    }

    public class AssemblyClickedEventArgs : RoutedEventArgs
    {
        public object Assembly { get; set; }

        public AssemblyClickedEventArgs(RoutedEvent routedEvent, object assembly) : base(routedEvent)
        {
            Assembly = assembly;
        }
    }

    public class PasteAssemblyClickedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
        public AssemblyType Type { get; set; }
        public object NewAssembly { get; set; }
        public int AssemblyCount { get; set; }

        public PasteAssemblyClickedEventArgs(RoutedEvent routedEvent, AssemblyType type, int assemblyCount) : base(routedEvent)
        {
            Type = type;
            AssemblyCount = assemblyCount;
        }
    }
}
