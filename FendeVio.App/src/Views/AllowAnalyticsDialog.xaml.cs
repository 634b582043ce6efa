/*
 * Dialog whose checkbox sets OptOut: unchecking sets it to true and checking sets it to false.
 * OptOut stays false until one of those events fires. Save only closes the window, leaving OptOut
 * readable afterwards.
 */
using System.Windows;

namespace FendeVio.App.Views
{
    /// <summary>
    /// Interaction logic for AllowAnalyticsDialog.xaml
    /// </summary>
    public partial class AllowAnalyticsDialog : Window
    {
        public bool OptOut { get; set; }

        public AllowAnalyticsDialog()
        {
            InitializeComponent();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AllowCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            OptOut = false;
        }

        private void AllowCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            OptOut = true;
        }
    }
}
