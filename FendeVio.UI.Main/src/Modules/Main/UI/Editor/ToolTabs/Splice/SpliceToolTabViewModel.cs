/*
 * Backs the splice tool tab: it lists the active elevation's splice commands, highlights the
 * selected one on the drawing, and lets the user delete, edit, add or auto-apply splices. Changes
 * to the elevation and its metadata, reported by the base class, rebuild the list and re-evaluate
 * which commands are available. Each edit marks the elevation model dirty, reprocesses the active
 * elevation, sends the job through the patch client and rebuilds the list, in that order.
 * Highlighting relies on a behavior that Activate registers with the drawing behaviors service and
 * Deactivate removes. Turning DisableAutoSplice off can start the same reprocess-and-save sequence
 * in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.UI.Common.Helpers;
using FendeVio.Modules.Main.Services;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Models.Commands;
using FendeVio.Core.Metadata;
using static FendeVio.Core.Metadata.Generators.HorizontalGenerator;
using FendeVio.Data.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Splice;
using devDept.Geometry;
using Prism.Commands;
using CalvaVex.MVVM.Dialogs;
using Prism.Events;
using Prism.Regions;
using FendeVio.UI.Common.Prism;
using FendeVio.Help;
using ToastNotifications.Messages;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;

public class SpliceToolTabViewModel : ActiveToolViewModel,
    INavigationAware, IRegionManagerAware
{
    #region Fields

    private readonly IAppService _appService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly IDrawingBehaviorsService _drawingBehaviorsService;
    private readonly IMessageDialog _messageDialog;
    private readonly IErrorListService _errorListService;
    /// <summary>
    /// Created in Activate only when an elevation is active; while it is null, selecting a splice
    /// draws no highlight.
    /// </summary>
    private HighlightPointsBehavior _highlightPointsBehavior;
    private Vendor _vendor;
    private List<SpliceCommandListItem> _spliceCommands;
    private SpliceCommandListItem _selectedSpliceCommand;
    /// <summary>
    /// Bound to the add controls, and toggled off and back on around async actions by the two
    /// overrides at the end of the class.
    /// </summary>
    private bool _isEnabledAddCommand = true;
    #endregion

    public string Header { get; set; } = "Splices";
    public SpliceToolTabViewModel(
        IAppService appService,
        IEventAggregator eventAggregator,
        ILocalUserSettingsService localUserSettingsService,
        IApiClient apiClient,
        IErrorLogger errorLogger,
        IDrawingBehaviorsService drawingBehaviorsService,
        IMessageDialog messageDialog,
        IErrorListService errorListService,
        IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
    {
        _appService = appService;
        _eventAggregator = eventAggregator;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _drawingBehaviorsService = drawingBehaviorsService;
        _messageDialog = messageDialog;
        _errorListService = errorListService;
    }

    public IRegionManager RegionManager { get; set; }

    public Vendor Vendor { get => _vendor; set => SetProperty(ref _vendor, value); }

    #region Properties

    public bool IsEnabledAddCommand
    {
        get => _isEnabledAddCommand;
        set => SetProperty(ref _isEnabledAddCommand, value);
    }

    public List<SpliceCommandListItem> SpliceCommands
    {
        get => _spliceCommands;
        set => SetProperty(ref _spliceCommands, value);
    }

    /// <summary>
    /// Reselecting the same item still redraws the highlight, because AddHightlightPoints runs
    /// whether or not SetProperty reports a change.
    /// </summary>
    public SpliceCommandListItem SelectedSpliceCommand
	{
		get => _selectedSpliceCommand;
		set
		{
			SetProperty(ref _selectedSpliceCommand, value);
			AddHightlightPoints(SelectedSpliceCommand);
		}
	}

	public bool AutoSpliceAtLength
	{
		// Reads the job-level setting and falls back to false when the job or its settings are
		// missing. Activate and an elevation change raise its change notification, because nothing
		// else here does.
		get => _appService?.Job?.Settings?.AutoSpliceAtLength ?? false;
	}

	public bool DisableAutoSplice
	{
		// Reads the elevation's own settings and falls back to false when there is no elevation,
		// model or settings.
		get => ActiveElevation?.Model?.Settings?.DisableAutoSplice ?? false;
		set
		{
			// With no settings object the assignment is ignored and raises no notification.
			if (ActiveElevation?.Model?.Settings != null)
			{
				var oldValue = ActiveElevation.Model.Settings.DisableAutoSplice;
				ActiveElevation.Model.Settings.DisableAutoSplice = value;
				// Marking the model dirty is what later processing and saving rely on to pick up
				// the change.
				ActiveElevation.Model.IsDirty = true;
				RaisePropertyChanged(nameof(DisableAutoSplice));

				// Only trigger when toggling from true to false
				if (oldValue && !value)
				{
					// Check if there are any CUT-01 errors for this elevation
					var elevationId = ActiveElevation?.Model?.Id;
					// For example, with an old value of true, a new value of false and a job error
					// coded "CUT-01" whose ElevationId matches this elevation, the drawing is
					// regenerated. With no elevation Id, no error can match and nothing runs.
					var hasCutsNotMitered = elevationId != null &&
						_errorListService.JobErrors.Any(error => error.Code == "CUT-01" && error.ElevationId == elevationId);

					if (hasCutsNotMitered)
					{
						// Fire and forget - don't await to keep UI responsive
						_ = RegenerateDrawingAsync();
					}
				}
			}
		}
	}

	/// <summary>
	/// Reprocesses the active elevation, saves the job and rebuilds the list. It is started without
	/// an awaiter, so its exceptions are caught and logged here instead of escaping.
	/// </summary>
	private async Task RegenerateDrawingAsync()
	{
		try
		{
			if (ActiveElevation != null)
			{
				await _appService.ProcessActiveElevation();
				await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
				RefreshCommands();
			}
		}
		catch (Exception ex)
		{
			_errorLogger.Catch2(ex, true, null);
		}
	}

	/// <summary>
	/// Recomputes the circle highlights for a splice list item. It returns without action when the
	/// behavior has not been created, and a null item clears any existing highlight.
	/// </summary>
	public void AddHightlightPoints(SpliceCommandListItem selectedSpliceCommand)
	{
		if (_highlightPointsBehavior == null)
		{
			return;
		}

		if (selectedSpliceCommand == null)
		{
			_highlightPointsBehavior.Points.Clear();
			_highlightPointsBehavior.Lines.Clear();
			return;
		}

		var spliceType = selectedSpliceCommand.Type;
		var splicePosition = selectedSpliceCommand.SplicePosition;
		var SelectedVerticals = selectedSpliceCommand.Selection;

		_highlightPointsBehavior.Points.Clear();
		_highlightPointsBehavior.Lines.Clear();

		// Without elevation metadata, the highlights stay cleared and no redraw is requested.
		if (ElevationMetadata != null)
		{
			var circleCenterPoints = new List<Point3D>();

			// A vertical splice with an empty selection falls through to none of the branches, so
			// no circles are drawn.
			if (spliceType == SpliceType.Vertical && SelectedVerticals.Count > 0)
			{
				// Verticals numbered -1 are always included along with the selected numbers. For
				// example, a selection of {2, 3} with verticals numbered -1, 1, 2 and 3 draws
				// three circles, each at that vertical's CenterX and at height splicePosition.
				foreach (var v in ElevationMetadata.Verticals.Where(v => v.VerticalNumber == -1 || SelectedVerticals.Contains(v.VerticalNumber)))
				{
					circleCenterPoints.Add(new Point3D(v.CenterX, splicePosition));
				}
			}
			else if (spliceType == SpliceType.Receptor || spliceType == SpliceType.HorizontalMitered)
			{
				// Receptor and mitered horizontal splices take their circle centers from the first
				// splice marker whose ParentId equals the command Id; if no marker matches,
				// nothing is drawn.
				var marker = ElevationMetadata.SpliceMarkers
					.FirstOrDefault(m => m.ParentId == selectedSpliceCommand.Id);
				if (marker != null)
				{
					circleCenterPoints.AddRange(marker.SpliceCenterPoints);
				}
			}
			else if (spliceType == SpliceType.Horizontal)
			{
				var marker = ElevationMetadata.SpliceMarkers
					.FirstOrDefault(m => m.ParentId == selectedSpliceCommand.Id);
				if (marker != null)
				{
					circleCenterPoints.AddRange(marker.SpliceCenterPoints);
				}
			}

			// The points list is replaced, not filled in place, and the drawing is invalidated so
			// the new circles are painted.
			_highlightPointsBehavior.Points = circleCenterPoints;
			_highlightPointsBehavior.ActiveDrawing?.Invalidate();
		}
	}

	/// <summary>
	/// Metadata changes rebuild the list and re-evaluate the add command, which is enabled only
	/// while ElevationMetadata is set. Errors are logged rather than thrown back to the event
	/// source.
	/// </summary>
	protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
        try
        {
            base.OnActiveElevationMetadataChanged(args);
            RefreshCommands();
            ShowAddSpliceViewCommand.RaiseCanExecuteChanged();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true, null);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Called each time the tab becomes active. It rebuilds the list, refreshes bindings whose
    /// source is not watched here, and registers a new highlight behavior when an elevation is
    /// active.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        RefreshCommands();
        ShowAddSpliceViewCommand.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(AutoSpliceAtLength));
        RaisePropertyChanged(nameof(DisableAutoSplice));
        if (ActiveElevation != null)
        {
            _highlightPointsBehavior = new HighlightPointsBehavior(HighlightPointsBehavior.HighlightMode.Circles);
            _drawingBehaviorsService.AddBehavior(_highlightPointsBehavior);
        }

        // Points the help system at the splices page for as long as this tab is active.
        _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-splices.md", "ToolTabChanged"));
    }

    /// <summary>
    /// Builds a fresh list of list items from the elevation's splice commands, or sets it to null
    /// without an elevation. A new list is always assigned, because a List raises no change
    /// notification when it is altered in place.
    /// </summary>
    private void RefreshCommands()
    {
        if (ActiveElevation == null)
        {
            SpliceCommands = null;
            return;
        }
        SpliceCommands = ActiveElevation.ElevationCommands
            .OfType<SpliceCommand>()
            .Select(cmd => new SpliceCommandListItem(cmd))
            .ToList();
    }


    /// <summary>
    /// Removes the highlight behavior only if an elevation is active; the field keeps its reference
    /// until the next Activate replaces it.
    /// </summary>
    public override void Deactivate()
    {
        if (_highlightPointsBehavior != null && ActiveElevation != null)
        {
            _drawingBehaviorsService.RemoveBehavior(_highlightPointsBehavior);
        }

        base.Deactivate();
    }

    /// <summary>
    /// Switching elevations changes every value that depends on the elevation, so the add command,
    /// the list and both auto-splice flags are all refreshed.
    /// </summary>
    public override void OnActiveElevationChanged(ElevationWrapper obj)
    {
        base.OnActiveElevationChanged(obj);
        ShowAddSpliceViewCommand.RaiseCanExecuteChanged();
        RefreshCommands();
        RaisePropertyChanged(nameof(DisableAutoSplice));
        RaisePropertyChanged(nameof(AutoSpliceAtLength));
    }

    #endregion

    #region Commands

    private DelegateCommand<string> _deleteSpliceCommand;
    public DelegateCommand<string> DeleteSpliceCommand =>
        _deleteSpliceCommand ??= new DelegateCommand<string>(DeleteSpliceCommandExecute);

    /// <summary>
    /// Runs as async void, so every failure must be caught here; errors are logged and shown to the
    /// user.
    /// </summary>
    private async void DeleteSpliceCommandExecute(string id)
    {
        try
        {
            if (ActiveElevation == null)
            {
                QuickToaster?.ShowError("No active elevation found. Please renavigate to the elevation and try again.");
                return;
            }
            // The selection is cleared first, which also clears the drawn highlight, when the
            // deleted command is the selected one or the selection has no Id.
            if (SelectedSpliceCommand?.Id == null || SelectedSpliceCommand?.Id == id) SelectedSpliceCommand = null;
            // The displayed list is trimmed at once, before the slower reprocess and save;
            // RefreshCommands rebuilds it from the elevation afterward.
            SpliceCommands.RemoveAll(sc => sc.Id == id);
            ActiveElevation.ElevationCommands.Remove(
                ActiveElevation.ElevationCommands.FirstOrDefault(sc => sc.Id == id));
            // The model is updated from the edited command list and marked dirty before
            // processing, so the processed elevation and the saved job reflect the deletion.
            ActiveElevation.UpdateModel();
            ActiveElevation.Model.IsDirty = true;
            await _appService.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            RefreshCommands();
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(new Exception("Error while deleting splice command", e), true);
        }
    }

    private DelegateCommand _showAddSpliceViewCommand;

    /// <summary>
    /// The condition is checked only when RaiseCanExecuteChanged is called, which happens on
    /// activation, elevation changes and metadata changes.
    /// </summary>
    public DelegateCommand ShowAddSpliceViewCommand =>
        _showAddSpliceViewCommand ??= new DelegateCommand(ShowAddSpliceView, () => ElevationMetadata != null);

    private void ShowAddSpliceView()
    {
        RegionManager.RequestNavigate("SpliceToolTabRegion", "SpliceToolTabAddView");
    }

    private DelegateCommand<string> _editSpliceCommand;

    public DelegateCommand<string> EditSpliceCommand =>
        _editSpliceCommand ??= new DelegateCommand<string>(EditSpliceCommandExecute);

    /// <summary>
    /// An Id that matches no splice command does nothing. A match opens the add view in the same
    /// region with the command wrapped under the "request" parameter key.
    /// </summary>
    private void EditSpliceCommandExecute(string commandId)
    {
        var spliceCommand = ActiveElevation.ElevationCommands.OfType<SpliceCommand>()
            .FirstOrDefault(c => c.Id == commandId);

        if (spliceCommand != null)
        {
            var request = new EditSpliceCommandRequest(spliceCommand);
            RegionManager.RequestNavigate("SpliceToolTabRegion", "SpliceToolTabAddView",
                new NavigationParameters { { "request", request } });
        }
    }

    private DelegateCommand _autoApplyVerticalSplicesCommand;

    /// <summary>
    /// ObservesProperty re-evaluates CanExecute whenever ActiveElevation or ElevationMetadata
    /// raises a property change.
    /// </summary>
    public DelegateCommand AutoApplyVerticalSplicesCommand =>
        _autoApplyVerticalSplicesCommand ??= new DelegateCommand(AutoApplyVerticalSplices, CanAutoApplyVerticalSplices)
            .ObservesProperty(() => ActiveElevation)
            .ObservesProperty(() => ElevationMetadata);

    /// <summary>
    /// Enabled only when an elevation and its metadata are present and the metadata lists at least
    /// one vertical.
    /// </summary>
    private bool CanAutoApplyVerticalSplices()
    {
        if (ActiveElevation == null)
        {
            return false;
        }

        if (ElevationMetadata == null)
        {
            return false;
        }

        if (ElevationMetadata.Verticals.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The user is asked to confirm only when vertical splice commands already exist; if they
    /// decline, nothing changes.
    /// </summary>
    private async void AutoApplyVerticalSplices()
    {
        if (ActiveElevation.ElevationCommands.OfType<SpliceCommand>().Where(c => c.Type == SpliceType.Vertical).ToList().Count > 0)
        {
            if (!_messageDialog.Prompt("Auto Apply will reset existing Vertical Splice Commands for this elevation", "Confirm"))
            {
                return;
            }
        }

        // Runs outside the try block, so its exceptions are not caught by the handler below.
        AutoSplice.AutoApplyVerticalSplices(ElevationMetadata, ActiveElevation, _appService, _apiClient, QuickToaster, _errorLogger);

        try
        {
            // The elevation is reprocessed and saved only when the model is marked dirty.
            if (ActiveElevation.Model.IsDirty)
            {
                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                RefreshCommands();
            }
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(new Exception("Error while auto-applying vertical splices", e), true);
        }
    }

    private DelegateCommand _autoApplyReceptorSplicesCommand;

    public DelegateCommand AutoApplyReceptorSplicesCommand =>
        _autoApplyReceptorSplicesCommand ??= new DelegateCommand(AutoApplyReceptorSplices, CanAutoApplyReceptorSplices)
            .ObservesProperty(() => ActiveElevation)
            .ObservesProperty(() => ElevationMetadata);

    /// <summary>
    /// Enabled only for a framing system with a continuous head or sill. Only ActiveElevation and
    /// ElevationMetadata are observed, so a change to the framing system alone does not re-evaluate
    /// this.
    /// </summary>
    private bool CanAutoApplyReceptorSplices()
    {
        if (ActiveElevation == null)
        {
            return false;
        }
        if (ActiveElevation.FramingSystem == null)
        {
            return false;
        }
        return ActiveElevation.FramingSystem.HasContinuousHead || ActiveElevation.FramingSystem.HasContinuousSill;
    }

    /// <summary>
    /// Follows the same prompt, apply, and conditional reprocess-and-save sequence as
    /// AutoApplyVerticalSplices, but for receptor splice commands.
    /// </summary>
    private async void AutoApplyReceptorSplices()
    {
        if (ActiveElevation.ElevationCommands.OfType<SpliceCommand>().Where(c => c.Type == SpliceType.Receptor).ToList().Count > 0)
        {
            if (!_messageDialog.Prompt("Auto Apply will reset existing Receptor Splice Commands for this elevation", "Confirm"))
            {
                return;
            }
        }

        AutoSplice.AutoApplyReceptorSplices(ElevationMetadata, ActiveElevation, _appService, _apiClient, QuickToaster, _errorLogger);

        try
        {
            if (ActiveElevation.Model.IsDirty)
            {
                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                RefreshCommands();
            }
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(new Exception("Error while auto-applying receptor splices", e), true);
        }
    }

    #endregion

    /// <summary>
    /// Pairs an assembly with the length of its shortest part.
    /// </summary>
    public class AssemblyMaxFragmentLength
    {
        public AssemblyMaxFragmentLength(AssemblyBase assembly, double shortestPartLength)
        {
            Assembly = assembly;
            ShortestPartLength = shortestPartLength;
        }

        public AssemblyBase Assembly { get; set; }

        public double ShortestPartLength { get; set; }
    }

    /// <summary>
    /// These two overrides switch the add controls off while an async action runs and back on when
    /// it ends.
    /// </summary>
    public override void DisableControlsOnAsyncActionExecute()
    {
        IsEnabledAddCommand = false;
    }

    public override void EnableControlsAfterAsyncActionExecute()
    {
        IsEnabledAddCommand = true;
    }
}
