/*
 * Code-behind for the door configurator control: the constructor creates a behaviors EventTrigger
 * and then loads the XAML-defined content.
 */
namespace FendeVio.Controls.Doors
{
    using System.Windows.Controls;

    using Microsoft.Xaml.Behaviors;

    /// <summary>
    /// Interaction logic for DoorConfiguratorView.xaml
    /// </summary>
    public partial class DoorConfiguratorView : UserControl
    {
        public DoorConfiguratorView()
        {
            var c = new EventTrigger();
            InitializeComponent();
        }
    }
}
