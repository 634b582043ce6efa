/*
 * Drives a dialog that assembles an entrance from a door frame and an optional first door leaf. It
 * saves the result either to a vendor's catalog through the API or, for a job, locally with
 * generated ids. Navigation arrives through _OnNavigatedTo, which reads an
 * EditEntranceNavigationRequest, loads the vendor, records Scope, Mode and Source, and picks a
 * load scenario from those values and from whether the request carries an entrance id. Picker and
 * editor commands open child dialogs through WindowManager and write the returned frame or leaf
 * back into Entrance and into the DoorFrameId/DoorLeafId properties that gate the commands.
 * SaveAction validates, persists the frame and leaf first so their ids can be stored on the
 * entrance, then saves the entrance and hands the model back through WindowManager.GoBack.
 */
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AutoMapper;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Models.Commands;
using devDept.Serialization;

namespace FendeVio.Modules.Main.UI.Entrances
{
    /// <summary>
    /// Prism region navigation calls OnNavigatedTo, IsNavigationTarget and OnNavigatedFrom through
    /// INavigationAware. WindowManager is never assigned in this class, so every dialog and GoBack
    /// call relies on it being set from outside before a command runs.
    /// </summary>
    public class EditEntranceViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        private readonly IErrorLogger _errorLogger;

        private readonly IEventAggregator _eventAggregator;

        private readonly IApiClient _apiClient;

        private readonly IMapper _mapper;

        private readonly IAppService _appService;

        private readonly IDataCacheClient _dataCacheClient;

        private readonly IMessageDialog _messageDialog;

        /// <summary>
        /// Optional; every use goes through the null-conditional operator, so without a context the
        /// scope recording is simply skipped.
        /// </summary>
        private readonly FendeVio.Core.Infrastructure.IErrorContext? _errorContext;

        private Vendor? _vendor;

        /// <summary>
        /// Scope, Mode and Source are copied from the navigation request in _OnNavigatedTo and
        /// steer every load and save branch.
        /// </summary>
        public ObjectScope Scope { get; set; }

        /// <summary>
        /// SaveAction can switch this from Edit to Create when a catalog edit is turned into a
        /// separate copy.
        /// </summary>
        public ModificationMode Mode { get; set; }

        public VendorObjectCopySource Source { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="EditEntranceViewModel"/> class.
        /// </summary>
        public EditEntranceViewModel(
            IErrorLogger errorLogger,
            IEventAggregator eventAggregator,
            IApiClient apiClient,
            IMapper mapper,
            IAppService appService,
            IDataCacheClient dataCacheClient,
            IMessageDialog messageDialog,
            FendeVio.Core.Infrastructure.IErrorContext? errorContext = null
        )
        {
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _mapper = mapper;
            _appService = appService;
            _dataCacheClient = dataCacheClient;
            _messageDialog = messageDialog;
            _errorContext = errorContext;
        }

        /// <summary>
        /// Kept so the scenario properties can test EntranceId; while it is null, every scenario
        /// that needs an id evaluates to false.
        /// </summary>
        public EditEntranceNavigationRequest? NavigationRequest { get; private set; }

        private string _title = "Entrances";

        public IWindowManager WindowManager { get; set; }
        
        public Vendor? Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isBusy;
        public bool IsBusy 
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get { return _busyMessage; }
            set { this.SetProperty(ref _busyMessage, value); }
        }

        private bool _subframeSsgVerticals;
        public bool SubframeSsgVerticals
        {
            get { return _subframeSsgVerticals; }
            set { SetProperty(ref _subframeSsgVerticals, value); }
        }

        /// <summary>
        /// False while loading; the finally block of _OnNavigatedTo sets it to true even when
        /// loading failed.
        /// </summary>
        private bool _enabledSaving = false;

        public bool EnabledSaving
        {
            get { return _enabledSaving; }
            set { SetProperty(ref _enabledSaving, value); }
        }

        /// <summary>
        /// Mirrors the id of Entrance.DoorFrame; the frame commands observe it so their can-execute
        /// state is re-queried whenever it changes.
        /// </summary>
        private string _doorFrameId;
        public string DoorFrameId
        {
            get { return _doorFrameId; }
            set { SetProperty(ref _doorFrameId, value); }
        }

        /// <summary>
        /// Mirrors Entrance.DoorLeaf1Id and gates EditDoorLeafCommand through HasSelectedDoorLeaf.
        /// </summary>
        private string _doorLeafId;
        public string DoorLeafId
        {
            get { return _doorLeafId; }
            set { SetProperty(ref _doorLeafId, value); }
        }

        /// <summary>
        /// True only when Entrance exists, it holds a DoorFrame object, and DoorFrameId is
        /// non-empty; a frame id without a loaded frame object gives false.
        /// </summary>
        private bool HasSelectedDoorFrame()
        {
            if (Entrance != null)
            {
                if (Entrance.DoorFrame == null)
                {
                    return false;
                }
                else
                {
                    return !string.IsNullOrEmpty(DoorFrameId);
                }
            }
            else
            {
                return false;
            }
        }

                /// <summary>
                /// Checks only the id, not Entrance.DoorLeaf1, which is why EditDoorLeafAction
                /// guards the leaf object itself.
                /// </summary>
                private bool HasSelectedDoorLeaf()
        {
            return Entrance != null && DoorLeafId != null && !string.IsNullOrEmpty(DoorLeafId);
        }

        private EntranceDataRow _entrance;
        public EntranceDataRow Entrance
        {
            get { return _entrance; }
            set 
            {
                SetProperty(ref _entrance, value);
            }
        }

        /// <summary>
        /// Filled only by LoadParts and null until that call completes.
        /// </summary>
        public List<Part> Parts { get; set; }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                // Created lazily with ??= so every binding reads the same command instance.
                return _cancelCommand ??= new DelegateCommand(this.Cancel);
            }
        }

        private void Cancel()
        {
            WindowManager.GoBack();
        }

        private DelegateCommand _selectDoorLeafCommand;
        public DelegateCommand SelectDoorLeafCommand
        {
            get
            {
                // Choosing a leaf is enabled only once a frame is selected, because the picker
                // request is built from Entrance.DoorFrame. ObservesProperty re-runs
                // HasSelectedDoorFrame whenever DoorFrameId or Entrance raises PropertyChanged.
                return _selectDoorLeafCommand ??= new DelegateCommand(SelectDoorLeafAction, HasSelectedDoorFrame)
                    .ObservesProperty(() => DoorFrameId)
                    .ObservesProperty(() => Entrance);
            }
        }
        

        /// <summary>
        /// Displays the <see cref="DoorLeavesPickerView"/> as a dialog and sets <see cref="Entrance.DoorLeaf1Id"/>
        /// to the Id of the value returned.
        /// </summary>
        private void SelectDoorLeafAction()
        {
            // The picker request carries the vendor id together with the entrance's current frame.
            DoorLeavesPickerRequest request = new DoorLeavesPickerRequest(Vendor.Id, this.Entrance.DoorFrame);
            // ShowDialog returns an object; a null result means no leaf was chosen, and the
            // entrance is left unchanged.
            DoorLeaf theDoorLeaf = (DoorLeaf)WindowManager.ShowDialog("DoorLeavesPickerView", request);
            if (theDoorLeaf != null)
            {
                Entrance.DoorLeaf1Id = theDoorLeaf.Id;
                Entrance.DoorLeaf1 = theDoorLeaf;
                DoorLeafId = Entrance.DoorLeaf1Id;
                // Revalidates after the change so HasErrors updates; the handler installed in
                // _OnNavigatedTo then refreshes SaveCommand.
                Entrance.Validate();
            }
        }
        
        private DelegateCommand _editDoorFrameCommand;
        public DelegateCommand EditDoorFrameCommand
        {
            get
            {
                return _editDoorFrameCommand ??= new DelegateCommand(EditDoorFrameAction, HasSelectedDoorFrame)
                    .ObservesProperty(() => DoorFrameId)
                    .ObservesProperty(() => Entrance);
            }
        }

        /// <summary>
        /// Displays the <see cref="EditDoorFrameView"/> dialog and updates the entrance 
        /// with the frame configured in the dialog.
        /// </summary>
        public void EditDoorFrameAction()
        {

            DoorFrame doorFrame;

            EditDoorFrameNavigationRequest request;

            // A catalog frame that already has a DatasetId is opened by id in Edit mode. A frame
            // without a DatasetId, or any frame in job scope, is passed to the dialog as the
            // object itself.
            if (Scope == ObjectScope.Catalog && this.Entrance.DoorFrame.DatasetId != null)
            {
                request = new EditDoorFrameNavigationRequest(
                    vendorId: Vendor.Id,
                    mode: ModificationMode.Edit,
                    targetScope: Scope,
                    doorFrameId: DoorFrameId,
                    copySource: VendorObjectCopySource.UserCatalog
                );
            }
            else
            {
                request = new EditDoorFrameNavigationRequest(
                    userVendorId: Vendor.Id,
                    this.Entrance.DoorFrame
                );
            }

            // A null result means the dialog closed without a frame. Otherwise the frame object,
            // Entrance.DoorFrameId and DoorFrameId are updated together so the commands stay
            // consistent.
            doorFrame = (DoorFrame)WindowManager.ShowDialog(nameof(EditDoorFrameView), request);
            if (doorFrame != null)
            {
                Entrance.DoorFrame = doorFrame;
                Entrance.DoorFrameId = doorFrame.Id;
                DoorFrameId = doorFrame.Id;
                Entrance.Validate();
            }
            
        }

        private DelegateCommand _selectedDoorFrameCommand;
        public DelegateCommand SelectDoorFrameCommand
        {
            get
            {
                // DelegateCommand runs the async lambda without awaiting it, so the try/catch
                // keeps failures from SelectDoorFrameAction or the API inside the error logger.
                // There is no can-execute predicate, so ObservesProperty here only raises
                // CanExecuteChanged.
                return _selectedDoorFrameCommand ??= new DelegateCommand(async () =>
                        {
                            try
                            {
                                await SelectDoorFrameAction();
                            }
                            catch (Exception ex)
                            {
                                await _errorLogger.Catch(ex, true);
                            }
                        })
                    .ObservesProperty(() => DoorFrameId);
            }
        }

        public async Task SelectDoorFrameAction()
        {
            // The picker is limited to the vendor and the current Scope.
            DoorFramesPickerRequest request = new DoorFramesPickerRequest(Vendor.Id, Scope);
            var frame = (DoorFrame)WindowManager.ShowDialog("DoorFramesPickerView", request);
            if (frame != null)
            {
                // The ids are set from the picker result first and then replaced by the full
                // record fetched below.
                DoorFrameId = Entrance.DoorFrameId = frame.Id;
                Entrance.DoorFrame = frame;
                
                DoorFrame data = null;
                // A null DatasetId marks a predefined frame, which is fetched under the vendor's
                // ParentId; any other frame is fetched by id under request.VendorId.
                if (frame.DatasetId == null)
                {
                    data = await _apiClient.DoorFrames.GetPredefinedAsync(DoorFrameId, Vendor.ParentId);
                }
                else
                {
                    data = await _apiClient.DoorFrames.GetByIdAsync(DoorFrameId, request.VendorId);
                }

                Entrance.DoorFrame = data;
                Entrance.DoorFrameId = data.Id;
                DoorFrameId = data.Id;

                // Revalidates with the fully loaded frame so the entrance's error state and
                // SaveCommand reflect it.
                Entrance.Validate();
            }
        }

        private DelegateCommand _editDoorLeafCommand;
        public DelegateCommand EditDoorLeafCommand
        {
            get
            {
                // Editing a leaf needs a leaf id, so the command stays disabled for entrances
                // without a first leaf.
                return _editDoorLeafCommand ??= new DelegateCommand(EditDoorLeafAction, HasSelectedDoorLeaf)
                    .ObservesProperty(() => DoorLeafId)
                    .ObservesProperty(() => Entrance);
            }
        }

        public void EditDoorLeafAction()
        {
            // Needed because the can-execute check looks only at DoorLeafId; returning here makes
            // the command a no-op when the leaf object is absent.
            if (Entrance == null || Entrance.DoorLeaf1 == null)
            {
                return; 
            }

            FendeVio.Modules.Main.UI.DoorLeaves.EditDoorLeafNavigationRequest request;

            // Same rule as for frames: a catalog leaf with a DatasetId is edited by id, while a
            // predefined or job leaf is passed as the object itself.
            if (Scope == ObjectScope.Catalog && this.Entrance.DoorLeaf1.DatasetId != null)
            {
                request = new FendeVio.Modules.Main.UI.DoorLeaves.EditDoorLeafNavigationRequest(
                    vendorId: Vendor.Id,
                    mode: ModificationMode.Edit,
                    targetScope: Scope,
                    doorLeafId: DoorLeafId,
                    copySource: VendorObjectCopySource.UserCatalog
                );
            }
            else
            {
                request = new FendeVio.Modules.Main.UI.DoorLeaves.EditDoorLeafNavigationRequest(
                    vendorId: Vendor.Id,
                    doorLeaf: Entrance.DoorLeaf1
                );
            }

            // A null result leaves the entrance as it was. Otherwise the leaf object and both id
            // copies are replaced before revalidating.
            var doorLeaf = (DoorLeaf) WindowManager.ShowDialog(nameof(EditDoorLeafView), request);
            
            if (doorLeaf != null) 
            {
                Entrance.DoorLeaf1 = doorLeaf;
                Entrance.DoorLeaf1Id = doorLeaf.Id;
                DoorLeafId = doorLeaf.Id;
                Entrance.Validate();
            }
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand
        {
            get
            {
                // The lambda has no try/catch of its own; SaveAction catches and logs internally.
                // CanSave is re-evaluated when Entrance changes and through the HasErrors handler
                // installed during load.
                return _saveCommand ??= new DelegateCommand(async () =>
                {
                    await SaveAction();
                }, CanSave).ObservesProperty(() => Entrance);
            }
        }

        /// <summary>
        /// Determine whether we're creating an instance of entrance from scratch.
        /// </summary>
        private bool CreatingFromScratch
        {
            get
            {
                // A Create request without an entrance id means the entrance starts empty.
                return Mode == ModificationMode.Create && NavigationRequest?.EntranceId == null;
            }
        }

        /// <summary>
        /// Determine whether we're copying from a predefined object.
        /// </summary>
        private bool CreatingCopyFromParentCatalog
        {
            get
            {
                // Matches both Create and Edit when Source is UserCatalog and an entrance id is
                // present; _OnNavigatedTo tests it before every other scenario.
                return (Mode == ModificationMode.Create || Mode == ModificationMode.Edit)
                    && Source == VendorObjectCopySource.UserCatalog && this.NavigationRequest?.EntranceId != null;
            }
        }

        /// <summary>
        /// Is determining whether we're creating a copy of an entrance from User Catalog.
        /// </summary>
        private bool CreatingCopyFromUserCatalog
        {
            get
            {
                // Create mode, UserCatalog source and a given entrance id.
                return Mode == ModificationMode.Create && Source == VendorObjectCopySource.UserCatalog && this.NavigationRequest?.EntranceId != null;
            }
        }

        /// <summary>
        /// Is determining whether we're creating a new copy of a job object.
        /// </summary>
        private bool CreatingCopyFromJob
        {
            get
            {
                // Create mode, Job source and a given entrance id; the load rejects this with
                // NotSupportedException.
                return Mode == ModificationMode.Create && Source == VendorObjectCopySource.Job && this.NavigationRequest?.EntranceId != null;
            }
        }

        private bool EditingFromUserCatalog
        {
            get
            {
                // Edit mode, UserCatalog source and a given entrance id.
                return Mode == ModificationMode.Edit && Source == VendorObjectCopySource.UserCatalog && this.NavigationRequest?.EntranceId != null;
            }
        }

        private bool EditingFromJob
        {
            get
            {
                // Edit mode, Job source and a given entrance id; the load rejects this case as
                // well.
                return Mode == ModificationMode.Edit && Source == VendorObjectCopySource.Job && this.NavigationRequest?.EntranceId != null;
            }
        }

        /// <summary>
        /// Determine whether we can create and save a new entrance.
        /// </summary>
        private bool CanSave()
        {
            // Saving needs a loaded entrance that reports no errors and is valid; both flags must
            // agree.
            return Entrance != null && !Entrance.HasErrors && Entrance.IsValid;
        }

        public async Task SaveAction()
        {
            // The busy state is raised before the try block so the finally block always clears it,
            // including the early returns.
            BusyMessage = "Saving...";
            IsBusy = true;
            try
            {
                if (Entrance == null) 
                {
                    throw new System.NullReferenceException("Entrance is null. Cannot execute SaveAction().");
                }
                
                // Editing an entrance whose Source is UserCatalog never updates it in place. After
                // the user confirms, a detached copy is saved as a new entrance; declining returns
                // without saving.
                if (Mode == ModificationMode.Edit && Source == VendorObjectCopySource.UserCatalog)
                {
                    if (_messageDialog.Prompt("This system came from the Contoso Catalog so it will be saved as a separate copy to your catalog. Both will" +
                    " appear in the full list. Continue?", "Create copy?"))
                    {
                        // The JSON round trip yields a separate Entrance object, so changes to the
                        // copy do not reach the model that was loaded.
                        Entrance copy = JsonConvert.DeserializeObject<Entrance>(
                        JsonConvert.SerializeObject(this.Entrance.Model));
                        // Clearing Id and DatasetId and assigning the current vendor turns the
                        // copy into a new object. Setting Mode to Create makes the branches below
                        // create rather than update.
                        copy.Id = null;
                        copy.VendorId = Vendor.Id;
                        copy.DatasetId = null;
                        Entrance = new EntranceDataRow(copy);
                        Mode = ModificationMode.Create;
                    }
                    else
                    {
                        return;
                    }
                }
                
                // Failed validation returns without saving, so the dialog stays open with the
                // errors shown.
                if (!Entrance.Validate())
                {
                    // user entered something wrong
                    return;
                }

                var theEntranceModel = Entrance.Model;

                theEntranceModel.VendorId = Vendor.Id;
                // Every save stamps the current vendor and the app's active dataset onto the
                // entrance.
                theEntranceModel.DatasetId = _appService.DatasetId;

                // The frame is saved first because SaveDoorFrame may replace it with a newly
                // created copy whose id the entrance must then store.
                await SaveDoorFrame(theEntranceModel);
                theEntranceModel.DoorFrameId = theEntranceModel.DoorFrame.Id;

                await SaveDoorLeaf(theEntranceModel);
                // The leaf is optional; the null-conditional leaves DoorLeaf1Id null when there is
                // no leaf.
                theEntranceModel.DoorLeaf1Id = theEntranceModel.DoorLeaf1?.Id;

                // In catalog scope, Edit sends an update and Create maps the model to a
                // CreateEntranceRequest and keeps the id returned by the API. Job scope makes no
                // API call.
                if (Scope == ObjectScope.Catalog)
                {
                    if (this.Mode == ModificationMode.Edit)
                    {
                        await this._apiClient.Entrances.UpdateAsync(theEntranceModel);
                    }
                    else 
                    {    
                        Entrance result = await _apiClient.Entrances.CreateAsync(
                            _mapper.Map<CreateEntranceRequest>(theEntranceModel)
                        );
                        theEntranceModel.Id = result.Id;
                    }
                }
                else // Scope == ObjectScope.Job
                {
                    if (this.Mode == ModificationMode.Create)
                    {
                        // A job entrance created here gets a new ObjectId locally; the caller
                        // receives it through GoBack.
                        theEntranceModel.Id = ObjectId.GenerateNewId().ToString();
                    }
                }

                // Passes the saved model back as the dialog result.
                WindowManager.GoBack(theEntranceModel);
            }
            catch (Exception ex)
            {
                // Any failure, including the explicit null check above, is logged, and the window
                // stays open.
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Four outcomes. A predefined frame (no DatasetId) in catalog scope becomes a new user
        /// frame through the API. Job-scope creation stamps a fresh id, dataset and vendor onto the
        /// existing frame object in place. Job-scope edit throws NotSupportedException. A catalog
        /// frame that already has a DatasetId is kept as it is.
        /// </summary>
        private async Task SaveDoorFrame(Entrance entrance)
        {
            if (entrance.DoorFrame.DatasetId == null && Scope == ObjectScope.Catalog)
            {
                await CreateUserDoorFrameFromPredefined(entrance);
            }
            else if (Mode == ModificationMode.Create && Scope == ObjectScope.Job)
            {
                string theVendorId = Vendor.Id;
                string theDatasetId = _appService.DatasetId;
                var newDoorFrame = entrance.DoorFrame;
                newDoorFrame.Id = ObjectId.GenerateNewId().ToString();
                newDoorFrame.DatasetId = theDatasetId; 
                newDoorFrame.VendorId = theVendorId; 
                DoorFrameId = newDoorFrame.Id;
            }
            else if (Mode == ModificationMode.Edit && Scope == ObjectScope.Job)
            {
                throw new System.NotSupportedException("Saving in Edit Mode with Job Scope is not yet supported in EditEntranceViewModel.SaveAction");
            }
        }

        /// <summary>
        /// A missing leaf is skipped. A predefined leaf in catalog scope is copied through the API.
        /// A catalog leaf with a DatasetId is kept in both Create and Edit, because neither inner
        /// branch matches Edit with Catalog. Job-scope creation gets a new id.
        /// </summary>
        private async Task SaveDoorLeaf(Entrance entrance)
        {
            if (entrance.DoorLeaf1 == null)
            {
                return;
            }

            if (entrance.DoorLeaf1.DatasetId == null && Scope == ObjectScope.Catalog)
            {
                await CreateUserDoorLeafFromPredefined(entrance);
            }
            else if (!(Mode == ModificationMode.Create && Scope == ObjectScope.Catalog))
            {
                if (Mode == ModificationMode.Create && Scope == ObjectScope.Job)
                {
                    string theVendorId = Vendor.Id;
                    string theDatasetId = _appService.DatasetId;
                    // Unlike the frame, the leaf is deep-copied before it is given a new id, so
                    // the leaf object the dialog loaded keeps its original id.
                    var newDoorLeaf = entrance.DoorLeaf1 = entrance.DoorLeaf1.DeepCopy();
                    newDoorLeaf.Id = ObjectId.GenerateNewId().ToString();
                    newDoorLeaf.DatasetId = theDatasetId; 
                    newDoorLeaf.VendorId = theVendorId; 
                    DoorLeafId = newDoorLeaf.Id;
                }
                else if (Mode == ModificationMode.Edit && Scope == ObjectScope.Job)
                {
                    // Editing in job scope is rejected here as well, and SaveAction reports it
                    // through its catch block.
                    throw new System.NotSupportedException("Saving in Edit Mode with Job Scope is not yet supported in EditEntranceViewModel.SaveAction");
                }
            }
        }

        /// <summary>
        /// Maps the predefined frame to a create request and overrides vendor and dataset with the
        /// current ones. The entrance's frame is then replaced by the API response, and both id
        /// copies are synced to the new id.
        /// </summary>
        private async Task CreateUserDoorFrameFromPredefined(Entrance entrance)
        {
            
            var createDoorFrameRequest = _mapper.Map<CreateDoorFrameRequest>(entrance.DoorFrame);
            createDoorFrameRequest.VendorId = Vendor.Id;
            createDoorFrameRequest.DatasetId = _appService.DatasetId;
            var response = await _apiClient.DoorFrames.CreateAsync(createDoorFrameRequest);
            entrance.DoorFrameId = response.Id;
            entrance.DoorFrame = response;
            entrance.DoorFrame.Id = response.Id;
            DoorFrameId = response.Id;
        }

        /// <summary>
        /// Same flow as for frames, for the first door leaf: the created leaf replaces the
        /// predefined one, and its id is written to the entrance and to DoorLeafId.
        /// </summary>
        private async Task CreateUserDoorLeafFromPredefined(Entrance entrance)
        {
            var createDoorLeafRequest = _mapper.Map<CreateDoorLeafRequest>(entrance.DoorLeaf1);
            createDoorLeafRequest.VendorId = Vendor.Id;
            createDoorLeafRequest.DatasetId = _appService.DatasetId;
            var response = await _apiClient.DoorLeaves.CreateAsync(createDoorLeafRequest);
            entrance.DoorLeaf1Id = response.Id;
            entrance.DoorLeaf1 = response;
            DoorLeafId = response.Id;  
        }



        /// <summary>
        /// Loads applicable <see cref="Part"/> objects from the local cache.
        /// </summary>
        public async void LoadParts()
        {
            // The method is async void, so callers cannot await it; Parts can still be null right
            // after LoadParts returns.
            Parts = await this._dataCacheClient.GetParts(Vendor.Id, _appService.DatasetId);
        }

        /// <summary>
        /// Prism calls this without awaiting; Title is set only after the whole load, successful or
        /// not, has finished.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            await _OnNavigatedTo(navigationContext);
            Title = "Select Door Frame and Door Leaf for New Entrance";
        }

        public async Task _OnNavigatedTo(NavigationContext navigationContext)
        {
            // The view shows the busy state during load, and saving stays disabled until the
            // finally block below.
            BusyMessage = "Loading...";
            IsBusy = true;
            EnabledSaving = false;

            try
            {
                // The request must be stored under the "request" key; a missing or mistyped value
                // throws, and the catch block logs it.
                var request = (EditEntranceNavigationRequest)navigationContext.Parameters["request"];
                
                // The vendor is loaded first because every scenario below reads Vendor.Id or
                // Vendor.ParentId.
                Vendor = await this._apiClient.Vendors.GetByIdAsync(request.VendorId);
                
                Scope = request.Scope;
                Mode = request.Mode;
                // A null CopySource becomes None, which matches no copy or edit scenario. Such a
                // request loads only as a Create without an entrance id; any other combination
                // ends in the InvalidOperationException below.
                Source = request.CopySource ?? VendorObjectCopySource.None;

                // Assigned before the scenario properties are read, since each of them tests
                // NavigationRequest.EntranceId.
                NavigationRequest = request;

                // 设置 ErrorContext Scope 以便记录推导状态
                _errorContext?.SetScope(this, "EditEntrance", new Dictionary<string, object>
                {
                    ["Entrance.Mode"] = Mode.ToString(),
                    ["Entrance.Scope"] = Scope.ToString(),
                    ["Entrance.VendorId"] = request.VendorId ?? "(none)",
                    ["Entrance.VendorName"] = Vendor.Name ?? "(none)",
                    ["Entrance.EntranceId"] = request.EntranceId ?? "(new)",
                    ["Entrance.EntranceDescription"] = Entrance?.Description ?? "(none)"
                });

                // Placeholder model; each loading branch replaces it.
                Entrance theEntranceModel = new Entrance();
                
                if (this.CreatingCopyFromParentCatalog)
                {
                    //
                    // Use the Id from the request to find a predefined Entrance
                    // to use as a basis for the new Entrance.
                    //

                    if (Vendor.ParentId == null)
                    {
                        // Predefined frames and leaves are fetched under the parent vendor, so a
                        // vendor without a ParentId cannot serve as a copy source.
                        throw new InvalidOperationException("Copying from a predefined source, but the ParentId of the given vendor is null.");
                    }

                    theEntranceModel = await this._apiClient.Entrances.GetPredefinedAsync(request.EntranceId);
                    DoorFrameId = theEntranceModel.DoorFrameId;
                    DoorLeafId = theEntranceModel.DoorLeaf1Id;
                    
                    // The frame is loaded as a predefined object under the parent vendor, matching
                    // how the entrance itself was fetched.
                    DoorFrame theDoorFrameModel = await this._apiClient.DoorFrames.GetPredefinedAsync(theEntranceModel.DoorFrameId, Vendor.ParentId);
                    theEntranceModel.DoorFrame = theDoorFrameModel;

                    // The first leaf is optional, and DoorLeafId keeps the value already copied
                    // from the model.
                    if (theEntranceModel.DoorLeaf1Id != null)
                    {
                        DoorLeaf theDoorLeafModel = await this._apiClient.DoorLeaves.GetPredefinedAsync(theEntranceModel.DoorLeaf1Id, Vendor.ParentId);
                        theEntranceModel.DoorLeaf1 = theDoorLeafModel;
                    }

                    // Wrapped and validated at once so the error state and SaveCommand reflect the
                    // loaded data.
                    Entrance = new EntranceDataRow(theEntranceModel);
                    Entrance.Validate();
                }
                else if (this.CreatingCopyFromUserCatalog)
                {
                    // Use the entrance Id from the request to fetch a user catalog entrance to copy.
                    
                    theEntranceModel = await this._apiClient.Entrances.GetAsync(request.EntranceId);
                    theEntranceModel.DoorFrameId = theEntranceModel.DoorFrameId;
                    
                    // The frame is fetched by request.DoorFrameId under the current vendor.
                    DoorFrame doorFrame = await this._apiClient.DoorFrames.GetByIdAsync(request.DoorFrameId, Vendor.Id);
                    theEntranceModel.DoorFrame = doorFrame;
                    DoorFrameId = theEntranceModel.DoorFrameId;

                    if (theEntranceModel.DoorLeaf1Id != null)
                    {
                        // The leaf is fetched under the entrance's own VendorId rather than the
                        // current vendor.
                        DoorLeaf theDoorLeaf = await this._apiClient.DoorLeaves.GetByIdAsync(theEntranceModel.DoorLeaf1Id, theEntranceModel.VendorId);
                        theEntranceModel.DoorLeaf1 = theDoorLeaf;
                        DoorLeafId = theEntranceModel.DoorLeaf1Id;
                    } 

                    Entrance = new EntranceDataRow(theEntranceModel);
                    Entrance.Validate();
                }
                else if (this.CreatingCopyFromJob)
                {
                    throw new NotSupportedException("Creating an entrance from a copy from a job is not yet supported");

                }
                else if (this.CreatingFromScratch)
                {
                    // A scratch entrance gets a new ObjectId and the current vendor but no frame,
                    // so the frame-dependent commands stay disabled until one is picked.
                    Entrance = new EntranceDataRow(new Entrance() {Id = ObjectId.GenerateNewId().ToString(), VendorId = Vendor.Id});
                    
                    // For a job with an active elevation, the description becomes "Entrance
                    // <elevation>-N" with the smallest N from 1 upward that no job entrance
                    // already uses. Example: elevation "A" with job entrances "Entrance A-1" and
                    // "Entrance A-2"; the loop rejects 1 and 2 and the result is "Entrance A-3".
                    if ((Scope ==ObjectScope.Job) && (this._appService.ActiveElevation != null) && (this._appService.Job != null))
                    {
                        Entrance.Description = "Entrance " + this._appService.ActiveElevation.Name + "-";
                        int suffix = 1;
                        bool suffixIsAvailable = false;
                        while (suffixIsAvailable == false)
                        {
                            suffixIsAvailable = true;
                            foreach (Entrance justif in this._appService.Job.Entrances)
                            {
                                if (justif.Description == this.Entrance.Description + suffix.ToString())
                                {
                                    suffixIsAvailable = false;
                                    break;
                                }
                            }
                            if (suffixIsAvailable == false)
                            {
                                suffix++;
                            }
                        }
                        Entrance.Description += suffix.ToString();
                    }
                    else
                    {
                        // Without a job and an active elevation, a fixed description is used.
                        Entrance.Description = "New Entrance";
                    }

                }
                else if (this.EditingFromUserCatalog)
                {
                    //
                    // Use the entrance Id from the request to fetch a user catalog entrance
                    // to edit.
                    //

                    theEntranceModel = await this._apiClient.Entrances.GetAsync(request.EntranceId);
                    // The frame and leaf are fetched under the entrance's VendorId. This branch
                    // does not call Validate after wrapping.
                    theEntranceModel.DoorFrame = await this._apiClient.DoorFrames.GetByIdAsync(theEntranceModel.DoorFrameId, theEntranceModel.VendorId);
                    DoorFrameId = theEntranceModel.DoorFrameId;
                    
                    if (theEntranceModel.DoorLeaf1Id != null)
                    {
                        theEntranceModel.DoorLeaf1 = await this._apiClient.DoorLeaves.GetByIdAsync(theEntranceModel.DoorLeaf1Id, theEntranceModel.VendorId);
                        DoorLeafId = theEntranceModel.DoorLeaf1Id;
                    }

                    Entrance = new EntranceDataRow(theEntranceModel);
                }
                else if (EditingFromJob)
                {
                    // Job entrances are not edited through this view.
                    throw new NotSupportedException("Modifying a job entrance happens within the Entrances ToolTab.");
                }
                else
                {
                    // Reached by any combination of Mode, Source and entrance id that no branch
                    // above handles.
                    throw new InvalidOperationException("Invalid navigation request to EditEntranceView. The parameters did not match a handled scenario.");

                }

                // Update the save command when the entrance's error state changes
                Entrance.PropertyChanged += (s, e) =>
                {
                    // Refreshes the save command whenever the row's HasErrors changes. The handler
                    // is attached to this Entrance instance only.
                    if (e.PropertyName == nameof(Entrance.HasErrors))
                        SaveCommand.RaiseCanExecuteChanged();
                };
                // Forces an initial can-execute check now that Entrance is loaded.
                SaveCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                // Catch2 is not awaited. If loading failed before Entrance was assigned, it stays
                // null and CanSave keeps the save command disabled.
                this._errorLogger.Catch2(ex, true);
            }
            finally
            {
                IsBusy = false;
                // Set even after a failed load.
                EnabledSaving = true;
            }
        }

        /// <summary>
        /// Determine whether this view can be navigated to again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism create a new view and view model for every navigation
            // here instead of reusing this instance.
            return false;
        }

        /// <summary>
        /// Cleanup when navigated away from this view.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Removes the error-context scope registered for this instance in _OnNavigatedTo.
            _errorContext?.ClearScope(this);
        }
    }
}
