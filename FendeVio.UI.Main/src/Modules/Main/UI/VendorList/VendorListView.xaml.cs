/*
 * A code-behind for a vendor list view that copies its bound `SharedViewModel` into the view model
 * held in `DataContext`, together with the `ShowPredefinedVendors` flag, each time
 * `SharedViewModel` changes.
 */
using System.Windows;

namespace FendeVio.Modules.Main.UI.VendorList
{
    public partial class VendorListView
    {
        private bool _showPredefinedVendors;

        private static void OnSharedViewModelChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            // `ShowPredefinedVendors` is a plain property, so it reaches the view model only here;
            // a value set after `SharedViewModel` has been assigned is not forwarded until
            // `SharedViewModel` changes again.
            var control = (VendorListView)dependencyObject;
            control.ViewModel.SharedViewModel = control.SharedViewModel;
            control.ViewModel.ShowPredefinedVendors = control.ShowPredefinedVendors;
        }

        public static readonly DependencyProperty SharedViewModelProperty = DependencyProperty
            .Register("SharedViewModel", typeof(ISharedViewModel), typeof(VendorListView),
                new UIPropertyMetadata(null, OnSharedViewModelChanged));

        public ISharedViewModel SharedViewModel
        {
            get => (ISharedViewModel)GetValue(SharedViewModelProperty);
            set => SetValue(SharedViewModelProperty, value);
        }

        public bool ShowPredefinedVendors
        {
            get => _showPredefinedVendors;
            set => _showPredefinedVendors = value;
        }

        /// <summary>
        /// This cast throws if `DataContext` is set to some other type, and it returns null before
        /// any `DataContext` is set.
        /// </summary>
        public VendorListViewModel ViewModel => (VendorListViewModel)DataContext;

        public VendorListView()
        {
            InitializeComponent();
        }
    }
}
