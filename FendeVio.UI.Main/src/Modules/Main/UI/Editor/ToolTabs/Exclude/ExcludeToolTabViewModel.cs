/*
 * Runs the exclude tool tab: it lists the active elevation's ExcludeCommand entries as
 * ExcludeWrapper rows, highlights the selected row on the drawing, and deletes entries. The list
 * is rebuilt from ActiveElevation.ElevationCommands on Activate and whenever the active elevation
 * changes. A single highlight behavior is created lazily and registered with the drawing-behaviors
 * service on activation or metadata change, and it is removed on Deactivate. Deleting removes the
 * command from the model, from the wrapper's command list and from the tab's list, then
 * reprocesses the elevation and saves the job inside ExecuteAsyncAction.
 */
using CalvaVex.MVVM;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.Help;
using ToastNotifications.Messages;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude;

public class ExcludeToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware
{
    private IAppService _appService;
    private IEventAggregator _eventAggregator;
    private readonly ApiClient apiClient;
    private readonly IDrawingBehaviorsService _drawingBehaviorsService;
    /// <summary>
    /// Null while the tab is inactive, which makes OnSelectedExcludeChanged do nothing.
    /// </summary>
    private ExcludeHighlightDrawingBehavior? _excludeHighlightBehavior;

    /// <summary>
    /// Can be called more than once: it reuses an existing instance and checks Contains, so the
    /// behavior is never registered twice.
    /// </summary>
    private void InitializeExcludeHighlighting()
    {
        if (_excludeHighlightBehavior == null)
        {
            _excludeHighlightBehavior = new ExcludeHighlightDrawingBehavior();
        }
        if (!_drawingBehaviorsService.Contains(_excludeHighlightBehavior))
        {
            _drawingBehaviorsService.AddBehavior(_excludeHighlightBehavior);
        }
    }

    /// <summary>
    /// The behavior stays registered; only its highlights and the selection are reset.
    /// </summary>
    private void RefreshExcludeHighlightingForNewElevation()
    {
        if (_excludeHighlightBehavior != null)
        {
            _excludeHighlightBehavior.ClearExcludeHighlights();
            // Clear SelectedExclude so OnSelectedExcludeChanged won't re-highlight with a stale reference
            SelectedExclude = null;
        }
    }

    /// <summary>
    /// Drops the instance so that the next InitializeExcludeHighlighting creates a fresh one.
    /// </summary>
    private void CleanupExcludeHighlighting()
    {
        if (_excludeHighlightBehavior != null)
        {
            _drawingBehaviorsService.RemoveBehavior(_excludeHighlightBehavior);
            _excludeHighlightBehavior = null;
        }
    }

    public string Header { get; set; } = "Exclude";


    public ExcludeToolTabViewModel(
        IAppService appService,
        IEventAggregator eventAggregator,
        ApiClient apiClient,
        ILocalUserSettingsService localUserSettingsService,
        IDrawingBehaviorsService drawingBehaviorsService,
        IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
    {
        _appService = appService;
        _eventAggregator = eventAggregator;

        this.apiClient = apiClient;
        _drawingBehaviorsService = drawingBehaviorsService;
        DeleteExcludeCommand = new DelegateCommand<string>(DeleteExclude);
    }

    public IRegionManager RegionManager { get; set; }
    public Telerik.Windows.Controls.Docking.DockState Position { get; set; }

    private bool _isEnabledAddCommand = true;

    public bool IsEnabledAddCommand
    {
        get { return _isEnabledAddCommand; }
        set { SetProperty(ref _isEnabledAddCommand, value); }
    }

    private ObservableCollection<ExcludeWrapper> _excluded = new ObservableCollection<ExcludeWrapper>();

    public ObservableCollection<ExcludeWrapper> Excluded
    {
        get { return _excluded; }
        set { SetProperty(ref _excluded, value); }
    }

    private ExcludeWrapper _selectedExclude;

    public ExcludeWrapper SelectedExclude
    {
        get { return _selectedExclude; }
        set
        {
            // SetProperty returns false when the same value is assigned again, so selecting the
            // current row again does not redraw its highlight.
            if (SetProperty(ref _selectedExclude, value))
            {
                OnSelectedExcludeChanged();
            }
        }
    }

    private void OnSelectedExcludeChanged()
    {
        // Highlighting needs both a registered behavior and elevation metadata; without either,
        // the drawing is left as it is.
        if (_excludeHighlightBehavior == null || ElevationMetadata == null)
        {
            return;
        }

        // A wrapper whose Model is null counts as no selection and clears the highlights.
        if (SelectedExclude?.Model != null)
        {
            _excludeHighlightBehavior.HighlightExclude(SelectedExclude);
        }
        else
        {
           _excludeHighlightBehavior.ClearExcludeHighlights();
        }
    }

    public override void Activate()
    {
        base.Activate();
        ShowExcludeViewCommand.RaiseCanExecuteChanged();
        InitializeExcludeHighlighting();

        // The collection is cleared and refilled rather than replaced, so views bound to this same
        // instance see every change.
        Excluded.Clear();

        if (ActiveElevation != null)
        {
            foreach (var excludeCommand in ActiveElevation.ElevationCommands.OfType<ExcludeCommand>())
            {
                Excluded.Add(new ExcludeWrapper(excludeCommand));
            }
        }
        _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-excludes.md", "ToolTabChanged"));
    }

    public override void DisableControlsOnAsyncActionExecute()
    {
        IsEnabledAddCommand = false;
    }

    public override void EnableControlsAfterAsyncActionExecute()
    {
        IsEnabledAddCommand = true;
    }

    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        // Runs before base.OnActiveElevationChanged so that highlights and the selection from the
        // previous elevation are dropped before ActiveElevation changes.
        RefreshExcludeHighlightingForNewElevation();
        base.OnActiveElevationChanged(elevationWrapper);
        // Whether the add command can run depends on ElevationMetadata, so its state is refreshed
        // after every elevation or metadata change.
        ShowExcludeViewCommand.RaiseCanExecuteChanged();
        Excluded.Clear();

        if (ActiveElevation != null)
        {
            foreach (var excludeCommand in ActiveElevation.ElevationCommands.OfType<ExcludeCommand>())
            {
                Excluded.Add(new ExcludeWrapper(excludeCommand));
            }
        }
    }

    private DelegateCommand? _showExcludeViewCommand;
    /// <summary>
    /// Created on first use; it can run only while ElevationMetadata is set.
    /// </summary>
    public DelegateCommand ShowExcludeViewCommand =>
        _showExcludeViewCommand ?? (_showExcludeViewCommand = new DelegateCommand(ShowAddExcludeView, () => ElevationMetadata != null));

    private void ShowAddExcludeView()
    {
        RegionManager.RequestNavigate("ExcludeToolTabRegion", "ExcludeToolTabAddView");
    }

    public ICommand DeleteExcludeCommand { get; set; }

    public override void Deactivate()
    {
        base.Deactivate();
        // Unregisters the highlight behavior after the base deactivation, so the drawing no longer
        // shows exclude highlights once the tab is left.
        CleanupExcludeHighlighting();
    }

    protected override async void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
        base.OnActiveElevationMetadataChanged(args);
        ShowExcludeViewCommand.RaiseCanExecuteChanged();

        // With no behavior yet, it is created and an existing selection is kept. With a behavior
        // already present, Refresh sets SelectedExclude to null, so the re-highlight check below
        // is then false. For example, a selection made before activation is highlighted here,
        // while one made under the previous metadata is cleared.
        if (_excludeHighlightBehavior == null)
        {
            InitializeExcludeHighlighting();
        }
        else
        {
            RefreshExcludeHighlightingForNewElevation();
        }

        if (SelectedExclude?.Model != null)
        {
            OnSelectedExcludeChanged();
        }


    }

    private async void DeleteExclude(string id)
    {
        try
        {
            // A null id does nothing.
            if (id != null)
            {
              

                // RemoveAll drops every model command with this id, but the two Remove calls below
                // drop only the first match in their collections.
                ActiveElevation.Model.Commands.RemoveAll(ec => ec.Id == id);
                ActiveElevation.ElevationCommands.Remove(ActiveElevation.ElevationCommands.FirstOrDefault(ec => ec.Id == id));
                Excluded.Remove(Excluded.FirstOrDefault(w => w.Id == id));


                // The in-memory collections are updated before the awaited work, so the list
                // changes at once, even if processing or saving fails later.
                ActiveElevation.UpdateModel();
                await ExecuteAsyncAction(async () =>
                {
                    // Order matters: the elevation is reprocessed first, then the whole job is
                    // saved, and only then are listeners told that the elevation content changed.
                    await _appService.ProcessElevation(ActiveElevation.Model);
                    await apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    _appService.NotifyActiveElevationContentChanged();
                });


            }
        }
        catch (Exception exception)
        {
            // The innermost exception's message is shown; if QuickToaster is null, the error is
            // dropped without a message.
            var error = exception.GetBaseException();
            QuickToaster?.ShowError(error.Message);
        }
    }
}

/// <summary>
/// Exposes an ExcludeCommand's fields for binding. The Type and Id setters write through to the
/// model, raise change notification and validate; the other properties only read the model.
/// </summary>
public class ExcludeWrapper : ValidatableBindableBase, IDataErrorInfo
{
    public ExcludeWrapper(ExcludeCommand excludeCommand)
    {
        Model = excludeCommand;
    }

    public ExcludeCommand Model { get; set; }

    public string Type
    {
        get
        {
            return Model.Type;
        }
        set
        {
            Model.Type = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public string Label
    {
        get
        {
            // For example, MetaHorizontal at row 0 gives "Sill" and at row 2 gives "Horizontal";
            // any type not listed gives an empty label.
            if (Model.Type == "MetaHorizontal")
            {
                if (Model.Row == 0)
                {
                    return "Sill";
                }
                return "Horizontal";
            }

            if (Model.Type == "MetaVertical")
            {
                return "Vertical";
            }

            if (Model.Type == "ReceptorRun")
            {
                return "Receptor";
            }

            return "";
        }
    }

    public int Order
    {
        get
        {
            return Model.Number;
        }
    }

    public string ParrentCommandId
    {
        get
        {
            return Model.ParentCommandId;
        }
    }

    public double X
    {
        get
        {
            return Model.X;
        }
    }

    public double Y
    {
        get
        {
            return Model.Y;
        }
    }

    public string Id
    {
        get
        {
            return Model.Id;
        }
        set
        {
            Model.Id = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    /// <summary>
    /// Returns null for every column, so IDataErrorInfo reports no per-column errors from this
    /// wrapper.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            return null;
        }
    }

    public string Error { get; set; }
}
