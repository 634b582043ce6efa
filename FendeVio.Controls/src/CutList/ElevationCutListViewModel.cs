/*
 * Drives the cut-list grid for one elevation of the current job. It loads that elevation's
 * cut-list items, lets the user add, edit and delete rows, and writes each change through the
 * cut-list item service before recompiling the job's cut list. Activate is called from
 * OnDialogOpening, or again on a CutListItemsChanged event. It resolves the services from the
 * kernel, loads the catalog and job parts, and builds the rows, and the other members depend on it
 * having run. Grid events arrive as commands: cell validation checks a part number against the
 * catalog and can create a missing part through a dialog, while row validation checks the whole
 * row and then inserts or updates it. Events from the event aggregator keep the rows in step with
 * cut-list changes made elsewhere.
 */
using Newtonsoft.Json;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Events;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;
using FendeVio.ViewModels;
using DelegateCommand = Telerik.Windows.Controls.DelegateCommand;
using ViewModelBase = FendeVio.UIFramework.Mvvm.ViewModelBase;

namespace FendeVio.Controls.CutList
{
    public class ElevationCutListViewModel : ViewModelBase, IDialogAware
    {
        public string Title { get; set; } = "Cut List View";

        readonly IAppService appService;
        readonly IMessageDialog messageDialog;
        readonly IKernel kernel;
        readonly IFormNavigationService formNavigationService;
        readonly IEventAggregator eventAggregator;

        public ElevationCutListViewModel(
            IAppService appService,
            IMessageDialog messageDialog,
            IKernel kernel,
            IFormNavigationService formNavigationService,
            IEventAggregator eventAggregator)
        {
            this.appService = appService;
            this.messageDialog = messageDialog;
            this.kernel = kernel;
            this.formNavigationService = formNavigationService;
            this.eventAggregator = eventAggregator;

            // The handler ignores every event until Activate has set Elevation.
            this.eventAggregator.EventFired += EventAggregator_EventFired;
        }

        /// <summary>
        /// Lookup of catalog parts by part number, rebuilt by Activate. When two catalog parts
        /// share a part number, only the first one returned by FindAll is kept.
        /// </summary>
        private Dictionary<string, Part> catalogPartsByPartNumber { get; set; }
        /// <summary>
        /// These three services are resolved from the kernel in Activate, not in the constructor,
        /// so they are null until Activate runs.
        /// </summary>
        private ICutListItemService cutListItemService;
        private IPartService partService;
        private IJobPartService jobPartService;

        #region BindingModel
        public event System.Action<object> RequestClose;

        /// <summary>
        /// Raised by the Find Part command with the part the user picked, so the view can start a
        /// new row for it.
        /// </summary>
        public event System.Action<Part> BeginInsert;

        public bool CanCloseDialog()
        {
            return true;
        }

        Job _Job;
        public Job Job
        {
            get => _Job;
            set => Set(ref _Job, value);
        }

        public bool IsJobSet
            => Job != null;

        Elevation _Elevation;
        public Elevation Elevation
        {
            get => _Elevation;
            set => Set(ref _Elevation, value);
        }

        ObservableCollection<Part> _Parts;
        public ObservableCollection<Part> Parts
        {
            get => _Parts;
            set => Set(ref _Parts, value);
        }

        string _PartInputText;
        public string PartInputText
        {
            get => _PartInputText;
            set => Set(ref _PartInputText, value);
        }

        List<Part> _Suggestions;
        public List<Part> Suggestions
        {
            get => _Suggestions;
            set => Set(ref _Suggestions, value);
        }

        CutListItemViewModel _CurrentItem;
        public CutListItemViewModel CurrentItem
        {
            get => _CurrentItem;
            set => Set(ref _CurrentItem, value);
        }

        /// <summary>
        /// Starts as an empty collection so the grid and the event handler have something to bind
        /// to and add to before the first refresh.
        /// </summary>
        ObservableCollection<CutListItemViewModel> _CutListItems = new ObservableCollection<CutListItemViewModel>();
        public ObservableCollection<CutListItemViewModel> CutListItems
        {
            get => _CutListItems;
            set => Set(ref _CutListItems, value);
        }
        #endregion

        #region DialogAwareOperations
        public void OnDialogOpening(DialogParameters parameters)
        {
            // The dialog must be opened with an "elevationId" parameter; Activate looks that id up
            // in the current job.
            int elevationId = parameters.GetValue<int>("elevationId");
            Activate(elevationId);
        }

        /// <summary>
        /// Loads everything the view needs for one elevation; it runs again, in full, when a
        /// CutListItemsChanged event arrives.
        /// </summary>
        public void Activate(int elevationId)
        {
            partService = kernel.Get<IPartService>();
            jobPartService = kernel.Get<IJobPartService>();
            cutListItemService = kernel.Get<ICutListItemService>();

            Job = appService.CurrentJob;
            Parts = new ObservableCollection<Part>(partService.FindAll());
            // First throws if the current job has no elevation with this id, so the id must belong
            // to the job.
            Elevation = Job.Elevations.First(e => e.Id == elevationId);
            // Job.Parts must be loaded before RefreshCutList, because RefreshPartInfoOfCutListItem
            // looks there first for each row's part.
            RefreshJobParts();

            catalogPartsByPartNumber = new Dictionary<string, Part>();
            // Duplicate part numbers are skipped rather than added, so Add never throws here. For
            // example, with two parts numbered "A100", the one listed first is kept.
            foreach (var part in Parts)
            {
                if (!catalogPartsByPartNumber.ContainsKey(part.PartNumber))
                {
                    catalogPartsByPartNumber.Add(part.PartNumber, part);
                }
            }

            RefreshCutList();
        }

        /// <summary>
        /// Rebuilds every row from storage and replaces the whole collection, so any unsaved row
        /// edits are dropped.
        /// </summary>
        public void RefreshCutList()
        {
            var cutListViewModels =
                cutListItemService.FindByElevationId(Elevation.Id)
                    .Select(cli => new CutListItemViewModel(cli)).ToList();

            foreach (var clvm in cutListViewModels)
            {
                // The stored items carry only a part id; number, description, weight and similar
                // fields come from the part lookup, and the job and elevation fields are copied
                // from this view model.
                this.RefreshPartInfoOfCutListItem(clvm);

                clvm.JobName = Job.Name;
                clvm.ElevationCode = Elevation.Code;
                clvm.ElevationName = Elevation.Name;
                clvm.ElevationSortIndex = Elevation.SortIndex;
            }

            CutListItems = new ObservableCollection<CutListItemViewModel>(cutListViewModels);
        }

        #endregion

        #region CommandValidations
        DelegateCommand _validateCell;
        public DelegateCommand ValidateCellCommand
        {
            get
            {
                return _validateCell
                    ?? (_validateCell = new DelegateCommand(ExecuteValidateCellCommand));
            }
        }
        /// <summary>
        /// Handles the grid's cell-validating event. For the PartNumber column, it rejects a null
        /// value and, for a number not in the catalog, offers to create the part. For the CutLength
        /// column, it rejects a missing or non-positive value. A part number already in the catalog
        /// passes without changing the row.
        /// </summary>
        void ExecuteValidateCellCommand(object e)
        {
            try
            {
                var args = e as GridViewCellValidatingEventArgs;

                if (args.Cell.Column.UniqueName == "PartNumber")
                {
                    var pn = args.NewValue as string;
                    if (pn == null)
                    {
                        args.IsValid = false;
                        args.ErrorMessage = "Part Number is required.";
                        return;
                    }

                    if (!catalogPartsByPartNumber.ContainsKey(pn))
                    {
                        // Open a dialog to allow the user to edit the new part and save it to the catalog.

                        var parameters = new DialogParameters();
                        parameters.Add("mode", "add");
                        parameters.Add("initialState", new Part()
                        {
                            PartNumber = pn,
                            PartType = "Extrusion",
                            Multiplier = 1f,
                            PackageQuantity = 1,
                            StockLength = 288f
                        });

                        Part resultPart = null;
                        formNavigationService.ShowDialog("PartDetailsView", parameters, result =>
                        {
                            resultPart = result as Part;
                        });

                        // resultPart is read right after ShowDialog returns, so it stays null
                        // unless the callback supplied a Part; in that case the cell is rejected.
                        if (resultPart == null)
                        {
                            args.IsValid = false;
                            args.ErrorMessage = args.ErrorMessage = "Part does not exist in the catalog.";
                            return;
                        }
                        else
                        {
                            Parts.Add(resultPart);
                            // Dictionary.Add throws if the saved part's number is already a key,
                            // for example when the user changed the number in the dialog to an
                            // existing one; the catch below then shows the error.
                            catalogPartsByPartNumber.Add(resultPart.PartNumber, resultPart);

                            var cli = args.Row.DataContext as CutListItemViewModel;
                            var part = resultPart;
                            if (part != null)
                            {
                                // The finish is chosen in order: the part's finish matching the
                                // job's default finish index, then the part's first finish, then a
                                // placeholder named "None" with index -1.
                                var finish = part.Finishes.FirstOrDefault(pf => pf.Index == Job.DefaultFinishIndex);
                                if (finish == null)
                                {
                                    finish = part.Finishes.FirstOrDefault();
                                    if (finish == null)
                                    {
                                        finish = new PartFinish()
                                        {
                                            FinishName = "None",
                                            Index = -1,
                                        };
                                    }
                                }

                                cli.Description = part.Description;
                                cli.PartId = part.PartID;
                                cli.PartType = part.PartType;
                                cli.StockLength = part.StockLength;
                                cli.Finish = finish?.FinishName;
                            }
                            else
                            {
                                cli.Description = null;
                                cli.PartId = 0;
                                cli.PartType = null;
                                cli.StockLength = 0;
                            }
                        }
                    }
                }
                else if (args.Cell.Column.UniqueName == "CutLength")
                {
                    // The cast gives null for any value that is not a boxed double, and such a
                    // value is reported as invalid.
                    var val = args.NewValue as double?;
                    if (!val.HasValue)
                    {
                        args.IsValid = false;
                        args.ErrorMessage = "Invalid Cut Length";
                    }
                    // A lifted comparison with null is false, so a missing value gets only the
                    // first message. A value of -2 skips the first check and gets this one.
                    if (val <= 0.0)
                    {
                        args.IsValid = false;
                        args.ErrorMessage = "Cut Length must greater than 0";
                    }
                }
            }
            catch(Exception ex)
            {
                messageDialog.ShowError("Error validating row", ex);
            }
        }

        DelegateCommand _validateRowCommand;
        public DelegateCommand ValidateRowCommand
        {
            get
            {
                return _validateRowCommand
                    ?? (_validateRowCommand = new DelegateCommand(ExecuteValidateRowCommand));
            }
        }
        /// <summary>
        /// Checks the whole row when the user commits it and collects every failure, so several
        /// cells can be flagged at once. Only a row that passes every check is saved, and each save
        /// is followed by recompiling the job's cut list.
        /// </summary>
        void ExecuteValidateRowCommand(object e)
        {
            try
            {
                var args = e as GridViewRowValidatingEventArgs;
                var cli = (CutListItemViewModel)args.Row.Item;

                // The row needs both a resolved part id and a non-blank part number.
                if (cli.PartId <= 0 || string.IsNullOrEmpty(cli.PartNumber?.Trim()) )
                {
                    args.IsValid = false;
                    args.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        PropertyName = "PartNumber",
                        ErrorMessage = "Part # is required.",
                    });
                }

                if (cli.Quantity == 0)
                {
                    args.IsValid = false;
                    args.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        PropertyName = "Quantity",
                        ErrorMessage = "Quantity is required.",
                    });
                }

                if (cli.Quantity < 0)
                {
                    args.IsValid = false;
                    args.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        PropertyName = "Quantity",
                        ErrorMessage = "Quantity must be a positive number.",
                    });
                }

                if (cli.CutLengthNumber == 0.0)
                {
                    args.IsValid = false;
                    args.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        PropertyName = "CutLengthNumber",
                        ErrorMessage = "Length is required.",
                    });
                }

                if (cli.CutLengthNumber < 0.0)
                {
                    args.IsValid = false;
                    args.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        PropertyName = "CutLengthNumber",
                        ErrorMessage = "Length must be a positive number.",
                    });
                }

                // The length is measured after trimming. A 51-character label fails, and 50
                // characters or fewer passes.
                if (cli.Label != null && cli.Label.Trim().Length > 50 )
                {
                    args.IsValid = false;
                    args.ValidationResults.Add(new GridViewCellValidationResult
                    {
                        PropertyName = "Label",
                        ErrorMessage = "Label must be less than 50 characters.",
                    });
                }

                if (!args.IsValid)
                {
                    return;
                }

                if (args.EditOperationType == GridViewEditOperationType.Insert)
                {
                    // An insert row that already has an id was saved by an earlier validation
                    // pass, so it is updated instead of inserted a second time.
                    if (cli.Id == 0)
                    {
                        InsertTheCutListItem(cli);
                    }
                    else
                    {
                        this.UpdateTheCutListItem(cli);
                    }
                    appService.CutListGenerator.CompileCutList();
                }
                else if (args.EditOperationType == GridViewEditOperationType.Edit)
                {
                    this.UpdateTheCutListItem(cli);
                    appService.CutListGenerator.CompileCutList();
                }
            }
            catch (Exception ex)
            {
                // Besides showing the error, the row is marked invalid with a general message, so
                // the failed save also shows on the row.
                this.messageDialog.ShowError("Error validating row", ex);

                (e as GridViewRowValidatingEventArgs).IsValid = false;
                (e as GridViewRowValidatingEventArgs).ValidationResults.Add(new GridViewCellValidationResult()
                {
                    ErrorMessage = "Error saving item.",
                });
            }
        }

        DelegateCommand _deleteCommand;
        public DelegateCommand DeleteCommand
        {
            get
            {
                return _deleteCommand
                    ?? (_deleteCommand = new DelegateCommand(ExecuteDeleteCommand));
            }
        }
        /// <summary>
        /// Deletes the rows the grid has removed from storage, one at a time by id, and recompiles
        /// once after all of them.
        /// </summary>
        void ExecuteDeleteCommand(object e)
        {
            try
            {
                var items = (e as GridViewDeletedEventArgs).Items.OfType<CutListItemViewModel>();
                foreach (var cli in items)
                {
                    cutListItemService.DeleteOne(cli.Id);
                }

                appService.CutListGenerator.CompileCutList();
            }
            catch (Exception ex)
            {
                this.messageDialog.ShowError("Error deleting rows", ex);
                // If a delete fails part-way, the rows are reloaded from storage so the grid
                // matches what is actually stored.
                RefreshCutList();
            }
        }

        /// <summary>
        /// The part is linked to the job before the item is saved, so the job's parts include every
        /// part its cut-list items use.
        /// </summary>
        private void UpdateTheCutListItem(CutListItemViewModel cli)
        {
            EnsurePartIsSavedToJob(cli.PartId);
            cutListItemService.Update(cli.ToModel());
        }

        private void EnsurePartIsSavedToJob(int partId)
        {
            // The service is called only when the part is missing from Job.Parts. Job.Parts is
            // then reloaded so later lookups find the part without another call.
            if (!Job.Parts.ContainsKey(partId))
            {
                jobPartService.EnsurePartIsSavedToJob(Job.Id, partId);
                RefreshJobParts();
            }
        }

        public void RefreshParts()
        {
            Parts = new ObservableCollection<Part>(partService.FindAll());
        }

        private void RefreshJobParts()
        {
            Job.Parts = jobPartService.GetJobPartsDictionary(Job.Id);
        }

        /// <summary>
        /// The id is read from the model after Insert and copied back to the row. A later
        /// validation of the same row then takes the update path.
        /// </summary>
        private void InsertTheCutListItem(CutListItemViewModel cli)
        {
            this.EnsurePartIsSavedToJob(cli.PartId);
            var cliModel = cli.ToModel();
            cutListItemService.Insert(cliModel);
            cli.Id = cliModel.Id;
        }

        DelegateCommand _rowEditEndedCommand;
        public DelegateCommand RowEditEndedCommand
        {
            get
            {
                return _rowEditEndedCommand
                    ?? (_rowEditEndedCommand = new DelegateCommand(RowEditEndedCommandExecute));
            }
        }

        void RowEditEndedCommandExecute(object e)
        {
        }

        /// <summary>
        /// Case-insensitive prefix match on part number; for example, "ab" matches "AB-100". Null
        /// input gives null, and an empty string matches every part.
        /// </summary>
        public List<Part> QuerySuggestedParts(string inputText)
        {
            if (inputText == null) { return null; }
            return this.Parts.Where(p => p.PartNumber.StartsWith(inputText, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        DelegateCommand _findPartCommand;
        public DelegateCommand FindPartCommand
        {
            get
            {
                return _findPartCommand
                    ?? (_findPartCommand = new DelegateCommand(ExecuteFindPartCommand));
            }
        }
        /// <summary>
        /// Opens the parts list as a picker. A null result means the dialog was cancelled;
        /// otherwise the part list is reloaded and BeginInsert is raised with the chosen part.
        /// </summary>
        void ExecuteFindPartCommand(object test)
        {
            try
            {
                // Open a dialog to allow the user to find a part.
                var parameters = new DialogParameters();
                parameters.Add("inSelectingMode", true);

                Part selectedPart = null;
                formNavigationService.ShowDialog("PartsListView", parameters, result =>
                {
                    selectedPart = result as Part;
                });

                if (selectedPart == null)
                {
                    // Cancel
                    return;
                }

                //  Got a new part in the catalog, make sure we are up to date.
                RefreshParts();

                BeginInsert(selectedPart);
            }
            catch (Exception ex)
            {
                this.messageDialog.ShowError("Find Part Error", ex);
            }
        }
        #endregion

        /// <summary>
        /// Keeps the rows in step with cut-list changes announced on the aggregator. Event data is
        /// JSON read with the invariant culture, and unknown event names are ignored.
        /// </summary>
        void EventAggregator_EventFired(string eventName, string data)
        {
            if (Elevation == null)
            {
                return;
            }

            if (eventName == "CutListItemAdded")
            {
                var args = JsonConvert.DeserializeObject<CutListItemEventArgs>(data, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
                // Only items stored under this elevation are added, with part and job fields
                // filled in.
                var item = cutListItemService.FindByElevationId(Elevation.Id).FirstOrDefault(c => c.Id == args.CutListItem.Id);
                if (item != null)
                {
                    var clvm = new CutListItemViewModel(item);
                    this.RefreshPartInfoOfCutListItem(clvm);
                    clvm.JobName = Job.Name;
                    clvm.ElevationCode = Elevation.Code;
                    clvm.ElevationName = Elevation.Name;
                    clvm.ElevationSortIndex = Elevation.SortIndex;
                    CutListItems.Add(clvm);
                }
            }
            else if (eventName == "CutListItemUpdated")
            {
                var args = JsonConvert.DeserializeObject<CutListItemEventArgs>(data, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
                var cutlistItem = CutListItems.FirstOrDefault(cli => cli.Id == args.CutListItem.Id);
                if (cutlistItem != null)
                {
                    // Only rows already shown are updated; an id not in CutListItems is ignored,
                    // as it is for deletes.
                    cutlistItem.CopyFrom(args.CutListItem);
                }
            }
            else if (eventName == "CutListItemDeleted")
            {
                var args = JsonConvert.DeserializeObject<CutListItemEventArgs>(data, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
                var cutlistItem = CutListItems.FirstOrDefault(cli => cli.Id == args.CutListItem.Id);
                if (cutlistItem != null)
                {
                    CutListItems.Remove(cutlistItem);
                }
            }
            else if (eventName == "CutListItemsChanged")
            {
                // A bulk change reloads everything for the current elevation, including the
                // catalog and job parts.
                Activate(Elevation.Id);
            }
        }

        /// <summary>
        /// Fills the row's part fields from the job's parts, falling back to the catalog. If
        /// neither has the part id, the row is left unchanged.
        /// </summary>
        void RefreshPartInfoOfCutListItem(CutListItemViewModel cli)
        {
            Part part;
            Job.Parts.TryGetValue(cli.PartId, out part);
            if (part == null) { part = Parts.FirstOrDefault(p => p.PartID == cli.PartId); }
            if (part == null) { return; }

            cli.PartNumber = part.PartNumber;
            cli.Description = part.Description;
            cli.Weight = part.Weight;
            cli.StockLength = part.StockLength;
            cli.Multiplier = part.Multiplier;
            cli.PartType = part.PartType;
        }
    }
}
