/*
 * Shared vendor list state: selected and predefined vendors with their collections, a
 * CanBeReloaded flag, and a replaceable Reload action.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FendeVio.Modules.Main.UI.VendorList;

public interface ISharedViewModel: INotifyPropertyChanged
{
	VendorViewModel SelectedVendor { get; set; }
	VendorViewModel SelectedPredefinedVendor { get; set; }
	ObservableCollection<VendorViewModel> Vendors { get; }
	ObservableCollection<VendorViewModel> PredefinedVendors { get; }
	bool CanBeReloaded { get; set; }
	Action Reload { get; set; }
}
