/*
 * A user control whose code-behind adds one bindable string, Header, as a dependency property so
 * XAML can bind or style it. No default value is registered, so Header starts null.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Interaction logic for ComponentDetailFileBox.xaml
    /// </summary>
    public partial class ComponentDetailFileBox : UserControl
    {
        public ComponentDetailFileBox()
        {
            InitializeComponent();
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ComponentDetailFileBox));
    }
}
