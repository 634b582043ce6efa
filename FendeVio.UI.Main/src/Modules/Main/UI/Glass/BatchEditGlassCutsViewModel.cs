/*
 * Backs the batch edit dialog for glass cuts. OnNavigatedTo stores the cuts passed in the request,
 * and the form edits one BatchEditGlassCut. Apply hands a BatchEditGlassCutValues holding its
 * price, width and height back through WindowManager.GoBack for the caller to apply. Cancel goes
 * back with no result. Apply is enabled only while the form has no validation errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Glass;

public class BatchEditGlassCutsViewModel : FractionViewModel, IWindowManagerAware, INavigationAware
{
    private readonly IMessageDialog _messageDialog;

    private readonly IAppService _appService;

    private readonly IEventAggregator _eventAggregator;

    public BatchEditGlassCutsViewModel(IMessageDialog messageDialog, 
        IAppService appService,
        IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService) : base(localUserSettingsService, eventAggregator)
    {
        _messageDialog = messageDialog;

        _appService = appService;

        _eventAggregator = eventAggregator;

        IsEnabled = HasUserLock;

        CancelCommand = new DelegateCommand(CancelCommandExecute);
        // GlassCut replacement is observed. Validation changes inside BatchEditGlassCut re-query
        // CanExecute through ErrorsChanged.
        ApplyCommand = new DelegateCommand(ApplyCommandExecute, CanApplyCommandExecute)
            .ObservesProperty(() => GlassCut);

        GlassCut = new BatchEditGlassCut();
        // ErrorsChanged fires when the form's error set changes, so entering an invalid value
        // disables Apply straight away.
        GlassCut.ErrorsChanged += (_, _) => ApplyCommand.RaiseCanExecuteChanged();
    }

    public IWindowManager WindowManager { get; set; }

    public string Title => "Batch Edit";

    public BatchEditGlassCut GlassCut { get; set; }

    private bool _isEnabled = true;
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    private bool _hasUserLock;
    public bool HasUserLock
    {
        get => _hasUserLock;
        set => SetProperty(ref _hasUserLock, value);
    }

    /// <summary>
    /// Copy of the cuts from the navigation request. The result returned by Apply carries only the
    /// new values, not these cuts.
    /// </summary>
    private List<GlassCut> GlassCuts { get; set; }

    #region Commands

    public DelegateCommand CancelCommand { get; set; }

    public void CancelCommandExecute()
    {
        WindowManager.GoBack();
    }

    public DelegateCommand ApplyCommand { get; set; }

    public bool CanApplyCommandExecute()
    {
        // The property pattern is false when GlassCut is null, so a missing form also disables
        // Apply.
        return GlassCut is { HasErrors: false };
    }

    public void ApplyCommandExecute()
    {
        Debug.Assert(GlassCut != null, nameof(GlassCut) + " != null");

        // Re-checks the guard, so a direct call while the form has errors returns nothing to the
        // caller instead of invalid values.
        if (!CanApplyCommandExecute())
        {
            return;
        }

        try
        {
            IsEnabled = false;

            // Null fields are passed through as null, and the caller receiving this result decides
            // what a null means.
            var result = new BatchEditGlassCutValues
            {
                Price = GlassCut.Price,
                Width = GlassCut.Width,
                Height = GlassCut.Height
            };

            WindowManager.GoBack(result);
        }
        catch (Exception ex)
        {
            _messageDialog.ShowMessage(ex.Message);
        }
        finally
        {
            // Runs after GoBack or after a shown error, so the form is enabled again either way.
            IsEnabled = true;
        }

    }

    #endregion Commands


    #region Navigation

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            // If the parameter is missing or is not this request type, the cast or the GlassCuts
            // access throws. The catch then shows the message and returns to the previous view.
            var request = (BatchEditGlassCutsNavigationRequest)navigationContext.Parameters["request"];

            // ToList makes a new list, so adding or removing cuts in the caller's list afterwards
            // does not change this one. The cut objects themselves are shared.
            GlassCuts = request.GlassCuts.ToList();
        }
        catch (Exception ex)
        {
            _messageDialog.ShowMessage(ex.Message);
            WindowManager.GoBack();
        }
    }
    #endregion
}

/// <summary>
/// Result handed back by Apply. Each field mirrors the same-named field of the form.
/// </summary>
public class BatchEditGlassCutValues
{
    public double? Width { get; set; }

    public double? Height { get; set; }

    public decimal? Price { get; set; }
}

/// <summary>
/// Navigation parameter that OnNavigatedTo reads under the key "request".
/// </summary>
public class BatchEditGlassCutsNavigationRequest
{
    public List<GlassCut> GlassCuts { get; set; }

    public BatchEditGlassCutsNavigationRequest(List<GlassCut> glassCuts)
    {
        GlassCuts = glassCuts;
    }
}
