/*
 * Gives the job name box keyboard focus once, on the view's first Loaded event.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for NewJobView.xaml
    /// </summary>
    public partial class NewJobView : UserControl
    {
        public NewJobView()
        {
            InitializeComponent();
            Loaded += View_Loaded;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first stops later reloads from moving focus again.
            Loaded -= View_Loaded;
            JobNameTextBox.Focus();
        }

    }
}
