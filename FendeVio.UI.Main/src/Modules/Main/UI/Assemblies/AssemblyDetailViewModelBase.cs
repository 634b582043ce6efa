/*
 * Backs an editor for a single assembly and its CAD detail drawing; concrete screens derive from
 * it. `LoadItems` fills the lookup lists, the parts lists, the finishes and the CAD detail headers
 * that the editor binds to. The three part selections (assembly, splice, end dam) exclude each
 * other, and whichever is set becomes `PartBeingEdited`. `Save` pushes control values into the
 * model, validates them, normalizes each part's length fields and navigates back, first writing
 * straight to the job when `AltTabReference` is set. The detail commands go through `DesignProxy`
 * to load, preview, export and upload drawings, with `IsDownloadingDetail`, `IsUploadingDetail`
 * and `_isLoading` keeping those flows from overlapping.
 */
using FluentValidation.Results;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main;
using Prism.Regions;
using SystemIcons = System.Drawing.SystemIcons;
using System.IO;
using FendeVio.Core.Infrastructure;
using System.Reflection;
using Newtonsoft.Json.Linq;
using FendeVio.Api.Models;
using System.Windows.Media.Media3D;
using Prism.Common;
using System.Dynamic;

namespace FendeVio.Modules.Main.UI.Assemblies;

/// <summary>
/// Abstract base view model that implements the window-manager, region-manager and toaster aware
/// interfaces, so whatever creates it can set `WindowManager`, `RegionManager` and the notifiers.
/// Most commands throw or quietly return until `Assembly`, `VendorId` and `Vendor` have been set.
/// </summary>
public abstract class AssemblyDetailViewModelBase : BindableBase, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    protected readonly IMessageDialog messageDialog;
    protected readonly IFileService fileService;
    private readonly ILocalUserSettingsService localUserSettingsService;
    private readonly IEventAggregator eventAggregator;
    protected readonly IApiClient _apiClient;
    private readonly IDataCacheClient _dataCacheClient;
    private readonly IAppService _appService;
    /// <summary>
    /// Internal rather than private, so other types in this assembly can use the same logger; every
    /// catch block in this class reports through it.
    /// </summary>
    internal readonly IErrorLogger _errorLogger;
    private readonly IJobOperationsService _jobOperationsService;

    /// <summary>
    /// While true, setting `SelectedCadFileHeader` does not call `UpdateAssemblyDetailFilePath`, so
    /// no detail is reloaded from the server. It is protected, so subclasses can set it as well as
    /// `SaveDetailToServer`.
    /// </summary>
    protected bool _isLoading;

    public AssemblyDetailViewModelBase(IMessageDialog messageDialog, IFileService fileService, ILocalUserSettingsService localUserSettingsService, IEventAggregator eventAggregator, IApiClient apiClient, IDataCacheClient dataCacheClient, IAppService appService, IErrorLogger errorLogger, IJobOperationsService jobOperationsService)
    {
        this.messageDialog = messageDialog;
        this.fileService = fileService;
        this.localUserSettingsService = localUserSettingsService;
        this.eventAggregator = eventAggregator;
        _apiClient = apiClient;
        _dataCacheClient = dataCacheClient;
        _appService = appService;
        _errorLogger = errorLogger;
        _jobOperationsService = jobOperationsService;
        // The grid save command only calls `Assembly.UpdateModel()`, pushing edited values into
        // the model without validating or navigating, unlike `SaveCommand`.
        PartsGridSaveCommand = new DelegateCommand(SaveAction);
        // The stored setting defaults to "Fraction" when it is missing, and only a value whose
        // string form is exactly "Fraction" turns fractional display on.
        IsFraction = this.localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString() == "Fraction";
        IsBusy = false;
        // Each view model owns its own design proxy, and every CAD load, save and clear in this
        // class goes through it.
        DesignProxy = new DesignIOProxy(errorLogger);
    }

    private void OnDesignControlReady()
    {
    }

    public IWindowManager WindowManager { get; set; }

    public IRegionManager RegionManager { get; set; }

    /// <summary>
    /// Must be set before the find-part commands, `LoadItems` without a parts argument,
    /// `SaveDetailToServer` or `GetActualCadDetailWrn` run, or they throw.
    /// </summary>
    public string VendorId { get; set; }

    /// <summary>
    /// Refilled by every `LoadItems` call. The find and create commands look up the picked part
    /// here by Id, so a part missing from the loaded list leaves `PartBeingEdited.Part` null.
    /// </summary>
    public ObservableCollection<Part> Parts { get; } = new ObservableCollection<Part>();
    /// <summary>
    /// Part types, member types and splice member types are filled only on the first successful
    /// `LoadItems` call.
    /// </summary>
    public ObservableCollection<DropdownItem> PartTypes { get; } = new ObservableCollection<DropdownItem>();
    public ObservableCollection<EnumItem> MemberTypes { get; } = new ObservableCollection<EnumItem>();
    public ObservableCollection<EnumItem> SpliceMemberTypes { get; } = new ObservableCollection<EnumItem>();
    /// <summary>
    /// Choices for the owner of a newly uploaded detail; `BeginUploadDetailFlow` picks the default.
    /// </summary>
    public List<DropdownItem> ResourceOwnerTypes { get; } = new List<DropdownItem>()
    {
        new DropdownItem(ResourceOwnerType.CALVOBEX, "CALVOBEX"),
        new DropdownItem(ResourceOwnerType.Team, "Team"),
    };

    /// <summary>
    /// Reads false while `Vendor` is null, and new assembly parts are built with whatever value it
    /// has at that moment.
    /// </summary>
    public bool IsMetric => Vendor?.IsMetric ?? false;

    public DesignIOProxy DesignProxy { get; private set; }

    /// <summary>
    /// When true, `Save` persists the assembly straight to the current job via `DirectSave` before
    /// navigating back.
    /// </summary>
    public bool AltTabReference { get; set; } = false;

    #region Properties

    private Vendor _vendor;

    public Vendor Vendor
    {
        get { return _vendor; }
        set { SetProperty<Vendor>(ref _vendor, value); }
    }

    private bool _isFraction;

    public bool IsFraction
    {
        get { return _isFraction; }
        set { SetProperty<bool>(ref _isFraction, value); }
    }

    private string _title;

    public string Title
    {
        get { return _title; }
        set { SetProperty<string>(ref _title, value); }
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get { return _isBusy; }
        set { SetProperty<bool>(ref _isBusy, value, nameof(IsBusy)); }
    }

    private bool _forPublishPreview;

    public bool ForPublishPreview
    {
        get { return _forPublishPreview; }
        set { SetProperty<bool>(ref _forPublishPreview, value, nameof(ForPublishPreview)); }
    }

    private ObservableCollection<CadDetailHeader> _cadFileHeaders = new ObservableCollection<CadDetailHeader>();

    /// <summary>
    /// The setter detaches the handler from the old assembly before storing the new one and
    /// attaches it afterwards. As a result only the current assembly's `HasErrors` is mirrored, and
    /// a replaced assembly no longer calls back into this view model.
    /// </summary>
    public IAssemblyViewModel Assembly
    {
        get
        {
            return _assembly;
        }
        set
        {
            if (_assembly != null)
            {
                _assembly.PropertyChanged -= OnAssemblyPropertyChanged;
            }

            SetProperty(ref _assembly, value, nameof(Assembly));
            
            if (_assembly != null)
            {
                _assembly.PropertyChanged += OnAssemblyPropertyChanged;
            }
        }
    }

    /// <summary>
    /// Copies the assembly's `HasErrors` into this view model's `HasErrors`, which `SaveCommand`
    /// observes, so the Save button re-evaluates as soon as validation state changes.
    /// </summary>
    private void OnAssemblyPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if(sender is null) 
            throw new ArgumentNullException(nameof(sender));

        if (e.PropertyName == nameof(IAssemblyViewModel.HasErrors))
            HasErrors = ((IAssemblyViewModel)sender).HasErrors;
    }


    private IAssemblyViewModel _assembly;

    public DetailViewerFile CadViewerFile
    {
        get { return _cadViewerFile; }
        set { SetProperty<DetailViewerFile>(ref _cadViewerFile, value); }
    }

    private DetailViewerFile _cadViewerFile;

    private bool _isDownloadingDetail;


    /// <summary>
    /// Raised around a server download in `FetchCadDetailAsynchronously`; the Clear and Reload
    /// commands observe it and are disabled while it is true.
    /// </summary>
    public bool IsDownloadingDetail
    {
        get => _isDownloadingDetail;
        set => SetProperty(ref _isDownloadingDetail, value); 
    }

    private ModificationMode? _mode;

    public ModificationMode? Mode
    {
        get { return _mode; }
        set { SetProperty<ModificationMode?>(ref _mode, value); }
    }

    /// <summary>
    /// `PartsList`, `SplicePartsList` and `EndDamPartsList` are each rebuilt as a separate
    /// collection from the same parts by `LoadItems`, so each grid gets its own collection
    /// instance.
    /// </summary>
    private ObservableCollection<Part> _partsList;

    public ObservableCollection<Part> PartsList
    {
        get { return _partsList; }
        set { SetProperty<ObservableCollection<Part>>(ref _partsList, value); }
    }

    private ObservableCollection<Part> _splicePartsList;

    public ObservableCollection<Part> SplicePartsList
    {
        get { return _splicePartsList; }
        set { SetProperty<ObservableCollection<Part>>(ref _splicePartsList, value); }
    }

    private ObservableCollection<Part> _endDamPartsList;

    public ObservableCollection<Part> EndDamPartsList
    {
        get { return _endDamPartsList; }
        set { SetProperty<ObservableCollection<Part>>(ref _endDamPartsList, value); }
    }

    public ObservableCollection<CadDetailHeader> CadDetailHeaders
    {
        get { return _cadFileHeaders; }
        set { SetProperty(ref _cadFileHeaders, value); }
    }

    private CadDetailHeader _selectedCadFileHeader;

    /// <summary>
    /// A non-null selection made outside a load copies the header's file name into the assembly and
    /// reloads the preview. Setting it to null does nothing more here, so `ClearDetail` clears the
    /// path itself.
    /// </summary>
    public CadDetailHeader SelectedCadFileHeader
    {
        get { return _selectedCadFileHeader; }
        set 
        { 
            SetProperty<CadDetailHeader>(ref _selectedCadFileHeader, value);
            if(!_isLoading && SelectedCadFileHeader is not null)
                UpdateAssemblyDetailFilePath();
        }
    }


    private FramingSystems.AssemblyPartViewModel? _partBeingEdited;

    /// <summary>
    /// Moves the `PropertyChanged` subscription from the previous part to the new one, so
    /// `OnPartDetailsChanged` only reacts to the part currently in the editor.
    /// </summary>
    public FramingSystems.AssemblyPartViewModel? PartBeingEdited
    {
        get { return _partBeingEdited; }
        set
        {
            if(_partBeingEdited is not null)
            {
                _partBeingEdited.PropertyChanged -= OnPartDetailsChanged;
            }
            
            SetProperty<FramingSystems.AssemblyPartViewModel?>(ref _partBeingEdited, value);

            if(_partBeingEdited is not null)
            {
                _partBeingEdited.PropertyChanged += OnPartDetailsChanged;
            }
        }
    }

    public IReadOnlyDictionary<string, Finish> FinishesById
    {
        get { return _finishesById; }
        set { SetProperty(ref _finishesById, value); }
    }

    private IReadOnlyDictionary<string, Finish> _finishesById;

    private bool? _partBeingEditedIsNew;

    public bool? PartBeingEditedIsNew
    {
        get { return _partBeingEditedIsNew; }
        set { SetProperty(ref _partBeingEditedIsNew, value); }
    }

    public bool ShowQuantity => SelectedAssemblyPart != null;

    private FramingSystems.AssemblyPartViewModel _selectedAssemblyPart;

    /// <summary>
    /// Hooks for subclasses, called at the end of the matching selection setter every time it runs,
    /// including when the value is set to null.
    /// </summary>
    public virtual void OnSelectedAssemblyPartChanged()
    {
    }
    
    public virtual void OnSelectedSplicePartChanged()
    {
    }

    public virtual void OnSelectedEndDamPartChanged()
    {
    }

    /// <summary>
    /// Selecting a non-null assembly part clears the splice and end-dam selections and puts it in
    /// the editor. For example, with splice part S selected, choosing assembly part A sets
    /// `SelectedSplicePart` to null (whose setter sees null and clears nothing further), sets
    /// `SelectedEndDamPart` to null and then sets `PartBeingEdited` to A. Setting null leaves
    /// `PartBeingEdited` unchanged.
    /// </summary>
    public FramingSystems.AssemblyPartViewModel SelectedAssemblyPart
    {
        get { return _selectedAssemblyPart; }
        set
        {
            SetProperty<FramingSystems.AssemblyPartViewModel>(ref _selectedAssemblyPart, value); 

            if (_selectedAssemblyPart != null)
            {
                SelectedSplicePart = null;
                SelectedEndDamPart = null;

                PartBeingEdited = _selectedAssemblyPart;
            }

            // Any of the three selection setters resets this flag, even when set to null. That is
            // why the find commands set the selection after `ExecuteNewAssemblyPartCommand`: the
            // freshly added part ends up flagged as not new.
            PartBeingEditedIsNew = false;
            RaisePropertyChanged(nameof(ShowQuantity));
            OnSelectedAssemblyPartChanged();
        }
    }

    private FramingSystems.AssemblyPartViewModel _selectedSplicePart;

    public FramingSystems.AssemblyPartViewModel SelectedSplicePart
    {
        get { return _selectedSplicePart; }
        set
        {
            SetProperty<FramingSystems.AssemblyPartViewModel>(ref _selectedSplicePart, value);

            if (_selectedSplicePart != null)
            {
                SelectedAssemblyPart = null;
                SelectedEndDamPart = null;

                PartBeingEdited = _selectedSplicePart;
            }

            PartBeingEditedIsNew = false;
            OnSelectedSplicePartChanged();
        }
    }

    private FramingSystems.AssemblyPartViewModel _selectedEndDamPart;

    /// <summary>
    /// Same rule as the other two selections: a non-null end-dam part clears both other selections
    /// and becomes the part being edited.
    /// </summary>
    public FramingSystems.AssemblyPartViewModel SelectedEndDamPart
    {
        get { return _selectedEndDamPart; }
        set
        {
            SetProperty<FramingSystems.AssemblyPartViewModel>(ref _selectedEndDamPart, value);

            if (_selectedEndDamPart != null)
            {
                SelectedAssemblyPart = null;
                SelectedSplicePart = null;

                PartBeingEdited = _selectedEndDamPart;
            }

            PartBeingEditedIsNew = false;
            OnSelectedEndDamPartChanged();
        }
    }

    private string _validationMessage;

    public string ValidationMessage
    {
        get { return _validationMessage; }
        set { SetProperty<string>(ref _validationMessage, value); }
    }

    private bool _userIsAdmin;

    public bool UserIsAdmin
    {
        get { return _userIsAdmin; }
        set { SetProperty<bool>(ref _userIsAdmin, value); }
    }

    #endregion

    #region Command Implementations

    private DelegateCommand _addPartCommand;

    /// <summary>
    /// Commands in this class are created lazily on first access and then reused, so bindings
    /// always see the same instance.
    /// </summary>
    public DelegateCommand AddPartCommand => _addPartCommand ?? (_addPartCommand = new DelegateCommand(AddPart));

    /// <summary>
    /// Appends the part in the editor to `AssemblyParts` (never to the splice or end-dam lists) and
    /// then starts a fresh blank part, so the same instance is not added twice.
    /// </summary>
    private void AddPart()
    {
        if (Assembly == null)
            throw new NullReferenceException(nameof(Assembly));

        if (PartBeingEdited == null)
            throw new NullReferenceException(nameof(PartBeingEdited));

        Assembly.AssemblyParts.Add(PartBeingEdited);
        ExecuteNewAssemblyPartCommand();
    }

    private DelegateCommand<FramingSystems.AssemblyPartViewModel> _removePartCommand;

    public DelegateCommand<FramingSystems.AssemblyPartViewModel> RemovePartCommand => _removePartCommand ?? (_removePartCommand = new DelegateCommand<FramingSystems.AssemblyPartViewModel>(RemovePart));

    /// <summary>
    /// Removes only from `AssemblyParts`; a part held in `SplicedParts` or `EndDamParts` is left in
    /// place.
    /// </summary>
    private void RemovePart(FramingSystems.AssemblyPartViewModel part)
    {
        if (Assembly == null)
            throw new NullReferenceException(nameof(Assembly));

        Assembly.AssemblyParts.Remove(part);
    }

    private DelegateCommand _cancelCommand;

    public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

    /// <summary>
    /// Navigates back without calling `UpdateModel` and without passing the assembly, so pending
    /// edits are not handed back.
    /// </summary>
    private void Cancel()
    {
        if (WindowManager is null)
            throw new NullReferenceException(nameof(WindowManager));

        WindowManager.GoBack();
    }

    private DelegateCommand _saveCommand;

    /// <summary>
    /// Re-evaluates `CanSave` whenever `HasErrors` or `Assembly` raises a change notification.
    /// </summary>
    public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave).ObservesProperty(() => HasErrors).ObservesProperty(() => Assembly));

    private bool CanSave()
    {
        // Both the assembly's own `HasErrors` and the mirrored one here must be false, the
        // assembly must exist and no busy operation may be running.
        return Assembly != null && !Assembly.HasErrors && HasErrors == false && IsBusy == false;
    }

    /// <summary>
    /// Runs as async void, so every failure ends in the catch below and is logged instead of
    /// reaching the caller. The order is: upload guard, `UpdateModel`, validation, per-list
    /// normalization, optional direct save, then navigation back.
    /// </summary>
    public async virtual void Save()
    {
        try
        {
            // Saving mid-upload would hand back an assembly whose `DetailFilePath` is not yet set,
            // so the user is asked to retry.
            if(IsUploadingDetail)
            {
                QuickToaster?.ShowWarning("A detail is still uploading. Try again in a couple seconds.");
                return;
            }
                

            if (Assembly is null)
                throw new NullReferenceException(nameof(Assembly));

            // Load control values into view model properties.
            Assembly.UpdateModel();

            // Abort if validation fails. Show warning on failure.
            if (Assembly.Validate() == false)
            {
                // Only the first validation error is shown, and it is also kept in
                // `ValidationMessage` for binding.
                ValidationMessage = Assembly.GetAllErrors().First().ErrorMessage;
                QuickToaster.ShowError(ValidationMessage);
                return;
            }

            // Perform data integrity checks before continuing.
            foreach (var part in Assembly.AssemblyParts)
            {
                // Abort if invalid cell. Prompt user to delete.
                if (part.Part == null)
                {
                    var deleteRowMessage = messageDialog.Prompt("There is an invalid cell that will be deleted to complete the save.", "Continue save?");

                    // Choosing to continue skips the normalization below for this row; declining
                    // ends the save without navigating away.
                    if (deleteRowMessage == true)
                    {
                        continue;
                    }
                    else
                    {
                        QuickToaster?.ShowInformation("The delete key can be used to remove a selected row.");
                        return;
                    }
                }

                // For MinimumHSS or Closure handling, a part without an exact length keeps its
                // length adjustment but loses its spacing and edge distance, and a part with an
                // exact length has its length adjustment zeroed. Every other handling has its
                // length adjustment zeroed. For example, a Closure part with ExactLength null,
                // spacing 24 and edge 2 is saved with spacing 0 and edge 0.
                if(part.Part.Handling == PartHandling.MinimumHSS || part.Part.Handling == PartHandling.Closure)
                {
                    if(part.ExactLength == null)
                    {
                        part.SpacingPartEveryDistance = 0;
                        part.EdgeMinDistance = 0;
                    }
                    else
                    {
                        part.LengthAdjustment = 0;
                    }
                }
                else
                {
                    part.LengthAdjustment = 0;
                }
            }

            // Splice and end-dam parts are stricter: a null `Part` throws, which aborts the save
            // through the catch block. For MinimumHSS and Closure the spacing fields are zeroed
            // whether or not an exact length is set.
            foreach(var part in Assembly.SplicedParts)
            {
                if (part.Part is null)
                    throw new NullReferenceException("Assembly Part is unexpectedly null.\r\n Error Context\r\n Part Number:'" + (part.PartNumber ?? "(Null)") + "'");
                if (part.Part.Handling == PartHandling.MinimumHSS || part.Part.Handling == PartHandling.Closure)
                {
                    part.SpacingPartEveryDistance = 0;
                    part.EdgeMinDistance = 0;
                }
                else
                {
                    part.LengthAdjustment = 0;
                }
            }

            foreach(var part in Assembly.EndDamParts)
            {
                if (part.Part is null)
                    throw new NullReferenceException("Assembly Part is unexpectedly null.\r\n Error Context\r\n Part Number:'" + (part.PartNumber ?? "(Null)") + "'");
                if (part.Part.Handling == PartHandling.MinimumHSS || part.Part.Handling == PartHandling.Closure)
                {
                    part.SpacingPartEveryDistance = 0;
                    part.EdgeMinDistance = 0;
                }
                else
                {
                    part.LengthAdjustment = 0;
                }
            }
            
            // `DirectSave` runs before navigation, so if it throws, `GoBack` is never reached and
            // the error is only logged.
            if(AltTabReference)
            {
                await DirectSave(Assembly);
            }


            if (WindowManager is null) throw new NullReferenceException(nameof(WindowManager));

            // The assembly is passed back to the previous view.
            WindowManager.GoBack(Assembly);
        }
        catch(Exception exc)
        {
            // The original exception text is wrapped with the screen title so the logged entry
            // identifies which assembly failed.
            Exception exc2 = new Exception($"\r\nError trying to save assembly details.\r\nTitle: {this.Title}\r\n{exc.ToString()}");
            _errorLogger.Catch(exc2);
        }
    }

    /// <summary>
    /// Finds the framing system of the active elevation (`First` throws if none matches) and
    /// attaches the assembly's model to it if it is not already there. It then adds any system
    /// parts the job lacks, updates the framing system in the job and sends the job to the server.
    /// Last, it reprocesses every elevation that uses this framing system.
    /// </summary>
    private async Task DirectSave(IAssemblyViewModel assembly)
    {
        var currJ = _appService.Job ?? throw new ArgumentException("JobDataCache cannot be null when trying to save a new alternate assembly in the alternate assembly tooltab.");
        var elev = _appService.ActiveElevation?.Model ?? throw new ArgumentException("ActiveElevation cannot be null when trying to save a new alternate assembly in the alternate assembly tooltab.");

        
        

        var framingSystem = currJ.FramingSystems.Where(x => x.Id == elev.FrameId).First();

        // The cast assumes the assembly's model is a `FramingSystemAssembly`; any other model type
        // throws an `InvalidCastException` here, which `Save` logs.
        if (!framingSystem.Assemblies.Contains((FramingSystemAssembly)assembly.Model))
            framingSystem.Assemblies.Add((FramingSystemAssembly)assembly.Model);

        var partsNotInJob = await _jobOperationsService.GetSystemPartsThatAreNotInJob(currJ, [framingSystem]);

        
        if(partsNotInJob.Any())
            _jobOperationsService.AddParts(currJ, partsNotInJob);
        _jobOperationsService.UpdateFramingSystem(currJ, framingSystem);

        await _apiClient.JobPatchClient.UpdateJob(currJ);

        await _appService.ProcessElevations(currJ.Elevations.Where(e => e.FrameId == framingSystem.Id).ToList(), 0, false);

    }

    /// <summary>
    /// True only when the concrete instance is the framing-system variant of this editor.
    /// </summary>
    public bool IsFramingSystemView => this is FramingSystemAssemblyDetailViewModel;

    #region Part Editor Partial Command Implementations

    public ICommand PartsGridSaveCommand { get; }

    private void SaveAction()
    {
        if (Assembly == null)
            throw new NullReferenceException(nameof(Assembly));

        Assembly.UpdateModel();
    }

    private void IsFractionHandler(bool value)
    {
        IsFraction = value;
    }

    private DelegateCommand _newAssemblyPartCommand;

    public DelegateCommand NewAssemblyPartCommand => _newAssemblyPartCommand ?? (_newAssemblyPartCommand = new DelegateCommand(ExecuteNewAssemblyPartCommand));

    /// <summary>
    /// Starts a blank part typed to the current assembly and marks it new. It does not touch the
    /// three selections, so a previously selected part stays selected while the blank one is
    /// edited.
    /// </summary>
    protected void ExecuteNewAssemblyPartCommand()
    {
        if (Assembly == null)
            throw new NullReferenceException(nameof(Assembly));

        PartBeingEdited = new FramingSystems.AssemblyPartViewModel(new FendeVio.Models.Assemblies.AssemblyPart(Assembly.Type), null, IsMetric);
        PartBeingEditedIsNew = true;
    }

    private DelegateCommand _findPartCommand;

    public DelegateCommand FindPartCommand => _findPartCommand ?? (_findPartCommand = new DelegateCommand(ExecuteFindPartCommand));

    /// <summary>
    /// Flow: open the catalog picker, treat a null result as cancel, reload the items so a part
    /// just created in the picker is present, then start a new part. The new part is resolved by Id
    /// from the reloaded `Parts`, added to `AssemblyParts` and selected. `IsBusy` is cleared on
    /// both success and failure.
    /// </summary>
    private async void ExecuteFindPartCommand()
    {
        try
        {
            if (this.VendorId == null)
                throw new InvalidOperationException("Cannot call function without first setting the property 'VendorId'");

            var request = new PartsPickerRequest(this.VendorId, PartsPickerMode.CatalogPicker);

            if (WindowManager is null)
                throw new NullReferenceException("WindowManager");
            var selectedPart = (FendeVio.Models.Part?)WindowManager.ShowDialog("PartsPickerView", request);

            if (selectedPart == null)
                return;

            IsBusy = true;
            await LoadItems();
            ExecuteNewAssemblyPartCommand();
            if (PartBeingEdited is null)
                throw new NullReferenceException(nameof(PartBeingEdited));
            PartBeingEdited.Part = Parts.FirstOrDefault(p => p.Id == selectedPart.Id);

            if(Assembly is null)
                throw new NullReferenceException(nameof(Assembly));

            Assembly.AssemblyParts.Add(PartBeingEdited);
            SelectedAssemblyPart = PartBeingEdited;
            IsBusy = false;
        }
        catch (Exception ex)
        {
            IsBusy = false;
            messageDialog.ShowException(ex);
        }
    }

    private DelegateCommand _findSplicePartCommand;

    public DelegateCommand FindSplicePartCommand => _findSplicePartCommand ?? (_findSplicePartCommand = new DelegateCommand(ExecuteFindSplicePartCommand));

    /// <summary>
    /// Same flow as the assembly-part finder, but the new part goes into `SplicedParts` and becomes
    /// the selected splice part.
    /// </summary>
    private async void ExecuteFindSplicePartCommand()
    {
        try
        {
            if (this.VendorId == null)
                throw new InvalidOperationException("Cannot call function without first setting the property 'VendorId'");

            var request = new PartsPickerRequest(this.VendorId, PartsPickerMode.CatalogPicker);

            if (WindowManager is null)
                throw new NullReferenceException(nameof(WindowManager));
            var selectedPart = (FendeVio.Models.Part?)WindowManager.ShowDialog("PartsPickerView", request);

            if (selectedPart == null)
                return;

            IsBusy = true;
            await LoadItems();
            ExecuteNewAssemblyPartCommand();
            if (PartBeingEdited is null)
                throw new NullReferenceException(nameof(Assembly));
            PartBeingEdited.Part = Parts.FirstOrDefault(p => p.Id == selectedPart.Id);

            if(Assembly is null)
                throw new NullReferenceException(nameof(Assembly));

            Assembly.SplicedParts.Add(PartBeingEdited);
            SelectedSplicePart = PartBeingEdited;
            IsBusy = false;
        }
        catch (Exception ex)
        {
            IsBusy = false;
            messageDialog.ShowException(ex);
        }
    }

    private DelegateCommand _findEndDamPartCommand;

    public DelegateCommand FindEndDamPartCommand => _findEndDamPartCommand ?? (_findEndDamPartCommand = new DelegateCommand(ExecuteFindEndDamPartCommand));

    /// <summary>
    /// Same flow again, adding to `EndDamParts` and selecting the result as the end-dam part.
    /// </summary>
    private async void ExecuteFindEndDamPartCommand()
    {
        try
        {
            if (this.VendorId == null)
                throw new InvalidOperationException("Cannot call function without first setting the property 'VendorId'");

            var request = new PartsPickerRequest(this.VendorId, PartsPickerMode.CatalogPicker);

            if (WindowManager is null)
                throw new NullReferenceException(nameof(WindowManager));
            var selectedPart = (FendeVio.Models.Part?)WindowManager.ShowDialog("PartsPickerView", request);

            if (selectedPart == null)
                return;

            IsBusy = true;
            await LoadItems();
            ExecuteNewAssemblyPartCommand();
            if (PartBeingEdited is null)
                throw new NullReferenceException(nameof(Assembly));
            PartBeingEdited.Part = Parts.FirstOrDefault(p => p.Id == selectedPart.Id);

            if(Assembly is null)
                throw new NullReferenceException(nameof(Assembly));
            
            Assembly.EndDamParts.Add(PartBeingEdited);
            SelectedEndDamPart = PartBeingEdited;
            IsBusy = false;
        }
        catch (Exception ex)
        {
            IsBusy = false;
            messageDialog.ShowException(ex);
        }
    }

    #endregion
    #region Detail viewer controls

    private DelegateCommand _saveDetailToFileCommand;
    public DelegateCommand SaveDetailToFileCommand => _saveDetailToFileCommand ?? (_saveDetailToFileCommand = new DelegateCommand(SaveDetailToFile).ObservesProperty(() => CadViewerFile));

    /// <summary>
    /// Exports the drawing currently in the preview, not a server copy, so it returns early when
    /// the proxy is not ready or is busy. Without an assembly path nothing happens.
    /// </summary>
    private async void SaveDetailToFile()
    {
        try
        {
            if (Assembly?.DetailFilePath == null)
                return;

            if (!this.DesignProxy.IsInitialized || DesignProxy.IsBusy)
                return;

            // The suggested name is the last segment of the resource name, with ".dwg" appended
            // when it has no extension or a different one. For example, "Doors/Sill" becomes
            // "Sill.dwg".
            var filename = Assembly.DetailFilePath.ResourceName.Split(new char[] { '/', '\\' }).Last();
            if (!Path.HasExtension(filename) || Path.GetExtension(filename).ToLower() != ".dwg")
                filename = filename + ".dwg";
            var path = fileService.SaveFileDialog("CAD File (.dxf,.dwg)|*.dwg;*.dxf", filename);

            if (path == null)
                return;
            var extension = Path.GetExtension(path);

            // The check is exact and case-sensitive: any extension other than ".dxf" or ".dwg"
            // gets ".dwg" appended, so "Sill.txt" becomes "Sill.txt.dwg".
            if (extension != ".dxf" && extension != ".dwg")
            {
                path = path + ".dwg";
            }

            // `File.Create` replaces an existing file, and the using declaration disposes the
            // stream after the save completes.
            using var stream = File.Create(path);
            // Save DWG if user selects a file with the "dwg" extension. Otherwise save as default .dxf
            await this.DesignProxy.Save(stream, Path.GetExtension(path) == ".dwg" ? CadFileType.DWG : CadFileType.DXF);
            Toaster.ShowSuccessfulExportWithOpenFileLocationAction(path, fileService);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _clearDetailCommand;
    /// <summary>
    /// Clear and Reload are enabled only when no download is running and the assembly has a detail
    /// path.
    /// </summary>
    public DelegateCommand ClearDetailCommand => _clearDetailCommand ?? (_clearDetailCommand = new DelegateCommand(ClearDetail, () => !IsDownloadingDetail && Assembly?.DetailFilePath != null).ObservesProperty(() => IsDownloadingDetail).ObservesProperty(() => Assembly.DetailFilePath));

    /// <summary>
    /// The header is cleared first; because its setter ignores null, it does not reload. The path
    /// and the preview are then cleared explicitly.
    /// </summary>
    private void ClearDetail()
    {
        try
        {
            SelectedCadFileHeader = null;
            Assembly.DetailFilePath = null;
            this.DesignProxy.Clear();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _reloadDetailCommand;
    public DelegateCommand ReloadDetailCommand => _reloadDetailCommand ?? (_reloadDetailCommand = new DelegateCommand(ReloadDetail, () => !IsDownloadingDetail && Assembly?.DetailFilePath != null).ObservesProperty(() => IsDownloadingDetail).ObservesProperty(() => Assembly.DetailFilePath));

    /// <summary>
    /// Starts the download without awaiting it. `FetchCadDetailAsynchronously` reports its own
    /// errors and resets `IsDownloadingDetail` when it finishes.
    /// </summary>
    private void ReloadDetail()
    {
        try
        {
            if (!this.DesignProxy.IsInitialized || DesignProxy.IsBusy)
                return;
            
            FetchCadDetailAsynchronously();

            
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }


    private DelegateCommand _uploadDetailCommand;
    public DelegateCommand UploadDetailCommand => _uploadDetailCommand ?? (_uploadDetailCommand = new DelegateCommand(BeginUploadDetailFlow, () => !IsDownloadingDetail));

    /// <summary>
    /// Loads a local drawing into the preview, picks a default owner, shows the upload controls and
    /// proposes a resource name. Nothing is sent to the server until `SaveDetailCommand` runs.
    /// </summary>
    private async void BeginUploadDetailFlow()
    {
        try
        {
            if (!this.DesignProxy.IsInitialized)
                return;

            DetailResourceNameInput = null;
            var filter = "CAD File (.dxf,.dwg)|*.dwg;*.dxf";
            var filePath = fileService.OpenFileDialog(filter);

            if (filePath == null)
                return;

            using var fileStream = File.OpenRead(filePath);

            // Only an exact ".dwg" extension is read as DWG; every other file picked in the dialog
            // is loaded as DXF.
            var fileType = Path.GetExtension(filePath) == ".dwg" ? CadFileType.DWG : CadFileType.DXF;
            await this.DesignProxy.Load(fileStream, fileType);

            // Set default owner type.
            if (_appService.Dataset is null)
                throw new NullReferenceException("AppService.Dataset not set.");
            // Staging datasets default the new detail's owner to CALVOBEX, and all others default it to
            // Team; the user can still change it before saving.
            if (_appService.Dataset.ForStaging)
                DetailResourceOwnerTypeInput = ResourceOwnerType.CALVOBEX;
            else
                DetailResourceOwnerTypeInput = ResourceOwnerType.Team;

            ShowUploadDetailControls = true;
            // Set default file path
            var detailsIdx = filePath.IndexOf(@"Vendor Details");
            if (detailsIdx > 0)
                filePath = filePath.Substring(detailsIdx + @"Vendor Details/".Length);
            else
                filePath = Path.GetFileNameWithoutExtension(filePath);

            // Backslashes in the folder part are turned into forward slashes so the proposed name
            // uses one separator style.
            var folder = Path.GetDirectoryName(filePath)?.Replace('\\', '/') ?? "";
            var filename = Path.GetFileNameWithoutExtension(filePath);
            if (!string.IsNullOrEmpty(folder))
                DetailResourceNameInput = folder + '/' + filename;
            else
                DetailResourceNameInput = filename;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _saveDetailCommand;
    public DelegateCommand SaveDetailCommand => _saveDetailCommand ?? (_saveDetailCommand = new DelegateCommand(SaveDetailToServer));

    /// <summary>
    /// Serializes the previewed drawing to Eyeshot format in memory, checks the entered name,
    /// builds the resource name and uploads it. The returned header is then added to the list,
    /// selected and set as the assembly's path. `IsUploadingDetail` stays true for the whole call
    /// and is cleared in the finally block, which is what `Save` checks.
    /// </summary>
    private async void SaveDetailToServer()
    {
        try
        {
            if (!this.DesignProxy.IsInitialized)
                return;

            if (VendorId == null)
                throw new InvalidOperationException("VendorId must be set before calling this function");

            if (_appService.DatasetId == null)
                throw new InvalidOperationException("_appService.DatasetId must be set before calling this function");

            if (CadDetailHeaders == null)
                throw new InvalidOperationException("CadDetailHeaders must be set before calling this function");

            IsUploadingDetail = true;

            var ms = new MemoryStream();

            await this.DesignProxy.Save(ms, CadFileType.Eyeshot);
            ms.Position = 0;

            if(DetailResourceNameInput == null)
            {
                QuickToaster.ShowError("File name required");
                return;
            }

            // A name containing ':' is refused before upload.
            if (DetailResourceNameInput.Contains(':'))
            {
                QuickToaster.ShowError("File name cannot contain ':'");
                return;
            }
            
            // The resource name is composed from the chosen owner type, the fixed kind "detail",
            // the vendor id and the entered name.
            var resourceName = new FendeVioResourceName(DetailResourceOwnerTypeInput, "detail", VendorId, DetailResourceNameInput);

            var request = new UploadCadDetailRequest(CadFileType.Eyeshot, resourceName.ToString(), ms.ToArray());
            // Upload the new cad detail.
            var headerFile = await _apiClient.CadDetails.CreateAsync(request);

            // If no error is thrown during upload - assume success

            // Add to cad file option list.
            CadDetailHeaders.Add(headerFile);

            // Suppress the Load() call in UpdateAssemblyDetailFilePath
            try
            {
                // The preview already holds the uploaded drawing, so downloading it again through
                // the header setter would only repeat work.
                _isLoading = true;

                SelectedCadFileHeader = headerFile;
                if(Assembly != null)
                {
                    // Assign new file path to assembly.
                    Assembly.DetailFilePath = SelectedCadFileHeader.FileName;
                }

                
            }
            finally
            {
                _isLoading = false;
            }

            ShowUploadDetailControls = false;
            QuickToaster?.ShowSuccess("Detail uploaded successfully");
        }
        catch (Exception e)
        {
            _errorLogger.Catch2(e);
        }
        finally
        {
            IsUploadingDetail = false;
        }
    }

    private DelegateCommand _cancelDetailUploadCommand;
    public DelegateCommand CancelDetailUploadCommand => _cancelDetailUploadCommand ?? (_cancelDetailUploadCommand = new DelegateCommand(CancelDetailUpload));

    /// <summary>
    /// Discards the proposed name and hides the upload controls.
    /// </summary>
    private void CancelDetailUpload()
    {
        this.DetailResourceNameInput = null;
        ShowUploadDetailControls = false;
    }

    #endregion

    #endregion
    #region Implementations

    /// <summary>
    /// Loads part types and member types only while `_firstRun` is set. A throw before `_firstRun`
    /// is cleared leaves it set, so the next call retries. Parts come from the argument or, when it
    /// is null or empty, from the data cache. Finishes load once per instance, and the CAD headers
    /// are reloaded on every call. `Vendor` must be set or the call throws after the parts are
    /// loaded.
    /// </summary>
    public async Task LoadItems(List<Part> parts = null)
    {
        if (_firstRun)
        {
            PartTypes.Clear();

            var addPartTypes = await _apiClient.PartTypes.GetStandardAndDatasetPartTypesAsync();

            PartTypes.AddRange(addPartTypes.Select(pt => new DropdownItem(pt)));

            MemberTypes.Clear();
            SpliceMemberTypes.Clear();

            // Only member types whose enum value is at or below `MemberType.FC` are offered, and
            // both member-type lists receive the same items.
            foreach (var item in EnumExtensions.ToList(typeof(MemberType)).Where(v => (MemberType)v.Value <= MemberType.FC))
            {
                MemberTypes.Add(item);
                SpliceMemberTypes.Add(item);
            }
        }
        _firstRun = false;

        // An empty list is treated like null, so passing no parts always triggers a fetch that
        // needs `VendorId` and `DatasetId`.
        if (parts == null || parts.Count() == 0)
        {
            if (this.VendorId == null)
                throw new InvalidOperationException("VendorId must be set before calling this function");

            if (this._appService.DatasetId == null)
                throw new InvalidOperationException("DatasetId must be set before calling this function");

            parts = await _dataCacheClient.GetParts(this.VendorId, this._appService.DatasetId);
        }

        PartsList = new ObservableCollection<Part>(parts);
        SplicePartsList = new ObservableCollection<Part>(parts);
        EndDamPartsList = new ObservableCollection<Part>(parts);
        Parts.Clear();
        Parts.AddRange(parts);

        // `FinishesById` is filled only when null, so later calls keep the first finishes loaded.
        if (FinishesById == null)
        {
            var finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);

            FinishesById = finishes.ToDictionary(f => f.Id);
        }

        if (Vendor is null)
            throw new InvalidOperationException("You must load the vendor before loading cad file headers");

        CadDetailHeaders.Clear();
        CadDetailHeaders.AddRange(await LoadFileHeaders(this.Vendor.Id, this.Vendor.ParentId));
    }

    /// <summary>
    /// With a parent vendor, the parent's predefined headers and this vendor's headers are fetched
    /// concurrently and joined in that order; `WhenAll` fails if either request fails. Without a
    /// parent, only this vendor's headers are returned.
    /// </summary>
    private async Task<List<CadDetailHeader>> LoadFileHeaders(string vendorId, string? parentVendorId)
    {
        if(parentVendorId != null)
        {
            var downloadFileHeadersTasks = new[]
            {
                _apiClient.CadDetails.GetPredefinedByVendorIdAsync(parentVendorId),
                _apiClient.CadDetails.GetByVendorIdAsync(vendorId),
            };

            var downloadedFileHeaders = await Task.WhenAll(downloadFileHeadersTasks);

            return downloadedFileHeaders.SelectMany(f => f).ToList();
        }
        else
        {
            return await _apiClient.CadDetails.GetByVendorIdAsync(vendorId);
        }
    }

    private DelegateCommand<AddingNewPartEventArgs> _createNewPartCommand;

    public DelegateCommand<AddingNewPartEventArgs> CreateNewPartCommand => _createNewPartCommand ?? (_createNewPartCommand = new DelegateCommand<AddingNewPartEventArgs>(ExecuteCreateNewPartCommand, CanCreateNewPart));

    private bool CanCreateNewPart(AddingNewPartEventArgs e)
    {
        return true;
    }

    /// <summary>
    /// Opens the add-part dialog pre-filled with the vendor and the typed part number. It returns
    /// silently when `VendorId` is unset or `PartsList` has not yet been loaded. On success it
    /// reloads the items, then adds the new part to `AssemblyParts` and selects it.
    /// </summary>
    private async void ExecuteCreateNewPartCommand(AddingNewPartEventArgs e)
    {
        if (VendorId == null || PartsList == null || Parts == null)
            return;

        try
        {
            var parameters = new NavigationParameters();

            parameters.Add("request", new PartDetailsNavigationRequest(this.VendorId, e.PartNumber));

            var newPart = (FendeVio.Models.Part?)WindowManager.ShowDialog("AddPartView", parameters);
            if (newPart != null)
            {
                await LoadItems();
                ExecuteNewAssemblyPartCommand();
                if (PartBeingEdited is null)
                    throw new NullReferenceException("PartBeingEdited");
                PartBeingEdited.Part = Parts.FirstOrDefault(p => p.Id == newPart.Id);

                if(Assembly is null)
                    throw new NullReferenceException(nameof(Assembly));
                Assembly.AssemblyParts.Add(PartBeingEdited);
                SelectedAssemblyPart = PartBeingEdited;

            }
        }
        catch(Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Only changes to `Part`, `Quantity` or `LengthAdjustment` make `AddPartCommand` re-query its
    /// can-execute state.
    /// </summary>
    private void OnPartDetailsChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FramingSystems.AssemblyPartViewModel.Part)
            || e.PropertyName == nameof(FramingSystems.AssemblyPartViewModel.Quantity)
            || e.PropertyName == nameof(FramingSystems.AssemblyPartViewModel.LengthAdjustment))
        {
            AddPartCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Clearing `PartBeingEdited` detaches `OnPartDetailsChanged` through its setter; the
    /// assembly's subscription is not removed here.
    /// </summary>
    protected void UnsubscribeEventHandlers()
    {
        this.PartBeingEdited = null;
    }

    /// <summary>
    /// Mirrors the current assembly's `HasErrors` through `OnAssemblyPropertyChanged`, and is also
    /// read by `CanSave`.
    /// </summary>
    public bool HasErrors
    {
        get { return _hasErrors; }
        set { SetProperty<bool>(ref _hasErrors, value); }
    }

    private bool _hasErrors;

    /// <summary>
    /// Set from outside through the toaster-aware interface; calls in this class that use `?.` do
    /// nothing while a notifier is null.
    /// </summary>
    public Notifier? Toaster { get; set; }
    public Notifier? QuickToaster { get; set; }
    public Notifier? ToasterQuickTip { get; set; }

    public bool ShowUploadDetailControls
    {
        get => _showUploadDetailControls;
        set => SetProperty(ref _showUploadDetailControls, value);
    }
    private bool _showUploadDetailControls;

    public bool IsUploadingDetail
    {
        get => _isUploadingDetail;
        set => SetProperty(ref _isUploadingDetail, value);
    }
    private bool _isUploadingDetail;

    /// <summary>
    /// The owner chosen for the next upload; defaulted by `BeginUploadDetailFlow` and used by
    /// `SaveDetailToServer`.
    /// </summary>
    public ResourceOwnerType DetailResourceOwnerTypeInput
    {
        get => _detailResourceOwnerTypeInput;
        set => SetProperty(ref _detailResourceOwnerTypeInput, value);
    }
    private ResourceOwnerType _detailResourceOwnerTypeInput;

    public string? DetailResourceNameInput
    {
        get => _detailResourceNameInput;
        set => SetProperty(ref _detailResourceNameInput, value);
    }
    private string? _detailResourceNameInput;

    // To prevent property changed event firing before dataset is set
    private bool _firstRun = true;

    
    /// <summary>
    /// Requires an assembly, a detail path and a vendor, else it throws. It downloads the file by
    /// key and tries to load it as Eyeshot, then as DWG, and reports a parse failure with a toast.
    /// A missing file (404 or 204) gets a toast, and every other error is logged.
    /// `IsDownloadingDetail` is reset in the finally block whatever happens.
    /// </summary>
    protected async Task FetchCadDetailAsynchronously()
    {
        if (Assembly is null)
            throw new InvalidOperationException("Cannot call FetchCadDetailAsynchronously while Assembly is null");

        if (Assembly.DetailFilePath is null)
            throw new InvalidOperationException("Cannot call FetchCadDetailAsynchronously while Assembly.DetailFilePath is null");

        if (Vendor is null)
            throw new InvalidOperationException("Cannot call FetchCadDetailAsynchronously while Vendor is null");

        IsDownloadingDetail = true;
        try
        {
            try
            {
                // The download result is awaited, then converted into a stream the proxy can read,
                // which needs a second await.
                var ms = await (await _apiClient.CadDetails.DownloadFileByKeyAsync(Assembly.DetailFilePath.ToString())).ToEyeshotCompatibleStream();

                var success = await DesignProxy.Load(ms, CadFileType.Eyeshot);
                if (!success)
                {
                    ms.Position = 0; // Must rewind the stream after a failed load.
                    success = await DesignProxy.Load(ms, CadFileType.DWG);
                }

                if (!success)
                {
                    QuickToaster.ShowError("The CAD Detail downloaded, but the preview control failed to parse it.");
                }
            }
            catch(Exception ex)
            {
                // Unravel AggregateExceptions since the following code only checks for a single exception type.
                while (ex is AggregateException && ex.InnerException is not null)
                {
                    ex = ex.InnerException;
                }

                // Catch network error related to missing file.
                if (ex is ApiException apiEx && (apiEx.StatusCode == 404 || apiEx.StatusCode == 204)) // 404 (not found), 204 (no documents to download)
                {
                    QuickToaster.ShowError("The CAD Detail was not found on the server.");
                }
                else
                {
                    _errorLogger.Catch2(ex);
                }
            }
        }
        finally
        {
            IsDownloadingDetail = false;
        }
    }

    /// <summary>
    /// Copies the selected header's file name into the assembly, or clears the path when no header
    /// is selected, and then reloads the preview unless the proxy is busy.
    /// </summary>
    protected void UpdateAssemblyDetailFilePath()
    {
        try
        {
            if (this.Assembly is null)
                throw new InvalidOperationException("Cannot call UpdateAssemblyDetailFilePath while Assembly is null");

            if (SelectedCadFileHeader is null)
            {
                Assembly.DetailFilePath = null;
            }
            else
            {
                Assembly.DetailFilePath = SelectedCadFileHeader.FileName;
            }

            if (!this.DesignProxy.IsBusy)
                this.ReloadDetail();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Returns null for null input. A reference in the deprecated short-name format gets a vendor
    /// id filled in: this editor's `VendorId` on staging datasets, otherwise `Vendor.ParentId`. Any
    /// other reference is returned unchanged.
    /// </summary>
    public FendeVioResourceName GetActualCadDetailWrn(FendeVioResourceName detailWrn)
    {
        if (detailWrn == null)
            return null;

        if (Vendor == null)
            throw new NullReferenceException("Vendor is null");
        if (VendorId == null)
            throw new NullReferenceException("Vendor is null");

        if (_appService.Dataset == null)
            throw new NullReferenceException("Dataset is null");

        if (detailWrn.UsesDeprecatedShortNameReferenceFormat)
        {
            if (_appService.Dataset.ForStaging)
            {
                // The `with` expression builds a copy with only `VendorId` replaced, so the
                // caller's reference is not modified.
                return detailWrn with { VendorId = VendorId };
            }
            else
            {
                return detailWrn with { VendorId = Vendor.ParentId };
            }
        }
        else
        {
            return detailWrn;
        }
    }
}


#endregion
#pragma warning restore 4014
