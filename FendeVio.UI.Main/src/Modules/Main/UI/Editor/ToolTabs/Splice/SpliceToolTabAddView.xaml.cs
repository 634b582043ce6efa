/*
 * Code-behind for the splice add view that filters the characters typed into a text box.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice {
    public partial class SpliceToolTabAddView : UserControl {
        public SpliceToolTabAddView() {
            InitializeComponent();
        }

        private void RadListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        /// <summary>
        /// IsMatch is unanchored, so input passes when it contains any digit or comma. Other input,
        /// such as "a", is blocked by setting Handled.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[0-9]|,+");
            e.Handled = !regex.IsMatch(e.Text);
        }
    }
}
