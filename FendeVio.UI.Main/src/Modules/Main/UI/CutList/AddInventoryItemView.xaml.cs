using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    public partial class AddInventoryItemView : UserControl
    {
        /// <summary>
        /// The item's part number, length, units, quantity and note, with Save and Cancel bound to the
        /// view model.
        /// </summary>
        public AddInventoryItemView()
        {
            InitializeComponent();
        }
    }
}
