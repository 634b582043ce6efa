/*
 * Code-behind for the vendor updates view: a left click on a details toggle text flips the
 * expanded state of the work order summary row it is bound to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.Vendors;
public partial class VendorUpdateView : UserControl
{
	#region Constructors

	public VendorUpdateView()
	{
		this.InitializeComponent();
	}

	#endregion

	#region Methods

	private void DetailsToggle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (sender is not TextBlock toggle) return;
		// Clicks whose data context is not a work order row are ignored.
		if (toggle.DataContext is not WorkOrderSummaryViewModel vm) return;

		vm.IsExpanded = !vm.IsExpanded;
	}

	#endregion
}
