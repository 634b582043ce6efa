/*
 * Drives the add step of the exclude tool. On navigation it installs an ExcludeSelectionBehavior
 * in the drawing, marking the verticals and horizontal assemblies the active elevation already
 * excludes, and keeps SelectedExcludables in step with that behavior's selection events. Save
 * turns each selected vertical, horizontal or receptor run into an ExcludeCommand, adds the
 * commands to the elevation, reprocesses the elevation and sends the job to the server, then
 * returns to ExcludeToolTabView. OnNavigatedTo must run before Deactivate, because Deactivate
 * detaches the handler from the behavior that OnNavigatedTo created.
 */
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Modules.Main;
using FendeVio.Modules.Main.Services;
using System.ComponentModel;
using D = System.Drawing;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    public class ExcludeToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        private IAppService _appService;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly ApiClient apiClient;
        private ExcludeSelectionBehavior _excludeSelectionDrawingBehavior;
        private bool _isEnabledCancelCommand = true;
        private bool _isEnabledSaveCommand = true;
        /// <summary>
        /// Save handles MetaVertical, MetaHorizontal and ReceptorRun items in this list, choosing
        /// the command fields by each item's runtime type.
        /// </summary>
        private List<object> _selectedExcludables = new List<object>();

        public ExcludeToolTabAddViewModel(IAppService appService,
                                        IEventAggregator eventAggregator,
                                        IMessageDialog messageDialog,
                                        ILocalUserSettingsService localUserSettingsService,
                                        IDrawingBehaviorsService drawingBehaviorsService,
                                        ApiClient apiClient,
                                        IEditorPermissionContext editorPermissionContext,
                                        IErrorContext errorContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _appService = appService;
            _drawingBehaviorsService = drawingBehaviorsService;
            this.apiClient = apiClient;
        }

        public IWindowManager WindowManager { get; set; }
        public IRegionManager RegionManager { get; set; }

        public bool IsEnabledCancelCommand
        {
            get => _isEnabledCancelCommand;
            set => SetProperty(ref _isEnabledCancelCommand, value);
        }

        public bool IsEnabledSaveCommand
        {
            get => _isEnabledSaveCommand;
            set => SetProperty(ref _isEnabledSaveCommand, value);
        }

        /// <summary>
        /// Only assigning a new list raises change notification; the Clear call in OnNavigatedTo
        /// empties the current list in place without one.
        /// </summary>
        public List<object> SelectedExcludables
        {
            get => _selectedExcludables;
            set => SetProperty(ref _selectedExcludables, value);
        }

        /// <summary>
        /// Both command flags are switched off together, and EnableControlsAfterAsyncActionExecute
        /// turns both back on.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledCancelCommand = false;
            IsEnabledSaveCommand = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledCancelCommand = true;
            IsEnabledSaveCommand = true;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Relies on the behavior created in OnNavigatedTo; unsubscribing before RemoveAll
            // stops the discarded behavior from updating this view model.
            _excludeSelectionDrawingBehavior.SelectedEntitiesChanged -= _excludeSelectionDrawingBehavior_SelectedEntitiesChanged;
            _drawingBehaviorsService.RemoveAll();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            HintMessage = "Left click to select element(s) to exclude";
            this.Activate();

            // Always clear and highlight regardless if there are selections
            SelectedExcludables.Clear();
            // Rebuilds the exclusion lists from the existing ExcludeCommands. A MetaVertical
            // command adds its Number, and a MetaHorizontal command adds an AssemblySelection, so
            // Number 3 with Row 1 becomes PanelNumber 3, Row 1. ReceptorRun commands are not
            // passed on.
            var excludes = ActiveElevation.ElevationCommands.OfType<ExcludeCommand>().ToList();
            var excludedPanels = new List<int>();
            var excludedAssemblies = new List<AssemblySelection>();

            foreach (var exclude in excludes)
            {
                if (exclude.Type == "MetaVertical")
                    excludedPanels.Add(exclude.Number);
                if (exclude.Type == "MetaHorizontal")
                    excludedAssemblies.Add(new AssemblySelection { PanelNumber = exclude.Number, Row = exclude.Row, ParentCommandId = exclude.ParentCommandId });
            }

            // A fresh behavior is made on each navigation, and RemoveAll before AddBehavior leaves
            // it as the only drawing behavior. Highlighting is called only after the behavior has
            // been added.
            _excludeSelectionDrawingBehavior = new ExcludeSelectionBehavior();
            _excludeSelectionDrawingBehavior.SelectedEntitiesChanged += _excludeSelectionDrawingBehavior_SelectedEntitiesChanged;

            _drawingBehaviorsService.RemoveAll();
            _drawingBehaviorsService.AddBehavior(_excludeSelectionDrawingBehavior);
            _excludeSelectionDrawingBehavior.HighlightSelectableEntities(excludedPanels, excludedAssemblies);
        }

        private void _excludeSelectionDrawingBehavior_SelectedEntitiesChanged(object sender, ExcludeSelectionEventArgs e)
        {
            // Replaces the whole list with the behavior's current selection, so the setter raises
            // change notification.
            SelectedExcludables = e.SelectedVerticals;
        }
        public void CancelSelection()
        {
            // Does nothing when the tab is inactive; otherwise Reset sends the region back to the
            // default exclude view.
            if (IsActive)
                Reset();
        }

        private void Reset()
        {
            RegionManager.RequestNavigate("ExcludeToolTabRegion", "ExcludeToolTabView");
        }

        #region SaveCommand

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        /// <summary>
        /// async void: an exception from the recalculation or the server update is caught here and the added excludes are removed again.
        /// </summary>
        private async void Save()
        {
            var excludeCommands = new List<ExcludeCommand>();
            
            // Process all selected excludables
            foreach (var selectedItem in SelectedExcludables)
            {
                var exCmd = new ExcludeCommand();
                
                if (selectedItem is MetaVertical vertical)
                {
                    // A vertical exclude is identified by its vertical number together with its
                    // parent command id.
                    exCmd.Type = "MetaVertical";
                    exCmd.Number = vertical.VerticalNumber;
                    exCmd.ParentCommandId = vertical.ParentCommandId;
                }
                else if (selectedItem is MetaHorizontal metaHorizontal)
                {
                    exCmd.Type = "MetaHorizontal";
                    // Row is this horizontal's index in its start panel's Horizontals list, and
                    // Number is that panel's number. For example, the third horizontal of panel 4
                    // gives Row 2, Number 4; IndexOf gives -1 if it is not in the list.
                    exCmd.Row = metaHorizontal.StartPanel.Horizontals.IndexOf(metaHorizontal);
                    exCmd.ParentCommandId = metaHorizontal.ParentCommandId;
                    exCmd.Number = metaHorizontal.StartPanel.Number;
                }
                else if (selectedItem is ReceptorRun receptorRun)
                {
                    exCmd.Type = "ReceptorRun";
                    // Only the receptor side is recorded: 1 for a head receptor and 0 for any
                    // other type, with no parent command id set.
                    exCmd.Number = receptorRun.ReceptorType == ReceptorType.HeadReceptor ? 1 : 0;
                }
                
                excludeCommands.Add(exCmd);
            }

            // The new commands go into both the model's command list and ElevationCommands before
            // the awaits, so processing and the job update run with them in place.
            ActiveElevation.Model.Commands.AddRange(excludeCommands);
            excludeCommands.ForEach(ec => ActiveElevation.ElevationCommands.Add(ec));

            try
            {
                await _appService.ProcessActiveElevation();
                await apiClient.JobPatchClient.UpdateJob(_appService.Job);
            }
            catch (Exception ex)
            {
                // A failure in either the reprocessing or the job update takes the new commands
                // out of both lists again. It then shows the message and returns, leaving the tab
                // on this view.
                excludeCommands.ForEach(ec => ActiveElevation.Model.Commands.Remove(ec));
                excludeCommands.ForEach(ec => ActiveElevation.ElevationCommands.Remove(ec));
                MessageBox.Show(ex.Message);
                return;
            }

            // Reached only after both awaits have succeeded.
            RegionManager.RequestNavigate("ExcludeToolTabRegion", "ExcludeToolTabView");
        }
        #endregion

        #region CancelCommand

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Cancel()
        {
            // Leaves without adding any command; the current selection is not saved.
            RegionManager.RequestNavigate("ExcludeToolTabRegion", "ExcludeToolTabView");
        }
        #endregion

    }
}
