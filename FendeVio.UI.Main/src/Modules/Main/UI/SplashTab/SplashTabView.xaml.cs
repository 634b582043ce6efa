/*
 * Code-behind for the welcome tab. Its two click handlers turn a pressed button into a call to
 * SplashTabViewModel.OptionSelected, which publishes the open-job request. One passes the button's
 * Content text together with its JobMetadata data context, if it has one; the other passes the
 * button's Tag text and no job. Both expect the sender to be a Button and the view's DataContext
 * to be a SplashTabViewModel.
 */
using System.Drawing.Imaging;
using System.Windows.Controls;
using FendeVio.Models;
using System.Windows;

namespace FendeVio.Modules.Main.UI.SplashTab
{
    /// <summary>
    /// Interaction logic for SplashTabView.xaml
    /// </summary>
    public partial class SplashTabView : UserControl
    {
        public SplashTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True for the length of an OptionSelected call; a handler entered while it is set returns
        /// without acting.
        /// </summary>
        private bool isOpeningJob { get; set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (isOpeningJob)
            {
                return;
            }

            isOpeningJob = true;

            var viewModel = this.DataContext as SplashTabViewModel;

            Button b = sender as Button;

            JobMetadata meta = null;
            // Buttons bound to a job record pass that record along; any other button passes null,
            // which gives a null job id.
            if (b.DataContext is JobMetadata)
            {
                meta = (JobMetadata)b.DataContext;
            }

            viewModel.OptionSelected(b.Content.ToString(), meta);

            isOpeningJob = false;
        }

        private void Button_Click_NewJob_OpenJob(object sender, RoutedEventArgs e)
        {
            if (isOpeningJob)
            {
                return;
            }

            isOpeningJob = true;

            var viewModel = this.DataContext as SplashTabViewModel;

            Button b = sender as Button;

            // Here Tag, not Content, names the option, so the button's displayed text can differ
            // from the option string.
            viewModel.OptionSelected(b.Tag.ToString(), null);

            isOpeningJob = false;
        }
    }
}
