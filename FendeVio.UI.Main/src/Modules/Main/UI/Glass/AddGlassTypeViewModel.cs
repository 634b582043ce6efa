/*
 * Keeps the glass-type editor's list. On navigation it merges the built-in types, recoloured from
 * team settings, with the user types fetched from the API. It holds them in two collections:
 * _unfilteredList is the full set and GlassTypesList is what the view shows. Search rebuilds the
 * shown list from the full one, so adds and deletes update both. New names are checked against the
 * full list before being created through the API, and deletions go to the API first, leaving both
 * lists untouched if it fails. Edits to built-in types only save their colour to team settings,
 * while user types are created or updated through the API.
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
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;


namespace FendeVio.Modules.Main.UI.Glass;

public class AddGlassTypeViewModel : BindableBase, IWindowManagerAware, INavigationAware, IToasterAware
{
    private readonly IMessageDialog _messageDialog;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly IAppService _appService;
    private readonly IUserSettingsService _userSettingsService;

    public AddGlassTypeViewModel(
        IMessageDialog messageDialog,
        IAppService appService,
        IApiClient apiClient,
        IErrorLogger errorLogger,
        IUserSettingsService userSettingsService)
    {
        _messageDialog = messageDialog;
        _appService = appService;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _userSettingsService = userSettingsService;

        // Because the command observes NewGlassType, clearing the text after each add disables the
        // button until something is typed again.
        AddCommand = new DelegateCommand(AddGlassTypeExecute, CanAddGlassTypeExecute)
            .ObservesProperty(() => NewGlassType);
        
        // Re-queried when the selection changes, so a built-in type or an empty selection keeps
        // Delete disabled.
        DeleteItemCommand = new DelegateCommand(DeleteItemExecute, CanDeleteItem)
            .ObservesProperty(() => SelectedGlassType);
    }

    public IWindowManager WindowManager { get; set; }
    public Notifier Toaster { get; set; }
    public Notifier QuickToaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    private string _title = "Edit / Add Glass Types";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private ObservableCollection<GlassTypeViewModel> _glassTypesList = new();
    public ObservableCollection<GlassTypeViewModel> GlassTypesList
    {
        get => _glassTypesList;
        set => SetProperty(ref _glassTypesList, value);
    }

    private GlassTypeViewModel? _selectedGlassType;
    public GlassTypeViewModel? SelectedGlassType
    {
        get => _selectedGlassType;
        set => SetProperty(ref _selectedGlassType, value);
    }

    private string? _newGlassType;
    public string? NewGlassType
    {
        get => _newGlassType;
        set => SetProperty(ref _newGlassType, value);
    }

    /// <summary>
    /// Full set of rows, while GlassTypesList holds only those matching FilterGlassType. Both hold
    /// the same view model instances, so a row found by Id in one is the same object as in the
    /// other.
    /// </summary>
    private List<GlassTypeViewModel> _unfilteredList = new();

    private string? _filterGlassType;
    public string? FilterGlassType
    {
        get => _filterGlassType;
        set
        {
            // Search runs on every set, even when the value is unchanged, so the shown list is
            // rebuilt each time the filter text is assigned.
            SetProperty(ref _filterGlassType, value);
            Search();
        }
    }

    public ICommand AddCommand { get; set; }

    private bool CanAddGlassTypeExecute()
    {
        // Null and empty text both disable the command, but whitespace-only text such as " " has
        // length 1 and passes.
        return NewGlassType is { Length: > 0 };
    }

    /// <summary>
    /// Declared async void to serve as a command handler. Nothing awaits it, so every failure, API
    /// errors included, has to be logged in the catch.
    /// </summary>
    private async void AddGlassTypeExecute()
    {
        try
        {
            // Plain string equality over the full list, so the test is case-sensitive: with
            // "Tempered" present, "Tempered" is refused but "tempered" is accepted. Using the
            // unfiltered list also catches names hidden by the current filter.
            if (_unfilteredList.Select(ul => ul.GlassTypeName).Contains(NewGlassType))
            {
                _messageDialog.ShowMessage("Glass Type with that name already exists");
                NewGlassType = string.Empty;
                return;
            }

            // The name is non-null here because CanAddGlassTypeExecute required a non-empty value.
            // The type is tagged with the current dataset before it is sent.
            var glassType = new GlassType(NewGlassType!)
            {
                DatasetId = _appService.DatasetId
            };
            await _apiClient.GlassTypes.CreateAsync(glassType);
            
            // Rows are added only after CreateAsync returns, so a failed create adds nothing. The
            // new row goes into the shown list whether or not it matches the current filter.
            var glassTypeVm = new GlassTypeViewModel(glassType);
            GlassTypesList.Add(glassTypeVm);
            _unfilteredList.Add(glassTypeVm);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
        // Runs after both a success and a logged failure, so the input box is emptied either way.
        NewGlassType = string.Empty;
    }


    public DelegateCommand DeleteItemCommand { get; set; }

    private bool CanDeleteItem()
    {
        // Built-in types come from GlassTypes.GetPredefinedTypes rather than the API, and they are
        // never offered for deletion.
        return SelectedGlassType != null && !SelectedGlassType.IsPredefined;
    }

    private async void DeleteItemExecute()
    {
        try
        {
            // Captured before the await, so a selection change during the request does not change
            // which row is removed.
            var vmToDelete = SelectedGlassType!;

            try
            {
                await _apiClient.GlassTypes.DeleteAsync(vmToDelete.Id);

            }
            catch (ApiException apiEx)
            {
                // A 409 or 404 shows the server's message and keeps the item in the lists. Any
                // other ApiException is rethrown and logged below, and the item stays in the lists.
                if (apiEx.StatusCode == 409 || apiEx.StatusCode == 404)
                {
                    var problemDetails = apiEx.GetProblemDetails();
                    Toaster.ShowError(problemDetails.Detail);
                    return;
                }
                throw;

            }

            // Removed by Id from each list separately. A row missing from one list is skipped
            // instead of throwing, and the other list still loses it.
            var toRemoveFromList = GlassTypesList.FirstOrDefault(fl => fl.Id == vmToDelete.Id);
            if (toRemoveFromList != null)
            {
                GlassTypesList.Remove(toRemoveFromList);
            }

            var toRemoveFromUnfiltered = _unfilteredList.FirstOrDefault(ul => ul.Id == vmToDelete.Id);
            if (toRemoveFromUnfiltered != null)
            {
                _unfilteredList.Remove(toRemoveFromUnfiltered);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }


    /// <summary>
    /// Saves one edited row. Built-in rows save only their colour. User rows are created when their
    /// model has no Id yet and updated otherwise. Errors are logged here, so the returned Task
    /// completes normally.
    /// </summary>
    public async Task UpdateGlassType(GlassTypeViewModel glassTypeVm)
    {
        try
        {
            // The edited row is itself in the full list, so one match is expected and a count
            // above one means another row has that name. Example: renaming a row to "Laminated"
            // while another "Laminated" exists counts 2 and stops the save.
            if (_unfilteredList.Where(ul => ul.GlassTypeName == glassTypeVm.GlassTypeName).Count() > 1)
            {
                _messageDialog.ShowMessage("Glass Type with that name already exists");
                return;
            }


            if (glassTypeVm.IsPredefined)
            {
                await SavePredefinedGlassTypeColor(glassTypeVm);
                return;
            }


            // A null Id means the server has not stored this model yet, so it is created in the
            // current dataset instead of updated.
            if (glassTypeVm.Model.Id == null)
            {
                glassTypeVm.DatasetId = _appService.DatasetId;
                await _apiClient.GlassTypes.CreateAsync(glassTypeVm.Model);
            }
            else
            {
                await _apiClient.GlassTypes.UpdateAsync(glassTypeVm.Model);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    /// <summary>
    /// Team settings hold one colour per built-in type, keyed by the lower-cased Id. OnNavigatedTo
    /// reads them back with the same key, so ids differing only in case share one entry.
    /// </summary>
    private async Task SavePredefinedGlassTypeColor(GlassTypeViewModel glassTypeVm)
    {
        try
        {
            var userSettings = await _userSettingsService.GetTeamWbpSettingsAsync();

            // Settings saved without any colours have a null map, so it is created before the
            // first override is stored.
            userSettings.PredefinedGlassTypeColors ??= new();

            if (glassTypeVm.DisplayColor.HasValue) // could be null
            {
                userSettings.PredefinedGlassTypeColors[glassTypeVm.Id.ToLower()] = glassTypeVm.DisplayColor.Value;
            }
            else
            {
                // Clearing a colour removes its key, so the next load shows the type's built-in
                // colour. Removing a key that is absent does nothing.
                userSettings.PredefinedGlassTypeColors.Remove(glassTypeVm.Id.ToLower());
            }

            // The whole settings object is written back, not only the colour map.
            await _userSettingsService.UpdateTeamWbpSettingsAsync(userSettings);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Overrides are applied to the built-in models before they are wrapped. Built-in types are
    /// listed first, then user types. A failure here is caught and logged, since the method is async
    /// void.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
        // Get predefined types
        var predefinedTypes = GlassTypes.GetPredefinedTypes();

        // Get user overrides
        var userSettings = await _userSettingsService.GetTeamWbpSettingsAsync();

        var overrides = userSettings.PredefinedGlassTypeColors;

        if (overrides != null)
        {
            // Apply overrides
            foreach (var glassType in predefinedTypes)
            {
                // Lower-cased to match the keys written by SavePredefinedGlassTypeColor.
                if (overrides.TryGetValue(glassType.Id.ToLower(), out var overrideColor))
                {
                    glassType.DisplayColor = overrideColor;
                }
            }
        }

        // Get user-defined types from API
        var userTypes = await _apiClient.GlassTypes.GetAllAsync();

        var finalList = new List<GlassTypeViewModel>();

        // Wrap predefined
        finalList.AddRange(predefinedTypes.Select(gt => new GlassTypeViewModel(gt)));

        // Wrap user-defined
        finalList.AddRange(userTypes.Select(gt => new GlassTypeViewModel(gt)));

        // Assign to observable collection
        GlassTypesList = new ObservableCollection<GlassTypeViewModel>(finalList);

        // A separate List copy is needed because Search clears GlassTypesList. If both fields
        // pointed at one collection, the full set would be lost on the first filter.
        _unfilteredList = GlassTypesList.ToList();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    private void Search()
    {
        // Clears and refills the existing collection, so bound views get a reset followed by one
        // add per matching row.
        GlassTypesList.Clear();

        foreach (var gt in _unfilteredList)
        {
            // Matching is case-insensitive and by substring, so the filter "lam" keeps
            // "Laminated". A null filter keeps every row, and so does an empty filter, because
            // every string contains the empty string.
            if (FilterGlassType == null || gt.GlassTypeName.ToLower().Contains(FilterGlassType.ToLower()))
            {
                GlassTypesList.Add(gt);
            }
        }
    }
}
