/*
 * Runs the operable-window tool tab of the elevation editor. It lists the job's operable window
 * templates and the active elevation's operable window commands, and turns lite picks in the
 * drawing into additions or removals of glass location labels on those commands. Activate loads
 * templates and commands, subscribes to the purge, lite-selection and drawing-finished events, and
 * registers a new drawing behavior; Deactivate drops those subscriptions and behaviors again. Most
 * edits follow one path: change the elevation's command list or the job's template list, mark the
 * model dirty, reprocess the affected elevations through the app service, then patch the job
 * through the API client. Add and delete are exclusive modes that also tell the drawing behavior
 * how to highlight.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Map = AutoMapper.Mapper;
using devDept.Eyeshot.Entities;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.UI.OperableWindows;
using Telerik.Windows.Data;
using FendeVio.UI.Common.UI;
using FendeVio.Models.Commands;
using FendeVio.Core.Metadata;
using ToastNotifications.Lifetime.Clear;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Core.Processing;
using AutoMapper;
using FendeVio.Api.Models;
using FendeVio.Models.Commands;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows
{
    /// <summary>
    /// Tool-tab view model that also acts as a docking pane through Header and Position. It exposes
    /// settable RegionManager and WindowManager properties. AddTemplates and EditTemplate open
    /// dialogs through WindowManager without checking it, so it must be set before those commands
    /// run.
    /// </summary>
    public class OperableWindowToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;

        public string Header { get; set; } = "Operable Windows";

        private ObservableCollection<OperableWindowCommandViewModel> _commands;
        private OperableWindowCommandViewModel _selectedCommand;
        private bool _addIsChecked;
        private bool _deleteIsChecked;
        private bool _showCommands;
        private ObservableCollection<OperableWindowTemplateViewModel> _windowTemplates;
        private OperableWindowTemplateViewModel _selectedWindowTemplate;

        /// <summary>
        /// Created anew on each Activate and handed to the drawing behaviors service. It is null
        /// before the first activation, which is why the mode setters and event handlers check it
        /// before use.
        /// </summary>
        internal OperableWindowDrawingBehavior OperableWindowDrawingBehavior { get; set; }

        /// <summary>
        /// Keeps the injected services and starts with empty collections, so bindings and the Clear
        /// calls in Deactivate and LoadCommandsFomActiveElevation never see null. The editor
        /// permission context is only forwarded to the base class.
        /// </summary>
        public OperableWindowToolTabViewModel(IAppService appService, IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, IApiClient apiClient, IErrorLogger errorLogger, IDrawingBehaviorsService drawingServiceBehavior, IEditorPermissionContext editorPermissionContext) :
            base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _drawingBehaviorsService = drawingServiceBehavior;

            Position = DockState.DockedLeft;

            Commands = new ObservableCollection<OperableWindowCommandViewModel>();
            WindowTemplates = new ObservableCollection<OperableWindowTemplateViewModel>();
        }

        public DockState Position { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        /// <summary>
        /// Blocks DeleteOpCommand from starting again while an earlier delete is still awaiting its
        /// reprocess and job patch; only that method sets it.
        /// </summary>
        public bool IsBusy { get; private set; }

        public ObservableCollection<OperableWindowCommandViewModel> Commands
        {
            get => _commands;
            set => SetProperty(ref _commands, value);
        }

        public OperableWindowCommandViewModel SelectedCommand
        {
            get => _selectedCommand;
            set => SetProperty(ref _selectedCommand, value);
        }

        /// <summary>
        /// Turning this on writes the delete flag's backing field directly rather than going
        /// through DeleteIsChecked, so the delete setter's behavior side effects do not run.
        /// Setting it false only stores the value, which means both modes can be off at once.
        /// </summary>
        public bool AddIsChecked
        {
            get => _addIsChecked;
            set
            {
                SetProperty(ref _addIsChecked, value);
                if (value)
                {
                    _deleteIsChecked = false;
                    if (OperableWindowDrawingBehavior != null)
                    {
                        // The mode is set before re-highlighting, so the behavior highlights for
                        // the new mode.
                        OperableWindowDrawingBehavior.IsAddMode = true;
                        OperableWindowDrawingBehavior.HighlightSelectableEntities();
                    }
                }
            }
        }
        public bool DeleteIsChecked
        {
            get => _deleteIsChecked;
            set
            {
                SetProperty(ref _deleteIsChecked, value);
                if (value)
                {
                    // Mirrors AddIsChecked: clears the add flag's field directly and switches the
                    // behavior out of add mode before re-highlighting.
                    _addIsChecked = false;
                    if (OperableWindowDrawingBehavior != null)
                    {
                        OperableWindowDrawingBehavior.IsAddMode = false;
                        OperableWindowDrawingBehavior.HighlightSelectableEntities();
                    }
                }
            }
        }

        public bool ShowCommands
        {
            get => _showCommands;
            set => SetProperty(ref _showCommands, value);
        }

        public ObservableCollection<OperableWindowTemplateViewModel> WindowTemplates
        {
            get => _windowTemplates;
            set => SetProperty(ref _windowTemplates, value);
        }

        public OperableWindowTemplateViewModel SelectedWindowTemplate
        {
            get => _selectedWindowTemplate;
            set => SetProperty(ref _selectedWindowTemplate, value);
        }

        public override void DisableControlsOnAsyncActionExecute()
        {
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
        }

        /// <summary>
        /// Undoes Activate: empties the command rows and drops the three event subscriptions, so
        /// the hidden tab no longer reacts to lite picks, purges or finished drawings. It then
        /// restores zoom reset on the drawing and calls RemoveAll on the drawing behaviors service.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            Commands.Clear();

            _eventAggregator.GetEvent<OperableWindowsPurgedEvent>().Unsubscribe(LoadTemplates);
            _eventAggregator.GetEvent<SelectedLiteEvent>().Unsubscribe(SelectedLiteEventHandler);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(DisableZoomFitOnEntityUpdate);

            // Activate and DisableZoomFitOnEntityUpdate set ResetZoomOnEntityUpdate to false while
            // the tab is open; leaving the tab sets it back to true.
            if (OperableWindowDrawingBehavior?.ActiveDrawing != null)
            {
                OperableWindowDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = true;
            }

            if (_drawingBehaviorsService != null)
            {
                _drawingBehaviorsService.RemoveAll();
            }
        }

        /// <summary>
        /// Order matters here. AddIsChecked is set while the behavior from any earlier activation
        /// may still be assigned, and the new behavior copies the flag right after it is created.
        /// Templates load before SelectLastUsedTemplate searches WindowTemplates.
        /// </summary>
        public override void Activate()
        {
            base.Activate(); 

            AddIsChecked = true;

            LoadTemplates();
            LoadCommandsFomActiveElevation();
            // ActiveElevationHasMetadata depends on the current elevation and job cache, so the
            // add-templates button is re-evaluated on every activation.
            AddTemplatesToJobCommand.RaiseCanExecuteChanged();

            _eventAggregator.GetEvent<OperableWindowsPurgedEvent>().Subscribe(LoadTemplates);
            // Lite picks are delivered on the UI thread because the handler changes bound
            // collections and shows toasts.
            _eventAggregator.GetEvent<SelectedLiteEvent>().Subscribe(SelectedLiteEventHandler, ThreadOption.UIThread);
            // OnActiveElevationChanged sets ResetZoomOnEntityUpdate back to true, and this handler
            // turns it off again once a drawing finishes.
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(DisableZoomFitOnEntityUpdate);

            OperableWindowDrawingBehavior = new OperableWindowDrawingBehavior();
            OperableWindowDrawingBehavior.IsAddMode = this.AddIsChecked;
            _drawingBehaviorsService.AddBehavior(OperableWindowDrawingBehavior);

            // ActiveDrawing may be null right after the behavior is created. In that case
            // DisableZoomFitOnEntityUpdate applies the same setting after the next finished
            // drawing.
            if(OperableWindowDrawingBehavior.ActiveDrawing != null)
            {
                OperableWindowDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = false;
            }

            // Runs last so it searches the freshly loaded WindowTemplates.
            SelectLastUsedTemplate();
        }

        private void DisableZoomFitOnEntityUpdate(DrawingFinishedEventArgs obj)
        {
            if (OperableWindowDrawingBehavior?.ActiveDrawing != null)
            {
                OperableWindowDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = false;
            }
        }

        /// <summary>
        /// Rebuilds the rows from the active elevation's OperableWindowCommand entries and pairs
        /// each one with its job template by id. Clear runs first, so a missing elevation or job
        /// leaves an empty list rather than stale rows.
        /// </summary>
        public void LoadCommandsFomActiveElevation()
        {
            Commands.Clear();

            if (ActiveElevation == null) { return; }
            if (_appService.Job == null) { return; }

            IEnumerable<OperableWindowCommand> opWinCmds = ActiveElevation.ElevationCommands.OfType<OperableWindowCommand>();
            List<OperableWindowTemplate> template = _appService.Job.OperableWindowTemplates;

            // Assigns a new collection instead of adding items, so bindings refresh through
            // SetProperty's notification. For example, commands for template ids A and B in a job
            // that holds only A give two rows, and the second row has a null template.
            Commands = new ObservableCollection<OperableWindowCommandViewModel>(opWinCmds.Select(
                x => new OperableWindowCommandViewModel(x, template.FirstOrDefault(t => t.Id == x.OperableWindowTemplateId))));
        }

        /// <summary>
        /// Routes a picked lite. In add mode a template must be selected first; otherwise the user
        /// gets a notice and nothing changes. Add mode attaches the lite's label and delete mode
        /// detaches it. With neither mode on, or with no entity, the pick is ignored.
        /// </summary>
        private void SelectedLiteEventHandler(SelectedLiteEventArgs args)
        {
            if (SelectedWindowTemplate == null && AddIsChecked)
            {
                QuickToaster?.ShowInformation("First select a template to apply");
                return;
            }

            if (args.SelectedEntity != null)
            {
                if (AddIsChecked)
                {
                    AddOperableWindowCommandToLite(args.SelectedEntity);
                }
                else if (DeleteIsChecked)
                {
                    RemoveOperableWindowCommandFromLite(args.SelectedEntity);
                }
            }
        }

        /// <summary>
        /// Detaches the lite's location label from the first operable window command that holds it,
        /// and deletes that command once its label list is empty. With updateJob false only the
        /// in-memory elevation changes; AddOperableWindowCommandToLite uses this to clear a label
        /// before reassigning it, then saves once. A pick with no MetaLite, or a label held by no
        /// command, changes nothing.
        /// </summary>
        private async void RemoveOperableWindowCommandFromLite(Entity selectedEntity, bool updateJob = true)
        {
            try
            {
                if (ActiveElevation == null)
                {
                    QuickToaster?.ShowError("Active Drawing was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveDrawing"));
                    return;
                }

                if (_appService.Job == null)
                {
                    QuickToaster?.ShowError("Active Job was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveJob"));
                    return;
                }

                MetaLite? selectedLite = GetMetaLite(selectedEntity.EntityData);
                if (selectedLite == null)
                {
                    return;
                }

                // A lite without a location label cannot be matched, so this throws into the catch
                // below, which shows the delete error toast.
                string selectedLocation = selectedLite.LocationLabel ?? throw new ArgumentException("SelectedLite.LocationLabel cannot be null when adding an operable window command.");
                // Only the first command containing the label is changed. Any other command that
                // still holds the same label keeps it.
                OperableWindowCommand? opWinCommand = ActiveElevation.ElevationCommands.OfType<OperableWindowCommand>().FirstOrDefault(c => c.GlassLocationLabels.Contains(selectedLocation));

                if (opWinCommand != null)
                {
                    opWinCommand.GlassLocationLabels.Remove(selectedLocation);
                    // For example, a command with labels [A, B] that loses A keeps [B]; when B is
                    // removed later the list is empty and the command is removed from the
                    // elevation.
                    if (opWinCommand.GlassLocationLabels.Count == 0)
                    {
                        ActiveElevation.ElevationCommands.Remove(opWinCommand);
                    }

                    if (updateJob)
                    {
                        // Saves in a fixed order: rebuild the elevation model, flag it dirty,
                        // reprocess the active elevation, then patch the job on the server.
                        ActiveElevation.UpdateModel();
                        ActiveElevation.Model.IsDirty = true;
                        await _appService.ProcessActiveElevation();
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                        if (OperableWindowDrawingBehavior != null)
                        {
                            // Re-highlights after the save so the drawing's highlighting follows
                            // the updated commands.
                            OperableWindowDrawingBehavior.HighlightSelectableEntities();
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                QuickToaster?.ShowError("Could not delete operable window location. Please try again.");
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Assigns the selected template to the picked lite. The label is first detached from
        /// whichever command held it, then added to the elevation's command for the selected
        /// template, or to a new command if none exists. For example, label L held by template X's
        /// command, with template Y selected and no Y command yet, ends with L gone from X (X
        /// deleted if L was its only label) and a new Y command holding [L].
        /// </summary>
        private async void AddOperableWindowCommandToLite(Entity selectedEntity)
        {
            try
            {
                if (ActiveElevation == null)
                {
                    QuickToaster?.ShowError("Active Drawing was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveDrawing"));
                    return;
                }

                if (_appService.Job == null)
                {
                    QuickToaster?.ShowError("Active Job was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveJob"));
                    return;
                }

                // SelectedLiteEventHandler already blocks add mode without a template; if this is
                // reached anyway, the throw lands in the catch and shows the save error toast.
                if (SelectedWindowTemplate == null)
                {
                    throw new ArgumentException("SelectedWindowTemplate cannot be null when adding an operable window command.");
                }

                MetaLite? selectedLite = GetMetaLite(selectedEntity.EntityData);
                if (selectedLite == null)
                {
                    return;
                }

                // With updateJob false this call reaches no await, so it finishes synchronously
                // before the lookup below runs.
                RemoveOperableWindowCommandFromLite(selectedEntity, false);

                // The lookup happens after the removal, so a lite moved from one template to
                // another ends up in the command for the selected template.
                OperableWindowCommand? opWinCommand = ActiveElevation.ElevationCommands.OfType<OperableWindowCommand>().FirstOrDefault(c => c.OperableWindowTemplateId == SelectedWindowTemplate.Id);
                if(selectedLite.LocationLabel == null)
                {
                    throw new ArgumentException("SelectedLite.LocationLabel cannot be null when adding an operable window command.");
                }

                if (opWinCommand != null) 
                {
                    // Keeps each label unique within a command, so picking a lite again does not
                    // add its label twice.
                    if (!opWinCommand.GlassLocationLabels.Any(l => l == selectedLite.LocationLabel))
                    {
                        opWinCommand.GlassLocationLabels.Add(selectedLite.LocationLabel);
                    }
                }
                else
                {
                    // The first lite picked for a template on this elevation creates that
                    // template's command with a single label.
                    OperableWindowCommand newOpWinCmd = new OperableWindowCommand(new List<string> { selectedLite.LocationLabel }, SelectedWindowTemplate.Id);
                    ActiveElevation.ElevationCommands.Add(newOpWinCmd);
                }

                // Same save sequence as the delete path; it runs whether or not the label actually
                // changed.
                ActiveElevation.UpdateModel();
                ActiveElevation.Model.IsDirty = true;
                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Could not save operable window location. Please try again.");
                _errorLogger.Catch2(ex);
            }
        }

        private void NavigationCompleted(NavigationResult result)
        {
        }

        private DelegateCommand<OperableWindowCommand> _deleteCommand;
        /// <summary>
        /// Created on first access and then reused. CanDeleteOpCommand returns true, so the command
        /// is enabled for every row.
        /// </summary>
        public DelegateCommand<OperableWindowCommand> DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new DelegateCommand<OperableWindowCommand>(DeleteOpCommand, CanDeleteOpCommand));

        private bool CanDeleteOpCommand(OperableWindowCommand opWinCmd)
        {
            return true;
        }

        /// <summary>
        /// Once set, IsBusy is always cleared in finally, including on the early returns below.
        /// </summary>
        private async void DeleteOpCommand(OperableWindowCommand opWinCmd)
        {
            // A second delete while one is still in flight gets a warning instead of running at
            // the same time.
            if (IsBusy)
            { 
                QuickToaster?.ShowWarning("Please wait for the current operation to complete before trying to delete another operable window command.");
                return;
            }

            try
            {
                IsBusy = true;

                if (opWinCmd == null)
                {
                    return;
                }

                if (ActiveElevation == null)
                {
                    QuickToaster?.ShowError("Active Drawing was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveDrawing"));
                    return;
                }

                // Matches by id against all elevation commands, not only operable window ones.
                ElevationCommand? cmdToDelete = ActiveElevation.ElevationCommands.FirstOrDefault(c => c.Id == opWinCmd.Id);

                if (cmdToDelete != null)
                {
                    ActiveElevation.ElevationCommands.Remove(cmdToDelete);

                    // Removes the row in place, so the list updates without rebuilding every
                    // command row.
                    OperableWindowCommandViewModel? cmdInList = Commands.FirstOrDefault(c => c.Command.Id == cmdToDelete.Id);

                    if (cmdInList != null)
                    {
                        Commands.Remove(cmdInList);
                    }

                    ActiveElevation.UpdateModel();
                    ActiveElevation.Model.IsDirty = true;
                    await _appService.ProcessActiveElevation();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                }
                else
                {
                    // Reached when the id is not among the active elevation's commands; nothing is
                    // saved in that case.
                    QuickToaster?.ShowError("Could not delete operable window command. Please try again.");
                }
            }

            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                QuickToaster?.ShowError("Could not delete operable window command. Please renavigate to the tab and try again.");
            }

            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _addTemplatesToJobCommand;
        /// <summary>
        /// Enabled only while the active elevation has metadata in the job data cache. Activate and
        /// OnActiveElevationChanged raise CanExecuteChanged to re-check this.
        /// </summary>
        public DelegateCommand AddTemplatesToJobCommand =>
            _addTemplatesToJobCommand ?? (_addTemplatesToJobCommand = new DelegateCommand(AddTemplates, ActiveElevationHasMetadata));

        /// <summary>
        /// Opens the template picker and merges the returned templates into the job, skipping ids
        /// that are already present. It then patches the job, reloads the list and selects the
        /// first picked template. No elevation is reprocessed, because no command changes here.
        /// </summary>
        private async void AddTemplates()
        {
            try
            {
                if (ActiveElevation == null)
                {
                    QuickToaster?.ShowError("Active Drawing was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveDrawing"));
                    return;
                }

                if (_appService.Job == null)
                {
                    QuickToaster?.ShowError("Active Job was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveJob"));
                    return;
                }

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("request", new OperableWindowTemplateListViewNavigationRequest(PickerMode.Select));

                object result = WindowManager.ShowDialog("OperableWindowTemplateListView", parameters);

                if (result != null)
                {
                    // The dialog must return a List of OperableWindowTemplateViewModel; any other
                    // result type makes this cast throw into the catch.
                    List<OperableWindowTemplateViewModel> templates = (List<OperableWindowTemplateViewModel>)result;
                    foreach (OperableWindowTemplateViewModel template in templates)
                    {
                        if (!_appService.Job.OperableWindowTemplates.Any(wt => wt.Id == template.Id))
                        {
                            _appService.Job.OperableWindowTemplates.Add(template.ToModel());
                        }
                    }

                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                    LoadTemplates();
                    // An empty pick leaves the selection null. Otherwise the selection is the
                    // dialog's own view model, not the instance that LoadTemplates just placed in
                    // WindowTemplates.
                    SelectedWindowTemplate = templates.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Could not add operable window templates to job. Please try again.");
                _errorLogger.Catch2(ex);
            }
        }

        private bool ActiveElevationHasMetadata()
        {
            // Reads the elevation id from the app service, while the null check also needs the
            // tab's own ActiveElevation; both must be present before the cache is consulted.
            string? elevationId = _appService.ActiveElevation?.Id;

            if (ActiveElevation == null || elevationId == null)
            {
                return false;
            }

            return _appService.JobDataCache != null && _appService.JobDataCache.Elevations[elevationId].Metadata != null;
        }

        /// <summary>
        /// Rebuilds WindowTemplates from the job and wraps each template in the view model for its
        /// concrete type; templates of any other type are left out of the list. This is also the
        /// OperableWindowsPurgedEvent handler, so a purge refreshes the list.
        /// </summary>
        private void LoadTemplates()
        {
            if (_appService.Job == null)
            {
                return;
            }

            // Replacing the collection means the current SelectedWindowTemplate no longer points
            // into the list. Activate, AddTemplates and EditTemplate set the selection again
            // afterwards.
            WindowTemplates = new ObservableCollection<OperableWindowTemplateViewModel>();
            foreach (OperableWindowTemplate template in _appService.Job.OperableWindowTemplates)
            {
                switch (template)
                {
                    case SlidingWindowTemplate s:
                        WindowTemplates.Add(new SlidingWindowTemplateViewModel(s));
                        break;
                    case HungWindowTemplate h:
                        WindowTemplates.Add(new HungWindowTemplateViewModel(h));
                        break;
                    case StandardPanelWindowTemplate p:
                        WindowTemplates.Add(new StandardPanelWindowTemplateViewModel(p));
                        break;
                }
            }
        }

        /// <summary>
        /// Prefers the template of the active elevation's last operable window command and falls
        /// back to the first listed template. An id that is not in WindowTemplates gives null and
        /// also falls back. With no commands, an existing selection is kept; with no templates, the
        /// selection can end up null.
        /// </summary>
        public void SelectLastUsedTemplate()
        {
            OperableWindowCommand? commands = ActiveElevation?.ElevationCommands.OfType<OperableWindowCommand>().LastOrDefault();

            if (commands != null)
            {
                SelectedWindowTemplate = WindowTemplates.FirstOrDefault(wt => wt.Id == commands.OperableWindowTemplateId);
            }

            if (SelectedWindowTemplate == null)
            {
                SelectedWindowTemplate = WindowTemplates.FirstOrDefault();
            }
        }

        private DelegateCommand<OperableWindowTemplateViewModel> _saveCommand;
        /// <summary>
        /// Created on first access and then reused, with no can-execute check; Save returns early
        /// on a null template.
        /// </summary>
        public DelegateCommand<OperableWindowTemplateViewModel> SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand<OperableWindowTemplateViewModel>(Save));

        /// <summary>
        /// Writes an edited template back into the job's list at the same index, marks every
        /// elevation whose commands use it as dirty, reprocesses those elevations and then patches
        /// the job. Reprocessing is skipped when no elevation uses the template. If the template id
        /// is not in the job, an error is shown and nothing is saved.
        /// </summary>
        private async void Save(OperableWindowTemplateViewModel template)
        {
            try
            {
                if (template == null)
                {
                    return;
                }

                if (ActiveElevation == null)
                {
                    QuickToaster?.ShowError("Active Drawing was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveDrawing"));
                    return;
                }

                if (_appService.Job == null)
                {
                    QuickToaster?.ShowError("Active Job was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveJob"));
                    return;
                }

                Job job = _appService.Job;
                OperableWindowTemplate templateModel = template.ToModel();
                var templates = job.OperableWindowTemplates;

                OperableWindowTemplate? templateToUpdate = templates.FirstOrDefault(wt => wt.Id == templateModel.Id);

                if (templateToUpdate == null)
                {
                    QuickToaster?.ShowError("Could not find operable window template to save. Please try again.");
                    return;
                }

                int index = templates.IndexOf(templateToUpdate);

                if (index == -1)
                {
                    QuickToaster?.ShowError("Could not find operable window template to save. Please try again.");
                    return;
                }

                // Replacing the entry in place keeps the template's position, whereas EditTemplate
                // removes it and appends the new one.
                templates[index] = templateModel;

                // This query is deferred and runs twice, once in Any and once in the foreach. Only
                // IsDirty changes in between, so both runs find the same elevations.
                IEnumerable<Elevation> elevationsToUpdate = job.Elevations.Where(
                    e => e.Commands.OfType<OperableWindowCommand>().Any(c => c.OperableWindowTemplateId == templateModel.Id));

                if (elevationsToUpdate.Any())
                {
                    foreach (Elevation elevation in elevationsToUpdate)
                    {
                        elevation.IsDirty = true;
                    }

                    await _appService.ProcessElevations();
                }

                // The job is patched even when no elevation needed reprocessing, so the template
                // change itself is still saved.
                await _apiClient.JobPatchClient.UpdateJob(job);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Could not save operable window template. Please try again.");
                _errorLogger.Catch2(ex);
            }
        }

        #region EditTemplateForJobCommand

        private DelegateCommand<OperableWindowTemplateViewModel> _editTemplateForJobCommand;
        public DelegateCommand<OperableWindowTemplateViewModel> EditTemplateForJobCommand =>
            _editTemplateForJobCommand ?? (_editTemplateForJobCommand = new DelegateCommand<OperableWindowTemplateViewModel>(EditTemplate));

        /// <summary>
        /// Edits a job template through a dialog. Only standard panel templates are handled; any
        /// other type or null returns without opening a dialog. When the dialog returns a template,
        /// the job entry is replaced, the active elevation and every elevation that uses the
        /// template are marked dirty and reprocessed, the job is patched, and the list is reloaded
        /// with the edited template reselected by id.
        /// </summary>
        private async void EditTemplate(OperableWindowTemplateViewModel? operableWindowTemplateViewModel)
        {
            try
            {
                if (ActiveElevation == null)
                {
                    QuickToaster?.ShowError("Active Drawing was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveDrawing"));
                    return;
                }

                if (_appService.Job == null)
                {
                    QuickToaster?.ShowError("Active Job was somehow unset. Close and reopen the elevation and tool tab and try again.");
                    _errorLogger.Catch2(new InvalidOperationException("Could not save operable window command without an ActiveJob"));
                    return;
                }

                OperableWindowTemplateViewModel? vm = null;
                // The type test also rejects null, so vm stays null and the method returns below.
                if (operableWindowTemplateViewModel is StandardPanelWindowTemplateViewModel)
                {
                    vm = (StandardPanelWindowTemplateViewModel)operableWindowTemplateViewModel;
                }

                if (vm == null)
                {
                    return;
                }

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("request", new OperableWindowTemplateAddNavigationRequest(ModificationMode.Edit, ObjectScope.Job, vm)); 

                // The as-cast turns a cancelled dialog or any other result type into null, which
                // ends the edit.
                var template = WindowManager.ShowDialog("OperableWindowTemplateAddView", parameters) as OperableWindowTemplateViewModel;

                if (template == null)
                {
                    return;
                }

                var job = _appService.Job;
                OperableWindowTemplate? templateToEdit = job.OperableWindowTemplates.FirstOrDefault(wt => wt.Id == template.Id);

                if (templateToEdit != null)
                {
                    // Remove-then-add moves the template to the end of the job's list. For
                    // example, editing A in [A, B, C] gives [B, C, A'], and the reloaded
                    // WindowTemplates follows that order.
                    job.OperableWindowTemplates.Remove(templateToEdit);
                    job.OperableWindowTemplates.Add(template.ToModel());

                    // The active elevation is rebuilt and flagged even if none of its commands use
                    // this template.
                    ActiveElevation.UpdateModel();
                    ActiveElevation.Model.IsDirty = true;

                    IEnumerable<Elevation> elevationsToUpdate = job.Elevations.Where(e => e.Commands.OfType<OperableWindowCommand>().Any(
                        c => c.OperableWindowTemplateId == template.Id));

                    foreach (Elevation elevation in elevationsToUpdate)
                    {
                        elevation.IsDirty = true;
                    }

                    await _appService.ProcessElevations();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                    LoadTemplates();
                    SelectedWindowTemplate = WindowTemplates.FirstOrDefault(w => w.Id == template.Id);
                }

                else
                {
                    QuickToaster?.ShowError("Could not save edited operable window template. Please try again.");
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Could not edit operable window template. Please try again.");
                _errorLogger.Catch2(ex);
            }
        }

        #endregion

        private DelegateCommand _purgeUnusedTemplatesCommand;
        /// <summary>
        /// Created on first access and then reused; it is always enabled.
        /// </summary>
        public DelegateCommand PurgeUnusedTemplatesCommand =>
            _purgeUnusedTemplatesCommand ?? (_purgeUnusedTemplatesCommand = new DelegateCommand(PurgeTemplates));

        /// <summary>
        /// Hands the purge to the job explorer's static routine, passing Toaster rather than
        /// QuickToaster. LoadTemplates is subscribed to OperableWindowsPurgedEvent, so this tab's
        /// list refreshes only when that event is published.
        /// </summary>
        private async void PurgeTemplates()
        {
            await JobExplorerViewModel.PurgeUnusedOperableWindowTemplates(_appService, _apiClient, _eventAggregator, Toaster);
        }

        /// <summary>
        /// When the elevation changes, this re-checks the add-templates button and reloads command
        /// rows for the new elevation. If a drawing is present, it turns zoom reset back on and
        /// re-highlights; DisableZoomFitOnEntityUpdate turns zoom reset off again after the next
        /// finished drawing.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);

            AddTemplatesToJobCommand.RaiseCanExecuteChanged();
            LoadCommandsFomActiveElevation();

            if (OperableWindowDrawingBehavior?.ActiveDrawing != null)
            {
                OperableWindowDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = true;
                OperableWindowDrawingBehavior.HighlightSelectableEntities();
            }
        }

        /// <summary>
        /// Rebuilds the command rows whenever the active elevation's metadata changes.
        /// </summary>
        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);

            LoadCommandsFomActiveElevation();
        }

        /// <summary>
        /// Entity data may be a MetaLite itself or an EntityDataWrapper whose Metadata is a
        /// MetaLite. A wrapper holding other metadata, or any other data, gives null, and the
        /// callers then ignore the pick.
        /// </summary>
        private static MetaLite? GetMetaLite(object entityData)
        {
            return entityData switch
            {
                MetaLite ml => ml,
                EntityDataWrapper edw => edw.Metadata as MetaLite,
                _ => null,
            };
        }
    }
}
