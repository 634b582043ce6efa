/*
 * Backs the create/edit contact form. OnNavigatedTo reads the request from the "request"
 * parameter, records the mode and puts a deep copy of the contact on Contact, so edits stay off
 * the caller's instance until saved. Save either updates the contact or adds it through the API
 * client, replacing Contact with the server result for an add. It then reconciles the team's My
 * Company setting and returns to the previous view with the contact. Any exception during save
 * becomes an error toast, and cancel goes back without a value.
 */
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.Contacts
{
    internal class ContactItemViewModel : ValidatableBindableBase,
        IWindowManagerAware,
        INavigationAware,
        IToasterAware
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly IMessageDialog _messageDialog;
        private ContactViewModel _contact;
        /// <summary>
        /// Set by OnNavigatedTo; Edit makes save update by id, and any other value makes it add.
        /// </summary>
        private ModificationMode _mode;
        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
   
        private readonly IApiClient _apiClient;

        public ContactItemViewModel(
            IApiClient apiClient,
            IUserSettingsService userSettingsService,
            IMessageDialog messageDialog)
        {
            _apiClient = apiClient;
            _userSettingsService = userSettingsService;
            _messageDialog = messageDialog;
        }
        public string Title { get; set; }
        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public ContactViewModel Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(SaveCommandExecute));

        /// <summary>
        /// Everything runs inside the try, so API or settings failures surface as a toast and the
        /// form stays open instead of navigating back.
        /// </summary>
        private async void SaveCommandExecute()
        {
            try
            {
                // Captured before the add path replaces Contact, so the new view model keeps the
                // radio state and ReconcileMyCompany sees the value chosen at save time.
                bool wasMyCompany = Contact.IsMyCompany;
                Models.Contact saved = Contact.ToModel();
                // Keep the new id on the VM and pass it back when navigating to the grid.
                if (_mode == ModificationMode.Edit)
                {
                    await _apiClient.Contacts.UpdateContactAsync(Contact.Id, saved);
                }
                else
                {
                    // When the API returns null, saved stays the sent model and Contact keeps its
                    // cleared id, so ReconcileMyCompany returns at its first check.
                    Models.Contact addedContact = await _apiClient.Contacts.AddContactAsync(saved);
                    if (addedContact != null)
                    {
                        Contact = new ContactViewModel(addedContact) { IsMyCompany = wasMyCompany };
                        saved = addedContact;
                    }
                }

                ReconcileMyCompany(wasMyCompany);
                // Receives the server copy after an add and the sent model after an edit.
                _userSettingsService.ReplaceMyCompanyContactIfCurrent(saved);

                // Passes the possibly replaced Contact, so after an add the caller gets the
                // server-assigned id.
                WindowManager?.GoBack(Contact);
            }
            catch (Exception exception)
            {
                QuickToaster?.ShowError(exception.Message);
            }
        }

        // Syncs the team's My Company setting to match the radio at save time.
        // No-op when the contact has no id.
        private void ReconcileMyCompany(bool isCheckedAtSaveTime)
        {
            if (string.IsNullOrEmpty(Contact.Id)) return;

            var settings = _userSettingsService.TeamWbpSettings;
            if (settings == null) return;

            string currentId = settings.MyCompanyContactId;
            // Ids compare case-insensitively, so "AB12" and "ab12" count as the same selection; an
            // empty current id never matches.
            bool isCurrentSelection = !string.IsNullOrEmpty(currentId)
                && string.Equals(currentId, Contact.Id, StringComparison.OrdinalIgnoreCase);

            // Checked and already current: nothing. Checked with another company set: prompt, then
            // replace. Checked with none set: set without prompting. Unchecked and current: clear.
            // Unchecked otherwise: nothing.
            if (isCheckedAtSaveTime)
            {
                if (isCurrentSelection) return; // no change

                if (!string.IsNullOrEmpty(currentId))
                {
                    // Confirm before overwriting a different company.
                    var existing = _userSettingsService.MyCompanyContact?.CompanyName ?? "the previous contact";
                    // Declining only skips the settings change; the contact is already saved and
                    // the caller still navigates back.
                    if (!_messageDialog.WarningPrompt(
                        $"Make \"{Contact.CompanyName}\" your team's My Company? This replaces \"{existing}\" on every report header across the team.",
                        "Change My Company?"))
                    {
                        return;
                    }
                }

                settings.MyCompanyContactId = Contact.Id;
                // The settings object is changed in place and then handed to the service to
                // persist.
                _userSettingsService.UpdateTeamWbpSettings(settings);
            }
            else if (isCurrentSelection)
            {
                // User unchecked after having been the My Company.
                settings.MyCompanyContactId = null;
                _userSettingsService.UpdateTeamWbpSettings(settings);
            }
        }

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelCommandExecute));

        private void CancelCommandExecute()
        {
            WindowManager?.GoBack();
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing parameter, or one of another type, returns early and leaves the previous
            // Contact, mode and Title in place.
            ContactItemViewNavigationRequest viewNavigationRequest = navigationContext.Parameters["request"] as ContactItemViewNavigationRequest;

            if (viewNavigationRequest == null)
                return;

            _mode = viewNavigationRequest.Mode;

            if (_mode == ModificationMode.Create)
            {
                if (viewNavigationRequest.Contact != null)
                {
                    // Clearing the id on the copy makes "create from existing" produce a new
                    // contact, because save takes the add path.
                    Contact = viewNavigationRequest.Contact.DeepCopy();
                    Contact.Id = null;
                    Contact.IsMyCompany = viewNavigationRequest.IsMyCompany;
                }
                else
                {
                    Contact = new ContactViewModel { IsMyCompany = viewNavigationRequest.IsMyCompany };
                }

                Title = "New Contact";
                return;
            }

            // For Edit with no contact, Contact and Title keep their previous values.
            if (viewNavigationRequest.Contact != null)
            {
                Contact = viewNavigationRequest.Contact.DeepCopy();
                Title = " Edit " + viewNavigationRequest.Contact.CompanyName;
            }
        }


    }
}
