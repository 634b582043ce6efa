/*
 * Code-behind for a WPF user control: the constructor loads its XAML, and a text-change handler
 * parses a TextBox's text when its DataContext is a PanelToolTabAddViewModel.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    /// <summary>
    /// Interaction logic for PanelToolTabAddView.xaml
    /// </summary>
    public partial class PanelToolTabAddView : UserControl
    {
        public PanelToolTabAddView()
        {
            this.InitializeComponent();
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt?.DataContext is PanelToolTabAddViewModel vm)
            {
                // TryParse uses the current culture and yields 0 instead of throwing on
                // non-numeric or empty text.
                double.TryParse(txt.Text, out var heightMm);
            }
        }
    }
}
