/*
 * Code-behind for the per-frame-category rates view that limits typed text to digits and opens or
 * closes the add-override popup.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Labor
{
    public partial class LaborRatesByFrameCategoryView : UserControl
    {
        public LaborRatesByFrameCategoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancels any typed text containing a non-digit, e.g. "12" passes while "1.5" or "-3" is
        /// blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+"); // regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
        
        private void ToggleAddOverrideMenu(object sender, System.Windows.RoutedEventArgs e)
        {
            AddOverridePopup.IsOpen = !AddOverridePopup.IsOpen;
        }

        private void CloseAddOverrideMenu(object sender, System.Windows.RoutedEventArgs e)
        {
            AddOverridePopup.IsOpen = false;
        }
    }
}
