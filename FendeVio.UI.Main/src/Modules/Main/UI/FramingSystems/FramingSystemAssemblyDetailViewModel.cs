/*
 * Drives a dialog that creates or edits one assembly of a framing system, working on a deep copy
 * of the assembly model. OnNavigatedTo reads the navigation request, loads the vendor and parts,
 * fills the glass stop choices, builds the assembly view model, starts loading its CAD detail, and
 * subscribes to the assembly's property changes. Those changes gate saving for SSG assemblies and
 * keep the sill flashing checkbox in step with Profile and VerticalTrim. Two commands open nested
 * dialogs, one for splice configuration and one for a new stop assembly, and merge their results
 * into the shared FramingSystem. Save checks for a case-insensitive duplicate name before handing
 * off to the base class.
 */
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;
using System.Reflection;
using FendeVio.UI.Common.Extensions;
using FendeVio.Processing;
using FendeVio.Reports.Data;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.UI;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class FramingSystemAssemblyDetailViewModel : AssemblyDetailViewModelBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IAppService _appService;
        /// <summary>
        /// Choices for both glass stop selectors. LoadGlassStopAssemblies puts a "None" entry with
        /// a null Id first, and AddNewStopAssembly appends each stop it creates.
        /// </summary>
        public ObservableCollection<AssemblyBase> GlassStopAssemblies { get; } = new();

        // Backing fields
        private bool _isBusy;
        private bool _isSubReceptor;
        /// <summary>
        /// Holds VerticalTrim as it was when the sill flashing checkbox was last ticked, so
        /// unticking can restore it. It is null until the first tick in this instance.
        /// </summary>
        private double? _oldVerticalTrimValue;
        private bool _isEnabled;
        private bool _isEnabledSaving;
        /// <summary>
        /// Shared with the caller through the navigation request. New stop assemblies are added
        /// straight into its collections and its model.
        /// </summary>
        private  FramingSystemViewModel _framingSystem;
        private AssemblyBase _selectedGlassStopAssembly;
        private AssemblyBase _selectedSecondaryGlassStopAssembly;

        // Commands
        private DelegateCommand _editSpliceConfigurationCommand;
        private DelegateCommand<string> _addNewStopAssemblyCommand;

        public FramingSystemAssemblyDetailViewModel(
            IMessageDialog messageDialog,
            IFileService fileService,
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IDataCacheClient dataCacheClient,
            IAppService appService,
            IErrorLogger errorLogger,
            IJobOperationsService jobOperationsService)
            : base(messageDialog, fileService, localUserSettingsService, eventAggregator, apiClient, dataCacheClient, appService, errorLogger, jobOperationsService)
        {
            Title = "Framing System Assembly Details";
            _eventAggregator = eventAggregator;
            _dataCacheClient = dataCacheClient;
            _appService = appService;
        }

        /// <summary>
        /// Set near the end of a successful OnNavigatedTo, from the request's framing system.
        /// </summary>
        public FrameCategory FramingSystemCategory {get;private set;}

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool IsSubReceptor
        {
            get => _isSubReceptor;
            // The trim side effect runs before SetProperty, even when the value is unchanged, and
            // only while AutoUpdateVerticalTrimValueIsEnabled is true. Example: Profile 2.5 and
            // VerticalTrim 1.75. Ticking saves 1.75 and sets the trim to 2.5; unticking sets it
            // back to 1.75.
            set
            {
                if (AutoUpdateVerticalTrimValueIsEnabled && Assembly is ReceptorAssemblyViewModel receptorAssemblyViewModel)
                {
                    if (value)
                    {
                        _oldVerticalTrimValue = receptorAssemblyViewModel.VerticalTrim;
                        receptorAssemblyViewModel.VerticalTrim = receptorAssemblyViewModel.Profile;
                    }
                    else
                        receptorAssemblyViewModel.VerticalTrim = _oldVerticalTrimValue;
                }
                SetProperty(ref _isSubReceptor, value);
            }
        }

        /// <summary>
        /// Derives the checkbox state purely from Profile == VerticalTrim, and is always false for
        /// non-receptor assemblies. Callers switch off AutoUpdateVerticalTrimValueIsEnabled first,
        /// so the resulting IsSubReceptor write does not move VerticalTrim.
        /// </summary>
        public void RefreshIsSillFlashingCheckbox()
        {
            if (Assembly is ReceptorAssemblyViewModel receptorAssemblyViewModel)
                IsSubReceptor = receptorAssemblyViewModel.Profile == receptorAssemblyViewModel.VerticalTrim;
            else
                IsSubReceptor = false;
        }

        /// <summary>
        /// Gates the VerticalTrim side effect in IsSubReceptor. It is false while loading and
        /// during programmatic refreshes, so only user toggles change the trim.
        /// </summary>
        public bool AutoUpdateVerticalTrimValueIsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Recomputed on load and on every assembly property change. It is false only for an SSG
        /// assembly whose silicone width is out of range.
        /// </summary>
        public bool IsEnabledSaving
        {
            get => _isEnabledSaving;
            set => SetProperty(ref _isEnabledSaving, value);
        }

        public FramingSystemViewModel FramingSystem
        {
            get => _framingSystem;
            set => SetProperty(ref _framingSystem, value);
        }

        public AssemblyBase SelectedGlassStopAssembly
        {
            get => _selectedGlassStopAssembly;
            // Mirrors the selection into Assembly.GlassStopAssemblyId. Picking the "None" entry,
            // or null, also zeroes GlassStopSide and clears the secondary stop, which in turn
            // writes null into SecondaryGlassStopAssemblyId. When Assembly is null, only the
            // backing field changes.
            set
            {
                // Update only when the value actually changed (null-safe compare by Id)
                if (Assembly != null && Assembly.GlassStopAssemblyId != value?.Id)
                {
                    Assembly.GlassStopAssemblyId = value?.Id;

                    // Reset only when value is null or Id is null.
                    if (value?.Id == null)
                    {
                        Assembly.GlassStopSide = 0;
                        SelectedSecondaryGlassStopAssembly = null;
                    }
                }

                SetProperty(ref _selectedGlassStopAssembly, value);
            }

        }

        public AssemblyBase SelectedSecondaryGlassStopAssembly
        {
            get => _selectedSecondaryGlassStopAssembly;
            // Writes only the id into Assembly, when it differs. Unlike the primary setter, it has
            // no reset side effects.
            set
            {
                if (Assembly != null && Assembly.SecondaryGlassStopAssemblyId != value?.Id)
                    Assembly.SecondaryGlassStopAssemblyId = value?.Id;

                SetProperty(ref _selectedSecondaryGlassStopAssembly, value);
            }

        }

        #region Bindable Methods
        /// <summary>
        /// The Show* flags are computed from the selected part, so bindings must be told to re-read
        /// them whenever the selection changes.
        /// </summary>
        public override void OnSelectedAssemblyPartChanged()
        {
            RaisePropertyChanged(nameof(ShowSpacing));
            RaisePropertyChanged(nameof(ShowAddDeduct));
        }

        public override void OnSelectedSplicePartChanged()
        {
            RaisePropertyChanged(nameof(ShowSpliceAddDeduct));
            RaisePropertyChanged(nameof(ShowSpliceSpacing));
            RaisePropertyChanged(nameof(ShowSpliceQuantity));
        }

        /// <summary>
        /// AddSpace parts show the spacing editor. AddLength and Deduct parts show the add/deduct
        /// editor. A null part or a part with another handling shows neither.
        /// </summary>
        public bool ShowSpacing => SelectedAssemblyPart     is { Part: not null } && SelectedAssemblyPart.Part.Handling == PartHandling.AddSpace;
        public bool ShowAddDeduct => SelectedAssemblyPart   is { Part: not null } && SelectedAssemblyPart.Part.Handling is PartHandling.AddLength or PartHandling.Deduct;
        public bool ShowSpliceAddDeduct => SelectedSplicePart is { Part: not null } && SelectedSplicePart.Part.Handling is PartHandling.AddLength or PartHandling.Deduct;
        public bool ShowSpliceSpacing => SelectedSplicePart   is { Part: not null } && SelectedSplicePart.Part.Handling == PartHandling.AddSpace;
        /// <summary>
        /// Quantity is shown for any selected splice part, whatever its handling.
        /// </summary>
        public bool ShowSpliceQuantity => SelectedSplicePart != null;

        public DelegateCommand EditSpliceConfigurationCommand =>
            _editSpliceConfigurationCommand ??= new DelegateCommand(EditSpliceConfigurationCommandAction);

        /// <summary>
        /// Opens the splice configuration dialog for the current assembly. Missing FramingSystem,
        /// Assembly or VendorId is raised as an exception and shown in the message dialog instead
        /// of opening it.
        /// </summary>
        private void EditSpliceConfigurationCommandAction()
        {
            try
            {
                if (FramingSystem == null)
                    throw new InvalidOperationException("FramingSystem is null.");
                if (Assembly == null)
                    throw new InvalidOperationException("Assembly is null.");
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId is null.");

                bool hasFaceCovers = FramingSystem.HasFaceCovers;
                bool hasPressurePlates = FramingSystem.HasPressurePlates;
                SpliceConfigType spliceConfigType;

                // Continuous and Receptor assemblies use the head/sill splice type. Horizontal
                // mullion types use the pressure plate/cover type. Every other type falls back to
                // Vertical.
                if (Assembly.Type is AssemblyType.Continuous || Assembly.Type is AssemblyType.Receptor)
                    spliceConfigType = SpliceConfigType.ContinuousHeadAndSill;
                else if (AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(Assembly.Type))
                    spliceConfigType = SpliceConfigType.HorizontalPressurePlateAndCover;
                else
                    spliceConfigType = SpliceConfigType.Vertical;

                var request = new SpliceConfigurationNavigationRequest(
                    Assembly.SpliceConfigurationModel,
                    hasFaceCovers, hasPressurePlates,
                    VendorId, spliceConfigType);
                SpliceConfigurationModel spliceConfigurationModel = (SpliceConfigurationModel)WindowManager.ShowDialog(@"SpliceConfigurationView", request);
                // A null result means the dialog was cancelled, and the assembly keeps its
                // existing splice configuration.
                if (spliceConfigurationModel == null) return;

                Assembly.SpliceConfigurationModel = spliceConfigurationModel;
                // Pushes the new splice configuration from the view model down into the assembly
                // model.
                Assembly.UpdateModel();
            }
            catch (Exception ex) { messageDialog.ShowException(ex); }
        }

        public DelegateCommand<string> AddNewStopAssemblyCommand =>
            _addNewStopAssemblyCommand ??= new DelegateCommand<string>(AddNewStopAssembly);

        /// <summary>
        /// Creates a framing system stop, edits it in a nested detail dialog, then registers it and
        /// selects it. It is selected in the secondary slot when target is "Secondary" and in the
        /// primary slot for any other value. It is async void, so failures are only reported
        /// through the error logger.
        /// </summary>
        private async void AddNewStopAssembly(string target)
        {
            try
            {
                if (FramingSystem == null || Vendor == null || VendorId == null) return;

                var assemblyModel = AssemblyFactory.Create(AssemblyType.FramingSystemStop);

                // The number is based on the current stop count and is not checked for uniqueness.
                // With 3 stops the new one is named "Stop 4", even if that name is already used.
                int nextNumber = FramingSystem.StopAssemblies.Count + 1;
                var stopViewModel = AssemblyViewModelFactory.CreateForFramingSystem(
                    assemblyModel,
                    FramingSystem,
                    Vendor.IsMetric,
                    Parts);
                stopViewModel.Name = $"Stop {nextNumber}";

                var request = new FramingSystemAssemblyDetailNavigationRequest(VendorId, stopViewModel, Parts.ToList(), FramingSystem);

                var navigationParameters = new NavigationParameters
                {
                    { "request", request }
                };

                // A cancelled dialog, or a result that does not implement
                // IFramingSystemAssemblyViewModel, yields null.
                var framingSystemAssemblyViewModel = WindowManager.ShowDialog("FramingSystemAssemblyDetailView", navigationParameters) as IFramingSystemAssemblyViewModel;

                // Parts are reloaded from the cache before the cancel check, so the list is
                // refreshed whether or not a stop was created. With no dataset id, the current
                // list is kept.
                var datasetId = _appService.DatasetId;
                if (datasetId is not null)
                {
                    var parts = await _dataCacheClient.GetParts(VendorId, datasetId);
                    Parts.Clear();
                    Parts.AddRange(parts);
                }

                if (framingSystemAssemblyViewModel == null)
                    return;

                // The stop is added to the view model list, the underlying model list and the stop
                // list. The cast throws for a model that is not a FramingSystemAssembly, and that
                // error is caught and logged below.
                FramingSystem.Assemblies.Add(framingSystemAssemblyViewModel);
                FramingSystem.Model.Assemblies.Add((FramingSystemAssembly)framingSystemAssemblyViewModel.Model);

                FramingSystem.StopAssemblies.Add(framingSystemAssemblyViewModel);

                // Keyed by part number. When the parts list holds duplicate part numbers, the
                // first occurrence wins.
                FramingSystem.UpdatePartDetailsOfAssemblyParts(
                    Parts.GroupBy(p => p.PartNumber)
                        .ToDictionary(g => g.Key, g => g.First()));

                GlassStopAssemblies.Add(framingSystemAssemblyViewModel.Model);

                // Only adapter options of type Stop are repointed at the stop list, so they can
                // offer the new stop.
                foreach (var option in FramingSystem.StopAdapterOptions.Where(o => o.StopAdapterType == StopAdapterType.Stop))
                {
                    option.StopAdapterAssemblyOptions = FramingSystem.StopAssemblies;
                }

                if (target == "Secondary")
                {
                    SelectedSecondaryGlassStopAssembly = framingSystemAssemblyViewModel.Model;
                }
                else
                {
                    SelectedGlassStopAssembly = framingSystemAssemblyViewModel.Model;
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        public void OnNavigatedFrom(NavigationContext context)
        {
            UnsubscribeEventHandlers();
        }

        /// <summary>
        /// Always true, so Prism reuses this instance rather than creating a new one per
        /// navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext context) => true;

        /// <summary>
        /// Loads everything for the dialog from the "request" parameter. Any failure is logged and
        /// navigates back. The finally block still runs after that return, so auto-update,
        /// _isLoading and IsBusy are always restored.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            // Turned off so the checkbox refresh during loading cannot rewrite VerticalTrim. The
            // finally block turns it back on.
            AutoUpdateVerticalTrimValueIsEnabled = false;
            _isLoading = true;
            try
            {
                IsBusy = true;
 
                // A missing or null parameter fails on the first member access below, and that
                // path logs and goes back.
                var request = (FramingSystemAssemblyDetailNavigationRequest)context.Parameters["request"];
                AltTabReference = request.FromAltTab;

                Mode = request.Mode;
                VendorId = request.VendorId;
                FramingSystem = request.FramingSystem;

                // UserIsAdmin keeps its previous value when the thread principal is not a
                // ClaimsPrincipal.
                if (Thread.CurrentPrincipal is ClaimsPrincipal principal)
                    UserIsAdmin = principal.IsInRole(@"admin");

                // Vendor is needed before the assembly view model is built, because its IsMetric
                // flag is passed to the factory.
                Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);

                await LoadItems(request.Parts);

                // Only FramingSystemStop assemblies of the framing system can be chosen as glass
                // stops.
                var stopAssemblies = request.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.FramingSystemStop)
                    .Select(a => a.Model)
                    .ToList();

                // This runs before Assembly is assigned for this request. While Assembly is null,
                // the selection setters only store the chosen entries and skip their write-backs.
                // An id that matches no entry leaves that selection null.
                LoadGlassStopAssemblies(stopAssemblies, request.Assembly?.GlassStopAssemblyId, request.Assembly?.SecondaryGlassStopAssemblyId);

                // Creating new assembly
                if (Mode == ModificationMode.Create)
                {
                    if (request.Assembly == null)
                    {
                        // Create without a source assembly builds a fresh model of the requested
                        // type. Its name is the type name, made unique within the framing system.
                        var assemblyModel = AssemblyFactory.Create(request.AssemblyType);

                        assemblyModel.Name = GenerateUniqueAssemblyName(request.AssemblyType.GetName());
                        Assembly = AssemblyViewModelFactory.CreateForFramingSystem(assemblyModel, request.FramingSystem, Vendor.IsMetric, Parts);
                    }
                    else
                    {
                        // Guards the receptor-specific view model and code paths against a
                        // receptor-typed assembly that carries another model class.
                        if (request.Assembly.Type == AssemblyType.Receptor && request.Assembly.Model is not ReceptorAssembly)
                            throw new InvalidOperationException("The Detail view opened for a receptor type assembly, but the underlying model is not a 'ReceptorAssembly' class");

                        // Create with a source assembly duplicates it. The copy gets a fresh id,
                        // and its name is made unique by replacing any " (n)" suffix with the next
                        // free number.
                        var assemblyModel = request.Assembly.Model.DeepCopy();

                        // reset the id just in case.
                        assemblyModel.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
                        Assembly = AssemblyViewModelFactory.CreateForFramingSystem(assemblyModel, FramingSystem, Vendor.IsMetric, Parts);

                        string baseName = Assembly.Name ?? request.AssemblyType.GetName();
                        Assembly.Name = GenerateUniqueAssemblyName(baseName);
                    }

                    Title = @"Create " + Assembly.Name;
                }
                // Editing existing assembly
                else
                {
                    // Ensure that changes from previous window are incorporated into the assembly
                    request.Assembly.UpdateModel();

                    // Make a deep copy so that if the user cancels the editing it's easier to restore the state before editing
                    var assemblyModel = request.Assembly.Model.DeepCopy();

                    // Editing also works on a deep copy. The splice configuration is taken from
                    // the request's assembly view model rather than from the copied model.
                    Assembly = AssemblyViewModelFactory.CreateForFramingSystem(assemblyModel, FramingSystem, Vendor.IsMetric, Parts);

                    Assembly.SpliceConfigurationModel = request.Assembly.SpliceConfigurationModel;
                    Title = @"Edit Assembly - " + Assembly.Name;
                }

                // Load the CAD detail
                if (Assembly.DetailFilePath != null)
                {
                    // The header lookup compares FileName against the value GetActualCadDetailWrn
                    // derives from the stored path. When no header matches, an error toast is
                    // shown instead of loading the detail.
                    var actualWrn = GetActualCadDetailWrn(Assembly.DetailFilePath);
                    SelectedCadFileHeader = CadDetailHeaders.FirstOrDefault(h => h.FileName == actualWrn);

                    if (SelectedCadFileHeader != null)
                    {
                        // If the Design control is loaded always fetch it regardless of whether the datasource was changed
                        // Since we want ot support keeping the scene between navigations for a smooth user experience this
                        // is needed in case the user opens one from another dataset.
                        if (DesignProxy.IsInitialized)
                        {
                            FetchCadDetailAsynchronously();
                        }
                        // If the control is not loaded yet, do it once after loaded
                        else
                        {
                            // The design control is not ready yet, so the fetch is deferred to the
                            // callback the proxy invokes when the control attaches.
                            DesignProxy.OnControlAttached = () => FetchCadDetailAsynchronously();
                        }
                    }
                    else
                    {
                        // Adding a toast notification here will call the UI-Dispatcher to display the notification
                        // We need to save the current one before we do that to avoid a data race between the two threads
                        QuickToaster?.ShowError("The CAD Detail was not found on the server.");
                    }
                }

                // Subscribed after Assembly is built, so later edits re-run the save gate and the
                // checkbox refresh.
                if (Assembly is IFramingSystemAssemblyViewModel fsAssemblyForSave)
                {
                    fsAssemblyForSave.PropertyChanged += Assembly_PropertyChanged;
                    // For SSG assemblies, the silicone width must satisfy 0 <= width < Profile.
                    // With Profile 2.5, widths of 2.5 or -0.1 disable saving and 1.0 enables it.
                    // Non-SSG assemblies can always be saved.
                    if (fsAssemblyForSave.IsSsg)
                    {
                        if (fsAssemblyForSave.SiliconeWidth < 0 || fsAssemblyForSave.SiliconeWidth >= fsAssemblyForSave.Profile)
                        {
                            IsEnabledSaving = false;
                        }
                        else
                            IsEnabledSaving = true;
                    }
                    else
                        IsEnabledSaving = true;

                    // Sets the initial checkbox state from the loaded values while auto-update is
                    // still off, so the trim is left alone.
                    RefreshIsSillFlashingCheckbox();
                }

                FramingSystemCategory = request.FramingSystem.Category;
                // Called last, once Assembly, Parts and the category are in place.
                ExecuteNewAssemblyPartCommand();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
                WindowManager.GoBack();
                return;
            }
            finally
            {
                AutoUpdateVerticalTrimValueIsEnabled = true;
                _isLoading = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Re-applies the same SSG silicone width rule as OnNavigatedTo on every property change of
        /// the assembly.
        /// </summary>
        private void Assembly_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Assembly is IFramingSystemAssemblyViewModel fsAssemblyForSave && fsAssemblyForSave.IsSsg)
            {
                if (fsAssemblyForSave.SiliconeWidth < 0 || fsAssemblyForSave.SiliconeWidth >= fsAssemblyForSave.Profile)
                {
                    IsEnabledSaving = false;
                }
                else
                    IsEnabledSaving = true;
            }
            else
                IsEnabledSaving = true;

            // Refresh sill/flashing checkbox when Profile or VerticalTrim change
            if (e.PropertyName == nameof(IFramingSystemAssemblyViewModel.Profile) ||
                e.PropertyName == nameof(ReceptorAssemblyViewModel.VerticalTrim))
            {
                // Auto-update is switched off around the refresh so that deriving IsSubReceptor
                // does not write VerticalTrim. Such a write would raise this handler again and
                // could overwrite the value the user just entered.
                AutoUpdateVerticalTrimValueIsEnabled = false;
                RefreshIsSillFlashingCheckbox();
                AutoUpdateVerticalTrimValueIsEnabled = true;
            }
        }
        #endregion
        #region Unimplemented Functions

        public void EnableSpacing() { }
        public void EnableQuantity() { }
        public void EnableAddDeduct() { }
        #endregion

        #region Splice Functions

        public void EnableSpliceSpacing() { }
        public void EnableSpliceQuantity() { }
        public void EnableSpliceAddDeduct() { }
        #endregion

        /// <summary>
        /// Rebuilds the choices with the "None" entry first. Selections are only changed for ids
        /// that are not null, so a null id leaves the previous selection in place.
        /// </summary>
        public void LoadGlassStopAssemblies(List<AssemblyBase> glassStopAssemblies, string? glassStopAssemblyId, string? secondaryGlassStopAssemblyId = null)
        {
            GlassStopAssemblies.Clear();
            GlassStopAssemblies.Add(new FramingSystemAssembly { Id = null, Name = @"None" });
            GlassStopAssemblies.AddRange(glassStopAssemblies);

            if (glassStopAssemblyId != null)
                SelectedGlassStopAssembly = GlassStopAssemblies.FirstOrDefault(a => a.Id == glassStopAssemblyId);

            if (secondaryGlassStopAssemblyId != null)
                SelectedSecondaryGlassStopAssembly = GlassStopAssemblies.FirstOrDefault(a => a.Id == secondaryGlassStopAssemblyId);
        }

        /// <summary>
        /// Returns the base name without its " (n)" suffix when that core name is free. Otherwise
        /// it counts up from 2. Comparison ignores case. Example: with "Mullion" and "Mullion (2)"
        /// taken, the base "Mullion (2)" gives core "Mullion", then skips "Mullion (2)" and returns
        /// "Mullion (3)". Without a framing system, the base name is returned unchanged.
        /// </summary>
        private string GenerateUniqueAssemblyName(string baseName)
        {
            if (FramingSystem == null)
                return baseName;

            var existingNames = FramingSystem.Assemblies
                .Select(a => a.Name)
                .Where(n => n != null)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            string coreName = GetCoreNameWithoutSuffix(baseName);
            if (!existingNames.Contains(coreName))
                return coreName;

            int counter = 2;
            string candidateName;
            do
            {
                candidateName = $"{coreName} ({counter})";
                counter++;
            } while (existingNames.Contains(candidateName));
            return candidateName;
        }

        /// <summary>
        /// Strips a trailing " (n)" only when n parses as an int and the suffix does not start the
        /// string. "Sill (12)" has length 9 and the suffix at index 4, so Substring(6, 2) is "12"
        /// and the result is "Sill". "Sill ()" is returned unchanged.
        /// </summary>
        private static string GetCoreNameWithoutSuffix(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            int suffixIndex = name.LastIndexOf(@" (");
            if (suffixIndex > 0 && name.EndsWith(@")") &&
                int.TryParse(name.Substring(suffixIndex + 2, name.Length - suffixIndex - 3), out _))
            {
                return name.Substring(0, suffixIndex);
            }
            return name;
        }

        /// <summary>
        /// Matches case-insensitively against every assembly of the framing system, skipping the
        /// one whose Id equals excludeAssemblyId. A null or empty name never counts as a duplicate.
        /// </summary>
        private bool AssemblyNameExists(string name, string excludeAssemblyId = null)
        {
            if (FramingSystem == null || string.IsNullOrEmpty(name))
                return false;

            return FramingSystem.Assemblies
                .Any(a => a.Name != null
                          && a.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                          && a.Id != excludeAssemblyId);
        }
        /// <summary>
        /// On a duplicate name, the user is asked for a new name. Cancelling aborts the save. A
        /// blank entry keeps the old name and saves anyway, and a new name is not checked again.
        /// Errors are logged rather than rethrown.
        /// </summary>
        public override void Save()
        {
            try
            {
                if (Assembly == null)
                    throw new NullReferenceException(nameof(Assembly));

                // For edit mode, exclude the current assembly from duplicate check
                var excludeId = Mode == ModificationMode.Edit ? Assembly.Id : null;

                if (AssemblyNameExists(Assembly.Name, excludeId))
                {
                    var inputFields = new Dictionary<string, string> { { @"Name", Assembly.Name } };
                    var inputResult = messageDialog.InputModal(
                        "Duplicate Name Warning",
                        inputFields,
                        "Save",
                        $"An assembly named \"{Assembly.Name}\" already exists.\r\nWe recommend changing the name help track the differences.");

                    if (inputResult == null)
                        return; // Cancelled

                    if (inputResult.TryGetValue(@"Name", out string newName) && !string.IsNullOrWhiteSpace(newName))
                    {
                        Assembly.Name = newName;
                    }
                }

                base.Save();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        /// <summary>
        /// Reads a DWG stream with external references, layouts and proxy objects skipped and
        /// without simplification. DoWork parses the stream, then OpenTo loads the result into a
        /// new DesignDocument.
        /// </summary>
        private static DesignDocument ReadDwgFileToDocument(Stream stream)
        {
            DesignDocument document = new DesignDocument();

            ReadDWG reader = new ReadDWG(stream)
            {
                SkipExternalReferences = true,
                SkipLayouts = true,
                SkipProxies = true,
                Simplify = false
            };

            reader.DoWork();
            reader.OpenTo(document, null, false);

            return document;
        }

        /// <summary>
        /// Same as the DWG reader, except that the DXF reader has no proxy skipping set.
        /// </summary>
        private static DesignDocument ReadDxfFileToDocument(Stream stream)
        {
            DesignDocument document = new DesignDocument();

            ReadDXF reader = new ReadDXF(stream)
            {
                SkipExternalReferences = true,
                SkipLayouts = true,
                Simplify = false
            };

            reader.DoWork();
            reader.OpenTo(document, null, false);

            return document;
        }
    }
}
