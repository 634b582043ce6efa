/*
 * Backs the dialog where users view, add, edit and delete part type names. On navigation it loads
 * the user's saved names from the API and appends the standard names, flagged as predefined so the
 * grid can style them apart. Every add, edit and delete changes the in-memory list first and then
 * sends the whole set of non-predefined names through UpdateAsync, so the stored list is replaced
 * rather than patched. Done hands the list back through the window manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Parts;

public class AddPartTypeViewModel : BindableBase, IWindowManagerAware, INavigationAware
{
    private readonly IMessageDialog _messageDialog;
    private readonly IErrorLogger _errorLogger;
    private readonly IApiClient apiClient;

    public AddPartTypeViewModel(IWindowNavigationService navigationService, IMessageDialog messageDialog, IErrorLogger errorLogger, IApiClient apiClient)
    {
        _messageDialog = messageDialog;
        _errorLogger = errorLogger;
        this.apiClient = apiClient;
        Title = "Edit / Add Part Type Names";
        _partTypeList = new ObservableCollection<PartTypeRowWrapper>();
        // ObservesProperty re-queries CanAddPartTypeExecute whenever NewPartType changes, so the
        // Add button enables as the user types.
        AddCommand = new DelegateCommand(AddPartTypeExecute, CanAddPartTypeExecute).ObservesProperty(() => NewPartType);
        DeleteItemCommand = new DelegateCommand(DeleteItemExecute, CanDeleteItem).ObservesProperty(() => SelectedPartType);
    }

    public IWindowManager WindowManager { get; set; }
    public string Title { get; set; }

    private ObservableCollection<PartTypeRowWrapper> _partTypeList;
    public ObservableCollection<PartTypeRowWrapper> PartTypeList => _partTypeList;

    public PartTypeRowWrapper _selectedPartType;

    public PartTypeRowWrapper SelectedPartType
    {
        get => _selectedPartType;
        set => SetProperty(ref _selectedPartType, value);
    }

    private bool _hasUserLock;

    public bool HasUserLock
    {
        get => _hasUserLock;
        set => SetProperty(ref _hasUserLock, value);
    }

    private PartTypeRowWrapper _ScrollIntoViewObject;

    public PartTypeRowWrapper ScrollIntoViewObject
    {
        get { return _ScrollIntoViewObject; }
        set { SetProperty(ref _ScrollIntoViewObject, value); }
    }

    private string _newPartType;

    public string NewPartType
    {
        get => _newPartType;
        set => SetProperty(ref _newPartType, value);
    }

    public void OnNavigatedFrom(NavigationContext context) { }
    public bool IsNavigationTarget(NavigationContext context)
    {
        return true;
    }

    /// <summary>
    /// async void because it is a navigation callback; a failure in LoadPartTypes is caught and
    /// logged here.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext context)
    {
        try
        {
            await LoadPartTypes();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }

    /// <summary>
    /// User names come first and standard names after, each wrapped in a row; clearing first means
    /// a repeated navigation reloads the list instead of appending duplicates.
    /// </summary>
    private async Task LoadPartTypes()
    {
        List<string> partTypes = await apiClient.PartTypes.GetAsync();
        IReadOnlyList<string> predefined = apiClient.PartTypes.StandardPartTypes;

        PartTypeList.Clear();
        PartTypeList.AddRange(partTypes.Select(pt => new PartTypeRowWrapper(pt) { IsPredefined = false }));
        PartTypeList.AddRange(predefined.Select(p => new PartTypeRowWrapper(p) { IsPredefined = true }));
    }

    private DelegateCommand _doneCommand;
    public DelegateCommand DoneCommand => _doneCommand ??= new DelegateCommand(Done);

    public void Done()
    {
        // Passes the live collection, predefined rows included, as the result of going back.
        WindowManager.GoBack(PartTypeList);
    }

    /// <summary>
    /// Called from the view after a grid row edit; the wrapper already holds the new text, so this
    /// only normalises and persists it.
    /// </summary>
    public async void EditPartTypeCommandExecute(PartTypeRowWrapper partType)
    {
        try
        {
            // Null, empty or whitespace-only text returns without trimming or saving anything.
            if (partType == null || partType.Type == null || string.IsNullOrWhiteSpace(partType.Type)) return;

            partType.Type = partType.Type.Trim();
            await UpdateList();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }

    /// <summary>
    /// Sends only rows not marked predefined, in grid order; e.g. user rows Bolt and Nut plus any
    /// standard rows produce the list Bolt, Nut.
    /// </summary>
    private async Task UpdateList()
    {
        await apiClient.PartTypes.UpdateAsync(PartTypeList.Where(p => p.IsPredefined == false).Select(pt => pt.Type).ToList());
    }

    /// <summary>
    /// Requires at least two characters; two spaces pass this check but are rejected by
    /// AddPartTypeExecute.
    /// </summary>
    private bool CanAddPartTypeExecute()
    {
        return NewPartType != null && NewPartType.Length >= 2;
    }

    private async void AddPartTypeExecute()
    {
        if (string.IsNullOrWhiteSpace(NewPartType))
            return;

        // The duplicate check is an exact, case-sensitive match against every row, predefined ones
        // included, so Bolt and bolt count as different names.
        PartTypeRowWrapper partType = PartTypeList.FirstOrDefault(p => p.Type == NewPartType);

        if (partType == null)
        {
            PartTypeRowWrapper item = new(NewPartType);
            // The row is added and selected locally before the save; if the save throws, the error
            // is logged and the row stays in the list.
            PartTypeList.Add(item);
            SelectedPartType = item;
            NewPartType = "";
            try
            {
                await UpdateList();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }
        else
        {
            _messageDialog.ShowMessage("Part Type already exists");
        }
    }

    public ICommand AddCommand { get; set; }

    public DelegateCommand DeleteItemCommand { get; set; }

    private bool CanDeleteItem()
    {
        return SelectedPartType != null;
    }

    private async void DeleteItemExecute()
    {
        try
        {
            if (SelectedPartType == null)
                return;

            // Any selected row can be removed, predefined ones included; because UpdateList sends
            // only user rows, removing a predefined row leaves the sent list unchanged.
            PartTypeList.Remove(SelectedPartType);
            await UpdateList();
        }
        catch (Exception ex)
        {
            _messageDialog.ShowMessage("Unexpected error: " + ex.Message);
        }
    }

    public void SelectPartType(PartTypeRowWrapper partType)
    {
        SelectedPartType = partType;
        ScrollIntoViewObject = partType;
    }
}

/// <summary>
/// One grid row; IsPredefined decides whether UpdateList sends the name and which style
/// PredefinedPartTypeStyleSelector applies.
/// </summary>
public class PartTypeRowWrapper
{
    public PartTypeRowWrapper(string type)
    {
        Type = type;
    }

    public string Type { get; set; }
    public bool IsPredefined { get; set; }
}
