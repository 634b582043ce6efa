using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    /// <summary>
    /// Base for entrance-panel VMs that can flip between their property editor and the
    /// shared component panel regardless of entrance family. Owns the mode flag, the
    /// generic component-panel orchestration (build/commit/rebuild), the
    /// Save/OpenFullEditor seam, and the state.Draft change listener that keeps a panel's
    /// assembly lists in sync when the draft is swapped wholesale.
    ///
    /// Nothing in this class knows which entrance type it's serving. Per-entrance behavior
    /// goes through abstract extension points, among them:
    /// - <see cref="BuildComponents"/>: constructs the entrance's <see cref="EntranceComponentsViewModelBase"/> concrete.
    /// - <see cref="ReadFromDraft"/>: populates this panel's property-editor fields from the draft.
    /// - <see cref="PersistAsync"/>: saves the draft and returns the saved result, or null when nothing was saved.
    /// - <see cref="OpenFullEditor"/>: launches the entrance's full editor.
    /// Subclasses still own their XAML surface and the property-mode update path, which are
    /// entrance-specific and don't collapse to a single shape.
    /// </summary>
    public abstract class EntranceComponentPanelViewModelBase : FractionViewModel, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IEditorPermissionContext _editorPermissionContext;

        protected EntranceComponentPanelViewModelBase(
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            AutoMapper.IMapper mapper,
            IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext,
            IAppService appService,
            IJobOperationsService jobOperationsService) : base(localUserSettingsService, eventAggregator)
        {
            ApiClient = apiClient;
            ErrorLogger = errorLogger;
            Mapper = mapper;
            MessageDialog = messageDialog;
            AppService = appService;
            JobOperations = jobOperationsService;
            _editorPermissionContext = editorPermissionContext;

            // rights must be re-read whenever the active job changes rather than latched in the
            // constructor.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;
        }

        protected IApiClient ApiClient { get; }
        protected IErrorLogger ErrorLogger { get; }
        protected AutoMapper.IMapper Mapper { get; }
        protected IMessageDialog MessageDialog { get; }
        protected IAppService AppService { get; }
        protected IJobOperationsService JobOperations { get; }

        public IWindowManager WindowManager { get; set; } = null!;
        public ToastNotifications.Notifier Toaster { get; set; } = null!;
        public ToastNotifications.Notifier QuickToaster { get; set; } = null!;
        public ToastNotifications.Notifier ToasterQuickTip { get; set; } = null!;

        #region per-entrance extension points

        public abstract bool IsEditable { get; }
        public abstract bool HasComponent { get; }
        public abstract bool IsDirty { get; }

        protected abstract EntranceComponentsViewModelBase BuildComponents();
        protected abstract void ReadFromDraft();
        protected abstract void RaiseValidationHighlights();
        protected abstract Task<object?> PersistAsync();
        protected abstract void OpenFullEditor();

        /// <summary>
        /// Name of the state property that is raised when this entrance's draft changes.
        /// </summary>
        protected abstract string DraftPropertyName { get; }
        protected abstract object CurrentDraft { get; }

        #endregion

        #region context

        protected EntranceEditorContext Context { get; private set; } = null!;
        protected EntranceEditingState State => Context?.State!;
        protected FendeVio.Models.Vendor Vendor => Context?.Vendor!;

        /// <summary>
        /// Unit system of the context's vendor. True metric / false imperial.
        /// </summary>
        public bool IsMetric => Context?.Vendor.IsMetric ?? false;

        // busy flag (save in flight)

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    _saveCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        // properties / components mode

        public bool IsComponentsMode
        {
            // Components mode requires both the tab flag and a component, so a type without
            // components always reads as properties mode even while the assemblies tab flag is
            // set.
            get => (Context?.ViewState.IsAssembliesTabActive ?? false) && HasComponent;
            set
            {
                if (Context == null) return; // late-arriving write path, ignore pre-context writes
                Context.ViewState.IsAssembliesTabActive = value;
            }
        }

        public bool IsPropertiesMode
        {
            get => !IsComponentsMode;
            // Writing false is ignored; properties mode is only entered by turning components mode
            // off.
            set { if (value) IsComponentsMode = false; }
        }

        /// <summary>
        /// The mounted component-panel VM. Null in properties mode (the shared panel isn't
        /// rendered at all) and rebuilt only on a mode flip or an explicit draft swap, never by an
        /// ordinary CommitToDraft, so the panel keeps its state while the underlying wrapper is re-synced.
        /// </summary>
        private EntranceComponentsViewModelBase? _components;
        public EntranceComponentsViewModelBase? Components
        {
            get => _components;
            private set
            {
                var previous = _components;
                if (!SetProperty(ref _components, value))
                    return;
                // release the outgoing panel's event subscriptions
                previous?.Dispose();
            }
        }

        private bool _appliedComponentsMode;

        /// <summary>
        /// Reconciles the mounted component panel with the current IsComponentsMode flag. Always
        /// re-raises both mode properties, but only acts when the mode differs from the one last applied.
        ///
        /// Leaving components mode: commit the panel's edits to the draft first, drop the panel and
        /// re-read the property editor from the draft. Entering: build a fresh panel from whatever
        /// the draft now holds.
        /// </summary>
        private void ApplyActiveTab()
        {
            var isComponentsMode = IsComponentsMode;
            RaisePropertyChanged(nameof(IsComponentsMode));
            RaisePropertyChanged(nameof(IsPropertiesMode));
            // The mode properties are raised before this check so bindings stay current even when
            // no rebuild is due; an unchanged mode returns here with no commit or rebuild.
            if (isComponentsMode == _appliedComponentsMode) return;
            _appliedComponentsMode = isComponentsMode;

            // Commit before dropping the panel so its edits reach the draft; once Components is
            // nulled the old panel is disposed and its pending edits are gone.
            if (!isComponentsMode) Components?.CommitToDraft();
            // Assigning null disposes the outgoing panel through the Components setter, releasing
            // its owner and assembly subscriptions.
            Components = isComponentsMode ? BuildComponents() : null;
            // Runs after the commit so the property editor shows the values the panel just wrote.
            if (!isComponentsMode) ReadFromDraft();
        }

        private void OnViewStateChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null property name means every property changed, so it is treated like a tab
            // switch.
            if (e.PropertyName == nameof(EntranceEditorContext.ViewState.IsAssembliesTabActive) || e.PropertyName == null)
                ApplyActiveTab();
        }

        #endregion

        #region save gating + full editor

        /// <summary>
        /// Catalog edits need catalog rights, job edits need active-job rights; any other scope
        /// (or no context yet) is allowed.
        /// </summary>
        public bool CanSaveCurrentScope =>
            Context?.Scope switch
            {
                ObjectScope.Catalog => _editorPermissionContext.CanEditCatalog,
                ObjectScope.Job => _editorPermissionContext.CanEditActiveJob,
                _ => true,
            };

        public string? SaveDisabledReason =>
            Context?.Scope switch
            {
                ObjectScope.Catalog when !_editorPermissionContext.CanEditCatalog =>
                    "You don't have permission to edit the catalog.",
                ObjectScope.Job when !_editorPermissionContext.CanEditActiveJob =>
                    "You don't have permission to edit this job.",
                _ => null,
            };

        public bool HasSaveDisabledReason => SaveDisabledReason != null;

        #endregion

        #region commands

        private DelegateCommand? _saveCommand;
        public DelegateCommand SaveCommand =>
            _saveCommand ??= new DelegateCommand(async () => await SaveAsync(), CanSave);

        private bool CanSave()
        {
            return !IsBusy && HasComponent && IsEditable && CanSaveCurrentScope;
        }

        private DelegateCommand? _openFullEditorCommand;
        public DelegateCommand OpenFullEditorCommand =>
            _openFullEditorCommand ??= new DelegateCommand(OpenFullEditorAction, () => HasComponent);

        private void OpenFullEditorAction()
        {
            // pick up anything the shared panel has edited since its last commit, before
            // the full editor is built off the draft
            Components?.CommitToDraft();
            OpenFullEditor();
        }

        #endregion

        #region navigation & activation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The navigation parameter "request" must hold an EntranceEditorContext; the cast
            // throws if it holds anything else, and a null there fails at the State subscription
            // below.
            Context = (EntranceEditorContext)navigationContext.Parameters["request"];

            // Unsubscribing first keeps the handler single: the constructor already subscribed,
            // and navigating back in after OnNavigatedFrom needs it re-added exactly once.
            _editorPermissionContext.ActiveJobChanged -= OnActiveJobPermissionChanged;
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;

            // These subscriptions are not removed before being added, so navigating to this panel
            // twice without an OnNavigatedFrom in between attaches each handler twice.
            Context.State.PropertyChanged += OnStatePropertyChanged;
            Context.ViewState.PropertyChanged += OnViewStateChanged;
            // Seeding the last-seen draft here means the first draft notification rebuilds the
            // panel only if the instance really changed since navigation.
            _lastDraft = CurrentDraft;

            ReadFromDraft();
            RefreshCommandAndValidationSurface();

            // after ReadFromDraft: a rebuild (below) snapshots state.Draft's component list
            // itself rather than leaning on the property editor
            ApplyActiveTab();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _editorPermissionContext.ActiveJobChanged -= OnActiveJobPermissionChanged;

            if (Context != null)
            {
                Context.State.PropertyChanged -= OnStatePropertyChanged;
                Context.ViewState.PropertyChanged -= OnViewStateChanged;
            }
            // Commits the mounted panel before disposing it, so panel edits since its last
            // commit reach the draft on navigation away.
            Components?.CommitToDraft();
            Components = null;
            // Reset so the next OnNavigatedTo starts from properties mode and ApplyActiveTab
            // builds a panel if the tab is active.
            _appliedComponentsMode = false;
        }

        #endregion

        #region save

        private async Task SaveAsync()
        {
            if (Context == null) return;

            var scope = Context.Scope;
            if (scope is not (ObjectScope.Catalog or ObjectScope.Job))
            {
                MessageDialog.ShowMessage("Saving is only supported for catalog and job components right now.", "Not supported");
                return;
            }

            // pick up anything the shared panel has edited since its last commit before the save
            // snapshots state.Draft
            Components?.CommitToDraft();

            IsBusy = true;
            try
            {
                var result = await PersistAsync();
                // A null result means nothing was saved: no success toast and LastSavedResult
                // keeps its previous value.
                if (result == null) return;

                Context.State.LastSavedResult = result;
                RefreshCommandAndValidationSurface();
                QuickToaster?.ShowSuccess("Saved.");
            }
            catch (Exception exc)
            {
                // IsBusy is still cleared by the finally block, so the save command re-enables
                // after a failure.
                await ErrorLogger.Catch(exc, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region draft rebind

        private object? _lastDraft;

        /// <summary>
        /// Keeps the panel in sync when Context.State changes: a draft change re-reads the property
        /// editor, and the panel VM is only rebuilt when the draft instance itself was swapped.
        /// </summary>
        private void OnStatePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DraftPropertyName)
            {
                ReadFromDraft();

                var draft = CurrentDraft;
                // Reference comparison: only a wholesale swap of the draft instance rebuilds the
                // panel; in-place edits keep the mounted panel and its state.
                if (draft != _lastDraft)
                {
                    _lastDraft = draft;
                    // In properties mode no panel is built here; ApplyActiveTab builds one from
                    // the new draft when components mode is entered.
                    if (IsComponentsMode)
                        Components = BuildComponents();
                }
            }

            if (e.PropertyName == nameof(EntranceEditingState.Validation))
                RaiseValidationHighlights();

            RaisePropertyChanged(nameof(IsDirty));
            RaisePropertyChanged(nameof(HasComponent));
            RaisePropertyChanged(nameof(IsEditable));
            if (e.PropertyName is nameof(EntranceEditingState.Mode) or nameof(EntranceEditingState.Entrance))
                RefreshCommandAndValidationSurface();

            // any draft refresh may flip HasComponent; reconcile so e.g. opening a type without
            // components lands in the property editor.
            ApplyActiveTab();
            _saveCommand?.RaiseCanExecuteChanged();
            _openFullEditorCommand?.RaiseCanExecuteChanged();
            OnComponentSurfaceChanged();
        }

        private void RefreshCommandAndValidationSurface()
        {
            RaisePropertyChanged(nameof(IsEditable));
            RaisePropertyChanged(nameof(HasComponent));
            RaisePropertyChanged(nameof(IsDirty));
            // IsMetric reads the vendor through Context, which is only assigned on navigation, so
            // it must be re-raised then.
            RaisePropertyChanged(nameof(IsMetric)); // Vendor arrives only at OnNavigatedTo (Context assigned there), same late lifecycle as IsEditable/HasComponent
            RaisePropertyChanged(nameof(CanSaveCurrentScope));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            RaiseValidationHighlights();
            _saveCommand?.RaiseCanExecuteChanged();
            _openFullEditorCommand?.RaiseCanExecuteChanged();
            OnComponentSurfaceChanged();
        }

        /// <summary>
        /// Hook for subclasses to refresh their component surface after a state or command refresh.
        /// No-op by default.
        /// </summary>
        protected virtual void OnComponentSurfaceChanged() { }

        private void OnActiveJobPermissionChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanSaveCurrentScope));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            _saveCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Flags every elevation on the job that has an entrance command referencing this entrance's Id
        /// as dirty.
        /// </summary>
        protected static void MarkElevationsUsingEntranceDirty(FendeVio.Models.Job job, string entranceId)
        {
            foreach (var elevation in job.Elevations)
            {
                // An elevation counts as using the entrance when any of its EntranceCommands
                // carries this Id; elevations with none are left untouched, not cleared.
                if (elevation.Commands.OfType<FendeVio.Models.Commands.EntranceCommand>().Any(c => c.EntranceId == entranceId))
                    elevation.IsDirty = true;
            }
        }

        #endregion
    }
}
