using System.Windows;

namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>
    /// The window a dialog view is shown in: sized to its content, centred on its owner, kept out of
    /// the task bar.
    /// </summary>
    public class DialogWindow : Window
    {
        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }
    }
}
