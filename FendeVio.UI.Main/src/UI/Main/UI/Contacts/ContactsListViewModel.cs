/*
 * Backs a grid of the team's contacts fetched through the API client. Navigating to the view
 * reloads the whole list and marks the contact whose id matches the team's my-company setting.
 * Cell edits are saved per row by id. Add and edit open ContactItemView as a dialog and put the
 * view model it returns into the list. Delete asks for confirmation before calling the API. API
 * failures are reported through QuickToaster and never rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.Contacts
{
    /// <summary>
    /// The team's contacts in a grid: a committed cell edit saves its row; add and edit go through
    /// ContactItemView.
    /// </summary>
    public class ContactsListViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IApiClient _apiClient;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IMessageDialog _messageDialog;

        private ContactViewModel _selectedContact;
        private int _displayedResults;
        private int _totalResults;
        private DelegateCommand<string> _saveCommand;
        private DelegateCommand _addCommand;
        private DelegateCommand _editCommand;
        private DelegateCommand _deleteCommand;

        public ContactsListViewModel(IApiClient apiClient, IUserSettingsService userSettingsService, IMessageDialog messageDialog)
        {
            _apiClient = apiClient;
            _userSettingsService = userSettingsService;
            _messageDialog = messageDialog;
        }

        /// <summary>
        /// Set by the host through the aware interfaces. When WindowManager is null, add and edit
        /// do nothing, and when QuickToaster is null, errors are not shown.
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public ObservableCollection<ContactViewModel> Contacts { get; } = new ObservableCollection<ContactViewModel>();

        public ContactViewModel SelectedContact
        {
            get => _selectedContact;
            set => SetProperty(ref _selectedContact, value);
        }

        public int DisplayedResults
        {
            get => _displayedResults;
            set => SetProperty(ref _displayedResults, value);
        }

        public int TotalResults
        {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }

        /// <summary>
        /// Saves the contact with the given id (the row a cell edit committed on).
        /// </summary>
        public DelegateCommand<string> SaveCommand => _saveCommand ??= new DelegateCommand<string>(async id => await SaveContactAsync(id));

        public DelegateCommand AddCommand => _addCommand ??= new DelegateCommand(AddContact);

        public DelegateCommand EditCommand => _editCommand ??= new DelegateCommand(EditContact);

        public DelegateCommand DeleteCommand => _deleteCommand ??= new DelegateCommand(async () => await DeleteContactAsync());

        public async Task LoadContactsAsync()
        {
            try
            {
                // The list is cleared only after the fetch returns, so a failed fetch leaves the
                // previous contacts shown. A null result empties the grid.
                var contacts = await _apiClient.Contacts.GetAllContactsAsync();
                string myCompanyId = _userSettingsService.TeamWbpSettings?.MyCompanyContactId;
                Contacts.Clear();
                foreach (var contact in contacts ?? new())
                {
                    // The my-company match ignores case, and a missing or empty setting marks no
                    // contact.
                    Contacts.Add(new ContactViewModel(contact)
                    {
                        IsMyCompany = !string.IsNullOrEmpty(myCompanyId) && string.Equals(myCompanyId, contact.Id, StringComparison.OrdinalIgnoreCase)
                    });
                }
            }
            catch (Exception exception)
            {
                QuickToaster?.ShowError(exception.Message);
            }
        }

        public async Task SaveContactAsync(string id)
        {
            // Ids are matched with ordinal string equality, and an id that no row has makes the
            // save do nothing.
            var contact = Contacts.FirstOrDefault(c => c.Id == id);
            if (contact == null) return;

            try
            {
                var saved = contact.ToModel();
                await _apiClient.Contacts.UpdateContactAsync(id, saved);
                // This call runs only after the update succeeds, so the saved model reaches the
                // settings service only when the API accepted it.
                _userSettingsService.ReplaceMyCompanyContactIfCurrent(saved);
            }
            catch (Exception exception)
            {
                QuickToaster?.ShowError(exception.Message);
            }
        }

        private void AddContact()
        {
            var parameters = new NavigationParameters
            {
                { "request", new ContactItemViewNavigationRequest(ModificationMode.Create, null) }
            };
            // A ContactViewModel result is added and selected. Any other result leaves the list
            // unchanged.
            if (WindowManager?.ShowDialog("ContactItemView", parameters) is ContactViewModel added)
            {
                Contacts.Add(added);
                SelectedContact = added;
            }
        }

        private void EditContact()
        {
            if (SelectedContact == null) return;

            var parameters = new NavigationParameters
            {
                { "request", new ContactItemViewNavigationRequest(ModificationMode.Edit, SelectedContact) }
            };
            if (WindowManager?.ShowDialog("ContactItemView", parameters) is ContactViewModel edited)
            {
                // The edited view model takes the old one's slot, so the row keeps its position in
                // the grid.
                int index = Contacts.IndexOf(SelectedContact);
                Contacts[index] = edited;
                SelectedContact = edited;
            }
        }

        private async Task DeleteContactAsync()
        {
            // The selection is captured before awaiting, so the contact removed afterwards is the
            // one the user confirmed, even if the selection changes during the call. It leaves the
            // list only after the API delete succeeds.
            var contact = SelectedContact;
            if (contact?.Id == null) return;
            if (!_messageDialog.WarningPrompt($"Delete \"{contact.CompanyName}\"?", "Delete Contact")) return;

            try
            {
                await _apiClient.Contacts.DeleteContactAsync(contact.Id);
                Contacts.Remove(contact);
            }
            catch (Exception exception)
            {
                QuickToaster?.ShowError(exception.Message);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// This is async void to fit the void navigation callback. LoadContactsAsync catches its
        /// own exceptions, so none escape from here.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            await LoadContactsAsync();
        }
    }
}
