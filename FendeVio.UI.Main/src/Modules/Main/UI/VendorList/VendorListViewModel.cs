/*
 * Loads vendors and predefined vendors from the API client, sorts them by name and exposes them
 * for binding, along with commands to show an error message and open a vendor's website. Once a
 * SharedViewModel is assigned, the lists come from it, selections are pushed to it, and it gets
 * the Reload delegate, after which a reload runs at once. TasksCount tracks reloads that are
 * running and drives the shared model's CanBeReloaded flag. Selecting a vendor in one list clears
 * the selection in the other. VendorViewModel wraps a Vendor model, turning its logo bytes into an
 * image and its website text into an absolute Uri.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Core.Interop;
using FluentValidation;
using CalvaVex.MVVM.Dialogs;

namespace FendeVio.Modules.Main.UI.VendorList
{
    public class VendorListViewModel : BindableBase
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IInteropService _interopService;
        private readonly IEventAggregator _eventAggregator;
        private readonly Data.Services.IApiClient _apiClient;

        /// <summary>
        /// Local lists, used only while no shared view model is set.
        /// </summary>
        private readonly ObservableCollection<VendorViewModel> _vendors = new ObservableCollection<VendorViewModel>();
        private readonly ObservableCollection<VendorViewModel> _predefinedVendors = new ObservableCollection<VendorViewModel>();

        private VendorViewModel _selectedVendor;
        private VendorViewModel _selectedPredefinedVendor;
        private int _tasksCount;
        private ISharedViewModel _sharedViewModel;

        private bool _showPredefinedVendors;
        private bool _isUpdating;

        public VendorListViewModel(IMessageDialog messageDialog, IInteropService interopService, IEventAggregator eventAggregator, Data.Services.IApiClient apiClient)
        {
            _messageDialog = messageDialog;
            _interopService = interopService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;

            // ShowError can run only for non-blank text, as decided by CanShowError.
            ShowError = new DelegateCommand<string>(ShowErrorAction, CanShowError);
            ShowWebSite = new DelegateCommand<Uri>(ShowWebSiteAction);
        }

        /// <summary>
        /// Returns the shared list when one exists, otherwise the local one.
        /// OnSharedViewModelChanged raises this property again so that bindings switch over.
        /// </summary>
        public ObservableCollection<VendorViewModel> Vendors
        {
            get { return _sharedViewModel?.Vendors ?? _vendors; }
        }

        public ObservableCollection<VendorViewModel> PredefinedVendors
        {
            get { return _sharedViewModel?.PredefinedVendors ?? _predefinedVendors; }
        }

        public VendorViewModel SelectedVendor
        {
            get { return _selectedVendor; }
            set { SetProperty(ref _selectedVendor, value, OnSelectedVendorChanged); }
        }

        public VendorViewModel SelectedPredefinedVendor
        {
            get { return _selectedPredefinedVendor; }
            set { SetProperty(ref _selectedPredefinedVendor, value, OnSelectedPredefinedVendorChanged); }
        }

        /// <summary>
        /// Raised through OnTasksCountChanged on every change. Overlapping reloads each add one, so
        /// the count can go above 1.
        /// </summary>
        public int TasksCount
        {
            get { return _tasksCount; }
            set { SetProperty(ref _tasksCount, value, OnTasksCountChanged); }
        }

        public ISharedViewModel SharedViewModel
        {
            get { return _sharedViewModel; }
            set { SetProperty(ref _sharedViewModel, value, OnSharedViewModelChanged); }
        }

        public bool ShowPredefinedVendors
        {
            get { return _showPredefinedVendors; }
            set { SetProperty(ref _showPredefinedVendors, value); }
        }

        public bool IsUpdating
        {
            get { return _isUpdating; }
            set { SetProperty(ref _isUpdating, value); }
        }

        public DelegateCommand<string> ShowError { get; }

        public DelegateCommand<Uri> ShowWebSite { get; }

        private static bool CanShowError(string error)
        {
            return !string.IsNullOrWhiteSpace(error);
        }

        private void ShowWebSiteAction(Uri uri)
        {
            if (uri != null)
                _interopService.OpenBrowser(uri);
        }

        private void ShowErrorAction(string error)
        {
            _messageDialog.ShowMessage(
                error,
                "Error");
        }

        /// <summary>
        /// Returns early on null. Setting SelectedVendor to null from the other handler therefore
        /// does not clear the predefined selection again. For example, picking vendor A sets
        /// SelectedPredefinedVendor to null, that handler returns early, and the shared model
        /// receives A.
        /// </summary>
        private void OnSelectedVendorChanged()
        {
            if (SelectedVendor == null)
                return;

            SelectedPredefinedVendor = null;
            RaisePropertyChanged(nameof(SelectedPredefinedVendor));

            if (_sharedViewModel != null)
                _sharedViewModel.SelectedVendor = _selectedVendor;

            RaisePropertyChanged(nameof(SelectedVendor));
        }

        /// <summary>
        /// Mirrors OnSelectedVendorChanged for the predefined list, with the same early return on
        /// null.
        /// </summary>
        private void OnSelectedPredefinedVendorChanged()
        {
            if (SelectedPredefinedVendor == null)
                return;

            SelectedVendor = null;
            RaisePropertyChanged(nameof(SelectedVendor));

            if (_sharedViewModel != null)
                _sharedViewModel.SelectedPredefinedVendor = _selectedPredefinedVendor;

            RaisePropertyChanged(nameof(SelectedPredefinedVendor));
        }

        /// <summary>
        /// The shared model can be reloaded only when no reload is running. For example, the count
        /// goes 0 to 1 and sets the flag false, then back to 0 and sets it true. Changes made
        /// before a shared model is set are not passed on.
        /// </summary>
        private void OnTasksCountChanged()
        {
            if (_sharedViewModel != null)
                _sharedViewModel.CanBeReloaded = (TasksCount <= 0);
        }

        /// <summary>
        /// Raises both list properties so bindings move to the new source, then hands over the
        /// Reload delegate and loads at once.
        /// </summary>
        private void OnSharedViewModelChanged()
        {
            RaisePropertyChanged(nameof(Vendors));
            RaisePropertyChanged(nameof(PredefinedVendors));

            if (_sharedViewModel != null)
            {
                _sharedViewModel.Reload = Reload;

                Reload();
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it, and every exception is caught inside. Both
        /// requests finish before the lists are cleared, so if either one throws, the existing
        /// lists stay as they were.
        /// </summary>
        private async void Reload()
        {
            TasksCount++;
            IsUpdating = true;

            try
            {
                var vendors = await _apiClient.Vendors.GetAllAsync();
                var predefinedVendors = await _apiClient.Vendors.GetPredefinedAsync();

                Vendors.Clear();
                PredefinedVendors.Clear();

                // Both lists are sorted by Name in ascending order with the default string
                // comparer.
                vendors = vendors.OrderBy(x => x.Name).ToList();
                var sortedPredefinedVendors = predefinedVendors.OrderBy(x => x.Name).ToList();

                foreach (var vendor in sortedPredefinedVendors)
                    PredefinedVendors.Add(new VendorViewModel(vendor));

                foreach (var vendor in vendors)
                    Vendors.Add(new VendorViewModel(vendor));

                // When there is exactly one vendor, it is selected automatically, which also
                // passes it to the shared model through OnSelectedVendorChanged.
                if (Vendors.Count == 1)
                    SelectedVendor = Vendors[0];
            }
            catch (Exception)
            {
                _messageDialog.ShowMessage("Cannot load vendors", "Error");
            }
            finally
            {
                // Runs on success and on failure, so each increment made above is undone.
                TasksCount--;
                IsUpdating = false;
            }
        }
    }

    /// <summary>
    /// Bindable wrapper around one Vendor model. Its own properties copy the model's values, so
    /// later changes to the model appear only after UpdateWith is called.
    /// </summary>
    public sealed class VendorViewModel : BindableBase
    {
        private string _id;
        private string _name;
        private string _revision;
        private Uri _uri;
        private System.Windows.Media.Imaging.BitmapImage _image;
        private int _progress;
        private string _error;

        public string Id
        {
            get { return _id; }
            // Changing Id also notifies IsNewVendor, which depends on it.
            set { SetProperty(ref _id, value, () => RaisePropertyChanged(nameof(IsNewVendor))); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Revision
        {
            get { return _revision; }
            set { SetProperty(ref _revision, value); }
        }

        public Uri Uri
        {
            get { return _uri; }
            set { SetProperty(ref _uri, value); }
        }

        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }

        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public string Error
        {
            get { return _error; }
            // Changing Error also notifies HasError, which depends on it.
            set { SetProperty(ref _error, value, () => RaisePropertyChanged(nameof(HasError))); }
        }

        public string DatasetId { get; set; }

        public bool HasError
        {
            get { return !string.IsNullOrWhiteSpace(_error); }
        }

        public bool IsNewVendor
        {
            // True only for an empty string Id. A null Id gives false.
            get { return (Id == string.Empty); }
        }

        /// <summary>
        /// Id and DatasetId are set only here. UpdateWith leaves them alone, so a refresh keeps the
        /// vendor's identity.
        /// </summary>
        public VendorViewModel(FendeVio.Models.Vendor vendor)
        {
            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }

            Id = vendor.Id;
            DatasetId = vendor.DatasetId;
            UpdateWith(vendor);
        }

        public void UpdateWith(FendeVio.Models.Vendor vendor)
        {
            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }

            Name = vendor.Name;

            // The image is converted only when there are logo bytes, and a decoding failure sets
            // Image to null. With no bytes, Image keeps its earlier value.
            if (vendor.LogoImage != null && vendor.LogoImage.Length > 0)
            {
                try
                {
                    this.Image = FendeVio.Data.Helpers.ByteArrayToBitmapImage(vendor.LogoImage);
                }
                catch
                {
                    this.Image = null;
                }
            }

            Revision = vendor.Revision;

            string website = vendor.Website;
            if (!string.IsNullOrEmpty(website) && !website.StartsWith("http://") && !website.StartsWith("https://"))
            {
                website = "http://" + website;
            }

            // TryCreate writes straight into _uri and bypasses SetProperty, so the change must be
            // announced by hand. On failure, including a null or empty website, _uri becomes null
            // and no notification is raised.
            if (Uri.TryCreate(website, UriKind.Absolute, out _uri))
            {
                RaisePropertyChanged(nameof(Uri));
            }
        }
    }
}
