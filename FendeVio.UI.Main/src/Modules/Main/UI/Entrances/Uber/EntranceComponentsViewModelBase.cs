using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    /// <summary>
    /// The shared component panel VM, flippable with its entrance's property editor.
    /// Holds the grouped assembly lists, the add/edit/delete assembly commands and the change
    /// listening that writes panel edits back to the draft; each concrete VM supplies the
    /// wrapper-to-draft sync and the assembly dialogs.
    /// </summary>
    public abstract class EntranceComponentsViewModelBase : BindableBase, IDisposable
    {
        private readonly EntranceComponentPanelViewModelBase _owner;

        /// <summary>
        /// The panel's assembly groups. Each concrete VM builds these itself.
        /// </summary>
        public ObservableCollection<EntranceAssemblyGroup> Groups { get; } = new();

        protected EntranceComponentsViewModelBase(
            EntranceComponentPanelViewModelBase owner,
            EntranceEditorContext context,
            IWindowManager windowManager,
            IErrorLogger errorLogger)
        {
            _owner = owner;
            Context = context;
            WindowManager = windowManager;
            ErrorLogger = errorLogger;

            _owner.PropertyChanged += OnOwnerPropertyChanged;
        }

        protected EntranceEditorContext Context { get; }
        protected IWindowManager WindowManager { get; }
        protected IErrorLogger ErrorLogger { get; }
        protected EntranceEditingState State => Context.State;

        /// <summary>
        /// Part library, exposed for the slot-selector dropdowns.
        /// </summary>
        public IReadOnlyList<Part> Parts => Context.Parts;

        public Vendor Vendor => Context.Vendor;

        /// <summary>
        /// Unit system of the context's vendor.
        /// </summary>
        public bool IsMetric => Context.Vendor.IsMetric;

        public bool IsFraction => _owner.IsFraction;
        public bool IsEditable => _owner.IsEditable;

        #region Per-entrance accessory/glazing-gasket slots

        /// <summary>
        /// Per-entrance slot lists (Glazing Gasket + the three accessory lists). Null unless a
        /// concrete VM supplies them.
        /// </summary>
        public virtual AccessoryListViewModel? PerEntranceAccessories => null;
        public virtual AccessoryListViewModel? PerDoorLeafAccessories => null;
        public virtual AccessoryListViewModel? PerDoorLiteAccessories => null;
        public virtual LinealComponents.LinealComponentViewModel? GlazingGasketComponent => null;

        // per-entrance-type visibility flags; hidden unless a concrete VM shows them
        public virtual bool ShowPerEntranceAccessories => false;
        public virtual bool ShowPerDoorLeafAccessories => false;
        public virtual bool ShowPerDoorLiteAccessories => false;
        public virtual bool ShowGlazingGasket => false;

        #endregion

        #region Commands

        private DelegateCommand<AddingNewAssemblyEventArgs>? _addingNewAssemblyCommand;
        public DelegateCommand<AddingNewAssemblyEventArgs> AddingNewAssemblyCommand =>
            _addingNewAssemblyCommand ??= new DelegateCommand<AddingNewAssemblyEventArgs>(AddAssembly);

        private DelegateCommand<AssemblyClickedEventArgs>? _editAssemblyCommand;
        public DelegateCommand<AssemblyClickedEventArgs> EditAssemblyCommand =>
            _editAssemblyCommand ??= new DelegateCommand<AssemblyClickedEventArgs>(EditAssembly);

        private DelegateCommand<AssemblyDeletedEventArgs>? _assemblyDeletedCommand;
        public DelegateCommand<AssemblyDeletedEventArgs> AssemblyDeletedCommand =>
            _assemblyDeletedCommand ??= new DelegateCommand<AssemblyDeletedEventArgs>(AssemblyDeleted);

        private void AddAssembly(AddingNewAssemblyEventArgs? e)
        {
            if (e == null) return;
            // Cancelling the event stops the control adding its own item; a missing group or a
            // cancelled dialog therefore adds nothing.
            e.Cancel = true; // always build the assembly ourselves instead of letting the control's own handler do it

            try
            {
                var group = Groups.FirstOrDefault(g => g.AssemblyType == e.AssemblyType);
                if (group == null) return;

                var newAssembly = CreateAndEditNewAssembly(e.AssemblyType);
                if (newAssembly == null) return; // user cancelled

                // Adding to the watched collection also fires OnSlotCollectionChanged, so the
                // draft is synced once by that handler and again by SyncAndNotify.
                group.Items.Add(newAssembly);
                group.IsExpanded = true;

                SyncAndNotify();
            }
            catch (Exception exc)
            {
                // The returned task is not awaited, so logging runs on after this handler returns.
                ErrorLogger.Catch(exc, true);
            }
        }

        private void EditAssembly(AssemblyClickedEventArgs? e)
        {
            if (e?.Assembly == null) return;

            try
            {
                if (EditExistingAssembly(e.Assembly))
                    SyncAndNotify();
                // dialog cancel leaves state untouched, no re-sync needed
            }
            catch (Exception exc)
            {
                ErrorLogger.Catch(exc, true);
            }
        }

        private void AssemblyDeleted(AssemblyDeletedEventArgs? e)
        {
            if (e == null) return;

            // Deletion has already removed the item from its group; this writes the shorter lists
            // back and drops the removed item's watch.
            SyncAndNotify();
        }

        #endregion

        #region Wrapper -> Draft

        /// <summary>
        /// Creates a new assembly of the given type through the entrance's own dialog; null when cancelled.
        /// </summary>
        protected abstract object? CreateAndEditNewAssembly(AssemblyType assemblyType);

        /// <summary>
        /// Edits an existing assembly through the entrance's own dialog; true when it was changed.
        /// </summary>
        protected abstract bool EditExistingAssembly(object assembly);

        /// <summary>
        /// Writes this panel's current grouped-list state back to the entrance's draft.
        /// </summary>
        protected abstract void SyncWrapperToDraft();
        protected abstract void NotifyDraftChanged();

        /// <summary>
        /// Writes the panel's pending edits back to the draft without handing a change off.
        /// </summary>
        public void CommitToDraft() => SyncWrapperToDraft();

        /// <summary>
        /// Sync, hand the change off and re-hook the change listeners in one shot.
        /// </summary>
        protected void SyncAndNotify()
        {
            SyncWrapperToDraft();
            NotifyDraftChanged();
            // Re-hooking after each sync picks up assemblies added or removed since the watches
            // were last built.
            RebuildAssemblyWatches();
        }

        #endregion

        #region Sync completion wiring

        protected void InitializeGroups(System.Collections.Generic.IEnumerable<EntranceAssemblyGroup> groups)
        {
            Groups.Clear();
            foreach (var g in groups) Groups.Add(g);

            // Expands the first visible group that has items, else the first visible group; with
            // no visible groups nothing is expanded.
            var selectedGroup = Groups.FirstOrDefault(g => g.IsVisible && g.Count > 0) ?? Groups.FirstOrDefault(g => g.IsVisible);
            if (selectedGroup != null) selectedGroup.IsExpanded = true;

            RebuildAssemblyWatches();
        }

        #endregion

        #region Slot visibility

        /// <summary>
        /// Hook for concrete VMs to recompute slot visibility against the current mode/series.
        /// No-op by default.
        /// </summary>
        public virtual void RefreshSlotVisibility() { }

        #endregion

        #region Per-assembly change listening

        /// <summary>
        /// Watches every grouped assembly and each group's item collection: an assembly property
        /// change hands the change off, a collection change first writes the lists back to the draft.
        /// </summary>
        private readonly List<INotifyPropertyChanged> _watchedAssemblies = new();
        private readonly List<INotifyCollectionChanged> _watchedCollections = new();

        private void RebuildAssemblyWatches()
        {
            foreach (var item in _watchedAssemblies)
                item.PropertyChanged -= OnAssemblyPropertyChanged;
            _watchedAssemblies.Clear();

            foreach (var collection in _watchedCollections)
                collection.CollectionChanged -= OnSlotCollectionChanged;
            _watchedCollections.Clear();

            foreach (var group in Groups)
            {
                if (group.Items is INotifyCollectionChanged incc)
                {
                    incc.CollectionChanged += OnSlotCollectionChanged;
                    _watchedCollections.Add(incc);
                }

                foreach (var item in group.Items.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged += OnAssemblyPropertyChanged;
                    _watchedAssemblies.Add(item);
                }
            }
        }

        /// <summary>
        /// Property edits change only the assembly objects themselves, so no list sync is done,
        /// only the change hand-off.
        /// </summary>
        private void OnAssemblyPropertyChanged(object? sender, PropertyChangedEventArgs e)
            => NotifyDraftChanged();

        private void OnSlotCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A collection change alters list membership, so the lists must be written back before
            // the hand-off; the watch set is not rebuilt here.
            SyncWrapperToDraft();
            NotifyDraftChanged();
        }

        /// <summary>
        /// Forwards the owner's IsFraction/IsEditable changes (and whole-object refreshes) to this
        /// panel's own bindings.
        /// </summary>
        private void OnOwnerPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Forwards a null name unchanged so a whole-object refresh on the owner also refreshes
            // every binding here.
            if (e.PropertyName is nameof(EntranceComponentPanelViewModelBase.IsFraction)
                or nameof(EntranceComponentPanelViewModelBase.IsEditable)
                or null)
                RaisePropertyChanged(e.PropertyName);
        }
        #endregion

        #region IDisposable

        public virtual void Dispose()
        {
            _owner.PropertyChanged -= OnOwnerPropertyChanged;

            foreach (var item in _watchedAssemblies)
                item.PropertyChanged -= OnAssemblyPropertyChanged;
            _watchedAssemblies.Clear();

            foreach (var collection in _watchedCollections)
                collection.CollectionChanged -= OnSlotCollectionChanged;
            _watchedCollections.Clear();
        }

        #endregion
    }
}
