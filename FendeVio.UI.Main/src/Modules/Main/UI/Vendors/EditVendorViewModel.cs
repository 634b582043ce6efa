/*
 * Drives the create/edit vendor form that is reached with an EditVendorNavigationRequest.
 * OnNavigatedTo either builds a blank vendor for the current dataset or loads the existing one
 * through the API, wraps it in a VendorWrapper and listens for its error state. Save validates,
 * trims the text fields, creates or updates the vendor, attaches it to the open job and goes back
 * with the saved model. OnNavigatedFrom removes the handler that OnNavigatedTo added.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Main.Vendors;
using FendeVio.Data.Services;
using System.Windows;

namespace FendeVio.Modules.Main.UI.Vendors
{
    public class EditVendorViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private bool _isCustomVendor;
        private string _title;
        private bool _isBusy;
        private ModificationMode _mode;
        private Visibility _cancelButtonVisibility;
        private Visibility _startEditingCheckboxVisibility;
        private VendorWrapper _vendor;

        public EditVendorViewModel(IErrorLogger errorLogger, 
                                   IEventAggregator eventAggregator,
                                   IAppService appService,
                                   ApiClient apiClient)
        {
            // Dropdown choices are built once per instance: currency codes, a bool where true
            // means metric, and the part suffix styles.
            Currencies = new List<DropdownItem>
            {
                new("USD", "USD $"),
                new("CAD", "CAD $"),
                new("MXN", "MXN $")
            };
            SystemsOfMeasure = new List<DropdownItem>
            {
                new(false, "Imperial"), new(true, "Metric"),
            };
            PartSuffixStyles = new List<DropdownItem>
            {
                new(PartSuffixStyle.FinishCode, "Standard (finish code only)"),
                new(PartSuffixStyle.ObeFinishAndLength, "Oldcastle Style (finish + length code)"),
            };
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _appService = appService;
            _apiClient = apiClient;
            _title = "Vendor Details";
        }

        public bool IsCustomVendor
        {
            get => _isCustomVendor;
            set => SetProperty(ref _isCustomVendor, value);
        }

        public List<DropdownItem> Currencies { get; }
        public List<DropdownItem> SystemsOfMeasure { get; }
        public List<DropdownItem> PartSuffixStyles { get; }

        public IWindowManager WindowManager { get; set; }
        
        /// <summary>
        /// Gets or sets the title of the view.
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the view is in busy state.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ModificationMode Mode
        {
            get => _mode;
            set
            {
                // IsInCreateMode is derived from Mode, so it is raised after every assignment,
                // even when the mode is unchanged.
                SetProperty(ref _mode, value);
                RaisePropertyChanged(nameof(IsInCreateMode));
            }
        }

        public bool IsInCreateMode => Mode == ModificationMode.Create;

        public Visibility CancelButtonVisibility
        {
            get => _cancelButtonVisibility;
            set => SetProperty(ref _cancelButtonVisibility, value);
        }

        public Visibility StartEditingCheckboxVisibility
        {
            get => _startEditingCheckboxVisibility;
            set => SetProperty(ref _startEditingCheckboxVisibility, value);
        }

        public VendorWrapper Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        public void OnNavigatedFrom(NavigationContext context)
        {
            if (Vendor is not null)
                Vendor.PropertyChanged -= VendorPropertyChangedHandler;
        }

        /// <summary>
        /// Returning false makes Prism create a new instance for every navigation instead of
        /// reusing this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext context) => false;

        public async void OnNavigatedTo(NavigationContext context)
        {
            try
            {
                // The request must be passed under the "request" key. A missing or mismatched
                // parameter throws, and the catch below reports it.
                var request = (EditVendorNavigationRequest)context.Parameters["request"];
                Mode = request.Mode;

                if (Mode == ModificationMode.Create)
                {
                    Vendor = new VendorWrapper(new Vendor(null, null)
                    {
                        DatasetId = _appService.DatasetId
                    });
                    // The fresh wrapper starts with its validation errors cleared, so the blank
                    // form is not flagged before the user types.
                    Vendor.ClearErrors();
                    
                    Title = "Create Vendor";
                    CancelButtonVisibility = Visibility.Visible;
                    StartEditingCheckboxVisibility = Visibility.Visible;
                    // IsCustomVendor is set only here, so on the edit path it keeps its previous
                    // value.
                    IsCustomVendor = true;
                }
                else
                {
                    // The null-forgiving id relies on EditVendorNavigationRequest choosing Edit
                    // only when an id was given.
                    var existingVendor = await _apiClient.Vendors.GetByIdAsync(request.VendorId!);
                    Vendor = new VendorWrapper(existingVendor);
                    
                    Title = "Edit Vendor";
                    CancelButtonVisibility = Visibility.Visible;
                    StartEditingCheckboxVisibility = Visibility.Hidden;
                }

                // The handler is attached only after Vendor is assigned, and OnNavigatedFrom
                // detaches it. The explicit raise refreshes Save for the new wrapper.
                SaveCommand.RaiseCanExecuteChanged();
                Vendor.PropertyChanged += VendorPropertyChangedHandler;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        private void VendorPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VendorWrapper.HasErrors))
                SaveCommand.RaiseCanExecuteChanged();
        }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        public void Cancel()
        {
            // Going back passes no result, unlike Save, which passes the saved model.
            WindowManager.GoBack();
        }

        private DelegateCommand _saveCommand;
        /// <summary>
        /// ObservesProperty re-evaluates CanSave whenever Vendor is replaced. Changes to the
        /// wrapper's HasErrors raise it through the handler above.
        /// </summary>
        public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(Save, CanSave).ObservesProperty(() => Vendor);

        
        private bool CanSave() => Vendor != null;
        private async void Save()
        {
            try
            {
                if (Vendor == null)
                    return;

                // Validation errors stop the save before IsBusy is set, and the finally block
                // still sets IsBusy to false.
                Vendor.Validate();
                if (Vendor.HasErrors) return;
                IsBusy = true;

                TrimWhiteSpaces(Vendor);
                AddHttpToWebsiteUrl(Vendor.Model);

                // A vendor without an id is created, and the wrapper takes the model returned by
                // the API, so the later steps use that model. Any other vendor is updated.
                if (Vendor.Id == null)
                {
                    var createdVendor = await _apiClient.Vendors.CreateAsync(Vendor.Model);
                    Vendor.Model = createdVendor;
                }
                else
                {
                    await _apiClient.Vendors.UpdateAsync(Vendor.Model);
                }

                // When a job is open, the saved vendor becomes that job's vendor.
                if (_appService.Job != null)
                    _appService.Job.Vendor = Vendor.Model;

                // The saved model is passed back to the previous view. IsBusy is reset in finally,
                // so it is also cleared when an exception is thrown.
                WindowManager.GoBack(Vendor.Model);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public static void AddHttpToWebsiteUrl(Vendor vendor)
        {
            if (vendor == null)
                return;

            if (!string.IsNullOrEmpty(vendor.Website))
            {
                if (!vendor.Website.Contains("https://") && !vendor.Website.Contains("http://"))
                    vendor.Website = $"https://{vendor.Website}";
            }else
            {
                vendor.Website = null;
            }
        }
        
        private void TrimWhiteSpaces(VendorWrapper vendor)
        {
            // Null fields stay null, and only leading and trailing white space is removed.
            vendor.Name = vendor.Name?.Trim();
            vendor.Contact = vendor.Contact?.Trim();
            vendor.Address1 = vendor.Address1?.Trim();
            vendor.Address2 = vendor.Address2?.Trim();
            vendor.Email = vendor.Email?.Trim();
            vendor.Website = vendor.Website?.Trim();
        }
    }
}
