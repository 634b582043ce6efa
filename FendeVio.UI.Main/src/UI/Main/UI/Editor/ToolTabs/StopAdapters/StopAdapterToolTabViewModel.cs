/*
 * Drives a docked tool tab that applies or removes stop/adapter options on the lites of the active
 * elevation. The options come from the active framing system's StopAdaptorOptions into Items, and
 * StopAdapterCommands mirrors the StopAdapterCommand entries in ActiveElevation.ElevationCommands;
 * every add or remove path edits both lists together. A StopAdaptorDrawingBehavior is registered
 * with the drawing behaviors service only while there are options and one is selected, and the
 * check box setters push the delete flag and the selection type into it. Activate subscribes to
 * lite-selection, cancel and drawing-finished events, and Deactivate unsubscribes and drops the
 * behavior. Each lite click goes through SelectedLiteEventHandler into AddToLites or
 * RemoveStopCommands, which rebuild the model, and then the elevation is processed and the job is
 * patched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using Prism;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Api.Models;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters
{
    /// <summary>
    /// Docking placement comes from Position and Header, and WindowManager is never set in this
    /// class; EditFramingSystemSAO throws if it is still null.
    /// </summary>
    public class StopAdapterToolTabViewModel : ActiveToolViewModel, IPaneModel, IWindowManagerAware
    {
        private readonly IAppService _appService;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Null while there is no option to apply. ToggleDrawingBehavior creates it and Deactivate
        /// removes it, so every setter checks for null before pushing state into it.
        /// </summary>
        private StopAdaptorDrawingBehavior _saoDrawingBehavior;
        /// <summary>
        /// Replaced as a whole by LoadItems rather than edited, so bindings see a new collection on
        /// each reload.
        /// </summary>
        private ObservableCollection<StopAdapterOption> _items;
        private StopAdapterOption _selectedItem;
        private ObservableCollection<StopAdapterCommand> _commands;
        /// <summary>
        /// Metadata of the last lite handled by SelectedLiteEventHandler.
        /// </summary>
        private MetaLite _selectedLite;
        private bool _isBusy;
        /// <summary>
        /// Add and Delete are kept as two separate flags. Activate turns Add on when both are off,
        /// and a click can apply an option only when Add is on or the event itself asks for an add.
        /// </summary>
        private bool _addIsChecked;
        private bool _deleteIsChecked;
        /// <summary>
        /// The three selection-mode flags are independent booleans, not a single radio value. Each
        /// method below tests them in its own order, so the mode it uses depends on that order if
        /// more than one flag is set.
        /// </summary>
        private bool _byRowIsChecked;
        private bool _byLiteIsChecked;
        private bool _byElevationIsChecked;
        /// <summary>
        /// _reloadItems is set to true when we change the current elevation and the framing system being displayed doesn't match that of the active elevation.
        /// We need to update a few things when the user finishes creating or deleting glass and the elevation is regenerated.
        /// 1. we need to reload items because changing the FS may change the available GProducts. OnDrawingFinished refreshes items conditionally.
        /// 2. we need to refresh/refind the behaviors -- (e.g. when changing SAOptions, or chnaging to an FS with no SAOptions)
        /// </summary>
        private bool _reloadItems;

        public string Header { get; set; } = "Stops/Adapters";

        /// <summary>
        /// Items starts as an empty collection, so the Count checks in ToggleDrawingBehavior and
        /// SelectedLiteEventHandler do not hit null before the first LoadItems.
        /// </summary>
        public StopAdapterToolTabViewModel(IAppService appService, IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, IDrawingBehaviorsService drawingBehaviorsService, IErrorLogger errorLogger, IApiClient apiClient, IEditorPermissionContext editorPermissionContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _appService = appService;
            _drawingBehaviorsService = drawingBehaviorsService;
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            Position = DockState.DockedBottom;
            Items = new ObservableCollection<StopAdapterOption>();
        }

        public DockState Position { get; set; }
        public IWindowManager WindowManager { get; set; }

        public ObservableCollection<StopAdapterOption> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// Changing the option retargets the behavior: if the behavior already exists it gets the
        /// new type and a fresh highlight, and if it does not exist, ToggleDrawingBehavior gets a
        /// chance to create it. Setting null leaves the current behavior untouched.
        /// </summary>
        public StopAdapterOption SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                if (_selectedItem is not null && _saoDrawingBehavior is not null)
                {
                    _saoDrawingBehavior.StopAdapterType = _selectedItem.StopAdapterType; // _selectedItem may also be a VendorOption but Type is being used to filter
                    _saoDrawingBehavior.HighlightSelectableEntities();
                    _saoDrawingBehavior.ActiveDrawing?.Invalidate();
                }
                else if (_selectedItem is not null && _saoDrawingBehavior is null)
                {
                    // ToggleDrawingBehavior still tears down or skips creation when Items is
                    // empty, so a selection alone does not guarantee a behavior.
                    ToggleDrawingBehavior();
                }
            }
        }

        /// <summary>
        /// Stores the last selected option by user so we can re display it after reloading items.
        /// </summary>
        public string CurrentItemId { get; set; }

        /// <summary>
        /// Rebuilt from ElevationCommands in LoadItems. AddToLites, RemoveCommand and the
        /// AddOptionBack helpers then add and remove the same command objects here and in
        /// ElevationCommands.
        /// </summary>
        public ObservableCollection<StopAdapterCommand> StopAdapterCommands
        {
            get { return _commands; }
            set { SetProperty(ref _commands, value); }
        }

        /// <summary>
        /// Set on each handled lite click, before the add or delete runs.
        /// </summary>
        public MetaLite SelectedLite
        {
            get { return _selectedLite; }
            set { SetProperty(ref _selectedLite, value); }
        }

        /// <summary>
        /// True while LoadItems or AsyncAction runs, and reset in their finally blocks, so an
        /// exception does not leave it stuck on.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Behavior:
        /// "Add" checkbox: -- this is really an "apply stops/adapters" checkbox. applies when "Add" checkbox is checked or neither checkbox is checked
        ///     Clicking on a lite or (row-or-elevation entity) causes any old stop/adapter command to be canceled and a new command with new
        ///         SAOption is inserted in the elevation
        ///     Clicking on a Row or Elevation button -- when neither "add" nor "delete" is checked -- may produce a row or elevation entity
        ///         that contains a mixture of pre-existing Stop/Adapters commands that were entered lite-by-lite.
        ///     Consider the first time the user clicks on the row or elevation -- the present situation produces the lightBlue highlighting of
        ///         all entities and the selection of all entities. After the click only the selected entity is re-intialized to the next selected
        ///         SAOption while the other entities keep their pre-existing SAOption.
        ///     This is the current desired behavior because the original design intention was for those entities to be selectable one-by-one
        ///     dependent on the SAOption items that the user wanted to use.
        /// "Delete" checkbox: on entity click, remove OldCommands from Model and from ActiveElevation.ElevationCommands (OldCommands on the drawing)
        ///     If there are both prior stop commands on te drawing AND stop command patterns on the Model, then we are in a pre-existing, "mixed" situation.
        ///     the idea is to avoid explicitly/immediately clearing the mixed on-drawing commands until a user explicitly initializes everything to a new sao.
        ///
        /// "By Row" checkbox:
        ///     If checked, when a lite in a row is clicked, all (unselected) lites/panels in other rows are set to the current selection mode
        ///     (Row, Lite, Elevation)
        /// "By Lite" checkbox:
        ///     If checked, when a lite, column, or panel is clicked, only sibling lites (lites in the same column) are highlighted for selection
        ///     When a StopAdapter command is added to one of these lites that element is selected and the command is add to the Model, but not on the drawing.
        ///     When the other lites are selected they are colored but not selected, in order to fill out that row with a new StopAdapter command.
        ///         This is what allows you to mix and match at the elevation level.
        ///         Another example: setting up #1 to be Stop w/adpt and the right-bounding lite of #2 to be Stop;
        ///             first select left-bounding lite of #2, check "Add" check box (default... if nothing is checked select the lite or row/elev), and click here
        /// "By Elevation" checkbox:
        ///     If checked, when a lite in an elevation is clicked, all (unselected) lites/panels in other rows AND panels are set to the
        ///         current selection mode
        /// </summary>
        public bool AddIsChecked
        {
            // Only stores the value; unlike the other check boxes, nothing is pushed into the
            // drawing behavior. SelectedLiteEventHandler reads it on each click.
            get { return _addIsChecked; }
            set { SetProperty(ref _addIsChecked, value); }
        }

        public bool DeleteIsChecked
        {
            get { return _deleteIsChecked; }
            set
            {
                // The behavior gets the delete flag and re-highlights at once, so the selectable
                // entities reflect the new mode without waiting for a redraw.
                SetProperty(ref _deleteIsChecked, value);
                if (_saoDrawingBehavior is not null)
                {
                    _saoDrawingBehavior.IsDelete = value;
                    _saoDrawingBehavior.HighlightSelectableEntities();
                    _saoDrawingBehavior.ActiveDrawing?.Invalidate();
                }
            }
        }

        public bool ByRowIsChecked
        {
            get { return _byRowIsChecked; }
            set
            {
                SetProperty(ref _byRowIsChecked, value);
                if (_saoDrawingBehavior is not null)
                {
                    // The selection type is written only when the box becomes checked. Unchecking
                    // leaves the behavior's previous type in place until another mode is checked.
                    if (value)
                    {
                        _saoDrawingBehavior.SelectionType = "Row";
                    }
                }
            }
        }

        public bool ByLiteIsChecked
        {
            get { return _byLiteIsChecked; }
            set
            {
                SetProperty(ref _byLiteIsChecked, value);
                if (_saoDrawingBehavior is not null)
                {
                    // Same pattern as ByRowIsChecked: only a checked box changes the behavior's
                    // SelectionType.
                    if (value)
                    {
                        _saoDrawingBehavior.SelectionType = "Lite";
                    }
                }
            }
        }

        public bool ByElevationIsChecked
        {
            get { return _byElevationIsChecked; }
            set
            {
                SetProperty(ref _byElevationIsChecked, value);
                if (_saoDrawingBehavior is not null)
                {
                    // Same pattern: only a checked box sets the behavior to "Elevation".
                    if (value)
                    {
                        _saoDrawingBehavior.SelectionType = "Elevation";
                    }
                }
            }
        }

        /// <summary>
        /// The framing-system comparison reads ActiveElevation before the base handler runs. The
        /// reload flag is set only when both ids are non-null and differ. For example, moving from
        /// a system with id A to one with id B sets it, while moving from an elevation with no
        /// framing system does not.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            if ((ActiveElevation?.FramingSystem?.Id != null) && elevationWrapper != null)
                if ((elevationWrapper.FramingSystem?.Id != null) && (ActiveElevation?.FramingSystem?.Id != elevationWrapper?.FramingSystem?.Id))
                {
                    _reloadItems = true;
                }
            base.OnActiveElevationChanged(elevationWrapper);
            // Items and the behavior are refreshed on every elevation change, whether or not the
            // flag was set. The flag only adds one more reload after the next finished drawing.
            LoadItems();
            ToggleDrawingBehavior();
        }

        /// <summary>
        /// Regenerated drawings need their selectable entities highlighted again. When no behavior
        /// exists, nothing runs here and _reloadItems stays set for a later finished drawing.
        /// </summary>
        public override void OnDrawingFinished(DrawingFinishedEventArgs args)
        {
            base.OnDrawingFinished(args);
            if (_saoDrawingBehavior is not null)
            {
                if (_reloadItems)
                {
                    // The flag is cleared before reloading, so one framing-system change causes
                    // only one extra reload.
                    _reloadItems = false;
                    LoadItems();
                }
                _saoDrawingBehavior.HighlightSelectableEntities();
                _saoDrawingBehavior.ActiveDrawing?.Invalidate();
            }
        }

        /// <summary>
        /// New metadata can change the commands and options, so the lists are rebuilt. The behavior
        /// itself is handled only through the SelectedItem setter that LoadItems triggers.
        /// </summary>
        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            LoadItems();
        }

        /// <summary>
        /// Two separate try blocks: a failure while setting defaults or subscribing is logged, and
        /// the items and behavior are still loaded afterwards.
        /// </summary>
        public override async void Activate()
        {
            try
            {
                base.Activate();

                // Set default stop/adapter check box
                if (AddIsChecked == false && DeleteIsChecked == false)
                {
                    // These setters run before the behavior is created in the second block, so
                    // ToggleDrawingBehavior later reads the defaults when it builds the behavior.
                    AddIsChecked = true;
                }

                if (ByElevationIsChecked == false && ByLiteIsChecked == false && ByRowIsChecked == false)
                {
                    ByLiteIsChecked = true;
                }

                // Only the lite-selection handler is forced onto the UI thread, because it changes
                // bound properties and drawing entities. The other two use the default thread
                // option.
                _eventAggregator.GetEvent<SelectedLiteEvent>().Subscribe(SelectedLiteEventHandler, ThreadOption.UIThread);
                _eventAggregator.GetEvent<CancelSelectionEvent>().Subscribe(CancelSelection);
                _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(DisableZoomFitOnEntityUpdate);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }

            try
            {
                LoadItems();
                ToggleDrawingBehavior();
                _saoDrawingBehavior?.ActiveDrawing?.Invalidate();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Undoes Activate: the three handlers are unsubscribed and the behavior is removed and
        /// nulled. The next Activate then builds a fresh behavior from the current check boxes.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            _eventAggregator.GetEvent<SelectedLiteEvent>().Unsubscribe(SelectedLiteEventHandler);
            _eventAggregator.GetEvent<CancelSelectionEvent>().Unsubscribe(CancelSelection);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(DisableZoomFitOnEntityUpdate);
            if (_saoDrawingBehavior is not null)
            {
                _drawingBehaviorsService.RemoveBehavior(_saoDrawingBehavior);
                _saoDrawingBehavior = null;
            }
        }

        /// <summary>
        /// Runs as async void, so its exceptions are logged here rather than passed to the event
        /// publisher. Clicks are ignored while the framing system has no options.
        /// </summary>
        private async void SelectedLiteEventHandler(SelectedLiteEventArgs args)
        {
            try
            {
                if (Items.Count == 0)
                    return;

                // After a reload has cleared the selection, the last used option is restored by id
                // before the click is applied.
                if (CurrentItemId is not null && SelectedItem is null && AddIsChecked && CurrentItemId is not null)
                    SelectedItem = Items.FirstOrDefault(i => i.Id == CurrentItemId);

                // With Add on and nothing selectable, the click is refused with a toast. In delete
                // mode a click goes on even without a selected option.
                if (SelectedItem is null && AddIsChecked)
                {
                    QuickToaster?.ShowInformation("Select an option to apply.");
                    return;
                }

                if (args.SelectedEntity is not null)
                {
                    // Only entities whose EntityData is an EntityDataWrapper carrying MetaLite
                    // metadata are handled; any other click does nothing.
                    if (args.SelectedEntity.EntityData is EntityDataWrapper metaInfo)
                    {
                        if (metaInfo.Metadata is MetaLite metaLite)
                        {
                            CurrentItemId = SelectedItem?.Id;
                            SelectedLite = metaLite;
                            // The event's own action wins over the check boxes. With Add checked
                            // and args.Action set to Delete, the first test fails and the delete
                            // branch runs. With neither box checked and no action, no command
                            // changes, but the selection, processing and job update below still
                            // run.
                            if ((AddIsChecked || args.Action == SelectedLiteAction.Add) && args.Action != SelectedLiteAction.Delete)
                            {
                                AddToLites(args.SelectedEntity, ElevationMetadata);
                            }
                            else if (DeleteIsChecked || args.Action == SelectedLiteAction.Delete)
                            {
                                // RemoveStopCommand is called when deleting glass, so no special handling needed here
                                MetaLite metaLiteFromEntity = (args.SelectedEntity.EntityData as EntityDataWrapper).Metadata as MetaLite;
                                RemoveStopCommands(metaLiteFromEntity);
                            }

                            // Selection marking uses the metadata found on the clicked entity,
                            // after the commands have been changed.
                            SelectEntitiesBySelectedMethod(args, metaLite);

                            // The elevation is processed first and the job is patched afterwards,
                            // so the update sends the recomputed state.
                            await _appService.ProcessActiveElevation();
                            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// The clicked entity is always marked. The other entities count only when they are Quad
        /// with EntityData that is itself a MetaLite. If no mode flag is set and ActOnSingleEntity
        /// is false, only the clicked entity ends up selected.
        /// </summary>
        private void SelectEntitiesBySelectedMethod(SelectedLiteEventArgs args, MetaLite entityData)
        {
            args.SelectedEntity.Selected = true;
            // ActOnSingleEntity forces lite matching even when Row or Elevation mode is checked.
            if (ByLiteIsChecked || args.ActOnSingleEntity)
            {
                foreach (var entity in args.Entities)
                {
                    if (entity is Quad)
                    {
                        var entityMeta = entity.EntityData as MetaLite;
                        if (entityMeta is not null)
                        {
                            if (entityData.RowIndex.Equals(entityMeta.RowIndex))
                            {
                                // A match needs the same row and the same first panel number.
                                // First() requires both lites to have at least one panel number.
                                if (entityData.PanelNumbers.First().Equals(entityMeta.PanelNumbers.First()))
                                {
                                    entity.Selected = true;
                                }
                            }
                        }
                    }
                }
            }
            else if (ByRowIsChecked)
            {
                foreach (var entity in args.Entities)
                {
                    if (entity is Quad)
                    {
                        var entityMeta = entity.EntityData as MetaLite;
                        if (entityMeta is not null)
                        {
                            // Row mode matches on RowIndex alone, so every lite in the clicked row
                            // is selected.
                            if (entityData.RowIndex.Equals(entityMeta.RowIndex))
                            {
                                entity.Selected = true;
                            }
                        }
                    }
                }
            }
            else if (ByElevationIsChecked) // Entire Elevation
            {
                foreach (var entity in args.Entities)
                {
                    if (entity is Quad && entity.EntityData is MetaLite)
                        entity.Selected = true;
                }
            }
        }

        /// <summary>
        /// Precondition: an option must be selected, or this throws. With no active elevation it
        /// returns without change. The casts assume the caller has already checked that the entity
        /// carries a MetaLite.
        /// </summary>
        private void AddToLites(Entity selectedEntity, ElevationMetadata elevationMetadata)
        {
            if (SelectedItem == null)
            {
                throw new InvalidOperationException("Cannot call this function without a selected glass product.");
            }
            if (ActiveElevation == null) return;

            var ged = (MetaLite)((EntityDataWrapper)selectedEntity.EntityData).Metadata;

            // When an elevation-wide command exists and the mode is Row or Lite,
            // RemoveStopCommands first breaks it into per-row or per-lite commands for the rest of
            // the elevation, so the new command replaces only the clicked part.
            if (ActiveElevation.ElevationCommands.Any(c => c is StopAdapterCommand cm && cm.IsAddToElevation) && !ByElevationIsChecked)
            {
                var liteBeingCreated = ((EntityDataWrapper)selectedEntity.EntityData).Metadata as MetaLite;
                RemoveStopCommands(liteBeingCreated);
            }

            StopAdapterCommand affectedGlassCommand;
            // Row mode drops every command in the clicked row, including per-lite ones, and stores
            // one row command with column -1.
            if (ByRowIsChecked)
            {
                ActiveElevation.ElevationCommands.RemoveAll(x => x is StopAdapterCommand stopAdapter && stopAdapter.RowIndex == ged.RowIndex);
                StopAdapterCommands.RemoveAll(x => x.RowIndex == ged.RowIndex);
                affectedGlassCommand = new StopAdapterCommand(ged.RowIndex, -1, ged.DoorLeafLiteIndex, SelectedItem);
                affectedGlassCommand.IsAddToRow = true; // Apply it to the row
            }
            else if (ByElevationIsChecked)
            {
                // Elevation mode clears every stop/adapter command and stores one command with row
                // and column both -1.
                ActiveElevation.ElevationCommands.RemoveAll(x => x is StopAdapterCommand);
                StopAdapterCommands.Clear();
                affectedGlassCommand = new StopAdapterCommand(-1, -1, ged.DoorLeafLiteIndex, SelectedItem);
                affectedGlassCommand.IsAddToElevation = true; // Add it to the elevation
            }
            else // lite by lite
            {
                // Lite mode replaces only the command with the same row, first panel and door-leaf
                // index. For example, a click on a lite with RowIndex 1 and panel numbers starting
                // at 2 removes any earlier command keyed (1, 2, its door-leaf index) and adds a
                // new one with those keys.
                ActiveElevation.ElevationCommands.RemoveAll(x => x is StopAdapterCommand stopAdapter && stopAdapter.RowIndex == ged.RowIndex
                    && stopAdapter.ColumnIndex == ged.PanelNumbers.FirstOrDefault() && stopAdapter.DoorLeafLiteIndex == ged.DoorLeafLiteIndex); // InteriorXIndex is "lite index" in task world... the lite index for the door panel is 0.
                StopAdapterCommands
                    .RemoveAll(x => x.RowIndex == ged.RowIndex && x.ColumnIndex == ged.PanelNumbers.FirstOrDefault() && x.DoorLeafLiteIndex == ged.DoorLeafLiteIndex);
                affectedGlassCommand = new StopAdapterCommand(ged.RowIndex, ged.PanelNumbers.First(), ged.DoorLeafLiteIndex, SelectedItem);
            }
            // The same command object goes into both lists, so a later RemoveCommand by id finds
            // it in each.
            ActiveElevation.ElevationCommands.Add(affectedGlassCommand);
            StopAdapterCommands.Add(affectedGlassCommand);
            // The model is refreshed through the app service's active elevation; the caller then
            // processes the elevation and saves the job.
            _appService?.ActiveElevation?.UpdateModel();
        }

        /// <summary>
        /// A null lite does nothing. The commands are read from ActiveElevation.Model.Commands, but
        /// all removals and re-additions go to ElevationCommands and StopAdapterCommands, and
        /// UpdateModel runs at the end.
        /// </summary>
        private void RemoveStopCommands(MetaLite liteBeingDeleted)
        {
            if (liteBeingDeleted != null)
            {
                if (ActiveElevation == null)
                {
                    throw new InvalidOperationException("Cannot call glass removal function while active elevation is null.");
                }
                var elevationCommands = ActiveElevation.Model.Commands.OfType<StopAdapterCommand>().ToList();
                var affectedGlassCommands = new List<StopAdapterCommand>();
                // Lite mode: this collects the elevation-wide commands, row commands for the
                // lite's row, and lite commands at its row and first panel. For door-leaf lites, a
                // lite command must also match the door-leaf index.
                if (!ByElevationIsChecked && !ByRowIsChecked)
                {
                    foreach (var affectedGlassCommand in elevationCommands)
                    {
                        if (affectedGlassCommand.IsAddToElevation)
                        {
                            affectedGlassCommands.Add(affectedGlassCommand);
                        }
                        else if (affectedGlassCommand.IsAddToRow &&
                                 affectedGlassCommand.RowIndex == liteBeingDeleted.RowIndex ||
                                 (affectedGlassCommand.RowIndex == liteBeingDeleted.RowIndex &&
                                  affectedGlassCommand.ColumnIndex == liteBeingDeleted.PanelNumbers.First()))
                        {
                            if (!affectedGlassCommand.IsAddToRow && liteBeingDeleted.IsDoorLeafLite)
                            {
                                if (affectedGlassCommand.DoorLeafLiteIndex == liteBeingDeleted.DoorLeafLiteIndex)
                                {
                                    affectedGlassCommands.Add(affectedGlassCommand);
                                }
                            }
                            else
                            {
                                affectedGlassCommands.Add(affectedGlassCommand);
                            }
                        }
                    }
                    foreach (var affectedGlassCommand in affectedGlassCommands)
                    {
                        // First() requires that each command's OptionId is still among the loaded
                        // Items; if it is missing, this throws.
                        var option = Items.First(g => g.Id == affectedGlassCommand.OptionId);
                        if (affectedGlassCommand.IsAddToElevation)
                        {
                            List<int> rowIndices = new List<int>();
                            // Without metadata, the warning returns from the whole method, which
                            // skips the final UpdateModel.
                            if (ElevationMetadata == null)
                            {
                                Toaster.ShowWarning("Unable to delete, waiting for drawing update.");
                                return;
                            }
                            // Rows are gathered from non-door lites only. For example, with rows
                            // 0, 1 and 2 and a lite deleted in row 1, rows 0 and 2 get row
                            // commands back with the same option.
                            foreach (var lite in ElevationMetadata.Lites.Where(l => !l.IsDoorLeafLite))
                            {
                                if (!rowIndices.Contains(lite.RowIndex))
                                {
                                    rowIndices.Add(lite.RowIndex);
                                }
                            }
                            foreach (var rowIndex in rowIndices)
                            {
                                if (rowIndex != liteBeingDeleted.RowIndex)
                                {
                                    // (c) the outer commands for all the others
                                    AddOptionBackToRow(option, rowIndex);
                                }
                            }
                            // The other non-door lites in the deleted lite's row each get a lite
                            // command. For example, if row 1 has panels 1, 2 and 3 and panel 2 is
                            // deleted, panels 1 and 3 keep the option. After that, the
                            // elevation-wide command itself is removed.
                            foreach (var lite in ElevationMetadata.Lites.Where(x => x.IsDoorLeafLite == false && x.RowIndex == liteBeingDeleted.RowIndex && x.PanelNumbers.First() != liteBeingDeleted.PanelNumbers.First()).ToList())
                            {
                                // (d) the row commands for the non-doorLeafLiteBeingDeleted lites on the current row
                                AddOptionBackToLite(option, lite, lite.PanelNumbers.First());
                            }
                            RemoveCommand(affectedGlassCommand.Id); // (a) and (b)
                        }
                        else if (affectedGlassCommand.IsAddToRow) // if row button was used
                        {
                            if (ElevationMetadata == null)
                            {
                                Toaster.ShowWarning("Unable to delete, waiting for drawing update.");
                                return;
                            }
                            // A row command is split into lite commands for the row's other
                            // non-door lites, plus the door-leaf lites in that row that differ in
                            // first panel or door-leaf index. Only the deleted lite loses the
                            // option.
                            List<MetaLite> nonDeletedLites = ElevationMetadata.Lites.Where(x => !x.IsDoorLeafLite && x.RowIndex == affectedGlassCommand.RowIndex && x.PanelNumbers.First() != liteBeingDeleted.PanelNumbers.First()).ToList();
                            //if there is a lite with the door leaf lite index
                            List<MetaLite> nonDeletedLites2 = ElevationMetadata.Lites.Where(x => x.IsDoorLeafLite && x.RowIndex == liteBeingDeleted.RowIndex && (x.PanelNumbers.First() != liteBeingDeleted.PanelNumbers.First() || x.DoorLeafLiteIndex != liteBeingDeleted.DoorLeafLiteIndex)).ToList();
                            nonDeletedLites.AddRange(nonDeletedLites2);

                            foreach (var nonDeletedLite in nonDeletedLites)
                            {
                                AddOptionBackToLite(option, nonDeletedLite, nonDeletedLite.PanelNumbers.First());
                            }
                            RemoveCommand(affectedGlassCommand.Id);
                        }
                        else // lite by lite
                        {
                            // A plain lite command has nothing to split and is simply removed.
                            RemoveCommand(affectedGlassCommand.Id);
                        }
                    }
                }
                else if (ByRowIsChecked) // row
                {
                    foreach (var affectedGlassCommand in elevationCommands)
                    {
                        // In row mode the condition reduces to: elevation-wide, or in the lite's
                        // row. Every command in that row is collected, whatever its column.
                        if (affectedGlassCommand.IsAddToElevation || (affectedGlassCommand.IsAddToRow &&
                                                                      affectedGlassCommand.RowIndex == liteBeingDeleted.RowIndex ||
                                                                      affectedGlassCommand.RowIndex == liteBeingDeleted.RowIndex))
                        {
                            affectedGlassCommands.Add(affectedGlassCommand);
                        }
                    }
                    foreach (var cmd in affectedGlassCommands)
                    {
                        var option = Items.First(g => g.Id == cmd.OptionId);
                        if (cmd.IsAddToElevation)
                        {
                            List<int> rowIndices = new List<int>();
                            if (ElevationMetadata == null)
                            {
                                Toaster.ShowWarning("Unable to delete, waiting for drawing update.");
                                return;
                            }
                            // Unlike lite mode, door-leaf lites count here too when gathering rows
                            // to restore.
                            foreach (var lite in ElevationMetadata.Lites)
                            {
                                if (!rowIndices.Contains(lite.RowIndex))
                                {
                                    rowIndices.Add(lite.RowIndex);
                                }
                            }
                            foreach (var rowIndex in rowIndices)
                            {
                                if (rowIndex != liteBeingDeleted.RowIndex)
                                {
                                    AddOptionBackToRow(option, rowIndex);
                                }
                            }

                            RemoveCommand(cmd.Id);
                        }
                        else
                        {
                            // Removes every command in the deleted lite's row, which is the whole
                            // row in one go. Removing the same id again on later passes changes
                            // nothing.
                            foreach (var affectedGlassCmd in elevationCommands.Where(x => x.RowIndex == liteBeingDeleted.RowIndex).ToList())
                            {
                                RemoveCommand(affectedGlassCmd.Id);
                            }
                        }
                    }
                }
                else if (ByElevationIsChecked) // elevation
                {
                    // Elevation mode clears every stop/adapter command from the elevation's
                    // command list.
                    ActiveElevation.ElevationCommands.RemoveAll(x => x is StopAdapterCommand);
                }
                ActiveElevation.UpdateModel();
            }
        }

        /// <summary>
        /// Does nothing without an active elevation or metadata, so a removal can be skipped
        /// silently. Otherwise the id is removed from both lists.
        /// </summary>
        private void RemoveCommand(string id)
        {
            if (ActiveElevation is null)
                return;

            if (ElevationMetadata is null)
                return;

            ActiveElevation.ElevationCommands.RemoveAll(ec => ec.Id == id);
            StopAdapterCommands.RemoveAll(c => c.Id == id);
        }

        /// <summary>
        /// Adds a row command for the row (column -1, door-leaf -1) unless the model already has a
        /// row command there, so repeated splits do not stack duplicates.
        /// </summary>
        private void AddOptionBackToRow(StopAdapterOption option, int rowIndex)
        {
            if (ActiveElevation is null)
                return;

            if (ElevationMetadata is null)
                return;

            if (!ActiveElevation.Model.Commands.OfType<StopAdapterCommand>().ToList().Any(x => x.RowIndex == rowIndex && x.IsAddToRow))
            {
                StopAdapterCommand affectedGlassCmd = new StopAdapterCommand(rowIndex, -1, -1, option);
                affectedGlassCmd.IsAddToRow = true;
                ActiveElevation.ElevationCommands.Add(affectedGlassCmd);
                StopAdapterCommands.Add(affectedGlassCmd);
            }
        }

        /// <summary>
        /// The duplicate check looks only at row and column in the model's commands. The door-leaf
        /// index is copied from the lite into the new command. Every caller here passes the lite's
        /// first panel number.
        /// </summary>
        private void AddOptionBackToLite(StopAdapterOption option, MetaLite metaLite, int firsPanelNumber = -1)
        {
            if (ActiveElevation is null)
                return;

            if (ElevationMetadata is null)
                return;

            int rowIndex = metaLite.RowIndex;
            if (!ActiveElevation.Model.Commands.OfType<StopAdapterCommand>().ToList().Any(x => x.RowIndex == rowIndex && x.ColumnIndex == firsPanelNumber))
            {
                StopAdapterCommand affectedGlassCmd = new StopAdapterCommand(rowIndex, firsPanelNumber, metaLite.DoorLeafLiteIndex, option);
                ActiveElevation.ElevationCommands.Add(affectedGlassCmd);
                StopAdapterCommands.Add(affectedGlassCmd);
            }
        }

        /// <summary>
        /// Returns early, with IsBusy still reset by the finally block, when there is no framing
        /// system. The ObservableCollection constructor needs a non-null StopAdaptorOptions list.
        /// </summary>
        public void LoadItems()
        {
            try
            {
                if (ActiveElevation?.FramingSystem == null)
                    return;

                IsBusy = true;

                var glasses = ActiveElevation.FramingSystem.StopAdaptorOptions;
                Items = new ObservableCollection<StopAdapterOption>(glasses);
                StopAdapterCommands = new ObservableCollection<StopAdapterCommand>(ActiveElevation.ElevationCommands.OfType<StopAdapterCommand>().ToList());

                // The stored id is looked up in the new items. If the new framing system lacks it,
                // SelectedItem becomes null, and CurrentItemId is kept for later.
                if (CurrentItemId is not null)
                {
                    SelectedItem = Items
                        .FirstOrDefault(i => i.Id == CurrentItemId);
                }
                else
                {
                    // With no stored id, the first option is selected, or null when the list is
                    // empty. Either way the SelectedItem setter updates or creates the behavior.
                    SelectedItem = Items.FirstOrDefault();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Removes the behavior when there is nothing to apply. Otherwise it creates the behavior
        /// once, or re-registers and re-highlights the existing one.
        /// </summary>
        private void ToggleDrawingBehavior()
        {
            if (Items.Count == 0 || _selectedItem is null)
            {
                if (_saoDrawingBehavior is not null)
                    _drawingBehaviorsService.RemoveBehavior(_saoDrawingBehavior);
                _saoDrawingBehavior = null;
                return;
            }

            if (Items.Count > 0 && _saoDrawingBehavior == null && _selectedItem is not null)
            {
                _saoDrawingBehavior = new StopAdaptorDrawingBehavior();
                // Here the order is Elevation, then Lite, then Row, so Elevation wins if several
                // flags are set.
                if (ByElevationIsChecked)
                {
                    _saoDrawingBehavior.SelectionType = "Elevation";
                }
                else if (ByLiteIsChecked)
                {
                    _saoDrawingBehavior.SelectionType = "Lite";
                }
                else if (ByRowIsChecked)
                {
                    _saoDrawingBehavior.SelectionType = "Row";
                }

                _saoDrawingBehavior.IsDelete = DeleteIsChecked;
                _drawingBehaviorsService.AddBehavior(_saoDrawingBehavior);
                _saoDrawingBehavior.HighlightSelectableEntities();
            }
            else if (_saoDrawingBehavior is not null)
            {
                // The service can lose the behavior through CancelSelection's RemoveAll while this
                // field still holds it, so it is added back here.
                if (!_drawingBehaviorsService.Contains(_saoDrawingBehavior) && Items.Count > 0)
                {
                    _drawingBehaviorsService.AddBehavior(_saoDrawingBehavior);
                }
                if (_selectedItem is not null)
                {
                    _saoDrawingBehavior.HighlightSelectableEntities();
                }
            }
        }

        /// <summary>
        /// While the tab is active, each finished drawing turns off ResetZoomOnEntityUpdate on the
        /// behavior's drawing.
        /// </summary>
        private void DisableZoomFitOnEntityUpdate(DrawingFinishedEventArgs obj)
        {
            if (_saoDrawingBehavior?.ActiveDrawing != null)
            {
                _saoDrawingBehavior.ActiveDrawing.ResetZoomOnEntityUpdate = false;
            }
        }

        private void CancelSelection()
        {
            // Clears every behavior in the service, not only this tab's. _saoDrawingBehavior keeps
            // its reference, and ToggleDrawingBehavior can register it again.
            _drawingBehaviorsService.RemoveAll();
        }

        /// <summary>
        /// This method must be called within commands handlers to behave correctly.
        /// </summary>
        protected async Task AsyncAction(Func<Task> action)
        {
            // IsBusy wraps the awaited action, and exceptions are logged instead of rethrown, so
            // the caller's await completes normally.
            IsBusy = true;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _deleteSAOCommandsCommand;
        public DelegateCommand DeleteSAOCommandsCommand
        {
            // Created on first access and cached, so bindings always get the same command
            // instance.
            get { return _deleteSAOCommandsCommand is not null ? _deleteSAOCommandsCommand : _deleteSAOCommandsCommand = new DelegateCommand(DeleteSAOCommands); }
        }

        private async void DeleteSAOCommands()
        {
            try
            {
                // commandCount is a nullable int. With no active elevation it is null, the zero
                // test fails, and the null check below returns instead.
                var commandCount = ActiveElevation?.ElevationCommands.Where(x => x is StopAdapterCommand).Count();
                if (commandCount == 0)
                {
                    QuickToaster?.ShowInformation("No Commands to Delete");
                    return;
                }
                if (ActiveElevation is null) return;

                // Both lists are cleared before the model update, processing and job patch, in the
                // same order as a lite click.
                StopAdapterCommands.Clear();
                ActiveElevation.ElevationCommands.RemoveAll(x => x is StopAdapterCommand);
                ActiveElevation.UpdateModel();
                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            }
            catch (Exception ex)
            {
                // Errors here are shown to the user as a toast and not passed to the error logger.
                QuickToaster?.ShowError($"There was an issue deleting the commands:\r\n{ex.Message}");
            }
        }

        private DelegateCommand _editFramingSystemSAOCommand;
        public DelegateCommand EditFramingSystemSAOCommand
        {
            get { return _editFramingSystemSAOCommand is not null ? _editFramingSystemSAOCommand : _editFramingSystemSAOCommand = new DelegateCommand(EditFramingSystemSAO); }
        }

        /// <summary>
        /// Each missing prerequisite throws a NullReferenceException, which the catch below logs.
        /// The dialog opens only when job, elevation, frame id and WindowManager are all present.
        /// </summary>
        private void EditFramingSystemSAO()
        {
            try
            {
                var job = _appService.Job;
                var elevation = _appService.ActiveElevation;
                if (job == null)
                {
                    throw new NullReferenceException("job is null. Cannot complete EditFramingSystemSAO()");
                }
                if (elevation == null)
                {
                    throw new NullReferenceException("Elevation is null. Cannot complete EditFramingSystemSAO()");
                }
                if (elevation == null || elevation.Model?.FrameId == null)
                {
                    throw new NullReferenceException("Frame Id on elevation is null. Cannot complete EditFramingSystemSAO()");
                }
                if (WindowManager == null)
                {
                    throw new NullReferenceException("WindowManager is null. Cannot complete EditFramingSystemSAO()");
                }

                var vendorId = job.VendorId;
                var modificationMode = ModificationMode.Edit;
                var scope = ObjectScope.Job;
                var frameId = elevation.Model.FrameId;
                var sourceType = VendorObjectCopySource.None;
                // The request edits the job-scoped copy of the elevation's frame, with no copy
                // source, and passes the editor toaster and the elevation model to the dialog.
                var request = new EditFramingSystemNavigationRequest(vendorId, modificationMode, scope, frameId, sourceType, editorToaster: Toaster, tabIndex: 4, elevationContext: elevation.Model);
                var navigationParameters = new NavigationParameters { { "request", request } };

                WindowManager.ShowDialog("EditFramingSystemView", navigationParameters);
                // Options are reloaded after ShowDialog returns, so any edits to the framing
                // system's stop/adapter options appear in Items.
                LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Left empty, so this tab changes none of its controls when an async action starts.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {

        }

        /// <summary>
        /// Also empty: nothing is re-enabled after an async action.
        /// </summary>
        public override void EnableControlsAfterAsyncActionExecute()
        {

        }
    }
}
