/*
 * Drives the setup wizard step where the user picks predefined vendors to copy into their account.
 * Navigating to the step loads the predefined list into AvailableVendors, the view fills
 * SelectedVendors, and each change to that collection re-checks whether NextCommand is enabled. On
 * Next, selected vendors whose trimmed, lower-cased names clash with existing vendors are renamed
 * through a modal input loop before being copied and renamed. The remaining selections are then
 * copied as they are. Finally, AvailableVendorsChangedEvent is published and the wizard moves on
 * to SetupCompleteView.
 */
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.VendorList;
using FendeVio.Modules.Main.UI.VendorManager;

namespace FendeVio.Modules.Main.UI.Setup
{
    public class SetupVendorsViewModel : BindableBase, INavigationAware
    {
        private readonly IApiClient apiClient;

        private readonly IRegionManager regionManager;
        private readonly IMessageDialog messageDialog;
        public readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Holds the predefined vendors offered for selection, and is replaced on every navigation
        /// to this view.
        /// </summary>
        private IEnumerable<Vendor> _availableVendors;
        public IEnumerable<Vendor> AvailableVendors
        {
            get { return _availableVendors; }
            set { SetProperty(ref _availableVendors, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private bool _canClick;
        public bool CanClick
        {
            get { return _canClick; }
            set { SetProperty(ref _canClick, value); }
        }

        /// <summary>
        /// Created with the view model, so the CollectionChanged handler below is attached to this
        /// first instance.
        /// </summary>
        private ObservableCollection<Vendor> _selectedVendors = new ObservableCollection<Vendor>();
        public ObservableCollection<Vendor> SelectedVendors
        {
            get { return _selectedVendors; }
            set { SetProperty(ref _selectedVendors, value); }
        }

        public SetupVendorsViewModel(IApiClient apiClient, 
            IRegionManager regionManager, 
            IMessageDialog messageDialog, IEventAggregator eventAggregator)
        {
            this.apiClient = apiClient;
            this.regionManager = regionManager;
            this.messageDialog = messageDialog;
            _eventAggregator = eventAggregator;

            // Without this, Next would stay in the enabled state it had when first queried,
            // because DelegateCommand does not watch the collection itself.
            SelectedVendors.CollectionChanged += SelectedVendors_CollectionChanged;
        }

        private void SelectedVendors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NextCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// async void: a failed fetch is caught and shown here, and IsBusy is always reset.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsBusy = true;
            try
            {
               // Returning true from IsNavigationTarget means Prism reuses this instance, so the
               // list is fetched again on every visit.
               AvailableVendors = await apiClient.Vendors.GetPredefinedAsync();
            }
            catch (Exception ex)
            {
                messageDialog.ShowException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private DelegateCommand _nextCommand;
        public DelegateCommand NextCommand
        {
            // Built on first access and then reused, so the CanExecuteChanged raised by the
            // collection handler reaches the same command the view is bound to.
            get { return _nextCommand ?? (_nextCommand = new DelegateCommand(NextCommandExecute, NextCommandCanExecute)); }
        }

        bool NextCommandCanExecute()
        {
            // At least one vendor must be selected
            return SelectedVendors.Count > 0;
        }

        async void NextCommandExecute()
        {
            IsBusy = true;

            try
            {
                // 1. Fetch all existing vendors
                List<Vendor> existingVendors = await apiClient.Vendors.GetAllAsync();
                // Names are compared trimmed and lower-cased, and null names stay null in the
                // list.
                var existingVendorNames = existingVendors
                    .Select(v => v.Name?.Trim().ToLower())
                    .ToList();

                // 2. Identify conflicting vendors
                List<Vendor> conflictingVendors = new List<Vendor>();
                foreach (var vendor in SelectedVendors)
                {
                    // Example: an existing "Acme" and a selected " ACME " both normalize to
                    // "acme", so the selected vendor counts as a conflict.
                    if (existingVendorNames.Contains(vendor.Name?.Trim().ToLower()))
                    {
                        conflictingVendors.Add(vendor);
                    }
                }

                // 3. If there are conflicts, prompt the user
                if (conflictingVendors.Any())
                {
                    // Build the list of suggested names, one per line
                    bool isValid = false;
                    Dictionary<string, string> userInput = new Dictionary<string, string>();
                    string validationErrorMessage = null;

                    // Generate suggested names once
                    var suggestedNames = new List<string>();
                    foreach (var vendor in conflictingVendors)
                    {
                        // A vendor with a null name is suggested a name based on "New Vendor".
                        string baseName = vendor.Name ?? "New Vendor";
                        // Every call is given a fresh collection of wrappers over all existing
                        // vendors, so each suggestion is checked against the existing names only,
                        // not against the other suggestions.
                        string newName = VendorNameValidation.GetAvailableVendorName(
                            new ObservableCollection<VendorViewModel>(
                                existingVendors.Select(v => new VendorViewModel(v))
                            ),
                            baseName);
                        suggestedNames.Add(newName);
                    }
                    // The suggestions are joined one per line so they can be parsed back with the
                    // line split below.
                    string suggestedNamesText = string.Join(Environment.NewLine, suggestedNames);

                    // The dialog is shown again with the latest validation message until the input
                    // passes, or until a null result (cancel) returns early. On cancel, the
                    // finally block still clears IsBusy, and nothing is copied or published.
                    while (!isValid)
                    {
                        // The key "Vendor Names" must match the one read back from the returned
                        // dictionary.
                        userInput = messageDialog.InputModal(
                            "Vendor Name Conflicts",
                            new Dictionary<string, string>
                            {
                                { "Vendor Names", suggestedNamesText }
                            },
                            "Copy Vendors",
                            validationErrorMessage);

                        // User canceled
                        if (userInput == null)
                            return;

                        string inputText = userInput["Vendor Names"];
                        if (string.IsNullOrWhiteSpace(inputText))
                        {
                            validationErrorMessage = "Vendor names must not be empty.";
                            continue;
                        }

                        // Splitting on both CR and LF and dropping empty entries turns "A\r\nB"
                        // into two names, because the empty piece between CR and LF is discarded.
                        var newNames = inputText
                            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                            .ToList();

                        // Validation: count and uniqueness
                        if (newNames.Count != conflictingVendors.Count)
                        {
                            validationErrorMessage = $"Please provide exactly {conflictingVendors.Count} vendor names (one per line).";
                            continue;
                        }
                        // Duplicates are found by their trimmed, lower-cased form, so "Acme" and "
                        // acme" are rejected together.
                        if (newNames.GroupBy(n => n.Trim().ToLower()).Where(g => g.Count() > 1).Select(g => g.Key).Any())
                        {
                            validationErrorMessage = "Vendor names must be unique. Please ensure no duplicate names.";
                            continue;
                        }

                        // Check for conflicts with current vendors
                        var currentVendorNames = existingVendors
                            .Select(v => v.Name?.Trim().ToLower())
                            .ToList();
                        // The check is repeated against the vendor list fetched at the start,
                        // because the user may type back a name that is already taken.
                        var conflictingNames = newNames
                            .Where(n => currentVendorNames.Contains(n.Trim().ToLower()))
                            .ToList();
                        if (conflictingNames.Any())
                        {
                            validationErrorMessage = "The following names are already in use: " + string.Join(", ", conflictingNames);
                            continue;
                        }

                        // All validations passed
                        for (int i = 0; i < conflictingVendors.Count; i++)
                        {
                            var vendorToCopy = conflictingVendors[i];
                            var newName = newNames[i].Trim();

                            // 1. Copy the vendor (new instance, new ID)
                            var newVendor = await apiClient.Vendors.CopyPredefinedAsync(vendorToCopy.Id);

                            // 2. Update the copy: set new name
                            newVendor.Name = newName;
                            await apiClient.Vendors.UpdateAsync(newVendor);
                        }

                        isValid = true;
                    }
                }

                // 4. Copy any remaining selected vendors that were not conflicts
                foreach (var vendor in SelectedVendors.ToList())
                {
                    // This is a reference check against the same Vendor instances taken from
                    // SelectedVendors, so vendors that were renamed above are not copied a second
                    // time.
                    if (!conflictingVendors.Contains(vendor))
                    {
                        await apiClient.Vendors.CopyPredefinedAsync(vendor.Id);
                    }
                }

                // Published only after every copy has finished, so subscribers that reload vendors
                // see the new copies.
                _eventAggregator.GetEvent<AvailableVendorsChangedEvent>().Publish();

                // 5. Proceed to next step
                regionManager.RequestNavigate("SetupWizardRegion", "SetupCompleteView");
            }
            catch (Exception ex)
            {
                messageDialog.ShowException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
