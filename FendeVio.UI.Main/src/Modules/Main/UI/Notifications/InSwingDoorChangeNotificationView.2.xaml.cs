/*
 * Code-behind for a WPF user control; when it is constructed, it only loads the content defined in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Notifications;

public partial class InSwingDoorChangeNotificationView : UserControl
{
    public InSwingDoorChangeNotificationView()
    {
        InitializeComponent();
    }
}
