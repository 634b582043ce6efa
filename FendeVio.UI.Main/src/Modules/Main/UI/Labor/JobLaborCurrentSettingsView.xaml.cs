/*
 * Code-behind for the job labor settings view. Each time a JobLaborCurrentSettingsViewModel
 * becomes the DataContext, its settings are loaded, and typed text containing any non-digit is
 * blocked.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// Visual layer for the per-job labor settings. Numeric text boxes reject non-digit input.
    /// </summary>
    public partial class JobLaborCurrentSettingsView : UserControl
    {
        public JobLaborCurrentSettingsView()
        {
            InitializeComponent();
            DataContextChanged += (_, e) =>
            {
                // This runs on every DataContext change to such a view model, including a swap to
                // another instance.
                if (e.NewValue is JobLaborCurrentSettingsViewModel vm)
                    vm.LoadJobLaborSettings();
            };
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // "12" passes, while "1.5" or "-" is marked handled and never reaches the box.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
