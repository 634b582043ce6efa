/*
 * Backs the single glass cut editor. OnNavigatedTo shows a busy state and loads the job's vendor,
 * the glass types from the API and the Panes values. It then wraps the DeepCopy of the requested
 * cut in a GlassCutWrapper and validates it. Save re-validates, trims the text fields and returns
 * the wrapper's model through WindowManager.GoBack, while Cancel goes back with no result. Save is
 * enabled only while the wrapper reports no errors.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Glass;

public class EditGlassCutViewModel : FractionViewModel, IWindowManagerAware, INavigationAware
{
    private readonly IMessageDialog _messageDialog;

    private readonly IAppService _appService;
    private readonly IMapper _mapper;
    private readonly IErrorLogger _errorLogger;
    private readonly IApiClient _apiClient;

    /// <summary>
    /// Get-only collections that are refilled in place on each navigation, so bindings receive
    /// Clear and Add notifications instead of a new instance.
    /// </summary>
    public ObservableCollection<GlassType> GlassTypes { get; } = new();
    public ObservableCollection<EnumItem> PanesTypes { get; } = new();


    private Vendor? _vendor;
    public Vendor? Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    private bool _hasUserLock;
    public bool HasUserLock
    {
        get => _hasUserLock;
        set => SetProperty(ref _hasUserLock, value);
    }

    private string _busyMessage;
    public string BusyMessage
    {
        get => _busyMessage;
        set => SetProperty(ref _busyMessage, value);
    }

    private bool _enabledSaving;
    public bool EnabledSaving
    {
        get => _enabledSaving;
        set => SetProperty(ref _enabledSaving, value);
    }

    private GlassCutWrapper _glassCut;
    public GlassCutWrapper GlassCut
    {
        get => _glassCut;
        set => SetProperty(ref _glassCut, value);
    }

    public EditGlassCutViewModel(IMessageDialog messageDialog,
        IAppService appService,
        IEventAggregator eventAggregator,
        ILocalUserSettingsService localUserSettingsService,
        IMapper mapper,
        IErrorLogger errorLogger,
        IApiClient apiClient) : base(localUserSettingsService, eventAggregator)
    {
        _messageDialog = messageDialog;

        _appService = appService;
        _mapper = mapper;
        _errorLogger = errorLogger;
        _apiClient = apiClient;

        EnabledSaving = HasUserLock;

        Title = "Edit Glass Cut";

        CancelCommand = new DelegateCommand(CancelCommandExecute);
        SaveCommand = new DelegateCommand(SaveCommandExecute, CanSaveCommandExecute)
            .ObservesProperty(() => GlassCut);
    }

    public IWindowManager WindowManager { get; set; }

    public string Title { get; set; }


    #region Navigation

    public void OnNavigatedFrom(NavigationContext context)
    {
    }

    public bool IsNavigationTarget(NavigationContext context)
    {
        return true;
    }

    public async void OnNavigatedTo(NavigationContext context)
    {
        // The busy state is set here and reset in finally, and saving is re-enabled there too, so
        // the view is unlocked even after a failed load.
        BusyMessage = "Loading...";
        IsBusy = true;
        EnabledSaving = false;

        try
        {
        // The vendor is fetched once and cached on the job so later opens reuse it.
        if (_appService.Job != null)
        {
            if (_appService.Job.Vendor == null)
            {
                Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }
            else
            {
                Vendor = _appService.Job.Vendor;
            }
        }



            var request = (EditGlassCutNavigationRequest)context.Parameters["request"];

            // GlassTypes
            GlassTypes.Clear();
            // Cleared first, so opening the editor again does not list the types twice.
            GlassTypes.AddRange(await _apiClient.GlassTypes.GetAllAsync());


            // PanesTypes
            PanesTypes.Clear();
            // Turns the Panes enum into EnumItem entries for binding.
            foreach (var pt in typeof(Panes).ToList())
            {
                PanesTypes.Add(pt);
            }

            var toEdit = request.GlassCut;

            Title = "Edit Glass Cut - " + _appService.Job.Name;

            // The wrapper is built over the DeepCopy result rather than over request.GlassCut
            // itself, and Save returns that model.
            var copy = toEdit.DeepCopy();

            GlassCut = new GlassCutWrapper(copy);
            // Validated once up front, so a cut loaded with invalid values shows its errors and
            // keeps Save disabled.
            GlassCut.Validate();

            // The HasErrors handler is attached only below, so this call is what makes Save
            // reflect the first validation result.
            SaveCommand.RaiseCanExecuteChanged();

            GlassCut.PropertyChanged += (s, e) =>
            {
                // Re-queries Save only for HasErrors changes, not for every edited field.
                if (e.PropertyName == nameof(GlassCut.HasErrors))
                {
                    SaveCommand.RaiseCanExecuteChanged();
                }
            };
        }
        catch (Exception ex)
        {
            // Any load failure, such as a missing or mistyped request parameter, is logged and the
            // editor closes by going back.
            await _errorLogger.Catch(ex);
            WindowManager.GoBack();
        }
        finally
        {
            IsBusy = false;
            EnabledSaving = true;
        }
    }
    #endregion Navigation
 
    #region Commands

    public DelegateCommand CancelCommand { get; set; }

    public void CancelCommandExecute()
    {
        WindowManager.GoBack();
    }

    public DelegateCommand SaveCommand { get; set; }

    public bool CanSaveCommandExecute()
    {
        // A missing wrapper and any validation error both disable Save.
        return GlassCut != null && !GlassCut.HasErrors;
    }

    public void SaveCommandExecute()
    {
        BusyMessage = "Saving...";
        IsBusy = true;

        try
        {
            // Validation runs again at save time. On failure the method returns, finally clears
            // the busy state, and the editor stays open.
            if (!GlassCut.Validate())
            {
                return;
            }

            // Trimmed before the model is handed back, so the caller receives "A1" for " A1 ".
            TrimWhiteSpaces();

            // Add / Update
            WindowManager.GoBack(GlassCut.Model);
        }
        catch (AggregateException ex)
        {
            // Shows the message of the root exception found by GetRootException rather than the
            // wrapper's own message.
            _messageDialog.ShowMessage(ex.GetRootException().Message);
        }
        catch (Exception ex)
        {
            _messageDialog.ShowMessage(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void TrimWhiteSpaces()
    {
        // The null-conditional keeps null fields null instead of turning them into empty strings.
        GlassCut.Label = GlassCut.Label?.Trim();
        GlassCut.Description = GlassCut.Description?.Trim();
        GlassCut.Color = GlassCut.Color?.Trim();
        GlassCut.ElevationCode = GlassCut.ElevationCode?.Trim();
        GlassCut.Location = GlassCut.Location?.Trim();
    }

    #endregion Commands

}


/// <summary>
/// Navigation parameter that OnNavigatedTo reads under the key "request".
/// </summary>
public class EditGlassCutNavigationRequest
{
    public GlassCut GlassCut { get; set; }

    public EditGlassCutNavigationRequest(GlassCut glassCut)
    {
        GlassCut = glassCut;
    }
}
