/*
 * Backs the door leaf editor. Navigation reads an EditDoorLeafNavigationRequest, loads the vendor
 * and its part catalog from the data cache, gets a new, copied or existing leaf from the API or
 * the current job, and wraps the result of DeepCopy in a DoorLeafWrapper bound to the view.
 * Assembly commands open the detail dialog or build copies, then reload the part collections and
 * the PartsByPartNumber lookup and push part details back into the leaf's assemblies. SaveAction
 * validates in stages and, by Scope and Mode, creates or updates through the API or ensures job
 * parts, then returns the model through WindowManager.GoBack. Scope and the editor permission
 * context decide whether saving is allowed. The part-saved subscription, error-context scope and
 * change-log target are set up in OnNavigatedTo and torn down in OnNavigatedFrom.
 */
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.CommonModels;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.LinealComponents;
using FendeVio.Modules.Main.UI.Parts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Core.Infrastructure;
using ValidationContext = System.ComponentModel.DataAnnotations.ValidationContext;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    /// <summary>
    /// The window, region and toaster members of the implemented interfaces are not assigned
    /// anywhere in this class. WindowManager must be set before any dialog command, Cancel or Save
    /// runs.
    /// </summary>
    public class EditDoorLeafViewModel : FractionViewModel, IWindowManagerAware, IRegionManagerAware, INavigationAware, IToasterAware
    {
        #region Copy Paste

        /// <summary>
        /// Holds the detached copy made by CopyAssembly until one paste uses it up.
        /// </summary>
        private DoorLeafAssemblyViewModel _copiedAssembly;

        public DoorLeafAssemblyViewModel CopiedAssembly
        {
            get => _copiedAssembly;
            set
            {
                SetProperty(ref _copiedAssembly, value);
                // CopyExists is stored rather than computed, so bindings get a change notification
                // whenever the copy is set or cleared.
                CopyExists = CopiedAssembly != null;
            }
        }

        private bool _copyExists;

        public bool CopyExists
        {
            get => _copyExists;
            set => SetProperty(ref _copyExists, value);
        }

        private DelegateCommand<AssemblyClickedEventArgs> _copyAssemblyCommand;

        public DelegateCommand<AssemblyClickedEventArgs> CopyAssemblyCommand => _copyAssemblyCommand ??= new DelegateCommand<AssemblyClickedEventArgs>(CopyAssembly);

        /// <summary>
        /// Snapshots the clicked assembly. Its model goes through DeepCopy and is wrapped in a
        /// fresh view model with the vendor's unit system and part list. Nothing is added to the
        /// door leaf here; PasteAssembly does that.
        /// </summary>
        void CopyAssembly(AssemblyClickedEventArgs e)
        {
            // Busy is raised before the guards because the finally block also runs on each early
            // return, and that block is what clears it.
            IsBusy = true;
            try
            {
                // Without a door leaf, a vendor or a part list there is nothing to build a copy
                // against, so the command does nothing.
                if (DoorLeaf == null) return;
                if (Vendor == null) return;
                if (Parts == null) return;

                // If the argument holds another view model type, this cast throws
                // InvalidCastException, which the catch logs without showing a message.
                var assembly = ((DoorLeafAssemblyViewModel)e.Assembly);
                CopiedAssembly = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(assembly.Model.DeepCopy(), Vendor.IsMetric, Parts);
                // A new ObjectId gives the copy an identity distinct from the source assembly, so
                // both can coexist once pasted.
                CopiedAssembly.Id = ObjectId.GenerateNewId().ToString();
                // Example: a source named 'Top Rail' is held as 'Top Rail - copy', and
                // PasteAssembly carries that name over.
                CopiedAssembly.Name += " - copy";
                QuickToaster.ShowSuccess($"Copied:\r\n{CopiedAssembly.Name}");
            }
            catch (Exception exception)
            {
                _errorLogger.Catch(exception, showMessage: false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand<PasteAssemblyClickedEventArgs> _pasteAssemblyCommand;

        public DelegateCommand<PasteAssemblyClickedEventArgs> PasteAssemblyCommand => _pasteAssemblyCommand ??= new DelegateCommand<PasteAssemblyClickedEventArgs>(PasteAssembly);

        /// <summary>
        /// Builds a new empty assembly of the requested e.Type, which may differ from the copied
        /// one, and moves the copied content into it. The result goes back through e.NewAssembly
        /// and is registered on the door leaf. The copy is then cleared, so each copy can be pasted
        /// once.
        /// </summary>
        async void PasteAssembly(PasteAssemblyClickedEventArgs e)
        {
            IsBusy = true;
            try
            {
                // Pasting does nothing if there is no prior copy, or if navigation has not yet
                // loaded the leaf, vendor and parts.
                if (CopiedAssembly == null) return;
                if (DoorLeaf == null) return;
                if (Vendor == null) return;
                if (Parts == null) return;

                var newAssembly = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(AssemblyFactory.Create(e.Type, doorLeaf: true), Vendor.IsMetric, Parts);
                newAssembly.Name = CopiedAssembly.Name;
                newAssembly.DetailFilePath = CopiedAssembly.DetailFilePath;

                // Each copied part is re-tagged with the target type. For example, a copy taken
                // from a TopRail and pasted as a MidRail carries MidRail parts. This writes into
                // the copied parts themselves, which are the same instances added below.
                foreach (var assemblyPart in CopiedAssembly.AssemblyParts)
                    if (assemblyPart.Model.AssemblyType != newAssembly.Type)
                        assemblyPart.Model.AssemblyType = newAssembly.Type;

                // The part view models are added by reference, not cloned. CopiedAssembly is
                // cleared at the end, so no second assembly receives these instances from the same
                // copy.
                foreach (var assemblyPart in CopiedAssembly.AssemblyParts) newAssembly.AssemblyParts.Add(assemblyPart);
                foreach (var assemblyPart in CopiedAssembly.SplicedParts) newAssembly.SplicedParts.Add(assemblyPart);
                foreach (var assemblyPart in CopiedAssembly.EndDamParts) newAssembly.EndDamParts.Add(assemblyPart);
                // Unlike the part collections, the splice configuration goes through DeepCopy, so
                // the pasted assembly gets its own splice configuration object.
                newAssembly.SpliceConfigurationModel = CopiedAssembly.SpliceConfigurationModel.DeepCopy();
                newAssembly.Profile = CopiedAssembly.Profile;
                newAssembly.GlassBite = CopiedAssembly.GlassBite;
                // Pushes the view-model values set above into the new assembly's model before it
                // is attached to the leaf.
                newAssembly.UpdateModel();

                // Setting e.NewAssembly lets whoever raised the command receive the created
                // assembly.
                e.NewAssembly = newAssembly;
                DoorLeaf.AddAssembly(newAssembly);
                // The lookup is null only before the first RefreshParts. When it exists, it fills
                // part details for the leaf's assembly parts, the pasted ones included.
                if (PartsByPartNumber != null) DoorLeaf.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
                // Rebuilds Parts, PartsList, CountParts, LinealParts and PartsByPartNumber from
                // the data cache.
                await RefreshParts();
                QuickToaster.ShowSuccess($"Pasted:\r\n{newAssembly.Name}");
                // Clearing the copy also sets CopyExists to false through the CopiedAssembly
                // setter.
                CopiedAssembly = null;
            }
            catch (Exception exception)
            {
                _errorLogger.Catch(exception, showMessage: false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Default window title. _OnNavigatedTo replaces it with a create, copy or edit title.
        /// </summary>
        private string _title = "Door Leaf";

        /// <summary>
        /// Pick lists for the leaf's enum-backed fields. LoadTypesAndEnums fills them once, from
        /// the constructor.
        /// </summary>
        public ObservableCollection<EnumItem> LeafTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> DoorStileTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> HandTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> SwingTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> HingeTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> ClosureTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> PanicTypes { get; } = new ObservableCollection<EnumItem>();

        /// <summary>
        /// All dependencies are stored in fields; only localUserSettingsService and eventAggregator
        /// also go to the base class. The permission subscription and the enum lists are set up
        /// here, while the vendor, parts and door leaf wait for navigation.
        /// </summary>
        public EditDoorLeafViewModel(
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IMapper mapper,
            IDataCacheClient dataCacheClient,
            IAppService appService,
            IErrorLogger errorLogger,
            IJobOperationsService jobOperationsService,
            IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext,
            IUserSettingsService userSettingsService
        )
            : base(localUserSettingsService, eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _mapper = mapper;
            _dataCacheClient = dataCacheClient;
            _appService = appService;
            _errorLogger = errorLogger;
            _jobOperationsService = jobOperationsService;
            _messageDialog = messageDialog;
            _editorPermissionContext = editorPermissionContext;
            _errorContext = errorContext;
            _userSettingsService = userSettingsService;
            // A change of active-job permission alters CanSaveCurrentScope, so the handler
            // re-raises the derived save properties and the save command state.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;
            LoadTypesAndEnums();
        }

        #region Interfaces

        /// <summary>
        /// Besides the dialog commands, Cancel and Save, the failure path of OnNavigatedTo also
        /// calls WindowManager.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        public IRegionManager RegionManager { get; set; }

        #endregion

        #region Toaster

        /// <summary>
        /// QuickToaster shows the copy, paste and first-validation-error messages.
        /// </summary>
        public Notifier Toaster { get; set; }

        public Notifier QuickToaster { get; set; }

        public Notifier ToasterQuickTip { get; set; }

        #endregion

        private readonly IAppService _appService;

        private readonly IEventAggregator _eventAggregator;

        private readonly IApiClient _apiClient;

        private readonly IMapper _mapper;

        private readonly IDataCacheClient _dataCacheClient;

        private readonly IErrorLogger _errorLogger;

        private readonly IJobOperationsService _jobOperationsService;

        private readonly IMessageDialog _messageDialog;

        private readonly IEditorPermissionContext _editorPermissionContext;

        private readonly IUserSettingsService _userSettingsService;

        private readonly IErrorContext _errorContext;

        /// <summary>
        /// Loaded in _OnNavigatedTo from the request's VendorId. Its Id scopes part lookups and
        /// user-catalog reads, its ParentId scopes predefined-catalog reads, and IsMetric sets the
        /// unit system of new assemblies.
        /// </summary>
        private Vendor _vendor;

        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private bool _isBusy;

        /// <summary>
        /// SaveCommand observes this, so toggling it re-evaluates CanSave. It is raised during
        /// loads, copies, pastes and saves.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private string _busyMessage;

        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        /// <summary>
        /// False while _OnNavigatedTo loads. Its finally block sets it back to true, even when
        /// loading throws.
        /// </summary>
        private bool _enabledSaving;

        public bool EnabledSaving
        {
            get => _enabledSaving;
            set => SetProperty(ref _enabledSaving, value);
        }

        /// <summary>
        /// Set from the request, then switched from Edit to Create for predefined systems. Both
        /// loading and saving choose their path from it.
        /// </summary>
        private ModificationMode _mode;

        public ModificationMode Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        private ObjectScope _scope;

        public ObjectScope Scope
        {
            get { return _scope; }
            set
            {
                // SetProperty returns true only on an actual change, so the derived properties are
                // re-raised only then. They are computed getters, so without this the UI would get
                // no notification for them.
                if (SetProperty(ref _scope, value))
                {
                    RaisePropertyChanged(nameof(CanSaveCurrentScope));
                    RaisePropertyChanged(nameof(SaveDisabledReason));
                    RaisePropertyChanged(nameof(HasSaveDisabledReason));
                    // The null-conditional avoids creating the command just to raise this event
                    // before it is first bound.
                    _saveCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        #region Editor permission context wiring

        /// <summary>
        /// Helper that evaluates whether the current <see cref="Scope"/> can be saved.
        /// </summary>
        public bool CanSaveCurrentScope => Scope switch
        {
            ObjectScope.Catalog => _editorPermissionContext.CanEditCatalog,
            ObjectScope.Job => _editorPermissionContext.CanEditActiveJob,
            _ => true
        };

        /// <summary>
        /// Specific reason the current save scope is blocked, or null when allowed.
        /// </summary>
        public string SaveDisabledReason => Scope switch
        {
            ObjectScope.Catalog when !_editorPermissionContext.CanEditCatalog
                => "You don't have permission to edit the catalog.",
            ObjectScope.Job when !_editorPermissionContext.CanEditActiveJob
                => "You don't have permission to edit this job.",
            _ => null,
        };

        /// <summary>
        /// True exactly when one of the two permission messages applies. Scopes other than Catalog
        /// and Job never produce a reason.
        /// </summary>
        public bool HasSaveDisabledReason => SaveDisabledReason != null;

        /// <summary>
        /// Handler for ActiveJobChanged, subscribed in the constructor. It refreshes the same
        /// members the Scope setter refreshes.
        /// </summary>
        private void OnActiveJobPermissionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanSaveCurrentScope));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            _saveCommand?.RaiseCanExecuteChanged();
        }

        #endregion

        /// <summary>
        /// Serves as the true source of truth for whether the navigated door leaf is one of the predefined system door leaves from the public catalog.
        /// </summary>
        public bool? IsPredefinedSystem { get; private set; } = null;

        /// <summary>
        /// Captures request to navigate to this view. Set in <see cref="_OnNavigatedTo"/>
        /// </summary>
        public EditDoorLeafNavigationRequest NavigationRequest { get; private set; }

        /// <summary>
        /// Identifies the job entrance whose door leaf is edited. It is read in the Job-scope paths
        /// of loading and saving.
        /// </summary>
        public string EntranceId { get; set; }

        /// <summary>
        /// Created in _OnNavigatedTo around the loaded model. SaveAction reads DoorLeaf.Model back
        /// after UpdateModel, and SaveCommand observes this property.
        /// </summary>
        private DoorLeafWrapper _doorLeaf;

        public DoorLeafWrapper DoorLeaf
        {
            get => _doorLeaf;
            set => SetProperty(ref _doorLeaf, value);
        }

        /// <summary>
        /// Entries for the per-assembly part column. EditAssembly and AddAssembly build part-number
        /// dictionaries from it, and ToDictionary throws on duplicate part numbers.
        /// </summary>
        private ObservableCollection<PartListLookupItem> _partsList;

        public ObservableCollection<PartListLookupItem> PartsList
        {
            get => _partsList;
            set => SetProperty(ref _partsList, value);
        }

        /// <summary>
        /// RefreshParts assigns a new collection each time. Objects that were handed an earlier
        /// instance, such as a wrapper or an assembly, keep that earlier one.
        /// </summary>
        private ObservableCollection<Part> _parts;

        public ObservableCollection<Part> Parts
        {
            get => _parts;
            set => SetProperty(ref _parts, value);
        }

        /// <summary>
        /// Cached lookup of catalog parts keyed by PartNumber, used to update parts in the current door leaf
        /// without fetching the entire catalog.
        /// </summary>
        Dictionary<string, Part> PartsByPartNumber;

        /// <summary>
        /// Tracks the assembly that last received focus, set through AssemblyGotFocusCommand.
        /// </summary>
        private DoorLeafAssemblyViewModel _lastFocusedAssembly;

        public DoorLeafAssemblyViewModel LastFocusedAssembly
        {
            get => _lastFocusedAssembly;
            set
            {
                SetProperty(ref _lastFocusedAssembly, value);
                // Notifies the create-part command whenever focus moves. Reading
                // CreateNewPartCommand also creates the command if it does not exist yet.
                CreateNewPartCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Parts whose Handling is Count, for the filler materials browser; LinealParts holds the
        /// Measure ones.
        /// </summary>
        private ObservableCollection<Part> _countParts;

        public ObservableCollection<Part> CountParts
        {
            get => _countParts;
            set => SetProperty(ref _countParts, value);
        }

        private ObservableCollection<Part> _linealParts;

        public ObservableCollection<Part> LinealParts
        {
            get => _linealParts;
            set => SetProperty(ref _linealParts, value);
        }

        #region OpenUrl

        private DelegateCommand<string> _openUrlCommand;

        public DelegateCommand<string> OpenUrlCommand => _openUrlCommand ??= new DelegateCommand<string>(OpenUrl);

        /// <summary>
        /// Null or empty values are ignored. UseShellExecute lets the operating system open the
        /// value with its default handler. Failures from Process.Start are logged and shown.
        /// </summary>
        void OpenUrl(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                }
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }
        }

        #endregion

        #region Cancel

        private DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        /// <summary>
        /// Leaves the editor without a result, so the wrapper's unsaved edits are not returned to
        /// the caller.
        /// </summary>
        void Cancel()
        {
            try
            {
                WindowManager.GoBack();
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }
        }

        #endregion

        #region Save

        private DelegateCommand _saveCommand;

        /// <summary>
        /// CanSave mixes observed properties with computed permission state. IsBusy and DoorLeaf
        /// are observed here. Scope changes, permission changes and the wrapper's HasErrors and
        /// MidRails changes raise CanExecuteChanged by hand.
        /// </summary>
        public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(async () => { await SaveAction(); }, CanSave).ObservesProperty(() => IsBusy).ObservesProperty(() => DoorLeaf);

        /// <summary>
        /// Example: in Catalog scope without catalog edit permission this is false, even with a
        /// loaded leaf and nothing busy.
        /// </summary>
        private bool CanSave() => DoorLeaf != null && !IsBusy && CanSaveCurrentScope;

        /// <summary>
        /// Saves in stages: validate the wrapper's fields, drop assembly parts that have no part,
        /// validate each part row, push view-model state into the models, run data-annotation
        /// validation, then write by scope and mode and go back with the model. A failing stage
        /// returns or throws before any API or job-cache call, leaving the editor open.
        /// </summary>
        public async Task SaveAction()
        {
            try
            {
                BusyMessage = "Saving...";
                IsBusy = true;

                // Throwing instead of returning sends this case through the catch, where it is
                // logged.
                if (DoorLeaf == null) throw new NullReferenceException("DoorLeaf is null. Cannot execute SaveAction().");

                // Showroom-door leaves add the ShowroomDoors rule set; other leaves use the
                // default rules.
                var validator = new DoorLeafValidator();
                if (DoorLeaf.IsShowroomDoors) validator.Validate(DoorLeaf.Model, options => options.IncludeRuleSets("ShowroomDoors"));
                else validator.Validate(DoorLeaf.Model);

                // Creating from a predefined system asks for confirmation first. Answering no
                // leaves the editor open without saving.
                if (Mode == ModificationMode.Create && IsPredefinedSystem == true)
                    if (_messageDialog.Prompt($"This system came from the Fabrikam Catalog. This will be saved as a separate copy to your catalog? Both will appear in the full list. Continue?", $"Create copy?") == false)
                        return;

                // Only the first failure is shown, naming its property and message, so the user
                // fixes fields one toast at a time.
                if (!DoorLeaf.Validate())
                {
                    ValidationFailure firstValidationFailure = null;
                    firstValidationFailure = DoorLeaf.GetAllErrors().First();
                    QuickToaster.ShowError($"Field '{firstValidationFailure.PropertyName}' is invalid: {firstValidationFailure.ErrorMessage}");
                    return;
                }

                // Filter out nonexistent parts from the assemblies.
                foreach (var assembly in DoorLeaf.Assemblies) foreach (var ap in assembly.AssemblyParts.ToList()) if (ap.Part == null) assembly.AssemblyParts.Remove(ap);

                // The ToList above snapshots each part collection, because removing from a
                // collection while enumerating it throws. In each collection All stops at the
                // first invalid row. Accessory and lineal rows without a part are skipped, not
                // validated.
                var hasAssemblyError = !DoorLeaf.Assemblies.All(a => a.AssemblyParts.All(ap => ap.Validate()));
                var hasAccListControlError = !DoorLeaf.AccessoryLists.All(al => al.AccessoryParts.Where(ap => ap.Part != null).All(ap => ap.Validate()));
                var hasLinealPartControlError = !DoorLeaf.LinealComponents
                    .All(lc => lc.Parts
                        .Where(cp => cp.Part != null)
                        .All(cp => cp.Validate())
                    );
                // A failing part row returns here with no toast and no log entry.
                if (hasAssemblyError || hasLinealPartControlError || hasAccListControlError) return;

                // Push the assembly and door leaf state into the underlying models before saving.
                foreach (var assembly in DoorLeaf.Assemblies) assembly.UpdateModel();
                // The leaf's own UpdateModel runs after the assemblies', so anything it reads from
                // the assembly models is already current.
                DoorLeaf.UpdateModel();

                var modelValidationContext = new ValidationContext(DoorLeaf.Model);
                // With no validateAllProperties argument, DataAnnotations ValidateObject checks
                // required members and class-level rules. On failure it throws
                // ValidationException, which the catch logs without a message, so the save stops
                // with no visible notice.
                Validator.ValidateObject(DoorLeaf.Model, modelValidationContext);

                var door = DoorLeaf.Model;
                // Local time, stamped on the model before either the job write or the catalog
                // write.
                door.LastModified = DateTime.Now;

                // A scope other than Job or Catalog matches no case and goes straight to GoBack
                // with the model, with no write in this method.
                switch (Scope)
                {
                    case ObjectScope.Job:
                        switch (Mode)
                        {
                            case ModificationMode.Create:
                                // This editor does not create leaves inside a job; the exception
                                // is logged by the catch.
                                throw new NotSupportedException();
                            case ModificationMode.Edit:
                                // This lookup only confirms that the entrance still exists in the
                                // loaded job. A null job also yields null here and throws below.
                                var jobEntrance =
                                    _appService.Job?.Entrances.FirstOrDefault(e => e.Id == EntranceId);

                                if (jobEntrance == null) throw new NullReferenceException("jobEntrance is null. Cannot execute SaveAction().");

                                // When a job data cache is loaded, the parts the leaf uses are
                                // ensured in the job. The leaf itself reaches the caller through
                                // GoBack.
                                if (_appService.JobDataCache != null)
                                    await _jobOperationsService.EnsureDoorLeafPartsAreInJob(_appService.JobDataCache, door);

                                break;
                            case ModificationMode.ReadOnly:
                            default:
                                throw new NotSupportedException();
                        }
                        break;
                    case ObjectScope.Catalog:
                        switch (Mode)
                        {
                            case ModificationMode.Create:

                                // Create maps the model to a request and replaces door with the
                                // API's returned leaf, so GoBack hands back that result and not
                                // the local model.
                                var request = _mapper.Map<CreateDoorLeafRequest>(door);

                                door = await _apiClient.DoorLeaves.CreateAsync(request);

                                break;
                            case ModificationMode.Edit:
                            default:
                                // Edit, and any other mode, updates in place, and door stays the
                                // local model.
                                await _apiClient.DoorLeaves.UpdateAsync(door);
                                break;
                        }
                        break;
                }

                // Reached only when no stage returned or threw. The caller receives the saved
                // DoorLeaf.
                WindowManager.GoBack(door);
            }
            catch (Exception exception)
            {
                // On an error the editor stays open with its edits.
                await _errorLogger.Catch(exception, showMessage: false);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
        #region NewAssembly

        #region New Assembly

        private DelegateCommand<AssemblyDeletedEventArgs> _assemblyDeletedCommand;

        public DelegateCommand<AssemblyDeletedEventArgs> AssemblyDeletedCommand => _assemblyDeletedCommand ??= new DelegateCommand<AssemblyDeletedEventArgs>(AssemblyDeleted);

        /// <summary>
        /// Removes the assembly from DoorLeaf.Assemblies. ObservableCollection.Remove returns false
        /// without error when the item is not present.
        /// </summary>
        void AssemblyDeleted(AssemblyDeletedEventArgs e)
        {
            try
            {
                if (DoorLeaf == null) throw new InvalidOperationException("This function cannot be called while DoorLeaf is null");

                DoorLeaf.Assemblies.Remove((DoorLeafAssemblyViewModel)e.Assembly);
            }
            catch (Exception exception)
            {

                _errorLogger.Catch2(exception, true);
            }
        }

        #endregion

        #region Edit Assembly

        private DelegateCommand<AssemblyClickedEventArgs> _editAssemblyCommand;

        public DelegateCommand<AssemblyClickedEventArgs> EditAssemblyCommand => _editAssemblyCommand ??= new DelegateCommand<AssemblyClickedEventArgs>(EditAssembly);

        /// <summary>
        /// Opens the detail dialog on an existing assembly in Edit mode, waits for it to close,
        /// reloads parts, then merges the dialog's result into the assembly shown in the grid. A
        /// null result skips the merge, but parts and part details are still refreshed.
        /// </summary>
        async void EditAssembly(AssemblyClickedEventArgs e)
        {
            try
            {
                if (DoorLeaf == null) throw new InvalidOperationException("This function cannot be called while DoorLeaf is null");
                if (Parts == null) throw new InvalidOperationException("This function cannot be called while the Parts property is null");
                if (Vendor == null) throw new InvalidOperationException("This function cannot be called while the Vendor property is null");
                // DatasetId is checked up front because RefreshParts needs it after the dialog
                // closes.
                if (_appService.DatasetId == null) throw new InvalidOperationException("DatasetId is null");

                var assemblyToEdit = (DoorLeafAssemblyViewModel)e.Assembly;
                // The dialog receives the vendor id and a snapshot list of the current parts.
                var request = new DoorLeafAssemblyDetailNavigationRequest(DoorLeaf, Vendor.Id, assemblyToEdit, Parts.ToList(), ModificationMode.Edit);
                var navParam = new NavigationParameters
                {
                    { "request", request },
                };

                // Parts may have changed while the dialog was open, so re-fetch them.
                var newAssembly = (DoorLeafAssemblyViewModel)WindowManager.ShowDialog("DoorLeafAssemblyDetailView", navParam);
                // Because this runs after the dialog returns, the PartsByPartNumber passed to
                // ReplaceAssembly below is the reloaded lookup.
                await RefreshParts();

                // Map the edited assembly's new parts (if any) into the live one rendered in the grid.
                if (newAssembly != null &&
                    !DoorLeaf.ReplaceAssembly(assemblyToEdit, newAssembly, PartsByPartNumber))
                {
                    // When ReplaceAssembly returns false, the edited assembly could not be matched
                    // in the leaf. The user is told, and nothing else is updated.
                    _messageDialog.ShowMessage(
                        "This assembly could not be updated because it is no longer part of the door leaf. The list may have changed since the editor was opened. Please reopen the editor and try again.",
                        "Unable to update assembly");
                    return;
                }

                // Ensure the assembly control update its state
                assemblyToEdit.UpdateModel();

                // Prepare the data grid items state according the edited assembly
                DoorLeaf.UpdatePartDetailsOfAssemblyParts(PartsList.Select(plli => plli.Part).ToDictionary(p => p.PartNumber));
            }
            catch (Exception exception)
            {

                _errorLogger.Catch2(exception, true);
            }
        }

        #endregion

        #region Add Assembly

        private DelegateCommand<AddingNewAssemblyEventArgs> _addingAssemblyCommand;

        public DelegateCommand<AddingNewAssemblyEventArgs> AddingNewAssemblyCommand => _addingAssemblyCommand ??= new DelegateCommand<AddingNewAssemblyEventArgs>(AddAssembly);

        /// <summary>
        /// Creates a blank assembly of the requested type, lets the detail dialog fill it in Create
        /// mode, then adds the result to the leaf and to the collection for its type. Cancelling
        /// the dialog marks the event as cancelled for the caller.
        /// </summary>
        private async void AddAssembly(AddingNewAssemblyEventArgs e)
        {
            try
            {
                if (DoorLeaf == null) throw new InvalidOperationException("This function cannot be called while DoorLeaf is null");
                if (Vendor == null) throw new InvalidOperationException("This function cannot be called while Vendor is null");
                if (Parts == null) throw new InvalidOperationException("This function cannot be called while the Parts property is null");
                if (PartsList == null) throw new InvalidOperationException("This function cannot be called while the PartsList property is null");
                if (_appService.DatasetId == null) throw new InvalidOperationException("DatasetId is null");

                var newAssembly = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(AssemblyFactory.Create(e.AssemblyType, doorLeaf: true), Vendor.IsMetric, Parts);
                // New assemblies start from the leaf's default profile, which the dialog can
                // change.
                newAssembly.Profile = DoorLeaf.DefaultProfile;
                var request = new DoorLeafAssemblyDetailNavigationRequest(DoorLeaf, Vendor.Id, newAssembly, Parts.ToList(), ModificationMode.Create);
                var navParam = new NavigationParameters
                {
                    { "request", request },
                };

                // Parts may have changed while the dialog was open, so re-fetch them.
                var assembly = (DoorLeafAssemblyViewModel)WindowManager.ShowDialog("DoorLeafAssemblyDetailView", navParam);
                await RefreshParts();

                // A null result means the dialog closed without an assembly; parts were still
                // refreshed above.
                if (assembly == null)
                {
                    e.Cancel = true;
                    return;
                }

                e.NewAssembly = assembly;
                // AddAssembly puts the assembly in the general list; the switch below also files
                // it by type.
                DoorLeaf.AddAssembly(assembly);

                // Builds a part-number dictionary from the refreshed PartsList. ToDictionary
                // throws ArgumentException on duplicate part numbers, which the catch logs and
                // shows.
                DoorLeaf.UpdatePartDetailsOfAssemblyParts(PartsList.Select(plli => plli.Part).ToDictionary(p => p.PartNumber));

                // Only these seven types have a type-specific collection. Any other type stays in
                // the general assembly list.
                switch (assembly.Type)
                {
                    case AssemblyType.GlassStop:
                        DoorLeaf.GlassStopComponents.Add(assembly);
                        break;

                    case AssemblyType.BottomRail:
                        DoorLeaf.BottomRailComponents.Add(assembly);
                        break;

                    case AssemblyType.LockStile:
                        DoorLeaf.LockStileComponents.Add(assembly);
                        break;
                    case AssemblyType.MeetingStile:
                        DoorLeaf.MeetingStileComponents.Add(assembly);
                        break;
                    case AssemblyType.MidRail:
                        DoorLeaf.MidRailComponents.Add(assembly);
                        break;

                    case AssemblyType.TopRail:
                        DoorLeaf.TopRailComponents.Add(assembly);
                        break;

                    case AssemblyType.HingeStile:
                        DoorLeaf.HingeStileComponents.Add(assembly);
                        break;

                }
            }
            catch (Exception exception)
            {

                _errorLogger.Catch2(exception, true);
            }
        }

        #endregion

        #endregion

        #region AssemblyGotFocus

        private DelegateCommand<DoorLeafAssemblyViewModel> _assemblyGotFocusCommand;

        public DelegateCommand<DoorLeafAssemblyViewModel> AssemblyGotFocusCommand => _assemblyGotFocusCommand ??= new DelegateCommand<DoorLeafAssemblyViewModel>(ExecuteAssemblyGotFocusCommand);

        /// <summary>
        /// Records the focused assembly; the setter also refreshes CreateNewPartCommand.
        /// </summary>
        void ExecuteAssemblyGotFocusCommand(DoorLeafAssemblyViewModel avm)
        {
            LastFocusedAssembly = avm;
        }

        #endregion

        #region CreateNewPart

        private DelegateCommand<AddingNewPartEventArgs> _createNewPartCommand;

        public DelegateCommand<AddingNewPartEventArgs> CreateNewPartCommand => _createNewPartCommand ??= new DelegateCommand<AddingNewPartEventArgs>(ExecuteCreateNewPartCommand, CanCreateNewPart);

        /// <summary>
        /// Returns true for any argument, so the command is always enabled.
        /// </summary>
        bool CanCreateNewPart(AddingNewPartEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Opens the add-part dialog in Create mode for the vendor. A returned part is appended to
        /// the editor's part collections, so it can be picked without a reload.
        /// </summary>
        void ExecuteCreateNewPartCommand(AddingNewPartEventArgs e)
        {
            try
            {
                if (Vendor == null) throw new InvalidOperationException("This function cannot be called while Vendor is null");
                if (Parts == null) throw new InvalidOperationException("This function cannot be called while the Parts property is null");
                if (PartsList == null) throw new InvalidOperationException("This function cannot be called while the PartsList property is null");
                if (LinealParts == null) throw new InvalidOperationException("This function cannot be called while the LinealParts property is null");
                if (CountParts == null) throw new InvalidOperationException("This function cannot be called while the CountParts property is null");

                var nvParam = new NavigationParameters
                {
                    { "request", new PartDetailsNavigationRequest(Vendor.Id, ModificationMode.Create, null, true) },
                };

                var part = (Part)WindowManager.ShowDialog("AddPartView", nvParam);

                if (part != null)
                {
                    var plli = new PartListLookupItem(part);
                    PartsList.Add(plli);
                    Parts.Add(part);
                    // Handling decides the browser list: Measure parts go to LinealParts, Count
                    // parts to CountParts, and other parts to neither.
                    if (part.Handling is PartHandling.Measure) LinealParts.Add(part);
                    if (part.Handling is PartHandling.Count) CountParts.Add(part);
                }
            }
            catch (Exception exception)
            {

                _errorLogger.Catch2(exception, true);
            }
        }

        #endregion

        #region INavigationAware

        /// <summary>
        /// Prism entry point. Since it is async void, loading errors are caught here, logged
        /// without a message, and the window goes back rather than staying half-loaded.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Subscribe needs to happen before DataCache.GetParts() is called in the following call.
                _eventAggregator.GetEvent<PartSavedEvent>().Subscribe(OnCatalogPartSaved, ThreadOption.UIThread);

                // The subscription above stays until OnNavigatedFrom removes it.
                // OnCatalogPartSaved is delivered on the UI thread.
                await _OnNavigatedTo(navigationContext);
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, showMessage: false);

                WindowManager.GoBack();
            }
        }

        /// <summary>
        /// The <see cref="INavigationAware.OnNavigatedTo"/> method is used by Prism to notify the navigation target (implementer if this interface), that it has become the active content in a region. 
        /// This method might be invoked for a newly created instance of the view, or for an existing instance that is re-created through the <see cref="IRegionNavigationService.RequestNavigate(string, Action{NavigationResult})"/> method. 
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="NullReferenceException"></exception>
        public async Task _OnNavigatedTo(NavigationContext navigationContext)
        {
            // Load order matters. The request sets vendor, mode, scope and entrance. Parts load
            // before the wrapper because the wrapper receives Parts. The leaf then comes from one
            // of three sources. Busy and EnabledSaving are reset in finally, and exceptions
            // propagate to OnNavigatedTo.
            try
            {
                if (_appService.DatasetId == null) throw new InvalidOperationException("DatasetId is null");

                BusyMessage = "Loading...";
                IsBusy = true;
                // Disabled during the load and restored in finally.
                EnabledSaving = false;

                // A missing 'request' entry gives null, and the next line throws; a value of
                // another type throws InvalidCastException here.
                var request = (EditDoorLeafNavigationRequest)navigationContext.Parameters["request"];
                Vendor = await _apiClient.Vendors.GetByIdAsync(request.VendorId);
                Mode = request.Mode;
                // Assigning Scope re-raises the save-permission properties through its setter.
                Scope = request.TargetScope;
                EntranceId = request.EntranceId;
                // Kept as the request states it, even though Mode is switched below for predefined
                // systems. SaveAction uses it to prompt before saving the copy.
                IsPredefinedSystem = request.IsPredefined;
                NavigationRequest = request;

                // Update centralized error context with navigation details
                _errorContext.SetScope(this, "EditDoorLeaf", new Dictionary<string, object>
                {
                    ["DoorLeaf.Mode"] = Mode.ToString(),
                    ["DoorLeaf.Scope"] = Scope.ToString(),
                    ["DoorLeaf.VendorId"] = request.VendorId,
                    ["DoorLeaf.VendorName"] = Vendor.Name ?? "(none)",
                    ["DoorLeaf.DoorLeafId"] = request.DoorLeafId ?? "(new)",
                    ["DoorLeaf.DoorLeafDescription"] = DoorLeaf?.Description ?? "(none)"
                });

                if (request.Mode == ModificationMode.Edit)
                {
                    // Predefined systems opened for editing are switched to create mode so that a copy is saved.
                    if (request.IsPredefined == true)
                    {
                        // Example: an Edit request with IsPredefined true becomes Create. It then
                        // follows the copy branch below through GetDoorLeafToCopy, and in Catalog
                        // scope saving creates a new entry.
                        Mode = ModificationMode.Create;
                    }
                }

                // Published before loading from request data, then republished from the wrapper
                // once loading finishes.
                PublishInitialChangeLogTarget(request);

                // Parts must exist before the wrapper is built, because both
                // CreateNewEmptyDoorLeaf and the final wrapper receive Parts.
                await RefreshParts();

                DoorLeaf door;

                if (Mode == ModificationMode.Create)
                {
                    // In Create mode a DoorLeafId means copy an existing leaf; without one, a
                    // blank leaf is made.
                    if (request.DoorLeafId != null)
                    {
                        door = await GetDoorLeafToCopy(request.CopySource, request.DoorLeafId);
                        Title = "New Door Leaf (Copy)";
                        // Example: copying 'Entry Leaf' gives the description 'Entry Leaf - copy'.
                        door.Description += " - copy";
                    }
                    else
                    {
                        door = CreateNewEmptyDoorLeaf(request);
                        Title = "New Door Leaf";
                    }

                    // The new leaf is assigned to the current vendor and dataset, whatever its
                    // source.
                    door.VendorId = Vendor.Id;
                    door.DatasetId = _appService.DatasetId;
                    // With Id null, the PublishChangeLogTarget call at the end publishes no entity
                    // id for the new leaf.
                    door.Id = null; // we are going to specifically make it null for safety reasons

                }
                else if (Mode == ModificationMode.Edit)
                {
                    if (request.IsPredefined == true)
                        throw new InvalidOperationException("For predefined systems, this view should be opened in Create mode to create a copy.");

                    var editedDoorLeaf = await GetDoorLeafToEdit(request);
                    door = editedDoorLeaf;
                    Title = "Door Leaf - " + editedDoorLeaf.Description;
                }
                else
                {
                    throw new NotSupportedException($"ReadOnly mode is not supported in EditDoorLeafView");
                }

                // The wrapper gets the result of DeepCopy rather than the loaded object itself,
                // and SaveAction later reads DoorLeaf.Model from this wrapper.
                DoorLeaf = new DoorLeafWrapper(door.DeepCopy(), Parts, Vendor);

                // Pull the team's handing-convention preference and surface it on the leaf wrapper so
                // the inline hand toggle reflects the active job's convention. Defaults to Absolute.
                var teamWbpSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                // Null settings or a null convention fall back to Absolute.
                DoorLeaf.HandingConvention = teamWbpSettings?.HandingConvention ?? HandingConvention.Absolute;

                // Validate up front for an already-existing door leaf or for a copy.
                if (Mode == ModificationMode.Edit || (Mode == ModificationMode.Create && request.DoorLeafId != null))
                {
                    // A blank new leaf skips this call; edits and copies run it at once.
                    DoorLeaf.Validate();
                }

                // Detached in OnNavigatedFrom, so a wrapper from an earlier navigation stops
                // calling into this view model.
                DoorLeaf.PropertyChanged += DoorLeaf_PropertyChanged;
                // Republishes with the wrapper's id, description and OriginalId now that the leaf
                // is loaded.
                PublishChangeLogTarget();
            }
            finally
            {
                // Runs even when loading throws, so the busy state clears before OnNavigatedTo
                // goes back.
                IsBusy = false;
                EnabledSaving = true;
            }
        }

        /// <summary>
        /// Rebuilds each pick list from its enum's ToList items. Hand, Swing and Pivot are cut at
        /// an upper enum value, so members whose value exceeds it are left out.
        /// </summary>
        void LoadTypesAndEnums()
        {
            LeafTypes.Clear();
            foreach (var t in typeof(DoorLeafType).ToList())
                LeafTypes.Add(t);

            DoorStileTypes.Clear();
            foreach (var t in typeof(DoorStile).ToList())
                DoorStileTypes.Add(t);

            HandTypes.Clear();
            // The hands the model holds, Left to Other.
            foreach (var t in typeof(Hand).ToList()) if ((Hand)t.Value <= Hand.Other) HandTypes.Add(t);

            SwingTypes.Clear();
            // Keeps Swing values up to and including Both.
            foreach (var t in typeof(Swing).ToList().Where(v => (Swing)v.Value <= Swing.Both))
                SwingTypes.Add(t);

            HingeTypes.Clear();
            // Keeps Pivot values up to and including ContinuousGear.
            foreach (var t in typeof(Pivot).ToList().Where(v => (Pivot)v.Value <= Pivot.ContinuousGear))
                HingeTypes.Add(t);

            ClosureTypes.Clear();
            foreach (var t in typeof(ClosureType).ToList())
                ClosureTypes.Add(t);

            PanicTypes.Clear();
            foreach (var t in typeof(PanicType).ToList())
                PanicTypes.Add(t);
        }

        /// <summary>
        /// Reloads every part collection for the current vendor and dataset and replaces each one,
        /// so bindings move to new instances instead of seeing incremental changes. Vendor must
        /// already be loaded.
        /// </summary>
        async Task RefreshParts()
        {
            if (Vendor == null) throw new InvalidOperationException("This function cannot be called while Vendor is null");
            if (_appService.DatasetId == null) throw new InvalidOperationException("DatasetId is null");

            // Parts are read from the data cache for the current vendor and dataset.
            var parts = await _dataCacheClient.GetParts(Vendor.Id, _appService.DatasetId);
            Parts = new ObservableCollection<Part>(parts);
            // ToDictionary throws if two parts share a PartNumber or a PartNumber is null, and
            // that failure reaches the caller.
            PartsByPartNumber = Parts.ToDictionary(x => x.PartNumber);

            // Part list to show in the Assemblies -> Parts column for each Assembly
            PartsList = new ObservableCollection<PartListLookupItem>(parts.Select(p => new PartListLookupItem(p)));

            // Parts list to show in the filler materials browser
            CountParts = new ObservableCollection<Part>(parts.Where(p => p.Handling is PartHandling.Count));
            // Each part lands in at most one of the two browser lists, depending on its Handling.
            LinealParts = new ObservableCollection<Part>(parts.Where(p => p.Handling is PartHandling.Measure));

        }

        /// <summary>
        /// Resolves the leaf to edit in this order: a leaf object carried in the request; for Job
        /// scope, the entrance's DoorLeaf1; for predefined systems, the catalog under
        /// Vendor.ParentId; otherwise the vendor's own catalog. Request and job leaves are returned
        /// through DeepCopy, catalog leaves as the API returns them.
        /// </summary>
        private async Task<DoorLeaf> GetDoorLeafToEdit(EditDoorLeafNavigationRequest request)
        {
            if (request.DoorLeaf != null)
                return request.DoorLeaf.DeepCopy();

            // Without an embedded leaf, every remaining path needs an id.
            if (request.DoorLeafId == null)
                throw new InvalidOperationException("Edit mode was requested, but the door leaf is null. A door leaf must be provided to know what to edit.");

            DoorLeaf? door;

            if (request.TargetScope == ObjectScope.Job)
            {
                if (_appService.Job == null)
                    throw new InvalidOperationException("Cannot edit a job framing system. The current job is null.");

                var entrance = _appService.Job.Entrances.FirstOrDefault(e => e.Id == request.EntranceId);

                if (entrance == null)
                    throw new NullReferenceException("The entrance with the EntranceId provided in the EditDoorLeaveView request was not found in the job.");

                // Only DoorLeaf1 of the entrance is read here.
                var jobDoor = entrance.DoorLeaf1;

                if (jobDoor == null)
                    throw new Exception($"A door leaf was not found in the job entrance with ID '{entrance.Id}'.");

                door = jobDoor.DeepCopy();

            }
            else
            {
                if (request.IsPredefined == true)
                {
                    if (Vendor == null)
                        throw new InvalidOperationException("Vendor is null. Cannot get predefined door leaf.");

                    // Predefined leaves are looked up under Vendor.ParentId, not Vendor.Id.
                    door = await _apiClient.DoorLeaves.GetPredefinedAsync(id: request.DoorLeafId, vendorId: Vendor.ParentId);
                }
                else
                {
                    if (Vendor == null)
                        throw new InvalidOperationException("Vendor is null. Cannot get predefined door leaf.");

                    door = await _apiClient.DoorLeaves.GetByIdAsync(request.DoorLeafId, Vendor.Id);

                    // A leaf missing from the user catalog throws with the id and vendor in the
                    // message.
                    if (door == null)
                        throw new InvalidOperationException(
                            $"Door leaf with Id '{request.DoorLeafId}' was not found in vendor '{Vendor.Id}'. " +
                            "The catalog cache may be stale; please close and reopen the door leaves picker and try again."
                        );
                }
            }

            return door;
        }

        /// <summary>
        /// Builds a blank leaf for the request's vendor. When the request carries PredefinedValues,
        /// it applies their names through a temporary wrapper around that same instance, then
        /// returns the instance.
        /// </summary>
        private DoorLeaf CreateNewEmptyDoorLeaf(EditDoorLeafNavigationRequest request)
        {
            var door = new DoorLeaf();
            door.VendorId = request.VendorId;

            if (Vendor == null)
                throw new NullReferenceException("Vendor is null.");

            // _OnNavigatedTo later replaces this with a wrapper around DeepCopy of the returned
            // door, so only what these setters leave in door carries over.
            DoorLeaf = new DoorLeafWrapper(door, Parts, Vendor);

            if (request.PredefinedValues != null)
            {
                // Each enum value is applied by name through the wrapper's name properties.
                DoorLeaf.HandName = request.PredefinedValues.Hand.GetName();
                DoorLeaf.ClosureTypeName = request.PredefinedValues.ClosureType.GetName();
                DoorLeaf.SwingName = request.PredefinedValues.Swing.GetName();
                DoorLeaf.HingeName = request.PredefinedValues.Hinge.GetName();
                DoorLeaf.DoorStileName = request.PredefinedValues.DoorStile.GetName();
                DoorLeaf.LeafTypeName = request.PredefinedValues.LeafType.GetName();
            }

            return door;
        }

        /// <summary>
        /// Fetches the source leaf for a copy. UserCatalog reads the vendor's catalog by Vendor.Id;
        /// PredefinedCatalog and any other unlisted source read by Vendor.ParentId; Job throws. A
        /// missing leaf throws, and a found one is returned through DeepCopy.
        /// </summary>
        private async Task<DoorLeaf> GetDoorLeafToCopy(VendorObjectCopySource copySource, string doorLeafId)
        {
            DoorLeaf door;
            switch (copySource)
            {
                case VendorObjectCopySource.UserCatalog:
                    if (Vendor == null)
                        throw new InvalidOperationException("Vendor is null. Cannot get predefined door leaf.");

                    door = await _apiClient.DoorLeaves.GetByIdAsync(doorLeafId, Vendor.Id);

                    if (door == null)
                        throw new Exception($"Door leaf with ID '{doorLeafId}' not found in the user's catalog.");

                    break;
                case VendorObjectCopySource.PredefinedCatalog:
                default:
                    if (Vendor == null)
                        throw new InvalidOperationException("Vendor is null. Cannot get predefined door leaf.");

                    door = await _apiClient.DoorLeaves.GetPredefinedAsync(doorLeafId, Vendor.ParentId);

                    if (door == null)
                        throw new Exception($"Door leaf with ID '{doorLeafId}' not found in the public catalog.");

                    break;
                case VendorObjectCopySource.Job:
                    throw new NotSupportedException($"Copying a door leaf from a job is not supported");
            }

            return door.DeepCopy();
        }

        /// <summary>
        /// Only HasErrors and MidRails changes on the wrapper refresh the save command; other edits
        /// leave its CanExecute untouched.
        /// </summary>
        private void DoorLeaf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the member name, so these compare against 'HasErrors' and
            // 'MidRails'.
            if (e.PropertyName == nameof(FendeVio.Modules.Main.UI.DoorLeaves.DoorLeafWrapper.HasErrors) || e.PropertyName == nameof(DoorLeaf.MidRails)) {
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region INavigationAware — other methods

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view, so
        /// OnNavigatedTo can run again on the same object.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Publishes the initial change-log target for this view based on the navigation request.
        /// </summary>
        void PublishInitialChangeLogTarget(EditDoorLeafNavigationRequest request)
        {
            // Edit takes the id from DoorLeafId or from an embedded leaf. Create publishes no id
            // and a placeholder name matching the title chosen later.
            if (Mode == ModificationMode.Edit)
            {
                var entityId = request.DoorLeafId ?? request.DoorLeaf?.Id;
                PublishChangeLogTarget(entityId, request.DoorLeaf?.Description, request.DoorLeaf?.OriginalId);
            }
            else
            {
                var name = request.DoorLeafId != null ? "New Door Leaf (Copy)" : "New Door Leaf";
                PublishChangeLogTarget(null, name, null);
            }
        }

        void PublishChangeLogTarget()
        {
            PublishChangeLogTarget(DoorLeaf?.Id, DoorLeaf?.Description, DoorLeaf?.Model?.OriginalId);
        }

        /// <summary>
        /// Each target is tagged "DoorLeaves" and marked as job-scoped when Scope is Job.
        /// </summary>
        void PublishChangeLogTarget(string entityId, string displayName, string originalId)
        {
            var target = ChangeLogTarget.ForVendorObject("DoorLeaves", entityId, displayName, originalId, Scope == ObjectScope.Job);
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(target);
        }

        void ClearChangeLogTarget()
        {
            // Publishing null tells subscribers that no change-log target is active.
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(null);
        }

        /// <summary>
        /// Undoes what navigation set up: the part-saved subscription, the error-context scope, the
        /// change-log target and the wrapper handler. The handler step is skipped when loading
        /// never produced a wrapper.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnCatalogPartSaved);
            _errorContext.ClearScope(this);

            ClearChangeLogTarget();

            if (DoorLeaf == null) return;

            DoorLeaf.PropertyChanged -= DoorLeaf_PropertyChanged;
        }

        /// <summary>
        /// Brings the door-leaf editor's parts state up to date with a part that was just added or updated
        /// through the Catalog Parts editor, by mutating the in-memory collections directly.
        /// </summary>
        /// <remarks>
        /// The editor keeps its own `Parts` list and `PartsByPartNumber` lookup, and `DoorLeafWrapper` holds a
        /// reference to that same list. So without this, adding a part from the Catalog Parts editor wouldn't appear
        /// in the Door Leaf editor.
        /// </remarks>
        private void OnCatalogPartSaved(PartSavedEventArgs args)
        {
            // Keeps the editor in step with a part saved in another editor. When TryApply returns
            // false, the handler ends without touching the leaf.
            try
            {
                // The Parts, PartsList, lookup and browser collections bound here are handed over
                // together with the leaf's assemblies.
                if (!CatalogPartSavedApplier.TryApply(args,
                        Vendor?.Id,
                        PartsByPartNumber,
                        Parts,
                        PartsList,
                        LinealParts,
                        CountParts,
                        null,
                        DoorLeaf?.Assemblies)) return;

                // Set the changes to each of the door leaf assemblies according to the updated part numbers.
                if (DoorLeaf != null && PartsByPartNumber != null)
                    DoorLeaf.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }
        }

        private bool _hasErrors;

        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        #endregion
    }
}
