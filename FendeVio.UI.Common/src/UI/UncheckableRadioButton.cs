/*
 * A radio button that a second click unchecks. The Checked handler marks the button as just
 * checked, and the Click that follows sees the mark, keeps the check and clears the mark. The next
 * click on the already checked button raises no Checked event, so Click finds the mark cleared and
 * sets IsChecked to false.
 */
using Telerik.Windows.Controls;
using System.Windows;

namespace FendeVio.UI.Common.UI
{
    public class UncheckableRadioButton : RadRadioButton
    {
        public UncheckableRadioButton()
        {
            this.Checked += UncheckableRadioButton_Checked;
            Click += UncheckableRadioButton_Click;
        }

        /// <summary>
        /// The flag is static, so all instances share it, and a click on one button is judged by
        /// what any button last did.
        /// </summary>
        static bool _wasChecked = true;
        private void UncheckableRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_wasChecked)
                IsChecked = false;
            _wasChecked = false;
        }

        private void UncheckableRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked = true;
            _wasChecked = true;
        }
    }
}
