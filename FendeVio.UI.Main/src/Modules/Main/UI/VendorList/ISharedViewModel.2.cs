/*
 * Declares vendor state shared between views, with change notification. It holds the selected and
 * predefined vendor selections, their observable lists, and a settable Reload delegate with a
 * CanBeReloaded flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FendeVio.Modules.Main.UI.VendorList
{
    public interface ISharedViewModel : INotifyPropertyChanged
    {
        VendorViewModel SelectedVendor { get; set; }
        VendorViewModel SelectedPredefinedVendor { get; set; }
        ObservableCollection<VendorViewModel> Vendors { get; }
        ObservableCollection<VendorViewModel> PredefinedVendors { get; }

        bool CanBeReloaded { get; set; }
        Action Reload { get; set; }
    }
}
