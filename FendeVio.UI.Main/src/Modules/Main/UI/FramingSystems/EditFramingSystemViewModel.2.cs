/*
 * Drives the window that edits one framing system, either a vendor catalog entry or the copy held
 * by the open job: it loads the system on navigation, exposes its assemblies, parts and
 * stop-adapter options to the view, and writes the result back on save or sync. _OnNavigatedTo has
 * to run first, because it sets Scope, Vendor, the part collections filled by RefreshParts and the
 * FramingSystem wrapper that the commands read, and the commands guard against those still being
 * null. Assembly add, paste and delete keep FramingSystem.Assemblies and
 * FramingSystem.Model.Assemblies in step. A JSON snapshot taken by SetUnmodifiedState is compared
 * in ConfirmNavigationRequest to detect unsaved changes. Save goes to the catalog API or to the
 * job cache depending on Scope, while Sync pushes a job system into the vendor catalog and relinks
 * it through OriginalId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using FluentValidation;
using ValvoTec.Controls;
using CalvaVex.MVVM.Base;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Json;
using FendeVio.Models.SimpleTypes;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Services.Constants;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.LinealComponents;
using FendeVio.Modules.Main.UI.MullionPreview;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;
using FendeVio.UI.Main.UI.Feedback;
using BaseViewModel = FendeVio.Modules.Main.BaseViewModel;

namespace FendeVio.Modules.Main.UI.FramingSystems;

public class EditFramingSystemViewModel : BaseViewModel.FractionViewModel, IWindowManagerAware, IRegionManagerAware,  INavigationAware, IToasterAware, IConfirmNavigationRequest
{
  /// <summary>
  /// Holds the assembly captured by CopyAssembly until PasteAssembly uses it; the setter keeps
  /// CopyExists equal to whether a copy is held, so bindings on CopyExists follow every assignment,
  /// including the reset to null after a paste.
  /// </summary>
  public IFramingSystemAssemblyViewModel CopiedAssembly
  {
    get => _copiedAssembly;
    set
    {
      SetProperty(ref _copiedAssembly, value);
      CopyExists = CopiedAssembly != null;
    }
  }

  private IFramingSystemAssemblyViewModel _copiedAssembly;

  public DelegateCommand<AssemblyClickedEventArgs> CopyAssemblyCommand =>
    _copyAssemblyCommand ?? (_copyAssemblyCommand = new DelegateCommand<AssemblyClickedEventArgs>(CopyAssembly));

  private DelegateCommand<AssemblyClickedEventArgs> _copyAssemblyCommand;

  /// <summary>
  /// Captures the clicked assembly for a later paste. The model is deep-copied and wrapped in a
  /// fresh view model for the current system, so later edits to the source don't reach the copy;
  /// the copy gets a new ObjectId and a name suffix, e.g. "Head 1" becomes "Head 1 - copy". The
  /// early returns sit inside try, so finally still clears IsBusy.
  /// </summary>
  private void CopyAssembly(AssemblyClickedEventArgs e)
  {
    IsBusy = true;

    try
    {
      if (FramingSystem == null)
        return;

      if (Vendor == null)
        return;

      if (Parts == null)
        return;

      // The cast assumes the clicked assembly belongs to a framing system; any other kind throws
      // InvalidCastException, which the catch logs.
      var assembly = (IFramingSystemAssemblyViewModel)e.Assembly;

      CopiedAssembly =
      AssemblyViewModelFactory.CreateForFramingSystem(
      assembly.Model.DeepCopy(), FramingSystem, Vendor.IsMetric, Parts);

      // A new Id keeps the copy from sharing the Id of the assembly it was taken from once it is
      // pasted into the same system.
      CopiedAssembly.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
      CopiedAssembly.Name += " - copy";

      QuickToaster.ShowSuccess("Copied:\r\n" + CopiedAssembly.Name);
    }
    catch (Exception ex)
    {
      _errorLogger.Catch(ex);
      return;
    }
    finally
    {
      IsBusy = false;
    }
  }
  
  /// <summary>
  /// Mirrors CopiedAssembly != null; it is written by that property's setter rather than computed,
  /// so it raises its own change notification.
  /// </summary>
  public bool CopyExists
  {
    get => _copyExists;
    set => SetProperty(ref _copyExists, value);
  }
  private bool _copyExists;

  public DelegateCommand<PasteAssemblyClickedEventArgs> PasteAssemblyCommand =>
    _pasteAssemblyCommand??(_pasteAssemblyCommand = new DelegateCommand<PasteAssemblyClickedEventArgs>(PasteAssembly));

  /// <summary>
  /// Builds a brand-new assembly of the type given by the paste event (e.Type), which may differ
  /// from the copied assembly's type, and moves settings from CopiedAssembly onto it. Which
  /// settings carry over depends on the target type, so pasting into a Sill copies only the
  /// Sill-related glass bites. It is async void because it is a command handler; exceptions are
  /// logged and finally clears IsBusy.
  /// </summary>
  private async void PasteAssembly(PasteAssemblyClickedEventArgs e)
  {
    IsBusy = true;
    
    try
    {
      if (CopiedAssembly == null) { return; }

      if (FramingSystem == null)
        return;

      if (Vendor == null)
        return;

      if (Parts == null)
        return;

      var newAssembly =

        AssemblyViewModelFactory.CreateForFramingSystem(
          AssemblyFactory.Create(e.Type), FramingSystem, Vendor.IsMetric, Parts);

      //This is for Detail Image Path
      newAssembly.Name = CopiedAssembly.Name;
      // Order comes from the caller's count, e.g. an AssemblyCount of 4 gives the pasted assembly
      // Order 4.
      newAssembly.Order = e.AssemblyCount;
      newAssembly.DetailFilePath = CopiedAssembly.DetailFilePath;

      // Part rows carry their own AssemblyType; they are retagged to the target type so rows
      // copied from one type match the assembly type they are pasted into.
      foreach (var assemblyPart in CopiedAssembly.AssemblyParts)
      {
          if (assemblyPart.Model.AssemblyType != newAssembly.Type)
          {
              assemblyPart.Model.AssemblyType = newAssembly.Type;
          }
      }


      // The same part view model instances held by CopiedAssembly are added, not copies of them;
      // CopiedAssembly is cleared after a successful paste, so those instances end up in one
      // pasted assembly.
      foreach (var part in CopiedAssembly.AssemblyParts)
      {
          newAssembly.AssemblyParts.Add(part);
      }

      foreach (var part in CopiedAssembly.SplicedParts)
      {
              newAssembly.SplicedParts.Add(part);
      }

      foreach (var part in CopiedAssembly.EndDamParts)
      {
              newAssembly.EndDamParts.Add(part);
      }

      // Profile and default glass bites are copied for every target type, unlike the type-specific
      // values below.
      newAssembly.Profile = CopiedAssembly.Profile;
      newAssembly.DefaultHorizontalGlassBite = CopiedAssembly.DefaultHorizontalGlassBite;
      newAssembly.DefaultVerticalGlassBite = CopiedAssembly.DefaultVerticalGlassBite;

      // The splice configuration is deep-copied, so splice edits on the pasted assembly stay
      // separate. A null SpliceConfigurationModel on the copy stays null.
      newAssembly.SpliceConfigurationModel = CopiedAssembly.SpliceConfigurationModel?.DeepCopy();

        // A receptor target gets only VerticalTrim, and only when the copy is also a receptor; if
        // the copy is not a receptor the pattern match fails and the target falls into the else-if
        // like any type other than StopAdapter, receiving the glass-stop, gap and add values.
        if (newAssembly is ReceptorAssemblyViewModel newAssemblyOfTypeReceptor 
            && CopiedAssembly is ReceptorAssemblyViewModel copiedAssemblyOfTypeReceptor)
        {
            newAssemblyOfTypeReceptor.VerticalTrim = copiedAssemblyOfTypeReceptor.VerticalTrim;
        }
        else if (newAssembly.Type != AssemblyType.StopAdapter)
        {
            newAssembly.GlassStopAssemblyId = CopiedAssembly.GlassStopAssemblyId;
            newAssembly.GlassStopSide = CopiedAssembly.GlassStopSide;
            newAssembly.SecondaryGlassStopAssemblyId = CopiedAssembly.SecondaryGlassStopAssemblyId;
            newAssembly.ContinuousType = CopiedAssembly.ContinuousType;
            newAssembly.PressurePlateGapAtEnds = CopiedAssembly.PressurePlateGapAtEnds;
            newAssembly.FaceCoverGapAtEnds = CopiedAssembly.FaceCoverGapAtEnds;
            newAssembly.HorizontalPressurePlateAdd = CopiedAssembly.HorizontalPressurePlateAdd;
            newAssembly.HorizontalFaceCoverAdd = CopiedAssembly.HorizontalFaceCoverAdd;
 
        }
        



        // SSG splice flags are copied only onto horizontal targets and only when the copy had a
        // splice configuration, the same condition under which SpliceConfigurationModel above is
        // non-null.
        if (newAssembly.IsHorizontalAssembly && CopiedAssembly.SpliceConfigurationModel != null){
            newAssembly.SplicePressurePlateAtEverySsg = CopiedAssembly.SplicePressurePlateAtEverySsg;
            newAssembly.SpliceFaceCoverAtEverySsg = CopiedAssembly.SpliceFaceCoverAtEverySsg;
        }

        // Each branch copies the glass bites for certain edges: Head the bottom, Sill the top,
        // Horizontal top and bottom, LeftJamb the right, RightJamb the left, Vertical left and
        // right. Types not named in this chain get no glass bite, SSG or silicone values from the
        // copy.
        if (newAssembly.Type == AssemblyType.Head)
        {
            newAssembly.Reveal = CopiedAssembly.Reveal;
            newAssembly.IsSsg = CopiedAssembly.IsSsg;
            newAssembly.GlassBiteBottom = CopiedAssembly.GlassBiteBottom;
            newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
        }
        else if (newAssembly.Type == AssemblyType.Sill)
        {
            newAssembly.Reveal = CopiedAssembly.Reveal;
            newAssembly.IsSsg = CopiedAssembly.IsSsg;
            newAssembly.GlassBiteTop = CopiedAssembly.GlassBiteTop;
            newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
        }
        else if (newAssembly.Type == AssemblyType.Horizontal)
        {
            newAssembly.GlassBiteBottom = CopiedAssembly.GlassBiteBottom;
            newAssembly.IsSsg = CopiedAssembly.IsSsg;
            newAssembly.GlassBiteTop = CopiedAssembly.GlassBiteTop;
            newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
        }
        else if (newAssembly.Type == AssemblyType.LeftJamb)
        {
            newAssembly.IsSsg = CopiedAssembly.IsSsg;
            newAssembly.GlassBiteRight = CopiedAssembly.GlassBiteRight;
            newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
        }
        else if (newAssembly.Type == AssemblyType.RightJamb)
        {
            newAssembly.IsSsg = CopiedAssembly.IsSsg;
            newAssembly.GlassBiteLeft = CopiedAssembly.GlassBiteLeft;
            newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
        }
        else if (newAssembly.Type == AssemblyType.Vertical)
        {
            newAssembly.GlassBiteLeft = CopiedAssembly.GlassBiteLeft;
            newAssembly.GlassBiteRight = CopiedAssembly.GlassBiteRight;
            newAssembly.IsSsg = CopiedAssembly.IsSsg;
            newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
            // Vertical is the only branch that carries the head and sill interruption flags.
            newAssembly.DoesNotInterruptHead = CopiedAssembly.DoesNotInterruptHead;
            newAssembly.DoesNotInterruptSill = CopiedAssembly.DoesNotInterruptSill;
        }
        else if (newAssembly.Type == AssemblyType.SillDam || newAssembly.Type == AssemblyType.HeadDam)
        {
            newAssembly.AddLengthForEndDams = CopiedAssembly.AddLengthForEndDams;
        }

      // UpdateModel is called on the finished view model before its Model is added to the system's
      // model list below.
      newAssembly.UpdateModel();

      // e.NewAssembly hands the result back to the command's caller; both the view model list and
      // the model list receive it so they stay in step, as AddAssembly adds and AssemblyDeleted
      // removes from both.
      e.NewAssembly = newAssembly;
      FramingSystem.Assemblies.Add(newAssembly);
      FramingSystem.Model.Assemblies.Add(newAssembly.Model);
      // Part details are refreshed only once RefreshParts has built the lookup.
      if (PartsByPartNumber != null)
        FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);

      // RefreshParts reloads the parts cache and replaces every part collection the view binds to.
      await RefreshParts();

      QuickToaster.ShowSuccess("Pasted:\r\n" + newAssembly.Name);

      // Clearing the copy also sets CopyExists to false through the setter.
      CopiedAssembly = null;

    }
    catch (Exception ex)
    {
      _errorLogger.Catch(ex);
      return;
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Shown until _OnNavigatedTo sets a title from the mode and the loaded system.
  /// </summary>
  private string _title = "Edit Frame - Loading";
  
  /// <summary>
  /// Raised by _OnNavigatedTo just before it adds the assembly type requested in the navigation
  /// request, so a listener can switch tabs first.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.OrderingRules",
    "SA1201:Elements should appear in the correct order", Justification = "Reviewed. Suppression is OK here.")]
  public event EventHandler SwapTabs;

/// <summary>
/// Stores the injected services and builds the dropdown source lists once. It subscribes to
/// ActiveJobChanged so the permission-derived properties are re-announced when the active job
/// changes. RegionManager, WindowManager and the three toasters start null and have to be assigned
/// through their public setters before the commands that use them run.
/// </summary>
public EditFramingSystemViewModel(IAppService appService, IJobOperationsService jobOperationsService,
                                    IEventAggregator eventAggregator, IApiClient apiClient,
    ILocalUserSettingsService localUserSettingsService, IErrorLogger errorLogger,
    IDataCacheClient dataCacheClient, IMessageDialog messageDialog,
    IEditorPermissionContext editorPermissionContext, IErrorContext errorContext,
      IExtensionService extensionService,
      IWindowNavigationService windowNavigationService)
      : base( localUserSettingsService, eventAggregator)
  {
    _appService = appService;
    _jobOperationsService = jobOperationsService;
      _eventAggregator = eventAggregator;
      _apiClient = apiClient;
    _errorLogger = errorLogger;
    _dataCacheClient = dataCacheClient;
    _messageDialog = messageDialog;
    _editorPermissionContext = editorPermissionContext;
      _errorContext = errorContext;
      _extensionService = extensionService;
      _windowNavigationService = windowNavigationService;
      _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;

    _frameTypes = DropdownItem.GetFramingSystemTypes().ToList();
    _frameCategories = DropdownItem.GetFramingSystemCategories().ToList();
    _glassPositions = GlassPosition.GetPositions().ToList();
    _glazingMethods = DropdownItem.GetGlazingMethods().ToList();
    SsgTypes = typeof(FendeVio.Models.SsgTypesEnum).ToList();

    RegionManager = null;
    WindowManager = null;

    Toaster = null;
    ToasterQuickTip = null;
    QuickToaster = null;
  }

  public IRegionManager RegionManager { get; set; }

  public IWindowManager WindowManager { get; set; }

  private readonly IAppService _appService;
  private readonly IJobOperationsService _jobOperationsService;
  private readonly IEventAggregator _eventAggregator;
  private readonly IApiClient _apiClient;
  private readonly IDataCacheClient _dataCacheClient;
  private readonly IErrorLogger _errorLogger;
  private readonly IMessageDialog _messageDialog;
  private readonly IEditorPermissionContext _editorPermissionContext;
  private readonly IErrorContext _errorContext;
  private readonly IExtensionService _extensionService;
  private readonly IWindowNavigationService _windowNavigationService;
  private int _tabIndex;
  private Vendor _vendor;
  private bool _isCatalogSystem;
  private bool _showSyncButton;
  private List<DropdownItem> _frameTypes;
  private List<DropdownItem> _frameCategories;
  private List<GlassPosition> _glassPositions;
  private List<DropdownItem> _glazingMethods;
  private FramingSystemViewModel _framingSystem;
  private bool _isBusy;
  private bool _isCancel;
  private string _busyMessage;
  private ModificationMode _mode;
  private ObservableCollection<Part> _countParts;
  private ObservableCollection<Part> _extrusionParts;
  private ObservableCollection<Part> _linealParts;
  private ObservableCollection<PartListLookupItem> _partsList;
  private ObservableCollection<Part> _parts;
  private IReadOnlyDictionary<string, Finish> _finishesById;
  private IAssemblyViewModel _lastFocusedAssembly;
  private DelegateCommand _saveMethodChangedCommand;
  private DelegateCommand<string> _openUrlCommand;
  private DelegateCommand _cancelCommand;
  private DelegateCommand _saveCommand;
    private DelegateCommand _openFabricationViewCommand;
      private DelegateCommand _openProfileImportCommand;
  private DelegateCommand _reportIssueCommand;
  private DelegateCommand _syncCommand;
  private DelegateCommand<string> _deleteSAOCommand;
  private DelegateCommand<AddingNewAssemblyEventArgs> _addingAssemblyCommand;
  private DelegateCommand<AssemblyDeletedEventArgs> _assemblyDeletedCommand;
  private DelegateCommand<AssemblyClickedEventArgs> _editAssemblyCommand;
  private DelegateCommand _createPartForAssemblyCommand;
  private DelegateCommand<IFramingSystemAssemblyViewModel> _assemblyGotFocusCommand;
  private DelegateCommand<AddingNewPartEventArgs> _createNewPartCommand;
  private DelegateCommand<string> _addNewAssemblyByComboBoxCommand;
  /// <summary>
  /// Set by ConfirmNavigationRequest: true when the user refused to leave with unsaved changes,
  /// false when leaving went ahead. Save reads it to decide whether to show the parent toast.
  /// </summary>
  private bool _frameHasUnsavedChanges;
  private DelegateCommand _addSAOCommand;
  private bool _hasErrors;
  private JointMappingView _jointMappingView;
  /// <summary>
  /// Joint configurations taken from the previous JointMappingView when it is replaced; once set,
  /// the JointMappingView setter restores from it for every later view instead of loading from the
  /// model.
  /// </summary>
  private List<JointConfigurationViewModel> _cachedJointConfigurations;
  private bool _isBetaEnabled;

  public ToastNotifications.Notifier Toaster { get; set; }

  /// <summary>
  /// Comes from the navigation request; Save and CreateNewCatalogFramingSystem report their results
  /// to it, while the other messages go to QuickToaster.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.OrderingRules",
    "SA1201:Elements should appear in the correct order", Justification = "Reviewed. Suppression is OK here.")]
  public ToastNotifications.Notifier ParentToaster { get; set; }

  public ToastNotifications.Notifier ToasterQuickTip { get; set; }

  /// <summary>
  /// Used for in-editor messages such as copy, paste, validation errors, deletion and sync results.
  /// </summary>
  public ToastNotifications.Notifier QuickToaster { get; set; }
  public IMessageDialog MessageDialog => _messageDialog;

  /// <summary>
  /// Keeps joint configurations when the view is replaced. Before the old view is dropped its
  /// configurations are copied into _cachedJointConfigurations; the new view is then refilled from
  /// that cache, with each configuration pointed at the new view's SecondaryAssemblyOptions so it
  /// doesn't keep the old view's list. With no cache yet, the view is loaded from the model's
  /// JointAssemblies, which covers a view created after _OnNavigatedTo finished; with neither
  /// source, the view is left as it came.
  /// </summary>
  public JointMappingView JointMappingView
  {
    get => _jointMappingView;
    set
    {
      // Save existing joint configurations before replacing
      if (_jointMappingView != null)
      {
        // A new list is made so that clearing the old view's collection later doesn't empty the
        // cache.
        _cachedJointConfigurations = new List<JointConfigurationViewModel>(_jointMappingView.JointConfigurations);
      }

      _jointMappingView = value;

      // Restore and finish loading if we have a new view and cached configurations
      if (_jointMappingView != null)
      {
        if (_cachedJointConfigurations != null)
        {
          // Clear any existing configurations from the new view
          _jointMappingView.JointConfigurations.Clear();

          // Re-add the JointConfigurationViewModels with fresh SecondaryAssemblyOptions
          foreach (var jointConfig in _cachedJointConfigurations)
          {
            jointConfig.SecondaryAssemblyOptions = _jointMappingView.SecondaryAssemblyOptions;
            _jointMappingView.JointConfigurations.Add(jointConfig);
          }
        }
        else if (FramingSystem?.Model?.JointAssemblies != null && PartsByPartNumber != null)
        {
          // This handles the case where OnNavigatedTo completed before the view was created
          _jointMappingView.LoadJointAssemblies(FramingSystem.Model.JointAssemblies, PartsByPartNumber);
        }
      }
    }
  }

  /// <summary>
  /// Builds a new list on every read, so raising PropertyChanged for it makes bindings fetch
  /// entries that reflect the current assemblies. Entries are of three kinds: divider rows whose
  /// AssemblyId is "HEADER_DIVIDER" or "DIVIDER", group rows with a null AssemblyId described by
  /// AssemblyTypes or, for the edge and receptor rows whose type list is empty, only by
  /// DisplayName, and specific rows carrying a real assembly Id.
  /// </summary>
  public List<AssemblyOption> PrimaryAssemblyOptions
  {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules",
    "SA1513:Closing brace should be followed by blank line", Justification = "Reviewed. Suppression is OK here.")]
    get
    {
      // The fixed part holds 23 entries; with a loaded system a "Specific Assemblies" divider and
      // one row per qualifying assembly follow, e.g. three qualifying assemblies give 27 entries.
      var options = new List<AssemblyOption>
      {
        // Header for assembly groups
        new AssemblyOption
        {
          DisplayName = "Groups of Assemblies",
          AssemblyId = "HEADER_DIVIDER",
          AssemblyTypes = new List<AssemblyType>(),
          AssemblyDetails = null
        },

        // \"Any\" option
        new AssemblyOption
        {
          DisplayName = "Any",
          AssemblyId = null,
          AssemblyTypes = new List<AssemblyType>(),
          AssemblyDetails = "Matches any assembly type"
        },
        new AssemblyOption
        {
          DisplayName = "All Horizontal",
          AssemblyId = null,
          AssemblyTypes = new List<AssemblyType> { AssemblyType.Head, AssemblyType.Sill, AssemblyType.Horizontal },
          AssemblyDetails = "Includes: Horizontal, Head, Sill, assemblies"
        },
        new AssemblyOption
        {
            DisplayName = "All Intermediate Horizontals",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.Horizontal },
            AssemblyDetails = "Includes: Horizontal assemblies only"
        },
        new AssemblyOption
        {
            DisplayName = "All Heads",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.Head },
            AssemblyDetails = "Includes: Head assemblies only"
        },
        new AssemblyOption
        {
            DisplayName = "All Door Heads",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.DoorHeader },
            AssemblyDetails = "Includes: Door Header assemblies only (entrances without a transom)"
        },
        new AssemblyOption
        {
            DisplayName = "All Transom Heads",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.TransomHeader },
            AssemblyDetails = "Includes: Transom Header assemblies only (entrances with a transom)"
        },
        new AssemblyOption
        {
            DisplayName = "All Sills",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.Sill },
            AssemblyDetails = "Includes: Sill assemblies only"
        },
        new AssemblyOption
        {
          DisplayName = "All Vertical",
          AssemblyId = null,
          AssemblyTypes = new List<AssemblyType> { AssemblyType.Vertical, AssemblyType.LeftJamb, AssemblyType.RightJamb },
          AssemblyDetails = "Includes: Vertical, Left Jamb, and Right Jamb assemblies"
        },
        new AssemblyOption
        {
            DisplayName = "All Intermediate Verticals",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.Vertical },
            AssemblyDetails = "Includes: Vertical assemblies only"
        },
        new AssemblyOption
        {
            DisplayName = "All Jambs",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftJamb, AssemblyType.RightJamb },
            AssemblyDetails = "Includes: Left Jamb and Right Jamb assemblies"
        },
        new AssemblyOption
        {
            DisplayName = "All Left Jambs",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftJamb },
            AssemblyDetails = "Includes: Left Jamb assemblies only"
        },
        new AssemblyOption
        {
            DisplayName = "All Right Jambs",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType> { AssemblyType.RightJamb },
            AssemblyDetails = "Includes: Right Jamb assemblies only"
        },

        // Opening Edges (filtered by linkage in combobox)
        new AssemblyOption
        {
          DisplayName = "Opening Edges",
          AssemblyId = "DIVIDER",
          AssemblyTypes = new List<AssemblyType>(),
          AssemblyDetails = null
        },
        new AssemblyOption
        {
            DisplayName = "All Opening Edges",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals at any opening edge (top, bottom, left, right)"
        },
        new AssemblyOption
        {
            DisplayName = "Top Edge",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals at the top edge of the opening"
        },
        new AssemblyOption
        {
            DisplayName = "Bottom Edge",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals at the bottom edge of the opening"
        },
        new AssemblyOption
        {
            DisplayName = "Left Edge",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals at the left edge of the opening"
        },
        new AssemblyOption
        {
            DisplayName = "Right Edge",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals at the right edge of the opening"
        },

        // Receptor Joints (filtered by assembly type in combobox)
        new AssemblyOption
        {
          DisplayName = "Receptor Joints",
          AssemblyId = "DIVIDER",
          AssemblyTypes = new List<AssemblyType>(),
          AssemblyDetails = null
        },
        new AssemblyOption
        {
            DisplayName = "All Receptors",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals meeting continuous head or sill receptors"
        },
        new AssemblyOption
        {
            DisplayName = "Head Receptors",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals meeting continuous head receptors"
        },
        new AssemblyOption
        {
            DisplayName = "Sill Receptors",
            AssemblyId = null,
            AssemblyTypes = new List<AssemblyType>(),
            AssemblyDetails = "Matches verticals meeting continuous sill receptors"
        }
      };

      // Add specific assemblies if available
      if (FramingSystem?.Assemblies != null)
      {
        // Add header for specific assemblies
        options.Add(new AssemblyOption
        {
          DisplayName = "Specific Assemblies",
          AssemblyId = "DIVIDER",
          AssemblyTypes = new List<AssemblyType>(),
          AssemblyDetails = null
        });

        // Dam assemblies are excluded and only vertical or horizontal mullion types are offered;
        // each row's AssemblyTypes holds just that assembly's own type.
        var specificAssemblies = FramingSystem.Assemblies
          .Where(a => a.Type != AssemblyType.HeadDam && a.Type != AssemblyType.SillDam)
          .Where(a => AssemblyBaseWithProfile.IsATypeOfVerticalMullion(a.Type) || AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(a.Type))
          .Select(a => new AssemblyOption
          {
            DisplayName = a.Name,
            AssemblyId = a.Id,
            AssemblyTypes = new List<AssemblyType> { a.Type },
            AssemblyDetails = null
          }).ToList();
        options.AddRange(specificAssemblies);
      }

      return options;
    }
  }

    /// <summary>
    /// Reads PrimaryAssemblyOptions, so each read returns another freshly built list with the same
    /// entries, not the same list instance.
    /// </summary>
    public List<AssemblyOption> SecondaryAssemblyOptions => PrimaryAssemblyOptions;

  public bool IsBetaEnabled
  {
      get => _isBetaEnabled;
      set => SetProperty(ref _isBetaEnabled, value);
  }

  /// <summary>
  /// Null until a Vendor is loaded, which many guards below rely on.
  /// </summary>
  public string VendorId => Vendor?.Id;

  // Enum constants
  public IEnumerable<EnumItem> SsgTypes { get; }

  // Properties for UI
  public ObjectScope Scope { get; private set; }

  /// <summary>
  /// Catalog scope (All) needs catalog edit rights; any other scope is treated as the active job
  /// and needs job edit rights. Being computed, it is announced by hand from
  /// OnActiveJobPermissionChanged and _OnNavigatedTo.
  /// </summary>
  public bool CanSaveCurrentScope =>
    Scope == ObjectScope.All
      ? _editorPermissionContext.CanEditCatalog
      : _editorPermissionContext.CanEditActiveJob;

  public bool CanSyncToCatalog =>
    _editorPermissionContext.CanEditCatalog;

  /// <summary>
  /// Returns null when saving is allowed, which HasSaveDisabledReason turns into false; otherwise
  /// the message picks catalog or job wording with the same Scope test as CanSaveCurrentScope.
  /// </summary>
  public string SaveDisabledReason
  {
    get
    {
      if (CanSaveCurrentScope)
        return null;

      return Scope == ObjectScope.All
        ? "You don't have permission to edit the catalog."
        : "You don't have permission to edit this job.";
    }
  }

  /// <summary>
  /// Null when catalog edit rights are present; Sync writes to the catalog, so there is no job
  /// variant of this message.
  /// </summary>
  public string SyncDisabledReason
  {
    get
    {
      if (CanSyncToCatalog)
        return null;

      return "You don't have permission to edit the catalog.";
    }
  }

        /// <summary>
        /// A blank Id on either the vendor or the framing system yields the same save prompt; a
        /// system in Create mode has a null Id, so it lands here until it is saved.
        /// </summary>
        public string FabricationViewDisabledReason
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Vendor?.Id))
                    return "Save this framing system before opening the Fabrication view.";

                if (string.IsNullOrWhiteSpace(FramingSystem?.Id))
                    return "Save this framing system before opening the Fabrication view.";

                return null;
            }
        }

        public bool HasFabricationViewDisabledReason => FabricationViewDisabledReason != null;

        /// <summary>
        /// DeveloperToolsEnabled from the base class is checked first, so with developer tools off
        /// the extension service is not queried.
        /// </summary>
        public bool IsFabricationViewAvailable
        {
            get
            {
                if (!DeveloperToolsEnabled)
                    return false;

                return _extensionService.IsExtensionAvailable("fendevio.fabricate");
            }
        }

  public bool HasSaveDisabledReason => SaveDisabledReason != null;

  public bool HasSyncDisabledReason => SyncDisabledReason != null;

  /// <summary>
  /// The permission properties are computed from _editorPermissionContext and hold no stored value,
  /// so each one must be announced by hand. The null-conditional calls notify only commands already
  /// created; a command built later evaluates CanExecute fresh.
  /// </summary>
  private void OnActiveJobPermissionChanged(object sender, EventArgs e)
  {
    RaisePropertyChanged(nameof(CanSaveCurrentScope));
    RaisePropertyChanged(nameof(CanSyncToCatalog));
    RaisePropertyChanged(nameof(SaveDisabledReason));
    RaisePropertyChanged(nameof(SyncDisabledReason));
    RaisePropertyChanged(nameof(HasSaveDisabledReason));
    RaisePropertyChanged(nameof(HasSyncDisabledReason));

    _saveCommand?.RaiseCanExecuteChanged();
    _syncCommand?.RaiseCanExecuteChanged();
  }

  /// <summary>
  /// JSON snapshot from SetUnmodifiedState; ConfirmNavigationRequest compares it with a
  /// serialization of the current model.
  /// </summary>
  public string FrameUnmodified { get; set; }
  public bool? IsPredefinedSystem { get; private set; }
  /// <summary>
  /// Set in _OnNavigatedTo from OriginalId: true when there is no OriginalId or it resolves in the
  /// public catalog, false when it is found in this vendor's catalog or the public lookup throws.
  /// Sync uses it to choose between creating and updating a catalog entry.
  /// </summary>
  public bool? IsOriginalFramePredefinedSystem { get; private set; }
  public EditFramingSystemNavigationRequest NavigationRequest { get; private set; }

  public Elevation ElevationContext { get; set; }

  public int TabIndex
  {
    get => _tabIndex;
    set => SetProperty(ref _tabIndex, value);
  }

  /// <summary>
  /// Lookup rebuilt by RefreshParts; null until the first refresh, which is why several methods
  /// check it before building or updating assemblies.
  /// </summary>
  public Dictionary<string, Part> PartsByPartNumber { get; private set; }
  /// <summary>
  /// Assembly type the navigation request asks to add right after loading; null means none.
  /// </summary>
  public AssemblyType? NewAssembly { get; private set; }

  public Vendor Vendor
  {
    get => _vendor;
    set => SetProperty(ref _vendor, value);
  }

  public bool IsCatalogSystem
  {
    get => _isCatalogSystem;
    set => SetProperty(ref _isCatalogSystem, value);
  }

  public bool ShowSyncButton
  {
    get => _showSyncButton;
    set => SetProperty(ref _showSyncButton, value);
  }

  public string Title
  {
    get => _title;
    set => SetProperty(ref _title, value);
  }

  public List<DropdownItem> FrameTypes
  {
    get => _frameTypes;
    set => SetProperty(ref _frameTypes, value);
  }

  public List<DropdownItem> FrameCategories
  {
    get => _frameCategories;
    set => SetProperty(ref _frameCategories, value);
  }

  public List<GlassPosition> GlassPositions
  {
    get => _glassPositions;
    set => SetProperty(ref _glassPositions, value);
  }

  public List<DropdownItem> GlazingMethods
  {
    get => _glazingMethods;
    set => SetProperty(ref _glazingMethods, value);
  }

  /// <summary>
  /// Moves the PropertyChanged handler from the old wrapper to the new one, so only the current
  /// system reports HasErrors and Assemblies changes here. The option lists are re-announced
  /// because their content depends on the system's assemblies.
  /// </summary>
  public FramingSystemViewModel FramingSystem
  {
    get => _framingSystem;
    set
    {
      if (_framingSystem != null)
        _framingSystem.PropertyChanged -= FramingSystem_PropertyChanged;

      SetProperty(ref _framingSystem, value);

      if (_framingSystem != null)
        _framingSystem.PropertyChanged += FramingSystem_PropertyChanged;

      RaisePropertyChanged(nameof(SecondaryAssemblyOptions));
      RaisePropertyChanged(nameof(PrimaryAssemblyOptions));
    }
  }

  /// <summary>
  /// Observed by SaveCommand, SyncCommand and OpenFabricationViewCommand, so every change re-checks
  /// whether they can run.
  /// </summary>
  public bool IsBusy
  {
    get => _isBusy;
    set
    {
      SetProperty(ref _isBusy, value);
    }
  }

  public bool IsCancel
  {
    get => _isCancel;
    set => SetProperty(ref _isCancel, value);
  }

  public string BusyMessage
  {
    get => _busyMessage;
    set => SetProperty(ref _busyMessage, value);
  }

  /// <summary>
  /// Save can switch this from Update to Create when a predefined system is saved as a copy, which
  /// then changes the save branch and the toast text.
  /// </summary>
  public ModificationMode Mode
  {
    get => _mode;
    set => SetProperty(ref _mode, value);
  }

  public ObservableCollection<Part> CountParts
  {
    get => _countParts;
    set => SetProperty(ref _countParts, value);
  }

  public ObservableCollection<Part> ExtrusionParts
  {
    get => _extrusionParts;
    set => SetProperty(ref _extrusionParts, value);
  }

  public ObservableCollection<Part> LinealParts
  {
    get => _linealParts;
    set => SetProperty(ref _linealParts, value);
  }

  public ObservableCollection<PartListLookupItem> PartsList
  {
    get => _partsList;
    set => SetProperty(ref _partsList, value);
  }

  public ObservableCollection<Part> Parts
  {
    get => _parts;
    set => SetProperty(ref _parts, value);
  }

  public IReadOnlyDictionary<string, Finish> FinishesById
  {
    get => _finishesById;
    set => SetProperty(ref _finishesById, value);
  }

  /// <summary>
  /// Set by AssemblyGotFocusCommand; each change re-queries CreateNewPartCommand's CanExecute.
  /// </summary>
  public IAssemblyViewModel LastFocusedAssembly
  {
    get => _lastFocusedAssembly;
    set
    {
      SetProperty(ref _lastFocusedAssembly, value);
      CreateNewPartCommand.RaiseCanExecuteChanged();
    }
  }

  /// <summary>
  /// Returning false tells Prism not to reuse this instance for another navigation request, so each
  /// request gets a fresh editor.
  /// </summary>
  public bool IsNavigationTarget(NavigationContext navigationContext) => false;

  /// <summary>
  /// Undoes the navigation setup: the error-context scope, both event subscriptions and the
  /// FramingSystem handler, then publishes a null change-log target.
  /// </summary>
  public void OnNavigatedFrom(NavigationContext navigationContext)
  {
    _errorContext.ClearScope(this);
    _eventAggregator.GetEvent<PartAddedEvent>().Unsubscribe(OnPartAdded);
    _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnCatalogPartSaved);
    if (FramingSystem != null)
      FramingSystem.PropertyChanged -= FramingSystem_PropertyChanged;
    ClearChangeLogTarget();
  }

  /// <summary>
  /// Prism calls this without awaiting, so it is async void and handles its own errors: an
  /// exception is logged and the window goes back. Subscriptions are made before loading so parts
  /// added or saved elsewhere during the load still reach this editor; catalog part saves are
  /// delivered on the UI thread because their handler changes bound collections.
  /// </summary>
  public async void OnNavigatedTo(NavigationContext navigationContext)
  {
    BusyMessage = "Loading...";
    IsBusy = true;

    try
    {
        // The cast requires the BetaEnabled application resource to exist and hold a bool;
        // otherwise it throws and the catch below navigates back.
        IsBetaEnabled = (bool)Application.Current.Resources["BetaEnabled"];
     
        _eventAggregator.GetEvent<PartAddedEvent>().Subscribe(OnPartAdded);
      _eventAggregator.GetEvent<PartSavedEvent>()
        .Subscribe(OnCatalogPartSaved, ThreadOption.UIThread);
      await _OnNavigatedTo(navigationContext);
    }
    catch (Exception ex)
    {
      await _errorLogger.Catch(ex);
      WindowManager.GoBack();
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Loads the editor in a fixed order: request fields and permissions, the vendor, the system
  /// model, parts, finishes, the FramingSystem wrapper, joint assemblies, the predefined-origin
  /// flag, the unmodified snapshot and any requested new assembly. Parts must come before the
  /// wrapper because FramingSystemViewModel takes PartsByPartNumber. Its own errors are logged
  /// through Catch2 and the window goes back, so the catch in OnNavigatedTo sees failures from its
  /// earlier steps.
  /// </summary>
  public async Task _OnNavigatedTo(NavigationContext navigationContext)
  {
    try
    {
      try
      {
        IsBusy = true;

        // A stored object of another type makes the cast throw; a null request is rejected just
        // below.
        var request = (EditFramingSystemNavigationRequest)navigationContext.Parameters["request"];
        if (request == null)
          throw new InvalidOperationException("No request object given to EditFramingSystemNavigationRequest.");

        TabIndex = request.TabIndex;
        Mode = request.Mode;
        Scope = request.TargetScope;
        ElevationContext = request.ElevationContext;
        // The change-log target is published before the slow loads with only the request's Id or a
        // placeholder name; PublishChangeLogTarget replaces it once the model is loaded.
        PublishInitialChangeLogTarget(request);
        // Scope has just been set and CanSaveCurrentScope depends on it, so the derived values and
        // command states are refreshed here.
        RaisePropertyChanged(nameof(CanSaveCurrentScope));
        RaisePropertyChanged(nameof(SaveDisabledReason));
        RaisePropertyChanged(nameof(HasSaveDisabledReason));
        _saveCommand?.RaiseCanExecuteChanged();
        _syncCommand?.RaiseCanExecuteChanged();
        // Job scope takes the vendor from the open job, catalog scope fetches it by the request's
        // VendorId, and any other scope throws.
        if (Scope == ObjectScope.Job)
        {
          if (_appService.Job == null)
            throw new InvalidOperationException("Cannot edit a job framing system. The current job is null.");

          Vendor = _appService.Job.Vendor;
        }
        else if (Scope == ObjectScope.All)
          Vendor = await _apiClient.Vendors.GetByIdAsync(request.VendorId);
        else
          throw new Exception("Invalid scope for framing system edit.");

        IsPredefinedSystem = request.IsPredefined;
        NavigationRequest = request;
        ParentToaster = request.ParentToaster;
        NewAssembly = request.NewAssembly;

        if (Vendor == null)
          throw new NullReferenceException("Vendor is null. Cannot complete OnNavigatedTo().");

        _errorContext.SetScope(this, "EditFramingSystem",
          new Dictionary<string, object>
          {
            ["FramingSystem.Mode"] = Mode.ToString(),
            ["FramingSystem.Scope"] = Scope.ToString(),
            ["FramingSystem.VendorId"] = Vendor.Id,
            ["FramingSystem.VendorName"] = Vendor.Name,
            ["FramingSystem.FrameId"] = request.FrameId ?? "(new)"
          });

        // Create builds either a copy of an existing system (when FrameId is given) or an empty
        // one and stamps it with this vendor and dataset; Update loads the stored system; any
        // other mode is refused.
        FramingSystem theSystemModel;
        if (request.Mode == ModificationMode.Create)
        {
          if (request.TargetScope == ObjectScope.Job)
            throw new NotSupportedException("Cannot create a new framing system with Job scope.");

          if (request.FrameId != null)
          {
            theSystemModel = await GetSystemToCopy(request);
            Title = "New Framing System (Copy)";
            theSystemModel.Id = null; // Reset ID to ensure new entry gets "created"
          }
          else
          {
            theSystemModel = CreateNewEmptyFramingSystem();
            Title = "New Framing System";
          }

          if (VendorId == null)
            throw new NullReferenceException(nameof(VendorId));

          theSystemModel.VendorId = VendorId;
          theSystemModel.DatasetId = _appService.DatasetId;
        }
        else if (request.Mode == ModificationMode.Update)
        {
          theSystemModel = await GetSystemToEdit(request);
          Title = "Framing System - " + theSystemModel.Description;

          // Only job-scoped systems show the Sync button, since Sync pushes a job system to the
          // catalog.
          if (request.TargetScope == ObjectScope.Job)
            ShowSyncButton = true;
        }
        else
          throw new NotSupportedException("ReadOnly mode is not supported in EditFramingSystemView");

        await RefreshParts();

        // ToDictionary throws if two finishes share an Id, which fails the whole load.
        var finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);
        FinishesById = finishes.ToDictionary(f => f.Id);

        if (PartsByPartNumber == null)
          throw new NullReferenceException("PartsByPartNumber is not set");

        FramingSystem = new FramingSystemViewModel(theSystemModel, PartsByPartNumber, Vendor.IsMetric);

        // Only Update validates on load; a created or copied system is not validated here and is
        // checked by Save.
        if (request.Mode == ModificationMode.Update)
          FramingSystem.Validate();

        FramingSystem.PropertyChanged += FramingSystem_PropertyChanged;

        // Load joint assemblies into JointMappingView if it exists
        if (JointMappingView != null && FramingSystem.Model.JointAssemblies != null && FramingSystem.Model.JointAssemblies.Any())
        {
          // If the view is created after this point instead, the JointMappingView setter loads the
          // same data from the model.
          JointMappingView.LoadJointAssemblies(FramingSystem.Model.JointAssemblies, PartsByPartNumber);
        }

        // Determine whether the original system came from the public (predefined) catalog.
        var originalId = FramingSystem.Model.OriginalId;
        // An OriginalId found in this vendor's catalog marks a user system; otherwise the public
        // catalog is asked, and a throw from that call counts as not found. A null result without
        // a throw leaves the flag unchanged, and a system with no OriginalId counts as predefined.
        if (originalId != null) {
          var vendorFrames = await _apiClient.FramingSystems.GetAllByVendorIdAsync(VendorId);
          var foundFrame =
            vendorFrames?.FirstOrDefault(fs => fs.Id == originalId);

          //Check this vendor's catalog
          if (foundFrame != null) {
            IsOriginalFramePredefinedSystem = false;
          }
          else {
            // Not in this vendor's catalog, check public catalog
            try {
              var publicFrame = await _apiClient.FramingSystems.GetPredefinedAsync(originalId);
              if (publicFrame != null) {
                IsOriginalFramePredefinedSystem = true;
              }
            }
            catch {
              // Not found in public catalog either.
              IsOriginalFramePredefinedSystem = false;
            }
          }
        }
        else { IsOriginalFramePredefinedSystem = true;
        }

        // The snapshot is taken after the wrapper is built, so the comparison baseline is the
        // model as loaded.
        SetUnmodifiedState(FramingSystem.Model);

        PublishChangeLogTarget();

        // AddAssemblyType is not awaited; it sets and clears IsBusy and logs its errors on its
        // own.
        if (NewAssembly != null)
        {
          SwapTabs?.Invoke(this, new EventArgs());

          AddAssemblyType(NewAssembly);
        }

      }
      catch (Exception ex)
      {
        _errorLogger.Catch2(ex, true);
        WindowManager.GoBack();
      }
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Records the comparison baseline. It serializes system, which may be a different object from
  /// FramingSystem.Model (Save passes the model returned by the API after a create), then copies
  /// that object's Id and LastModified onto FramingSystem.Model so those two fields match the
  /// snapshot; otherwise the edited model would keep a null Id or an older LastModified and compare
  /// as changed.
  /// </summary>
  private void SetUnmodifiedState(FramingSystem system)
  {
    if (system == null) throw new ArgumentNullException(nameof(system));
    if (FramingSystem == null) throw new InvalidOperationException("FramingSystem must be set");

    FrameUnmodified = JsonConvert.SerializeObject(system, CreateSerializerSettingsForFrameCompare());

    // Need to record the ID and LastModified differently, to avoid a mod flip-flop:
    FramingSystem.Model.Id = system.Id;
    FramingSystem.Model.LastModified = system.LastModified;
  }

  /// <summary>
  /// Builds new settings on each call; the snapshot and ConfirmNavigationRequest must use the same
  /// converters, or their JSON text could differ for an unchanged model.
  /// </summary>
  private static JsonSerializerSettings CreateSerializerSettingsForFrameCompare() =>
    new()
    {
      Converters =
        {
          new AssemblyPartConverter(), new AssemblyBaseConverter(), new FendeVioResourceNameConverter()
        }
    };

  /// <summary>
  /// Job scope returns a deep copy of the job's system, so edits stay off the job until
  /// UpdateSystem applies them; catalog scope fetches from the predefined endpoint when the request
  /// flags the system as predefined and from the vendor catalog otherwise. A system missing from
  /// the job throws with both Ids in the message.
  /// </summary>
  private async Task<FramingSystem> GetSystemToEdit(EditFramingSystemNavigationRequest request)
  {
    if (request.FrameId == null)
      throw new InvalidOperationException(
        "Edit mode was requested, but the FrameId is null. A FrameId must be provided to know what to edit.");

    //this will give a copy of the system, so we don't accidentally modify the original.
    if (request.TargetScope == ObjectScope.Job)
    {
      if (_appService.Job == null)
        throw new InvalidOperationException("Cannot edit a job framing system. The current job is null.");

      var targetFrame =
        _appService.Job.FramingSystems.FirstOrDefault(fs => fs.Id == request.FrameId);

      if (targetFrame == null)
        throw new Exception(
          $"A framing system with Id '{request.FrameId}' was not found in the job '{_appService.Job.Id}'.");

      return targetFrame.DeepCopy();
    }

    if (request.IsPredefined == true)
      return await _apiClient.FramingSystems.GetPredefinedAsync(request.FrameId);

    return await _apiClient.FramingSystems.GetAsync(request.FrameId);
  }

  /// <summary>
  /// Defaults for a new system: standard category, "Other" for the glazing method, glass position
  /// and type, and wall jambs interrupting both head and sill.
  /// </summary>
  private static FramingSystem CreateNewEmptyFramingSystem() =>
    new()
    {
      Category = FrameCategory.Standard,
      GlazingMethod = "Other",
      GlassPosition = "Other",
      Type = "Other",
      WallJambsInterruptHead = true,
      WallJambsInterruptSill = true
    };

  /// <summary>
  /// Copying from a job is refused; UserCatalog reads the vendor catalog and every other source
  /// reads the public catalog. A null result throws, so the caller never wraps a missing system.
  /// </summary>
  private async Task<FramingSystem> GetSystemToCopy(EditFramingSystemNavigationRequest request)
  {
    if (request.CopySource == VendorObjectCopySource.Job)
      throw new NotSupportedException("Copying a framing system from a job is not supported");

    FramingSystem theSystemModel;

    if (request.CopySource == VendorObjectCopySource.UserCatalog)
    {
      theSystemModel = await _apiClient.FramingSystems.GetAsync(request.FrameId);
      if (theSystemModel == null)
        throw new Exception("Framing system with ID '" + request.FrameId +
                            "' not found in the user's catalog.");
    }
    else
    {
      theSystemModel = await _apiClient.FramingSystems.GetPredefinedAsync(request.FrameId);
      if (theSystemModel == null)
        throw new Exception("Framing system with ID '" + request.FrameId +
                            "' not found in the public catalog.");
    }

    return theSystemModel;
  }

  /// <summary>
  /// Only two property names matter: HasErrors re-checks SaveCommand, and Assemblies rebuilds both
  /// option lists.
  /// </summary>
  private void FramingSystem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
    if (e.PropertyName == nameof(FramingSystem.HasErrors))
    {
      SaveCommand.RaiseCanExecuteChanged();
    }

    if (e.PropertyName == nameof(FramingSystem.Assemblies))
    {
      RaisePropertyChanged(nameof(SecondaryAssemblyOptions));
      RaisePropertyChanged(nameof(PrimaryAssemblyOptions));
    }
  }

  public DelegateCommand SaveMethodChangedCommand
  {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules",
    "SA1116:Split parameters should start on line after declaration", Justification = "Reviewed. Suppression is OK here.")]
    get => _saveMethodChangedCommand ?? (_saveMethodChangedCommand = new DelegateCommand(SaveMethodChangedCommandAction));
  }

  /// <summary>
  /// Saves at once only when IsCatalogSystem is true; otherwise nothing happens until an explicit
  /// Save.
  /// </summary>
  private void SaveMethodChangedCommandAction()
  {
    if (IsCatalogSystem)
      SaveCommand.Execute();
  }

  public DelegateCommand<string> OpenUrlCommand =>
    _openUrlCommand ?? (_openUrlCommand = new DelegateCommand<string>(OpenUrl));

  /// <summary>
  /// UseShellExecute lets the operating system open the string with its default handler, such as a
  /// browser for a web address; a null or empty string does nothing.
  /// </summary>
  private void OpenUrl(string url)
  {
    if (!string.IsNullOrEmpty(url))
    {
      Process.Start(new ProcessStartInfo {FileName = url, UseShellExecute = true});
    }
  }

  public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

  /// <summary>
  /// Failures from GoBack are passed to the error logger instead of escaping the command.
  /// </summary>
  private void Cancel()
  {
    try
    {
      WindowManager.GoBack();
    }
    catch (Exception ex)
    {
      _errorLogger.Catch(ex, false);
    }
  }

  /// <summary>
  /// ObservesProperty re-evaluates CanSave whenever HasErrors, FramingSystem or IsBusy raise a
  /// change; changes to FramingSystem.HasErrors arrive through FramingSystem_PropertyChanged
  /// instead.
  /// </summary>
  public DelegateCommand SaveCommand =>
    _saveCommand ?? (_saveCommand =
      new DelegateCommand(Save, CanSave)
        .ObservesProperty(() => HasErrors)
        .ObservesProperty(() => FramingSystem)
        .ObservesProperty(() => IsBusy));

  /// <summary>
  /// Blocks saving while the system or this view model reports errors, while an operation is busy,
  /// or when the user lacks rights for the current scope.
  /// </summary>
  private bool CanSave()
  {
    if (FramingSystem == null || FramingSystem.HasErrors || HasErrors || IsBusy)
      return false;

    return CanSaveCurrentScope;
  }

    /// <summary>
    /// Re-checks CanOpenFabricationView when Vendor, FramingSystem or IsBusy change; the async
    /// lambda runs OpenFabricationViewAsync, which handles its own errors.
    /// </summary>
    public DelegateCommand OpenFabricationViewCommand =>
        _openFabricationViewCommand ?? (_openFabricationViewCommand = new DelegateCommand(
            async () => await OpenFabricationViewAsync(),
            CanOpenFabricationView)
            .ObservesProperty(() => Vendor)
            .ObservesProperty(() => FramingSystem)
            .ObservesProperty(() => IsBusy));

    private bool CanOpenFabricationView()
    {
        return !IsBusy
            && FabricationViewDisabledReason == null
            && DeveloperToolsEnabled;
    }

    /// <summary>
    /// Returns before setting IsBusy when either Id is missing. Ensures the fabrication extension
    /// is loaded, then shows the configuration window with both Ids and deep copies of the vendor
    /// and system, so that window works on its own copies rather than the objects this editor binds
    /// to.
    /// </summary>
    private async Task OpenFabricationViewAsync()
    {
        if (Vendor?.Id == null || FramingSystem?.Id == null)
            return;

        try
        {
            IsBusy = true;

            if (!await EnsureFabricateExtensionLoadedAsync())
                return;

            var parameters = new NavigationParameters
            {
                { "smartConfigVendorId", Vendor.Id },
                { "smartConfigFramingSystemId", FramingSystem.Id },
                { "smartConfigVendor", Vendor.DeepCopy() },
                { "smartConfigFramingSystem", FramingSystem.Model.DeepCopy() }
            };
            // Use a non-region view, as this will be considered a modal dialog window.
            WindowManager.Show("SmartConfigView", parameters);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Returns true at once when the extension is already loaded. If it isn't among the discovered
    /// extensions, discovery runs once more and the lookup is repeated; still missing, or failing
    /// to load, shows a message and returns false, and the caller then opens no window.
    /// </summary>
    private async Task<bool> EnsureFabricateExtensionLoadedAsync()
    {
        if (_extensionService.IsExtensionLoaded("fendevio.fabricate"))
            return true;

        if (!_extensionService.GetDiscoveredExtensions().TryGetValue("fendevio.fabricate", out var extension))
        {
            await _extensionService.DiscoverExtensionsAsync();
            _extensionService.GetDiscoveredExtensions().TryGetValue("fendevio.fabricate", out extension);
        }

        if (extension == null)
        {
            _messageDialog.ShowMessage("The Fabrication extension isn't installed.", "Fabrication unavailable");
            return false;
        }

        var loaded = await _extensionService.LoadExtensionAsync(extension);
        if (!loaded)
        {
            _messageDialog.ShowMessage("The Fabrication extension failed to load.", "Fabrication unavailable");
            return false;
        }

        return true;
    }

    public DelegateCommand OpenProfileImportCommand =>
      _openProfileImportCommand ?? (_openProfileImportCommand = new DelegateCommand(OpenProfileImport));

    /// <summary>
    /// Does nothing unless a vendor is loaded and IsFabricationViewAvailable is true, which ties
    /// profile import to developer tools and the extension.
    /// </summary>
    private void OpenProfileImport()
    {
      if (VendorId == null || !IsFabricationViewAvailable)
        return;

      try
      {
        PartsWindowNavigation.Open(_windowNavigationService, _eventAggregator,
          new RequestOpenPartsWindowEventArgs(PartsWindowTab.ProfileImport, VendorId));
      }
      catch (Exception ex)
      {
        _errorLogger.Catch2(ex, true);
      }
    }

  /// <summary>
  /// Same checks as CanSave, except the rights always come from the catalog, since Sync writes to
  /// the catalog API.
  /// </summary>
  private bool CanSync()
  {
    if (FramingSystem == null || FramingSystem.HasErrors || HasErrors || IsBusy)
      return false;

    return CanSyncToCatalog;
  }

  /// <summary>
  /// Runs the save pipeline: drop empty part rows, validate parts, confirm incomplete joints, write
  /// view state into the model, offer a copy for predefined systems, validate the system, then
  /// update or create and navigate back with the stored model. Each failing check shows a message
  /// and returns, and finally clears IsBusy on every path.
  /// </summary>
  private async void Save()
  {
    try
    {
      BusyMessage = "Saving...";
      IsBusy = true;

      if (FramingSystem == null)
        throw new NullReferenceException("FramingSystem is null. Cannot execute SaveAction().");

      if (VendorId == null)
        throw new NullReferenceException("VendorId is null. Cannot execute SaveAction().");

      if (Vendor == null)
        throw new NullReferenceException("Vendor is null. Cannot execute SaveAction().");

      //Remove any assembly parts that do not have a part number.
      foreach (var assembly in FramingSystem.Assemblies)
      foreach (var assemblyPart in assembly.AssemblyParts.ToList())
        if (assemblyPart.Part == null)
          assembly.AssemblyParts.Remove(assemblyPart);

      // Validate assemblies
      var hasAssemblyError = false;
      // Part errors are gathered into one message under the "Assembly Error" heading, each
      // assembly part error as "assembly name:part number:message", e.g. "Head 1:P-100:<message>";
      // hasAssemblyError records that at least one was found.
      var errorString = new StringBuilder();
      errorString.AppendLine("Assembly Error");
      foreach (var assembly in FramingSystem.Assemblies)
      foreach (var assemblyPart in assembly.AssemblyParts)
        if (assemblyPart != null && !assemblyPart.Validate())
          foreach (var error in assemblyPart.GetAllErrors())
          {
            errorString.AppendLine($"{assembly.Name}:{assemblyPart.DisplayPartNumber}:{error.ErrorMessage}");
            if (!hasAssemblyError)
              hasAssemblyError = true;
          }

      // Validate accessory list parts that have a part.
      foreach (var accessoryList in FramingSystem.AccessoryLists)
      foreach (var partToRemove in accessoryList.AccessoryParts.Where(p => p.Part != null).ToList())
        if (!partToRemove.Validate())
        {
          // Accessory and lineal rows without a Part are skipped by the Where filter and not
          // validated; each invalid row adds one line naming its part number.
          errorString.AppendLine($"Accessory List {partToRemove.PartNumber} contains an error.");
          if (!hasAssemblyError)
            hasAssemblyError = true;
        }


      // Validate lineal list parts that have a part.
      foreach (var accessoryList in FramingSystem.LinealComponents)
      foreach (var partToRemove in accessoryList.Parts.Where(p => p.Part != null).ToList())
        if (!partToRemove.Validate())
        {
          errorString.AppendLine($"Lineal List {partToRemove.PartNumber} contains an error.");
          if (!hasAssemblyError)
            hasAssemblyError = true;
        }

      // One toast lists every collected error and nothing is written.
      if (hasAssemblyError)
      {
        QuickToaster.ShowError(errorString.ToString());
        return;
      }


      // Check for incomplete joint configurations before saving
      if (JointMappingView != null)
      {
        // A null collection counts as empty. Configurations that fail MeetsSaveCriteria are listed
        // with 1-based numbers, e.g. the second incomplete one reads "Configuration 2: ...", and
        // declining the prompt stops the save.
        var jointConfigs = JointMappingView.JointConfigurations?.ToList() ?? new List<JointConfigurationViewModel>();
        var incompleteConfigs = jointConfigs.Where(config => !config.MeetsSaveCriteria()).ToList();

        if (incompleteConfigs.Any())
        {
          var incompleteDetails = incompleteConfigs.Select((config, index) =>
            $"Configuration {index + 1}: {config.GetValidationMessage()}").ToList();

          var message = $"The following joint configurations are incomplete and will be excluded from save:\n\n{string.Join("\n", incompleteDetails)}\n\nDo you want to continue saving?";

          if (!_messageDialog.Prompt(message, "Incomplete Joint Configurations"))
            return;
        }
      }

      // UpdateModel receives JointMappingView, which is null when no joint view has been created.
      FramingSystem.UpdateModel(JointMappingView);

      if (Mode == ModificationMode.Update)
        // When saving from the 'all frames' list, provide the option to make a copy when the system is predefined.
        if (IsPredefinedSystem == true)
        {
          // Accepting replaces the editor's system with a deep copy that points back to the
          // predefined system through OriginalId, has no Id, belongs to this vendor and dataset,
          // and switches Mode to Create so the code below creates it rather than updating the
          // predefined system. Declining stops the save.
          if (_messageDialog.Prompt(
            "This system came from the Examplesoft Catalog. This will be saved as a separate copy to your catalog? Both will appear in the full list. Continue?",
            "Create copy?"))
          {
            var predefinedCopy = FramingSystem.Model.DeepCopy();
            predefinedCopy.OriginalId = FramingSystem.Model.Id;
            predefinedCopy.Id = null;
            predefinedCopy.VendorId = VendorId;
            predefinedCopy.DatasetId = _appService.DatasetId;

            if (PartsByPartNumber == null)
              throw new NullReferenceException("PartsByPartNumber is null. Cannot execute SaveAction().");

            // Assigning FramingSystem moves the PropertyChanged handler and re-announces the
            // option lists.
            FramingSystem = new FramingSystemViewModel(predefinedCopy, PartsByPartNumber, Vendor.IsMetric);
            Mode = ModificationMode.Create;
          }
          else
            return;
        }

      // Only the first error is shown, with its property name, e.g. "Field 'X' is invalid:
      // <message>".
      if (!FramingSystem.Validate())
      {
        var firstError = FramingSystem.GetAllErrors().First();
        QuickToaster.ShowError("Field '" + firstError.PropertyName + "' is invalid: " + firstError.ErrorMessage);
        return;
      }

      var framingSystemModel = FramingSystem.Model;
      framingSystemModel.LastModified = DateTime.UtcNow; // Record last modified.

      if (Mode == ModificationMode.Update) // if its not an update, then its create, and we ignore IDs.
      {
        // UpdateSystem returns false only when the user cancels the elevation-impact prompt; the
        // editor then stays open with its changes.
        if (!await UpdateSystem(framingSystemModel))
          return;

        // The baseline is refreshed before GoBack, so an unsaved-changes check against the saved
        // state finds no difference.
        SetUnmodifiedState(framingSystemModel);
        WindowManager.GoBack(framingSystemModel);
      }
      else
      {
        // Save the data using the API.
        var savedModel = await _apiClient.FramingSystems.CreateAsync(framingSystemModel);

        // SetUnmodifiedState takes Id and LastModified from the model returned by the API and
        // copies them onto the edited model.
        SetUnmodifiedState(savedModel);
        WindowManager.GoBack(savedModel);
      }

      // The parent toast is skipped when the last navigation check ended with the user refusing to
      // leave. Mode is read after any switch to Create, so a predefined system saved as a copy
      // reports "Created".
      if (ParentToaster != null && _frameHasUnsavedChanges == false)
      {
        if (Scope == ObjectScope.Job)
          ParentToaster.ShowInformation("Job System Updated : \r\n(" + framingSystemModel.Description + ")",
            new MessageOptions {FreezeOnMouseEnter = false});

        else if (Scope == ObjectScope.All && Mode == ModificationMode.Update)
          ParentToaster.ShowSuccess("Catalog System Updated : \r\n(" + framingSystemModel.Description + ")",
            new MessageOptions {FreezeOnMouseEnter = false});

        else if (Scope == ObjectScope.All && Mode == ModificationMode.Create)
          ParentToaster.ShowSuccess("Catalog System Created : \r\n(" + framingSystemModel.Description + ")",
            new MessageOptions {FreezeOnMouseEnter = false});
      }
    }
    catch (Exception ex)
    {
      await _errorLogger.Catch(ex);
    }
    finally
    {
      IsBusy = false;
    }
  }

  public DelegateCommand ReportIssueCommand =>
    _reportIssueCommand ?? (_reportIssueCommand = new DelegateCommand(ReportIssue));

  /// <summary>
  /// Each value is read with null-conditional access, so the report dialog can open before a vendor
  /// or system has loaded.
  /// </summary>
  private void ReportIssue()
  {
    var parameters = new NavigationParameters
    {
      {"request", new SystemConfigurationIssueReportNavigationRequest(Vendor?.Name, FramingSystem?.Description, IsPredefinedSystem) }
    };

    WindowManager.ShowDialog("SystemConfigurationIssueReportView", parameters);
  }

  /// <summary>
  /// Observes the same properties as SaveCommand; CanSync asks for catalog edit rights instead of
  /// scope rights.
  /// </summary>
  public DelegateCommand SyncCommand
  {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules",
          "SA1116:Split parameters should start on line after declaration", Justification = "Reviewed. Suppression is OK here.")]
    get => _syncCommand ?? (_syncCommand = new DelegateCommand(Sync, CanSync)
      .ObservesProperty(() => HasErrors)
      .ObservesProperty(() => FramingSystem)
      .ObservesProperty(() => IsBusy));
  }

  //The Sync button only exists on Job framing systems.
  private async void Sync()
  {
    // Pushes the job's system into the vendor catalog. After writing editor state into the model,
    // the path depends on OriginalId: with none, the user is asked before a new catalog system is
    // created; when the original is predefined, a catalog copy is created and the job system
    // relinked to it; when the original is in this vendor's catalog it is overwritten after
    // confirmation; otherwise a new catalog system is created without a prompt, keeping the old
    // OriginalId.
    try
    {
      IsBusy = true;
      if (FramingSystem == null)
      {
        QuickToaster?.ShowError("Something went wrong with updating the Catalog System.", new MessageOptions { FreezeOnMouseEnter = false });
        return;
      }

      // UpdateModel runs first so the catalog receives the current editor state, not the last
      // saved one.
      FramingSystem.UpdateModel(JointMappingView);

      var originalId = FramingSystem.Model.OriginalId;

      if (originalId != null)
      {
        // If this is a predefined system, we can't sync it because it doesn't exist in the vendor's catalog.
        // Instead, we'll prompt the user to create a new catalog entry.
        if (IsOriginalFramePredefinedSystem == true)
        {
          if (_messageDialog.Prompt("This system came from the Examplesoft Catalog. This will be saved as a separate copy to your catalog? And this job will reference it. Continue?", "Create Catalog System?"))
          {
            //copy view of current framingsytem and modify it to be a predefined system for the catalog.
            var job = _appService.Job ?? throw new NullReferenceException("Job is null");
            var predefinedCopy = FramingSystem.Model.DeepCopy();
            // The job name is appended, e.g. "Series A" in job "Tower" becomes "Series A - Tower".
            predefinedCopy.Description = predefinedCopy.Description + " - " + job.Name;
            predefinedCopy.OriginalId = originalId;
            predefinedCopy.Id = null;
            predefinedCopy.VendorId = VendorId ?? throw new NullReferenceException("VendorId is null");
            predefinedCopy.DatasetId = _appService.DatasetId;

            //Update the catalog system and get it's ID so we can update the job's framing system to point to the catalog's version.
            var updatedCatalogFs = await _apiClient.FramingSystems.CreateAsync(predefinedCopy);
            if (updatedCatalogFs != null)
            {
              // Relinking changes the job system's model in memory; Sync itself sends nothing for
              // the job, so the new link is stored with the next Save.
              FramingSystem.Model.OriginalId = updatedCatalogFs.Id;
              QuickToaster?.ShowSuccess("Catalog System Added :\r\n" + updatedCatalogFs.Description, new MessageOptions { FreezeOnMouseEnter = false });

              //This will no longer trigger the 'create new system' logic next time. It's registered in the catalog.
              IsOriginalFramePredefinedSystem = false;
            }
            else
              QuickToaster?.ShowError("Something went wrong with updating the Catalog System.", new MessageOptions { FreezeOnMouseEnter = false });

            return;
          }
          else
            return;
        }

        // This is a custom user system. Check if it exists in the catalog.
        if (VendorId == null)
          throw new NullReferenceException("Vendor Id Was unexpectedly trying to sync the catalog.");

        var catalogSystems = await _apiClient.FramingSystems.GetAllByVendorIdAsync(VendorId);
        var fs = catalogSystems?.FirstOrDefault(fs => fs.Id == originalId);
        if (fs != null)
        {
          if (_messageDialog.Prompt("Updates the catalog system : \r\n(" + fs.Description + ") \r\n", "Confirm Catalog System Update?"))
          {
            //copy view of current framingsytem and modify it to be a predefined system for the catalog.
            var updatedModel = FramingSystem.Model.DeepCopy();
            updatedModel.Id = fs.Id; // Ensure the ID matches the catalog's entry
            updatedModel.VendorId = VendorId; // Ensure the vendor ID matches
            updatedModel.DatasetId = _appService.DatasetId; // Ensure the dataset ID matches
            updatedModel.OriginalId = fs.OriginalId; // Ensure the original ID matches the catalog's entry
            // UpdateAsync gets the catalog entry's own Id and OriginalId set above, so it
            // overwrites that entry while the job system's model keeps its values.
            var updatedCatalogFs = await _apiClient.FramingSystems.UpdateAsync(updatedModel);

            if (updatedCatalogFs != null)
              QuickToaster?.ShowSuccess("Catalog System Updated :\r\n" + updatedCatalogFs.Description, new MessageOptions { FreezeOnMouseEnter = false });
            else
              QuickToaster?.ShowError("Something went wrong with updating the Catalog System.", new MessageOptions { FreezeOnMouseEnter = false });
          }
          else
            return;
        }
        else
        {
          // No confirmation is asked on this path; the new catalog system records the existing
          // OriginalId.
          await CreateNewCatalogFramingSystem(originalId);
        }
      }
      else
      {
        if (_messageDialog.Prompt("Could not find system in Catalog to update. This will be saved as a new system to your catalog? And this job will reference it. Continue?", "Create Catalog System?"))
          await CreateNewCatalogFramingSystem();
      }
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Creates a catalog system from a deep copy of the job's system with the job name appended to
  /// its description, no Id, this vendor and dataset, and the given OriginalId (null when the
  /// caller has none). On success the job system's OriginalId points at the new entry; results go
  /// to ParentToaster, so nothing is shown when it is null.
  /// </summary>
  private async Task CreateNewCatalogFramingSystem(string? originalId = null)
  {
    var job = _appService.Job ?? throw new NullReferenceException("Job is null");
    if (FramingSystem == null)
      throw new NullReferenceException("FramingSystem is null");
    if (VendorId == null)
      throw new NullReferenceException("VendorId is null");

    var predefinedCopy = FramingSystem.Model.DeepCopy();
    predefinedCopy.Description = predefinedCopy.Description + " - " + job.Name;
    predefinedCopy.OriginalId = originalId;
    predefinedCopy.Id = null;
    predefinedCopy.VendorId = VendorId;
    predefinedCopy.DatasetId = _appService.DatasetId;

    //Update the catalog system
    var updatedCatalogFs = await _apiClient.FramingSystems.CreateAsync(predefinedCopy);
    if (updatedCatalogFs != null)
    {
      //Then get it's ID so we can update the job's framing system to point to the catalog's version.
      FramingSystem.Model.OriginalId = updatedCatalogFs.Id;
      ParentToaster?.ShowSuccess("Catalog System Added :\r\n" + updatedCatalogFs.Description, new MessageOptions { FreezeOnMouseEnter = false });
    }
    else
    {
      ParentToaster?.ShowError("Something went wrong with updating the Catalog System.", new MessageOptions { FreezeOnMouseEnter = false });
    }
  }

  /// <summary>
  /// Catalog scope sends the model to the catalog API. Job scope counts the elevations using this
  /// system; with more than one the user chooses between changing all of them, forking a copy for
  /// the elevation under edit, or cancelling. Returns false only on cancel.
  /// </summary>
  private async Task<bool> UpdateSystem(FramingSystem framingSystemModel)
  {
    if (Scope == ObjectScope.All)
      await UpdateCatalogSystem(framingSystemModel);

    else
    {
      var job = _appService.Job ?? throw new NullReferenceException("Job is null");
      var jobCache = _appService.JobDataCache ?? throw new NullReferenceException("JobDataCache is null");

      var elevationsReferencingFrame = job.Elevations
        .Where(e => e.FrameId == framingSystemModel.Id)
        .ToList();

      // With one or no referencing elevation there is nothing to ask, and the shared update below
      // runs.
      if (elevationsReferencingFrame.Count > 1)
      {
        var result = ConfirmElevationsImpactedModal(elevationsReferencingFrame);
        if (result == ModalReturn.No)
        {
          // Forking gives the model a new ObjectId, appends " - copy" when another job system
          // already has the same description, applies it to the elevation being edited and saves
          // the job.
          var elevationUnderEdit = ElevationContext
            ?? throw new NullReferenceException("ElevationContext is null.");

          // First throws if the edited elevation is no longer in the job.
          var elevationReference = job.Elevations.First(e => e.Id == elevationUnderEdit.Id);

          framingSystemModel.Id = ObjectId.GenerateNewId().ToString();

          if (job.FramingSystems.FirstOrDefault(f => f.Description == framingSystemModel.Description) != null)
            framingSystemModel.Description += " - copy";

          await _jobOperationsService.ApplyFramingSystemToElevation(jobCache, elevationReference, framingSystemModel);
          await UpdateJobSystem(framingSystemModel);
          return true;
        }
        else if (result == ModalReturn.Cancel)
          return false;
      }

      // Replace parts based on what's in the system coming in.
      var newJobParts =
        await _jobOperationsService.GetSystemPartsThatAreNotInJob(job, [framingSystemModel]);

      // Jobs require unique parts, so system parts not already in the job need to be added
      if (newJobParts.Any())
        _jobOperationsService.AddParts(jobCache.Model, newJobParts);

      // The job's framing system is updated before the job is sent, so UpdateJobSystem stores the
      // new state.
      _jobOperationsService.UpdateFramingSystem(job, framingSystemModel);

      await UpdateJobSystem(framingSystemModel);
    }

    return true;
  }

  /// <summary>
  /// At most five elevations are named and the rest are given as a count, e.g. 8 referencing
  /// elevations list five and report 3 more. The edited elevation's code and name are passed
  /// separately and are null when there is no ElevationContext.
  /// </summary>
  private ModalReturn ConfirmElevationsImpactedModal(List<Elevation> elevationsReferencingFrame)
  {
    var elevationUnderEdit = ElevationContext;
    var displayLimit = 5;
    var remaining = Math.Max(0, elevationsReferencingFrame.Count - displayLimit);
    var elevationList = SharedSystemChangeImpact.JoinElevationIdentities(
      elevationsReferencingFrame.Take(displayLimit).Select(e => (e.Code, e.Name)),
      remaining);
    return _messageDialog.PromptModal(
      SharedSystemChangeImpact.ForFramingSystem(elevationList, elevationUnderEdit?.Code, elevationUnderEdit?.Name));
  }

  /// <summary>
  /// Sends the whole cached job model, then reprocesses the elevations whose FrameId matches this
  /// model's Id; after a fork that Id is the newly generated one.
  /// </summary>
  private async Task UpdateJobSystem(FramingSystem framingSystemModel)
  {
    var jobCache = _appService.JobDataCache ?? throw new NullReferenceException("JobDataCache is null");

    await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);

    await _appService.ProcessElevations(jobCache.Model.Elevations
      .Where(e => e.FrameId == framingSystemModel.Id).ToList());
  }

  /// <summary>
  /// A catalog save is a single update call and touches no job or elevation.
  /// </summary>
  private async Task UpdateCatalogSystem(FramingSystem framingSystemModel)
  {
    await _apiClient.FramingSystems.UpdateAsync(framingSystemModel);
  }

  public DelegateCommand<string> DeleteSAOCommand
  {
    get => _deleteSAOCommand ?? (_deleteSAOCommand = new DelegateCommand<string>(DeleteSAO));
  }
  
  /// <summary>
  /// A missing system or an Id with no matching option does nothing; otherwise the user must accept
  /// the warning before the option is removed.
  /// </summary>
  private void DeleteSAO(string id)
  {
    if (FramingSystem == null)
      return;

    var savedSAO = FramingSystem.StopAdapterOptions.FirstOrDefault(o => o.Id == id);
    if (savedSAO != null)
    {
      if (!(_messageDialog.WarningPrompt($"Deleting {savedSAO.Name} cannot be undone", "Confirm Delete?")))
        return;
      FramingSystem.StopAdapterOptions.Remove(savedSAO);
      QuickToaster?.ShowSuccess($"{savedSAO.Name} removed");
    }
  }

  public DelegateCommand<AddingNewAssemblyEventArgs> AddingNewAssemblyCommand =>
    _addingAssemblyCommand ?? (_addingAssemblyCommand = new DelegateCommand<AddingNewAssemblyEventArgs>(AddAssembly));

  /// <summary>
  /// The guard returns happen before IsBusy is set. GenerateAssembly shows the detail dialog; a
  /// null result sets e.Cancel for the caller, otherwise the assembly goes into both the view model
  /// list and the model list and gets part details. Parts are refreshed in both cases.
  /// </summary>
  private async void AddAssembly(AddingNewAssemblyEventArgs e)
  {
    if (FramingSystem == null)
      return;

    if (VendorId == null)
      return;

    try
    {
      if (PartsByPartNumber == null)
        throw new NullReferenceException("PartsByPartNumber is null");

      IsBusy = true;
      BusyMessage = "Saving...";

      var newAssembly = GenerateAssembly(e.AssemblyType, FramingSystem, VendorId);
      if (newAssembly == null)
      {
        e.Cancel = true;
      }
      else
      {
        e.NewAssembly = newAssembly;
        FramingSystem.Assemblies.Add(newAssembly);
        FramingSystem.Model.Assemblies.Add(newAssembly.Model);
        FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
      }

      await RefreshParts();
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Used when navigation asks for a new assembly. Besides the two main lists, the assembly is
  /// added to the grouped list matching its type; types not checked here go only into the main
  /// lists. A null type returns inside try, so finally still clears IsBusy.
  /// </summary>
  private async void AddAssemblyType(AssemblyType? assemblyType)
  {
    if (FramingSystem == null)
      return;

    if (VendorId == null)
      return;

    IsBusy = true;
    try
    {
      BusyMessage = "Saving...";
      if (!assemblyType.HasValue)
        return;

      var newAssembly = GenerateAssembly(assemblyType.Value, FramingSystem, VendorId);
      if (newAssembly != null)
      {
        FramingSystem.Assemblies.Add(newAssembly);
        FramingSystem.Model.Assemblies.Add(newAssembly.Model);
        if (PartsByPartNumber == null)
          throw new NullReferenceException("PartsByPartNumber is null");
        FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);

        // These per-type lists back the grouped tabs.
        if (assemblyType == AssemblyType.Head)
          FramingSystem.HeadAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.HeadDam)
          FramingSystem.ContinuousHeadAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.Horizontal)
          FramingSystem.HorizontalAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.LeftJamb)
          FramingSystem.LeftJambAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.RightJamb)
          FramingSystem.RightJambAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.Sill)
          FramingSystem.SillAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.SillDam)
          FramingSystem.ContinuousSillAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.StopAdapter)
          FramingSystem.StopAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.OperableWindowAdapter)
          FramingSystem.OperableWindowAdapterAssemblies.Add(newAssembly);
        if (assemblyType == AssemblyType.Vertical)
          FramingSystem.VerticalAssemblies.Add(newAssembly);
      }

      await RefreshParts();
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Creates an assembly of the given type with system defaults and lets the user complete it in
  /// the assembly detail dialog, returning what the dialog returns; callers treat null as
  /// cancelled. Profile comes from the system except for stop and window adapters, which get 0.5;
  /// Order starts at 1; the four edge glass bites are cleared while the default bites come from the
  /// system.
  /// </summary>
  public IFramingSystemAssemblyViewModel GenerateAssembly(AssemblyType type,
    FramingSystemViewModel framingSystem, string vendorId)
  {
    if (Parts == null)
      throw new NullReferenceException("Parts is null");

    if (Vendor  == null)
      throw new NullReferenceException("Vendor is null");

    var newAssembly =
      AssemblyViewModelFactory.CreateForFramingSystem(
        AssemblyFactory.Create(type), framingSystem, Vendor.IsMetric, Parts);

    newAssembly.Profile = framingSystem.Profile;
    newAssembly.Order = 1;

    if (newAssembly.Type == AssemblyType.StopAdapter || newAssembly.Type == AssemblyType.OperableWindowAdapter)
      newAssembly.Profile = 0.5;

    newAssembly.DefaultVerticalGlassBite = framingSystem.DefaultVerticalGlassBite;
    newAssembly.DefaultHorizontalGlassBite = framingSystem.DefaultHorizontalGlassBite;
    newAssembly.GlassBiteBottom = null;
    newAssembly.GlassBiteTop = null;
    newAssembly.GlassBiteRight = null;
    newAssembly.GlassBiteLeft = null;

    var navParameters = new NavigationParameters
    {
      {
        "request",
        new FramingSystemAssemblyDetailNavigationRequest(vendorId, newAssembly,
          ModificationMode.Create, Parts.ToList(), framingSystem, false)
      }
    };

    // The dialog result must be an IFramingSystemAssemblyViewModel or null, or the cast throws.
    var assembly = (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog("FramingSystemAssemblyDetailView", navParameters);

    return assembly;
  }

  /// <summary>
  /// Reloads the vendor's parts for the current dataset and replaces each part collection with a
  /// new instance rather than editing in place, which raises a property change for each.
  /// PartsByPartNumber uses ToDictionary, so two parts with the same number make it throw.
  /// Extrusions are picked by Type, not Handling, so one part can also appear in LinealParts or
  /// CountParts.
  /// </summary>
  private async Task RefreshParts()
  {
    if (VendorId == null)
      throw new InvalidOperationException("VendorId is null");

    if (_appService.DatasetId == null)
      throw new InvalidOperationException("_appService.DatasetId is null");

    var partList = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
    Parts = new ObservableCollection<Part>(partList);

    PartsByPartNumber = Parts.ToDictionary(p => p.PartNumber);

    PartsList = new ObservableCollection<PartListLookupItem>(partList.Select(p => new PartListLookupItem(p)));

    LinealParts =
      new ObservableCollection<Part>(partList.Where(p => p.Handling == PartHandling.Footage));
    CountParts =
      new ObservableCollection<Part>(partList.Where(p =>
        p.Handling == PartHandling.Count));
    ExtrusionParts =
      new ObservableCollection<Part>(partList.Where(p => p.Type == "Extrusion"));
  }

  /// <summary>
  /// Event callbacks aren't awaited, so errors from the reload are caught and logged here.
  /// </summary>
  private async void OnPartAdded()
  {
    try
    {
      await RefreshParts(); 
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
  }

  /// <summary>
  /// CatalogPartSavedApplier.TryApply updates the part collections for the saved part; when it
  /// returns false nothing else happens, otherwise the assemblies re-read their part details from
  /// the lookup.
  /// </summary>
  private void OnCatalogPartSaved(PartSavedEventArgs args)
  {
    try
    {
      if (!CatalogPartSavedApplier.TryApply(args, VendorId, PartsByPartNumber, Parts,
            PartsList, LinealParts, CountParts, ExtrusionParts, FramingSystem?.Assemblies))
        return;

      if (FramingSystem != null && PartsByPartNumber != null)
        FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
  }

  public DelegateCommand<AssemblyDeletedEventArgs> AssemblyDeletedCommand =>
    _assemblyDeletedCommand ?? (_assemblyDeletedCommand =
      new DelegateCommand<AssemblyDeletedEventArgs>(AssemblyDeleted));

  /// <summary>
  /// Removes the assembly from the view model list and its model from the model list, mirroring how
  /// it was added.
  /// </summary>
  private void AssemblyDeleted(AssemblyDeletedEventArgs e)
  {
    if (FramingSystem == null)
      return;

    IsBusy = true;
    try
    {
      BusyMessage = "Saving...";
      var assemblyToRemove = (IFramingSystemAssemblyViewModel)e.Assembly;
      FramingSystem.Assemblies.Remove(assemblyToRemove);
      FramingSystem.Model.Assemblies.Remove(assemblyToRemove.Model);
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
    finally
    {
      IsBusy = false;
    }
  }

  public DelegateCommand<AssemblyClickedEventArgs> EditAssemblyCommand =>
    _editAssemblyCommand ?? (_editAssemblyCommand = new DelegateCommand<AssemblyClickedEventArgs>(EditAssembly));

  // ReSharper disable once AsyncVoidMethod
  private async void EditAssembly(AssemblyClickedEventArgs e)
  {
    await _EditAssembly(e);
  }

  /// <summary>
  /// Task-returning body behind EditAssembly so it can be awaited. Empty rows are stripped before
  /// the detail dialog opens; a non-null result replaces the original through ReplaceAssembly, and
  /// parts are reloaded whether or not the dialog returned an assembly.
  /// </summary>
  public async Task _EditAssembly(AssemblyClickedEventArgs e)
  {
    if (VendorId == null)
      return;

    if (FramingSystem == null)
      return;

    IsBusy = true;
    try
    {
      if (Parts == null)
        throw new NullReferenceException("Parts is null");

      if (Vendor == null)
        throw new NullReferenceException("Vendor is null");

      if (PartsByPartNumber == null)
        throw new NullReferenceException("PartsByPartNumber is null");

      var assemblyToEdit = (IFramingSystemAssemblyViewModel)e.Assembly;

      RemoveEmptyPartRowsLeftByUserInQuickView(assemblyToEdit);

      var navParameters = new NavigationParameters
      {
        {
          "request",
          new FramingSystemAssemblyDetailNavigationRequest(VendorId, assemblyToEdit,
            Parts.ToList(), FramingSystem)
        }
      };

      var assembly =
        (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog("FramingSystemAssemblyDetailView",
          navParameters);
      if (assembly != null)
        FramingSystem.ReplaceAssembly(assemblyToEdit, assembly, PartsByPartNumber);

      await RefreshParts();
    }
    catch (Exception ex)
    {
      await _errorLogger.Catch(ex);
    }
    finally
    {
      IsBusy = false;
    }
  }

  public DelegateCommand CreatePartForAssemblyCommand =>
    _createPartForAssemblyCommand ?? (_createPartForAssemblyCommand = new DelegateCommand(CreatePartForAssembly));

  private void CreatePartForAssembly()
  {
  }

  /// <summary>
  /// A row counts as empty when PartNumber is null. Rows are gathered first and removed in a second
  /// pass so the collection isn't changed while it is being enumerated.
  /// </summary>
  private static void RemoveEmptyPartRowsLeftByUserInQuickView(IFramingSystemAssemblyViewModel assemblyToEdit)
  {
    var partsToRemove = new List<AssemblyPartViewModel>();
    foreach (var assemblyPart in assemblyToEdit.AssemblyParts)
    {
      if (assemblyPart.PartNumber == null)
        partsToRemove.Add(assemblyPart);
    }

    foreach (var assemblyPart in partsToRemove)
    {
      assemblyToEdit.AssemblyParts.Remove(assemblyPart);
    }
  }

  public DelegateCommand<IFramingSystemAssemblyViewModel> AssemblyGotFocusCommand =>
        _assemblyGotFocusCommand ?? (_assemblyGotFocusCommand =
          new DelegateCommand<IFramingSystemAssemblyViewModel>(ExecuteAssemblyGotFocusCommand));

  private void ExecuteAssemblyGotFocusCommand(IFramingSystemAssemblyViewModel avm)
  {
    LastFocusedAssembly = avm;
  }

  public DelegateCommand<AddingNewPartEventArgs> CreateNewPartCommand =>
    _createNewPartCommand ?? (_createNewPartCommand =
          new DelegateCommand<AddingNewPartEventArgs>(ExecuteCreateNewPartCommand, CanCreateNewPart));

  private bool CanCreateNewPart(AddingNewPartEventArgs e)
  {
    return true;
  }

  /// <summary>
  /// Needs every part collection present. The AddPartView dialog returns a part or null, which
  /// stops here; a new part is added to PartsList and Parts and to one category: Footage to
  /// LinealParts, Count to CountParts, any other handling to ExtrusionParts. e.PartWasAdded tells
  /// the caller a part was added.
  /// </summary>
  private void ExecuteCreateNewPartCommand(AddingNewPartEventArgs e)
  {
          if (VendorId == null || PartsList == null || Parts == null || LinealParts == null ||
              CountParts == null || ExtrusionParts == null)
              return;

          try
          {
              var navParameters = new NavigationParameters
      {
        {"request", new PartDetailsNavigationRequest(VendorId, e.PartNumber)}
      };

      var part = (Part)WindowManager.ShowDialog("AddPartView", navParameters);
      if (part == null)
        return;

      var newPartListLoopsup = new PartListLookupItem(part);
      PartsList.Add(newPartListLoopsup);

      Parts.Add(part);

      if (part.Handling == PartHandling.Footage)
        LinealParts.Add(part);
      else if (part.Handling == PartHandling.Count)
        CountParts.Add(part);
      else
        ExtrusionParts.Add(part);

      e.PartWasAdded = true;

    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
  }

  public DelegateCommand<string> AddNewStopAssemblyCommand =>
    _addNewAssemblyByComboBoxCommand ?? (_addNewAssemblyByComboBoxCommand =
      new DelegateCommand<string>(AddNewAssemblyByComboBox));

  // ReSharper disable once AsyncVoidMethod
  private async void AddNewAssemblyByComboBox(string side)
  {
    // Creates a stop or window adapter for the selected stop-adapter option, or the first option
    // when none is selected, and assigns it to the slot named by side. With no options at all,
    // nothing happens.
    try
    {
      if (FramingSystem == null)
        throw new NullReferenceException("DoorFrame is null. Cannot execute AddNewAssemblyByComboBox().");

      if (Vendor == null)
        return;
      if (Parts == null)
        return;

      var stopAdapterOption = FramingSystem.SelectedStopAdapterOption ?? FramingSystem.StopAdapterOptions.FirstOrDefault();

      if (stopAdapterOption is not null)
      {
        var assemblyType = stopAdapterOption.StopAdapterType == StopAdapterType.OperableWindowAdapter
          ? AssemblyType.OperableWindowAdapter
          : // 302
          AssemblyType.StopAdapter; // 300
        // The default name numbers after the existing count of that kind, e.g. two existing stops
        // give "Stop 3".
        var count = stopAdapterOption.StopAdapterType == StopAdapterType.OperableWindowAdapter
          ? FramingSystem.OperableWindowAdapterAssemblies.Count + 1
          : FramingSystem.StopAssemblies.Count + 1;
        var newAssembly =
          AssemblyViewModelFactory.CreateForFramingSystem(AssemblyFactory.Create(assemblyType), FramingSystem,
            Vendor.IsMetric, Parts);
        newAssembly.Name = stopAdapterOption.StopAdapterType == StopAdapterType.OperableWindowAdapter
          ? $"Adapter {count}"
          : $"Stop {count}";
        
        // A null result means the dialog returned no assembly, and nothing is added or assigned.
        var newCreatedAdapterOrStop = await OpenAssemblyEditView(newAssembly);

        if (newCreatedAdapterOrStop == null)
          return;

        //switch is needed to have a list to bind for the Stop or Adapter type
        if (newCreatedAdapterOrStop.Type == AssemblyType.StopAdapter)
        {
          // Every option of the Stop kind is pointed at the updated list, so each of them lists
          // the new assembly.
          FramingSystem.StopAssemblies.Add(newCreatedAdapterOrStop);

          foreach (var o in FramingSystem.StopAdapterOptions.Where(o =>
                     o.StopAdapterType == StopAdapterType.Stop))
            o.StopAdapterAssemblyOptions = FramingSystem.StopAssemblies;
        }

        if (newCreatedAdapterOrStop.Type == AssemblyType.OperableWindowAdapter)
        {
          FramingSystem.OperableWindowAdapterAssemblies.Add(newCreatedAdapterOrStop);

          foreach (var o in FramingSystem.StopAdapterOptions.Where(o =>
                     o.StopAdapterType == StopAdapterType.OperableWindowAdapter))
            o.StopAdapterAssemblyOptions = FramingSystem.OperableWindowAdapterAssemblies;
        }

        // side picks the slot: "All", the Left, Right, Top and Bottom names of Side, "Horizontals"
        // or "Verticals"; any other value leaves the assembly in the lists but in no slot.
        if (side == "All")
          stopAdapterOption.AllAssembliesId = newCreatedAdapterOrStop.Id;
        else if (side == Side.Left.ToString()) //left
          stopAdapterOption.LeftAssemblyId = newCreatedAdapterOrStop.Id;
        else if (side == Side.Right.ToString()) //right
          stopAdapterOption.RightAssemblyId = newCreatedAdapterOrStop.Id;
        else if (side == Side.Top.ToString()) //top
          stopAdapterOption.TopAssemblyId = newCreatedAdapterOrStop.Id;
        else if (side == Side.Bottom.ToString()) //bottom
          stopAdapterOption.BottomAssemblyId = newCreatedAdapterOrStop.Id;
        else if (side == "Horizontals")
          stopAdapterOption.HorizontalAssembliesId = newCreatedAdapterOrStop.Id;
        else if (side == "Verticals")
          stopAdapterOption.VerticalAssembliesId = newCreatedAdapterOrStop.Id;
      }
    }
    catch (Exception ex)
    {
      await _errorLogger.Catch(ex);
    }
  }

  /// <summary>
  /// Shows the assembly detail dialog, then reloads Parts, PartsList, CountParts and LinealParts
  /// from the cache whether or not an assembly came back. A returned assembly is added to
  /// FramingSystem.Assemblies, and part details are refreshed from a lookup built from PartsList.
  /// </summary>
  private async Task<IFramingSystemAssemblyViewModel?> OpenAssemblyEditView(
    IFramingSystemAssemblyViewModel? assembly)
  {
    if (FramingSystem == null)
      throw new NullReferenceException("FramingSystem is null. Cannot execute OpenAssemblyEditView().");

    if (Parts == null)
      throw new NullReferenceException("Parts is null. Cannot execute OpenAssemblyEditView().");

    var vendorId = Vendor?.Id;
    if (vendorId == null)
      throw new NullReferenceException("Id is null. Cannot execute OpenAssemblyEditView().");

    var navParameters = new NavigationParameters
    {
      {
        "request",
        new FramingSystemAssemblyDetailNavigationRequest(vendorId, assembly,
          Parts.ToList(), FramingSystem)
      }
    };

    var result =
      (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog("FramingSystemAssemblyDetailView",
        navParameters);

    if (_appService.DatasetId == null)
      throw new InvalidOperationException("_appService.DatasetId is null");

    var partList = await _dataCacheClient.GetParts(vendorId, _appService.DatasetId);
    Parts = new ObservableCollection<Part>(partList);

    PartsList =
      new ObservableCollection<PartListLookupItem>(partList.Select(p => new PartListLookupItem(p)));

    CountParts =
      new ObservableCollection<Part>(partList.Where(p =>
        p.Handling == PartHandling.Count));

    LinealParts =
      new ObservableCollection<Part>(partList.Where(p => p.Handling == PartHandling.Footage));

    if (result != null)
    {
      FramingSystem.Assemblies.Add(result);
      FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsList.Select(plli => plli.Part).ToDictionary(p => p.PartNumber));
    }
    return result;
  }

  #region Change Log Target

  /// <summary>
  /// Update uses the FrameId as both entity Id and display name until the model loads; Create has
  /// no Id yet and uses a placeholder name chosen by whether a source FrameId was given for
  /// copying.
  /// </summary>
  private void PublishInitialChangeLogTarget(EditFramingSystemNavigationRequest request)
  {
    if (request.Mode == ModificationMode.Update)
    {
      PublishChangeLogTarget(request.FrameId, request.FrameId, null);
      return;
    }

    var displayName = request.FrameId != null ? "New Framing System (Copy)" : "New Framing System";
    PublishChangeLogTarget(null, displayName, null);
  }

  /// <summary>
  /// Uses the loaded model's Id, description and OriginalId; each is null when no system is loaded.
  /// </summary>
  private void PublishChangeLogTarget()
  {
    PublishChangeLogTarget(
      FramingSystem?.Model?.Id,
      FramingSystem?.Model?.Description,
      FramingSystem?.Model?.OriginalId);
  }

  /// <summary>
  /// The target is a vendor object in the "FramingSystems" collection, flagged as job-owned when
  /// Scope is Job.
  /// </summary>
  private void PublishChangeLogTarget(string entityId, string displayName, string originalId)
  {
    var target = ChangeLogTarget.ForVendorObject(
      "FramingSystems",
      entityId,
      displayName,
      originalId,
      Scope == ObjectScope.Job);

    _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(target);
  }

  /// <summary>
  /// Publishing null tells change-log subscribers there is no current target.
  /// </summary>
  private void ClearChangeLogTarget()
  {
    _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(null);
  }

  #endregion

  /// <summary>
  /// Prism calls this before leaving the view. The current model is serialized with the snapshot's
  /// settings and compared as text; any difference prompts the user. Declining vetoes the
  /// navigation and sets _frameHasUnsavedChanges; no difference or accepting lets it continue and
  /// clears the flag.
  /// </summary>
  public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
  {
    try
    {
      // With no framing system loaded, there is nothing to compare, so the navigation is
      // confirmed.
      if (FramingSystem == null)
      {
        continuationCallback(true);
        return;
      }

      var editedFrameState = JsonConvert.SerializeObject(FramingSystem.Model, CreateSerializerSettingsForFrameCompare());

      if (FrameUnmodified != editedFrameState)
        if (!_messageDialog.Prompt("There are unsaved changes. Exit without saving?", "Confirm Exit"))
        {
          _frameHasUnsavedChanges = true;
          continuationCallback(false);
          return;
        }

      _frameHasUnsavedChanges = false;
      continuationCallback(true);
    }
    catch (Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
  }

  public DelegateCommand AddSAOCommand
  {
    get => _addSAOCommand ?? (_addSAOCommand = new DelegateCommand(AddSAO));
  }

  /// <summary>
  /// Adds a Stop-type option named after the next position, e.g. with two options the new one is
  /// "Option #3", with ContinuousType.None, null for its other constructor values and
  /// vertical/horizontal side selection.
  /// </summary>
  private void AddSAO()
  {
    if (FramingSystem == null)
      return;
    var optionNumber = FramingSystem.StopAdapterOptions.Count + 1;

    FramingSystem.StopAdapterOptions.Add(new StopAdapterOptionViewModel(
      new StopAdapterOption($"Option #{optionNumber}", null, null, null, null, ContinuousType.None, StopAdapterType.Stop, null),
      FramingSystem)
    {
      SideSelectionOption = SAOSideSelectionEnum.VerticalHorizontal
    });
  }

        /// <summary>
        /// Stored apart from FramingSystem.HasErrors; SaveCommand and SyncCommand observe it, and
        /// CanSave and CanSync require both to be false.
        /// </summary>
        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }
    }
