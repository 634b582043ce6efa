// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation): the settings of a predefined
// dialog (RadWindow.Confirm): its content and the handler its closing calls.
using System;

namespace Telerik.Windows.Controls
{
    public class DialogParameters
    {
        public object Content { get; set; }

        public EventHandler<WindowClosedEventArgs> Closed { get; set; }
    }
}
