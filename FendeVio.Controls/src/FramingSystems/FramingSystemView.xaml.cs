/*
 * WPF user control whose constructor builds its visual content from the paired XAML markup.
 */
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Interaction logic for FramingSystemView.xaml
    /// </summary>
    public partial class FramingSystemView : UserControl
    {
        public FramingSystemView()
        {
            var eventTrigger = new EventTrigger();
            // Named elements from the XAML exist only after this call.
            InitializeComponent();
        }
    }
}
