using Telerik.Windows.Controls;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;

namespace FendeVio.Modules.Main.UI.Setup
{
    public partial class SetupVendorsView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Code-behind only sets up the XAML.
        /// </summary>
        public SetupVendorsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list box's picks are mirrored into the view model's SelectedVendors, which Next reads.
        /// </summary>
        private void VendorsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var viewModel = (SetupVendorsViewModel)DataContext;
            foreach (FendeVio.Models.Vendor vendor in e.RemovedItems)
                viewModel.SelectedVendors.Remove(vendor);
            foreach (FendeVio.Models.Vendor vendor in e.AddedItems)
                viewModel.SelectedVendors.Add(vendor);
        }
    }
}
