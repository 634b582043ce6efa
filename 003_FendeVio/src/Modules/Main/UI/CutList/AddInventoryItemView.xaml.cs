using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    public partial class AddInventoryItemView : UserControl
    {
        /// <summary>
        /// Shows only a Save button with no handler or command bound.
        /// </summary>
        public AddInventoryItemView()
        {
            InitializeComponent();
        }
    }
}
