/*
 * User control whose button passes the bindable Url to Process.Start.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.App.Views
{
    /// <summary>
    /// Interaction logic for QuickTip.xaml
    /// </summary>
    public partial class QuickTip : UserControl
    {
        public QuickTip()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(QuickTip),
            new PropertyMetadata(null));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception here, for example from a null or empty Url, is swallowed, so the
                // click then does nothing.
                Process.Start(Url);
            }
            catch { }
        }
    }
}
