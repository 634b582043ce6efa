// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation): the window's predefined confirm
// dialog. A plain WPF message box asks the question; the answer reaches the Closed handler.
using System;
using System.Windows;

namespace Telerik.Windows.Controls
{
    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }

        public string PromptResult { get; set; }
    }

    public class RadWindow : System.Windows.Controls.HeaderedContentControl
    {
        /// <summary>Asks a yes/no question; OK gives DialogResult true, Cancel false.</summary>
        public static void Confirm(object content, EventHandler<WindowClosedEventArgs> closed)
        {
            var answer = MessageBox.Show(content?.ToString() ?? string.Empty, "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            closed?.Invoke(null, new WindowClosedEventArgs { DialogResult = answer == MessageBoxResult.OK });
        }
    }
}
