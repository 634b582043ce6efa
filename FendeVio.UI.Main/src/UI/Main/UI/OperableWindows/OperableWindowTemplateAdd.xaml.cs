/*
 * Drives the list of operable window templates. On navigation it loads every template for the
 * dataset from the API, creating any missing defaults first, and wraps each model in the view
 * model that matches its concrete type. The add, edit, copy, delete and inline-save commands
 * either call the API or open the add/edit dialog through WindowManager, then reload Items or
 * replace the changed row. SelectedItem gates the edit, copy, delete and select commands, which
 * re-evaluate whenever it changes. Errors are logged through IErrorLogger, and only a failed load
 * also shows a toast.
 */
using CalvaVex.MVVM.Dialogs;
using ToastNotifications.Messages;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class OperableWindowTemplateListViewModel : FractionViewModel, INavigationAware, IWindowManagerAware,
    IToasterAware
{
    private readonly IAppService _appService;
    private readonly IMessageDialog _messageDialog;
    private readonly IEventAggregator _eventAggregator;
    private readonly IGridSortService _gridSortService;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private int _displayedResults;
    private int _totalResults;
    private bool _isBusy;
    private ObservableCollection<OperableWindowTemplateViewModel> _items;
    private OperableWindowTemplateViewModel _selectedItem;
    private List<OperableWindowTemplateViewModel> _selectedItems;
    private bool _isPickerMode;

    /// <summary>
    /// Items starts as an empty collection, so bindings and the Clear in LoadItems never see null.
    /// </summary>
    public OperableWindowTemplateListViewModel(IMessageDialog messageDialog,
        IEventAggregator eventAggregator, IAppService appService,
        ILocalUserSettingsService localUserSettingsService, IGridSortService gridSortService, IApiClient apiClient,
        IErrorLogger errorLogger) : base(localUserSettingsService, eventAggregator)
    {
        _messageDialog = messageDialog;
        _eventAggregator = eventAggregator;
        _appService = appService;
        _gridSortService = gridSortService;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        Items = new ObservableCollection<OperableWindowTemplateViewModel>();
    }

    /// <summary>
    /// WindowManager and the notifiers are settable properties, not constructor arguments. The add,
    /// edit and select commands use WindowManager without a null check, so it must be assigned
    /// before they run.
    /// </summary>
    public IWindowManager WindowManager { get; set; }

    public Notifier Toaster { get; set; }
    public Notifier QuickToaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    private string _title = "Operable Window Templates";

    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    public int DisplayedResults
    {
        get { return _displayedResults; }
        set { SetProperty(ref _displayedResults, value); }
    }

    public int TotalResults
    {
        get { return _totalResults; }
        set { SetProperty(ref _totalResults, value); }
    }

    /// <summary>
    /// Set to true for the whole of LoadItems, including default seeding. It is reset in finally,
    /// so a failed load does not leave it set.
    /// </summary>
    public bool IsBusy
    {
        get { return _isBusy; }
        set { SetProperty(ref _isBusy, value); }
    }

    public ObservableCollection<OperableWindowTemplateViewModel> Items
    {
        get { return _items; }
        set { SetProperty(ref _items, value); }
    }

    public OperableWindowTemplateViewModel SelectedItem
    {
        get { return _selectedItem; }
        set { SetProperty(ref _selectedItem, value); }
    }

    public List<OperableWindowTemplateViewModel> SelectedItems
    {
        get { return _selectedItems; }
        set { SetProperty(ref _selectedItems, value); }
    }

    public bool IsPickerMode
    {
        get { return _isPickerMode; }
        set { SetProperty(ref _isPickerMode, value); }
    }

    /// <summary>
    /// Always returns true, so Prism reuses this instance for every navigation to the view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Every arrival reloads Items, which matters because the same instance is reused across
    /// navigations. The "request" parameter is cast directly, so it must be an
    /// OperableWindowTemplateListViewNavigationRequest.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        var request =
            (OperableWindowTemplateListViewNavigationRequest)navigationContext.Parameters[
                "request"];
        // Only the Select picker mode counts as picking; every other PickerMode shows the
        // plain list.
        IsPickerMode = request.PickerMode == PickerMode.Select;
        await LoadItems();
    }

    /// <summary>
    /// Cases in the switch are tried in order, so a model that matches more than one is wrapped by
    /// the first matching case. A model matching none of the three cases is skipped and does not
    /// appear in the list.
    /// </summary>
    private async Task LoadItems()
    {
        IsBusy = true;
        try
        {
            var templates = await _apiClient.OperableWindowTemplates.GetAllByDatasetIdAsync();

            // Seed missing defaults if not all 5 are present
            if (templates.Count < 5)
            {
                await SeedDefaultTemplatesAsync(templates);
                // The list is fetched again so that Items includes whatever seeding created.
                // Because seeding runs whenever fewer than five templates come back, a deleted
                // default whose description no longer exists is created again on the next load.
                templates = await _apiClient.OperableWindowTemplates.GetAllByDatasetIdAsync();
            }

            // Items is cleared only after the fetch succeeds, so an API failure keeps the previous
            // rows on screen.
            Items.Clear();
            foreach (var item in templates)
            {
                switch (item)
                {
                    case SlidingWindowTemplate sw:
                        Items.Add(new SlidingWindowTemplateViewModel(sw));
                        break;
                    case HungWindowTemplate hw:
                        Items.Add(new HungWindowTemplateViewModel(hw));
                        break;
                    case StandardPanelWindowTemplate sp:
                        Items.Add(new StandardPanelWindowTemplateViewModel(sp));
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // The toast shows the full exception text, not just its message. If QuickToaster is
            // unset, only the log records the error.
            QuickToaster?.ShowError($"Error loading window templates: {ex}");
            _errorLogger.Log(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Defaults are matched to existing templates by Description, ignoring case, and any default
    /// without a match is created. Example: an existing template described "casement a" suppresses
    /// a default described "Casement A". Each create is attempted separately, so one failure is
    /// logged and the remaining defaults are still created.
    /// </summary>
    private async Task SeedDefaultTemplatesAsync(IEnumerable<OperableWindowTemplate> existing)
    {
        var existingDescriptions = existing.Select(t => t.Description).ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var template in OperableWindowTemplateDefaults.GetDefaults())
        {
            if (!existingDescriptions.Contains(template.Description))
            {
                try
                {
                    await _apiClient.OperableWindowTemplates.CreateAsync(template);
                }
                catch (Exception ex)
                {
                    _errorLogger.Log(ex);
                }
            }
        }
    }

    private DelegateCommand _addCommand;

    /// <summary>
    /// The command is created on first access and then cached. It has no CanExecute, so it stays
    /// enabled.
    /// </summary>
    public DelegateCommand AddCommand => _addCommand ?? (_addCommand = new DelegateCommand(AddNewWindowTemplate));

    /// <summary>
    /// The dialog's result is discarded, and LoadItems runs once ShowDialog returns, whatever the
    /// user did in the dialog.
    /// </summary>
    private async void AddNewWindowTemplate()
    {
        NavigationParameters navParams = new NavigationParameters();
        navParams.Add("request", new OperableWindowTemplateAddNavigationRequest(ModificationMode.Create, ObjectScope.Catalog, null));
        var _ = (OperableWindowTemplateViewModel)WindowManager.ShowDialog(nameof(OperableWindowTemplateAddView), navParams);
        await LoadItems();
    }

    private DelegateCommand _editCommand;

    /// <summary>
    /// ObservesProperty makes Prism re-evaluate HasSelectedItem whenever SelectedItem changes.
    /// </summary>
    public DelegateCommand EditCommand =>
        _editCommand ?? (_editCommand =
            new DelegateCommand(EditWindowTemplate, HasSelectedItem).ObservesProperty(() => SelectedItem));

    /// <summary>
    /// A null result from the dialog means nothing is updated. Otherwise the returned view model
    /// replaces the selected row in place. If that row is no longer in Items, the list is reloaded
    /// and the row is found again by Id, and SelectedItem becomes null if the Id is missing.
    /// </summary>
    private async void EditWindowTemplate()
    {
        NavigationParameters navParams = new NavigationParameters();
        navParams.Add("request",
            new OperableWindowTemplateAddNavigationRequest(ModificationMode.Edit, ObjectScope.Catalog, SelectedItem));
        var wt = (OperableWindowTemplateViewModel)WindowManager.ShowDialog(
            nameof(OperableWindowTemplateAddView), navParams);
        if (wt != null)
        {
            var index = Items.IndexOf(SelectedItem);
            if (index == -1)
            {
                await LoadItems();
                SelectedItem = Items.FirstOrDefault(x => x.Id == wt.Id);
            }
            else
            {
                Items[index] = wt;
                SelectedItem = wt;
            }

            // The summary is regenerated so that it reflects the panels of the returned view
            // model.
            SelectedItem?.GenerateCharacteristicsDescription();
        }
    }

    private DelegateCommand _deleteCommand;

    public DelegateCommand DeleteCommand => _deleteCommand ??
                                            (_deleteCommand =
                                                new DelegateCommand(DeleteWindowTemplate,
                                                        CanDeleteWindowTemplate)
                                                    .ObservesProperty(() => SelectedItem));

    private DelegateCommand<string> _saveCommand;

    public DelegateCommand<string> SaveCommand =>
        _saveCommand ?? (_saveCommand = new DelegateCommand<string>(SaveCellEdit));

    /// <summary>
    /// Called with the row id after an inline cell edit. An unknown id is ignored. Exceptions are
    /// logged.
    /// </summary>
    private async void SaveCellEdit(string id)
    {
        // The whole row is sent through ToModel, not just the edited cell, so any other pending
        // changes on that row are saved as well.
        var item = Items.FirstOrDefault(x => x.Id == id);
        if (item != null)
        {
            try
            {
                await _apiClient.OperableWindowTemplates.UpdateAsync(item.ToModel());
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
            }
        }
    }

    private bool HasSelectedItem()
    {
        return SelectedItem != null;
    }

    private bool CanDeleteWindowTemplate()
    {
        return SelectedItem != null;
    }

    /// <summary>
    /// The row is removed only after the API delete succeeds, so a failed delete leaves it listed.
    /// Selection then moves to the first remaining row, or to null when the list is empty, which
    /// disables the commands bound to the selection.
    /// </summary>
    private async void DeleteWindowTemplate()
    {
        var result =
            _messageDialog.Prompt("Are you sure you want to delete this window template?",
                "Delete Window Template");
        if (result)
        {
            try
            {
                await _apiClient.OperableWindowTemplates.DeleteAsync(SelectedItem.Id);
                Items.Remove(SelectedItem);
                SelectedItem = Items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
            }
        }
    }

    private DelegateCommand _copyCommand;

    public DelegateCommand CopyCommand =>
        _copyCommand ?? (_copyCommand =
            new DelegateCommand(CopyOperableWindowTemplate, HasSelectedItem).ObservesProperty(() => SelectedItem));

    /// <summary>
    /// ToModel builds a new model, so clearing its Id does not touch the selected row. Example:
    /// copying "Casement" creates "Casement - Copy", and copying that creates "Casement - Copy -
    /// Copy". The new row is selected by the Id the API returns; a null result leaves the list
    /// unchanged.
    /// </summary>
    private async void CopyOperableWindowTemplate()
    {
        var item = SelectedItem.ToModel();
        item.Id = null; // Clear the ID to create a new entity
        item.Description = $"{item.Description} - Copy"; // Append " - Copy" to the description
        try
        {
            var newItem = await _apiClient.OperableWindowTemplates.CreateAsync(item);

            if (newItem != null)
            {
                await LoadItems();
                SelectedItem = Items.FirstOrDefault(x => x.Id == newItem.Id);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Log(ex);
        }
    }

    private DelegateCommand _cancelCommand;

    public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

    /// <summary>
    /// Does nothing when no WindowManager has been assigned.
    /// </summary>
    private void Cancel()
    {
        WindowManager?.GoBack();
    }

    private DelegateCommand _selectCommand;

    /// <summary>
    /// The command is enabled by SelectedItem, but Select returns SelectedItems, which must be
    /// non-null when it runs.
    /// </summary>
    public DelegateCommand SelectCommand =>
        _selectCommand ?? (_selectCommand = new DelegateCommand(Select, HasSelectedItem)).
            ObservesProperty(() => SelectedItem);

    /// <summary>
    /// With an empty SelectedItems nothing happens and the view stays open.
    /// </summary>
    private void Select() {
        if (SelectedItems.Count > 0) {
            WindowManager.GoBack(SelectedItems);
        }
    }
}
