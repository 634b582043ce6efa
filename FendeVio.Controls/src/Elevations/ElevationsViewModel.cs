/*
 * Backs a dialog that lists the current job's elevations and lets the user open, create, edit,
 * copy, delete, renumber and reframe them. Each elevation is persisted through elevationService,
 * and a cached copy is kept in appService.CurrentJob.Elevations. RefreshList rebuilds the bound
 * list from the service and copies computed frame and door data over from that cache. Edits,
 * deletes and resorts write to the service and then patch the cache, so both stay in step. The
 * dialog closes through RequestClose, passing either an elevation id to open or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Ninject;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Mappers;

namespace FendeVio.Controls.Elevations
{
    /// <summary>
    /// Implements IDialogAware so the navigation service can call OnDialogOpening and
    /// CanCloseDialog and listen on RequestClose.
    /// </summary>
    public class ElevationsViewModel : ViewModelBase, IDialogAware
    {
        private readonly ILog logger = LogManager.GetLogger("ElevationsViewModel");

        private readonly IElevationService jobService;
        private readonly IElevationFramingSystemService elevationFramingSystemService;
        private readonly IMessageDialog messageDialog;
        private readonly IAppService appService;
        private readonly IFormNavigationService navigationService;
        private readonly IFramingSystemService framingSystemService;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorService doorService;
        private readonly IElevationMapper jobMapper;
        private readonly IElevationService elevationService;
        private readonly IJobManagerService jobManagerService;

        private readonly IKernel kernel;

        public string Title { get; set; } = "Elevations";

        public ElevationsViewModel()
        {

        }

        /// <summary>
        /// Receives its services by injection. The kernel is kept so a swap action can be resolved
        /// fresh on each frame change.
        /// </summary>
        public ElevationsViewModel(IElevationFramingSystemService elevationFramingSystemService, IMessageDialog messageDialog, IAppService appService, IFormNavigationService navigationService, IFramingSystemService framingSystemService, IDoorFrameService doorFrameService, IDoorService doorService, IElevationMapper jobMapper, IElevationService elevationService, IJobManagerService jobManagerService, IKernel kernel)
        {
            this.elevationFramingSystemService = elevationFramingSystemService;
            this.messageDialog = messageDialog;
            this.appService = appService;
            this.navigationService = navigationService;
            this.framingSystemService = framingSystemService;
            this.doorFrameService = doorFrameService;
            this.doorService = doorService;
            this.jobMapper = jobMapper;
            this.elevationService = elevationService;
            this.jobManagerService = jobManagerService;
            this.kernel = kernel;
        }

        /// <summary>
        /// Raised with the id of the elevation to open, or with null when the dialog closes without
        /// a choice.
        /// </summary>
        public event Action<object> RequestClose;

        ElevationModel _SelectedElevation;

        /// <summary>
        /// Setting a selection re-queries CanExecute on Open, Delete and Copy, so the bound buttons
        /// enable or disable as the row changes.
        /// </summary>
        public ElevationModel SelectedElevation
        {
            get { return _SelectedElevation; }
            set
            {
                Set(ref _SelectedElevation, value);
                OpenCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                CopyElevationCommand.RaiseCanExecuteChanged();
            }
        }
        List<ElevationModel> _Elevations;

        public List<ElevationModel> Elevations
        {
            get { return _Elevations; }
            set { Set(ref _Elevations, value); }
        }

        /// <summary>
        /// Follows the grid's multi-row selection. Only ChangeFramesCommand reads it.
        /// </summary>
        ObservableCollection<ElevationModel> _SelectedElevations = new ObservableCollection<ElevationModel>();

        public ObservableCollection<ElevationModel> SelectedElevations
        {
            get { return _SelectedElevations; }
            set { Set(ref _SelectedElevations, value); }
        }

        /// <summary>
        /// Loads the list first so the lookup below has rows to search. When no elevation is
        /// current, appService.CurrentElevation?.Id is null, no Id matches, and nothing is
        /// selected.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            RefreshList();

            SelectedElevation = Elevations.FirstOrDefault(e => appService.CurrentElevation?.Id == e.Id);
        }

        void SelectElevation(int id)
        {
            if (Elevations != null)
            {
                SelectedElevation = Elevations.FirstOrDefault(j => j.Id == id);
            }
        }

        /// <summary>
        /// Reloads elevations for the current job and orders them by SortIndex. Values computed
        /// elsewhere (frame, counts, doors, totals, perimeter, area) are not reloaded from the
        /// service, so they are copied by Id from the job's cached elevations. An elevation with no
        /// cached entry keeps whatever the service returned for those fields.
        /// </summary>
        private void RefreshList()
        {
            var elevations = new List<ElevationModel>(elevationService.FindByJobId(appService.CurrentJob.Id));
            elevations.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));
            var dictionary = appService.CurrentJob.Elevations.ToDictionary();
            foreach (var elevation in elevations)
            {
                dictionary.TryGetValue(elevation.Id, out var cachedElevation);
                if (cachedElevation != null)
                {
                    elevation.Frame = cachedElevation.Frame;
                    elevation.JointCount = cachedElevation.JointCount;
                    elevation.CutCount = cachedElevation.CutCount;
                    elevation.Doors = cachedElevation.Doors;
                    elevation.LinealTotal = cachedElevation.LinealTotal;
                    elevation.FramePerimeter = cachedElevation.FramePerimeter;
                    elevation.FrameArea = cachedElevation.FrameArea;
                }
            }

            // Assigning a new list object through Set raises property change, so the grid rebinds
            // to it.
            this.Elevations = elevations;
        }

        RelayCommand _openCommand;

        public RelayCommand OpenCommand =>
                   _openCommand ?? (_openCommand = new RelayCommand(
                       () =>
                       {
                           // Closes the dialog with the chosen id. The CanExecute predicate below
                           // only enables this when a row is selected.
                           RequestClose?.Invoke(SelectedElevation.Id);
                       },
                       () => SelectedElevation != null));

        RelayCommand _closeCommand;

        public RelayCommand CloseCommand =>
                   _closeCommand ?? (_closeCommand = new RelayCommand(
                       () =>
                       {
                           RequestClose?.Invoke(null);
                       }));


        RelayCommand<object> _deleteCommand;

        /// <summary>
        /// Receives the grid's deleted-rows event args. CanExecute is true only when the argument
        /// is GridViewDeletedEventArgs holding at least one item.
        /// </summary>
        public RelayCommand<object> DeleteCommand =>
                   _deleteCommand ?? (_deleteCommand = new RelayCommand<object>(
                       ExecuteDeleteCommand,
                       (e) => (e as GridViewDeletedEventArgs)?.Items.Count() > 0));

        private void ExecuteDeleteCommand(object e)
        {
            try
            {
                var deleteItems = e as GridViewDeletedEventArgs;
                int deleteCount = deleteItems.Items.Count();

                // The message pluralises for more than one row and shows the count. Any answer
                // other than Yes leaves the services and the cache untouched.
                if (deleteCount > 0)
                {
                    string s = deleteCount > 1 ? "s" : "";
                    if (messageDialog.Show($"Are you sure you want to delete the selected elevation{s}? ({deleteCount} selected)", "Delete Elevations?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        return;
                }

                // Only items that are ElevationModel are processed. Door and door-frame rows are
                // removed first, and only for standard elevations.
                foreach (var elevation in deleteItems.Items.OfType<ElevationModel>())
                {
                    if (elevation.Type == ElevationType.Standard)
                    {
                        doorService.DeleteByElevationId(elevation.Id);
                        doorFrameService.DeleteByElevationId(elevation.Id);
                    }

                    elevationFramingSystemService.DeleteElevation(elevation.Id);
                    // Clears the application's current elevation when it is being deleted, so
                    // nothing keeps pointing at a removed id.
                    if (appService.CurrentElevation?.Id == elevation.Id)
                    {
                        appService.CurrentElevation = null;
                    }
                    // Removes the elevation from the job cache and from the bound list, so
                    // ResortElevations sees only the elevations that remain.
                    appService.CurrentJob.Elevations.RemoveAll(elev => elev.Id == elevation.Id);
                    Elevations.RemoveAll(elev => elev.Id == elevation.Id);
                }

                // re-order elevations
                ResortElevations();

                // Reloads from the service after renumbering, then rebuilds the cut list because
                // the job's set of elevations has changed.
                RefreshList();
                // regenerate cutlist
                appService.CutListGenerator.CompileCutList();

            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error deleting elevations", ex);
                // Reloads so the grid shows what the services actually hold after a partial
                // failure.
                RefreshList();
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        RelayCommand _newElevationCommand;

        public RelayCommand NewElevationCommand =>
                   _newElevationCommand ?? (_newElevationCommand = new RelayCommand(
                       ExecuteNewElevationCommand));

        /// <summary>
        /// Opens the elevation editor in "new" mode. A non-zero int result is a created elevation's
        /// id, and this dialog closes with it so that elevation is opened. A null or non-int result
        /// becomes 0 and leaves this dialog open.
        /// </summary>
        private void ExecuteNewElevationCommand()
        {
            try
            {
                var parameters = new DialogParameters();
                parameters.Add("mode", "new");
                navigationService.ShowDialog("NewElevationView", parameters, result =>
                {
                    try
                    {
                        var elevationId = (result as int?) ?? 0;
                        if (elevationId != 0)
                            RequestClose?.Invoke(elevationId);
                    }
                    catch (Exception ex)
                    {
                        messageDialog.ShowError("Error while returning from the New Elevation view.", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error in New Elevation view", ex);
            }
        }

        RelayCommand _editElevationCommand;

        public RelayCommand EditElevationCommand =>
                   _editElevationCommand ?? (_editElevationCommand = new RelayCommand(
                       ExecuteEditElevationCommand));

        /// <summary>
        /// Opens the editor in "edit" mode for the selected elevation. After ShowDialog returns, it
        /// reloads that elevation into the job manager and refreshes the list, reselecting the same
        /// id.
        /// </summary>
        private void ExecuteEditElevationCommand()
        {

            try
            {
                // Reading Id throws when nothing is selected. The catch below reports that as an
                // error.
                int elevId = SelectedElevation.Id;
                var parameters = new DialogParameters();
                parameters.Add("mode", "edit");
                parameters.Add("elevationId", elevId);
                navigationService.ShowDialog("NewElevationView", parameters, result => { });

                jobManagerService.ReloadElevation(elevId);

                RefreshList();
                SelectedElevation = Elevations.FirstOrDefault(e => e.Id == elevId);                
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error in New Elevation view", ex);
            }
        }

        RelayCommand _copyElevationCommand;

        public RelayCommand CopyElevationCommand =>
            _copyElevationCommand ?? (_copyElevationCommand = new RelayCommand(
                ExecuteCopyElevationCommand));

        /// <summary>
        /// Opens the editor in "copy" mode for the selected elevation. The callback stores the new
        /// id in a captured local, which is read after ShowDialog returns. The list is therefore
        /// refreshed only if the callback has already produced a non-zero id by then.
        /// </summary>
        private void ExecuteCopyElevationCommand()
        {
            try
            {
                if (SelectedElevation == null) return;

                var parameters = new DialogParameters();
                parameters.Add("mode", "copy");
                parameters.Add("elevationId", SelectedElevation.Id);
                int elevationId = 0;
                navigationService.ShowDialog("NewElevationView", parameters, result =>
                {
                    try
                    {
                        elevationId = (result as int?) ?? 0;
                    }
                    catch (Exception ex)
                    {
                        messageDialog.ShowError("Error while returning from the New Elevation view.", ex);
                    }
                });
                if (elevationId == 0)
                    return;

                RefreshList();
                SelectedElevation = Elevations.FirstOrDefault(e => e.Id == elevationId);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Copy Elevation Failed", ex);
            }
        }


        private RelayCommand<GridViewRowEditEndedEventArgs> _updateElevationCommand;

        public RelayCommand<GridViewRowEditEndedEventArgs> UpdateElevationCommand =>
            _updateElevationCommand ?? (_updateElevationCommand = new RelayCommand<GridViewRowEditEndedEventArgs>(
               ExecuteUpdateElevationCommand));

        /// <summary>
        /// Runs after a grid row edit is committed. A cancelled edit does nothing. Otherwise the
        /// row is saved and its Name, SortIndex and Code are copied into the job cache.
        /// </summary>
        private void ExecuteUpdateElevationCommand(GridViewRowEditEndedEventArgs evt)
        {
            try
            {
                if (evt.EditAction == GridViewEditAction.Cancel) return;

                var elevation = (ElevationModel)evt.NewData;
                // The previous SortIndex comes from the grid's OldValues. When it is missing or
                // not an int it becomes 0, which counts as a change and triggers a resort.
                int oldSortIndex = (evt.OldValues["SortIndex"] as int?) ?? 0;
                elevationService.Update(elevation);
                var cachedElevation = appService.CurrentJob.Elevations.FirstOrDefault(e => e.Id == elevation.Id);
                UpdateCachedElevationProperties(cachedElevation, elevation);

                // A changed position renumbers every elevation, reloads the list and reselects the
                // edited row by id, because the list object is replaced.
                if (oldSortIndex != elevation.SortIndex)
                {
                    ResortElevations();
                    RefreshList();
                    SelectedElevation = Elevations.FirstOrDefault(e => e.Id == elevation.Id);
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error saving catalog item", ex);
            }
        }

        /// <summary>
        /// Renumbers the elevations as 1 to n in SortIndex order and saves and re-caches only those
        /// whose index changes. For example, indexes 1, 3, 3, 7 become 1, 2, 3, 4, and only three
        /// rows are updated. List.Sort is not stable, so two rows sharing an index may come out in
        /// either order.
        /// </summary>
        private void ResortElevations()
        {
            if (Elevations.Count == 0)
                return;

            // Every listed elevation must exist in the job cache, because the indexer below throws
            // for a missing id.
            var elevationsById = appService.CurrentJob.Elevations.ToDictionary(e => e.Id);
            var el = Elevations.ToList();
            el.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));

            for (int j = 0; j < el.Count; ++j)
            {
                var e = el[j];
                if (e.SortIndex != j + 1)
                {
                    e.SortIndex = j + 1;
                    elevationService.Update(e);
                    var cachedElevation = elevationsById[e.Id];
                    UpdateCachedElevationProperties(cachedElevation, e);
                }
            }
        }

        /// <summary>
        /// Copies only the grid-editable fields (Name, SortIndex, Code) into the cached entity.
        /// Computed fields on the cache are left as they are.
        /// </summary>
        private void UpdateCachedElevationProperties(Elevation cachedElevation, ElevationModel updateModel)
        {
            cachedElevation.Name = updateModel.Name;
            cachedElevation.SortIndex = updateModel.SortIndex;
            cachedElevation.Code = updateModel.Code;
        }

        private RelayCommand<GridViewRowValidatingEventArgs> _validateElevationCommand;

        public RelayCommand<GridViewRowValidatingEventArgs> ValidateElevationCommand =>
            _validateElevationCommand ?? (_validateElevationCommand = new RelayCommand<GridViewRowValidatingEventArgs>(
                   ExecuteValidateElevationCommand));

        /// <summary>
        /// Validates rows only for edit operations. Name and Code must be non-blank, and SortIndex
        /// must lie between 1 and the current number of elevations. Code is limited to 6 characters
        /// and must not match the code of any other row object in the list. Each failing rule adds
        /// a cell-level message, so several errors can show at once.
        /// </summary>
        private void ExecuteValidateElevationCommand(GridViewRowValidatingEventArgs e)
        {
            try
            {
                if (e.EditOperationType == GridViewEditOperationType.Edit)
                {
                    var elevation = (ElevationModel)e.Row.Item;

                    if (string.IsNullOrWhiteSpace(elevation.Name))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "Name", ErrorMessage = "Name is required." });
                    }
                    if ((elevation.SortIndex < 1) || (elevation.SortIndex > Elevations.Count))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "SortIndex", ErrorMessage = $"SortIndex must be a value from 1 to {Elevations.Count}." });
                    }

                    if (string.IsNullOrWhiteSpace(elevation.Code))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "Code", ErrorMessage = "Code is required." });
                    }
                    else if (elevation.Code.Length > 6)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "Code", ErrorMessage = "Code must be no more than 6 characters." });
                    }
                    else if (Elevations.Any(elev => elev.Code == elevation.Code && elev != elevation))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "Code", ErrorMessage = "Another elevation already uses this code." });
                    }
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error validating catalog row", ex);
                // An exception during validation marks the row invalid, so the edit cannot be
                // committed.
                e.IsValid = false;
            }
        }

        private RelayCommand<ElevationModel> _jobDoubleClickedCommand;

        public RelayCommand<ElevationModel> ElevationDoubleClickedCommand =>
            _jobDoubleClickedCommand ?? (_jobDoubleClickedCommand = new RelayCommand<ElevationModel>(
                          ExecuteElevationDoubleClickedCommand));

        /// <summary>
        /// Opens the elevation only when the double-clicked item is also the selected one, going
        /// through OpenCommand so it closes the dialog the same way.
        /// </summary>
        private void ExecuteElevationDoubleClickedCommand(ElevationModel job)
        {
            if (SelectedElevation != null && SelectedElevation == job)
                OpenCommand.Execute(null);
        }


        RelayCommand _changeFramesCommand;

        public RelayCommand ChangeFramesCommand =>
           _changeFramesCommand ?? (_changeFramesCommand = new RelayCommand(
               ExecuteChangeFramesCommand));

        /// <summary>
        /// Changes the framing system of the multi-selected elevations. Single-door elevations are
        /// excluded, and an empty remainder does nothing. A swap action is resolved from the kernel
        /// on each call; it prompts for the system and applies it. The list is then refreshed to
        /// pick up the new frame data from the cache.
        /// </summary>
        private void ExecuteChangeFramesCommand()
        {
            try
            {
                var elevationIds = new IntList(SelectedElevations.Where(e => e.Type != ElevationType.SingleDoor).Select(e => e.Id));
                if (elevationIds.Count == 0) return;

                var swaperAction = kernel.Get<IElevationFramingSystemSwapAction>();
                swaperAction.PromptForFramingSystemAndApplyToElevations(elevationIds);
                RefreshList();
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Changing Framing Systems for Current Elevation", ex);
            }
        }
    }

}
