/*
 * Backs the door-leaf properties panel: it exposes the leaf draft held in the shared State as
 * bindable properties and saves that draft either to the catalog through the API or into the open
 * job. Each property setter goes through SetOnLeaf, which changes the DoorLeaf in place, tells
 * State which linked field changed, then calls ReadFromDraft to re-raise every bound property and
 * resync the mid-rail rows. Mid rails are mirrored into row view models whose edits report back
 * through OnMidRailEdited; when equal spacing is on, computed heights are pushed into those rows.
 * Selecting, removing or replacing a leaf goes through State (AttachLeaf, PromoteToEntrance,
 * DemoteToFrame, ReplaceLeaf) and may repoint the entrance's DoorLeaf1Id and mark the entrance
 * dirty. PersistAsync chooses between saving a copy and updating in place, validates, and reports
 * the saved leaf with MarkLeafSaved.
 */
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core.Entrances;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    /// <summary>
    /// Properties panel for the door-leaf component. Save persists the leaf itself and reports the
    /// result (saved row or null).
    /// </summary>
    public class LeafPropertiesPanelViewModel : EntranceComponentPanelViewModelBase
    {
        /// <summary>
        /// One row per entry in the leaf's MidRails list, in the same order. SyncMidRailRows
        /// rebuilds it only when the models or the assembly list have changed.
        /// </summary>
        public ObservableCollection<EntranceMidRailRowViewModel> MidRails { get; } = new ObservableCollection<EntranceMidRailRowViewModel>();
        /// <summary>
        /// The leaf's MidRail-typed assemblies as of the last sync. It starts empty, and each row
        /// receives it as its list of choices.
        /// </summary>
        public IReadOnlyList<DoorLeafAssembly> MidRailAssemblies { get; private set; } = System.Array.Empty<DoorLeafAssembly>();

        public LeafPropertiesPanelViewModel(IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient, IErrorLogger errorLogger, IMapper mapper, IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext, IAppService appService, IJobOperationsService jobOperationsService)
            : base(eventAggregator, localUserSettingsService, apiClient, errorLogger, mapper, messageDialog, editorPermissionContext, appService, jobOperationsService)
        {
        }

        /// <summary>
        /// The draft lives in State, not here. It is null when State or its DoorLeaf is null, and
        /// nearly every member below falls back to a default value in that case.
        /// </summary>
        private DoorLeaf Leaf => State?.DoorLeaf;

        public override bool HasComponent => Leaf != null;
        /// <summary>
        /// Editing is blocked only in Frame mode. With no context, the panel counts as editable.
        /// </summary>
        public override bool IsEditable => Context == null || Context.EditorMode != EntranceEditorMode.Frame;

        /// <summary>
        /// Picking a leaf is blocked only in PredefinedCatalog mode, so with no context it is
        /// allowed.
        /// </summary>
        public bool CanSelectLeaf => Context == null || Context.EditorMode != EntranceEditorMode.PredefinedCatalog;

        /// <summary>
        /// Unlike selection, removal needs a context, and that context must be in Entrance mode.
        /// With no context the command stays disabled.
        /// </summary>
        public bool CanRemoveLeaf => HasComponent && Context != null && Context.EditorMode == EntranceEditorMode.Entrance;

        public bool ShowEmptyLeafState => !HasComponent && CanSelectLeaf;

        public string SelectLeafLabel => HasComponent ? "Change Leaf" : "Select Leaf";

        private DelegateCommand _selectLeafCommand;
        public DelegateCommand SelectLeafCommand => _selectLeafCommand ?? (_selectLeafCommand = new DelegateCommand(SelectLeafAction, () => CanSelectLeaf));

        private DelegateCommand _removeLeafCommand;
        public DelegateCommand RemoveLeafCommand => _removeLeafCommand ?? (_removeLeafCommand = new DelegateCommand(RemoveLeafAction, () => CanRemoveLeaf));

        /// <summary>
        /// ReadFromDraft does not raise these members. So after the surface changes, they and the
        /// two commands' CanExecute are re-queried here; neither command observes a property by
        /// itself.
        /// </summary>
        protected override void OnComponentSurfaceChanged()
        {
            RaisePropertyChanged(nameof(CanSelectLeaf));
            RaisePropertyChanged(nameof(CanRemoveLeaf));
            RaisePropertyChanged(nameof(ShowEmptyLeafState));
            RaisePropertyChanged(nameof(SelectLeafLabel));
            _selectLeafCommand?.RaiseCanExecuteChanged();
            _removeLeafCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Dirtiness comes from State rather than from this panel. Without State, the panel reports
        /// clean.
        /// </summary>
        public override bool IsDirty => State?.IsLeafDirty ?? false;
        protected override string DraftPropertyName => nameof(State.DoorLeaf);
        protected override object CurrentDraft => Leaf;

        /// <summary>
        /// The leaf's inner component slots (glass / rails / accessory). Null when there is no leaf or
        /// context, or when building them fails.
        /// </summary>
        protected override EntranceComponentsViewModelBase BuildComponents()
        {
            // The leaf is read once, so the null check and the constructor see the same instance.
            var leaf = Leaf;
            if (leaf == null || Context == null) return null;
            try
            {
                return new LeafComponentsViewModel(this, Context, WindowManager, ErrorLogger, leaf);
            }
            catch (System.Exception ex)
            {
                // A failing constructor is logged, and the panel shows no component slots instead
                // of throwing.
                ErrorLogger.Catch(ex, true);
                return null;
            }
        }

        /// <summary>
        /// The filter compares enum values numerically, so only members declared at or below
        /// ContinuousGear are offered.
        /// </summary>
        public IEnumerable<Pivot> Pivots => System.Enum.GetValues<Pivot>().Where(v => v <= Pivot.ContinuousGear);
        public IEnumerable<ClosureType> ClosureTypes => System.Enum.GetValues<ClosureType>();
        public IEnumerable<PanicType> PanicTypes => System.Enum.GetValues<PanicType>();
        public IEnumerable<DoorLeafType> LeafTypes => System.Enum.GetValues<DoorLeafType>();
        public IEnumerable<DoorStile> DoorStileTypes => System.Enum.GetValues<DoorStile>();

        public string Description
        {
            get => Leaf?.Description ?? string.Empty;
            // The second argument is true when the value is unchanged. SetOnLeaf then skips the
            // edit, so an echoed binding write does not mark the leaf changed. Without a leaf, the
            // comparison is against null, but SetOnLeaf returns first anyway.
            set => SetOnLeaf(l => l.Description = value, Leaf?.Description == value);
        }

        public bool HasDescription => !string.IsNullOrWhiteSpace(Leaf?.Description);

        public DoorLeafType LeafType
        {
            get => Leaf?.LeafType ?? DoorLeafType.Standard;
            set => SetOnLeaf(l => l.LeafType = value, Leaf?.LeafType == value);
        }

        // Capability flags driving field visibility; they default to true without a leaf.
        public bool UsesStiles => Leaf?.UsesStiles ?? true;
        public bool UsesRails => Leaf?.UsesRails ?? true;
        public bool UsesGlass => Leaf?.UsesGlass ?? true;

        /// <summary>
        /// Mirrors UsesStiles. ReadFromDraft raises both properties so the stile picker's
        /// visibility follows the leaf.
        /// </summary>
        public bool ShowDoorStile => UsesStiles;

        public DoorStile DoorStile
        {
            get => Leaf?.DoorStile ?? DoorStile.Narrow;
            set => SetOnLeaf(l => l.DoorStile = value, Leaf?.DoorStile == value);
        }

        public PanicType PanicType
        {
            get => Leaf?.PanicType ?? PanicType.None;
            set => SetOnLeaf(l => l.PanicType = value, Leaf?.PanicType == value);
        }

        public double DefaultGlassBite
        {
            get => Leaf?.DefaultGlassBite ?? 0.0;
            set => SetOnLeaf(l => l.DefaultGlassBite = value, Leaf?.DefaultGlassBite == value);
        }

        public bool IsShowroomDoors
        {
            get => Leaf?.IsShowroomDoors ?? false;
            set => SetOnLeaf(l => l.IsShowroomDoors = value, Leaf?.IsShowroomDoors == value);
        }

        /// <summary>
        /// The showroom option appears only for a pair, and the two widths only when the option is
        /// also on. Hiding these does not clear IsShowroomDoors; PersistAsync picks the
        /// ShowroomDoors rule set from that flag alone.
        /// </summary>
        public bool ShowShowroomDoors => IsPair;
        public bool ShowShowroomWidths => IsPair && IsShowroomDoors;

        public double LeftLeafWidth
        {
            get => Leaf?.LeftLeafWidth ?? 0.0;
            set => SetOnLeaf(l => l.LeftLeafWidth = value, Leaf?.LeftLeafWidth == value);
        }

        public double RightLeafWidth
        {
            get => Leaf?.RightLeafWidth ?? 0.0;
            set => SetOnLeaf(l => l.RightLeafWidth = value, Leaf?.RightLeafWidth == value);
        }

        public string Notes
        {
            get => Leaf?.Notes ?? string.Empty;
            set => SetOnLeaf(l => l.Notes = value, Leaf?.Notes == value);
        }

        public string Url
        {
            get => Leaf?.Url ?? string.Empty;
            set => SetOnLeaf(l => l.Url = value, Leaf?.Url == value);
        }

        public bool HasLink => !string.IsNullOrWhiteSpace(Url);

        private DelegateCommand _openLinkCommand;
        /// <summary>
        /// ObservesProperty re-queries CanExecute whenever Url is raised, which ReadFromDraft does
        /// after every edit.
        /// </summary>
        public DelegateCommand OpenLinkCommand => _openLinkCommand ?? (_openLinkCommand =
            new DelegateCommand(OpenLink, () => HasLink).ObservesProperty(() => Url));

        private void OpenLink()
        {
            var url = Url;
            // A blank link does nothing. The command's CanExecute already requires HasLink, but a
            // direct call still hits this guard.
            if (string.IsNullOrWhiteSpace(url)) return;
            try
            {
                // UseShellExecute hands the string to the OS shell, so a URL opens in its default
                // handler instead of being run as a program. Failures such as a missing handler
                // are logged, not thrown.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                ErrorLogger.Catch(ex, true);
            }
        }

        // ---- opening dimensions ----

        public double OpeningWidth
        {
            get => Leaf?.OpeningWidth ?? 0.0;
            // The opening dimensions pass a linked field (Width, Height) to NotifyLeafChanged,
            // unlike the gaps and profile below.
            set => SetOnLeaf(l => l.OpeningWidth = value, Leaf?.OpeningWidth == value, EntranceLinkedField.Width);
        }

        public double OpeningHeight
        {
            get => Leaf?.OpeningHeight ?? 0.0;
            set => SetOnLeaf(l => l.OpeningHeight = value, Leaf?.OpeningHeight == value, EntranceLinkedField.Height);
        }

        // ---- swing / hand / active leaf ----

        public HandingConvention HandingConvention => Context?.HandingConvention ?? HandingConvention.Legacy;

        /// <summary>
        /// Remembers the single hand used before the leaf was made a pair, so that turning pair off
        /// restores it. It is per panel instance and starts at the enum default.
        /// </summary>
        private Hand _lastSingleHand;
        /// <summary>
        /// Remembers the pair's active leaf when pair is turned off, so that turning pair back on
        /// restores it.
        /// </summary>
        private ActiveLeaf _lastPairActiveLeaf;

        public bool IsPair
        {
            get => Leaf != null && Leaf.Hand == Hand.Pair;
            set
            {
                // SetOnLeaf is called with unchanged set to false, so the no-op check has to
                // happen here.
                if (Leaf == null || value == IsPair) return;
                SetOnLeaf(l =>
                {
                    if (value)
                    {
                        _lastSingleHand = l.Hand;
                        l.Hand = Hand.Pair;
                        // For example, with Hand Left and no remembered active leaf, turning pair
                        // on stores Left, sets Hand to Pair and ActiveLeaf to Left. If the user
                        // then picks Right and turns pair off, Right is stored, Hand returns to
                        // Left, and ActiveLeaf becomes None. Turning pair on again restores Right.
                        l.ActiveLeaf = _lastPairActiveLeaf == ActiveLeaf.None ? ActiveLeaf.Left : _lastPairActiveLeaf;
                    }
                    else
                    {
                        _lastPairActiveLeaf = l.ActiveLeaf;
                        // If the remembered hand is itself Pair, the leaf falls back to Right, so
                        // turning pair off always produces a single hand.
                        l.Hand = _lastSingleHand == Hand.Pair ? Hand.Right : _lastSingleHand;
                        l.ActiveLeaf = ActiveLeaf.None;
                    }
                }, unchanged: false, linked: EntranceLinkedField.Handing);
            }
        }

        /// <summary>
        /// The options depend on both the convention and IsPair. ReadFromDraft re-raises this list
        /// after every edit, so it swaps when pair is toggled.
        /// </summary>
        public IReadOnlyList<HandingOption> HandingOptions => DoorHanding.GetOptions(HandingConvention, IsPair);

        public IReadOnlyList<ActiveLeafOption> ActiveLeafOptions => DoorHanding.GetPairActiveLeafOptions();

        public HandingOption SelectedHanding
        {
            // The selection is not stored. Each get resolves it from the leaf's Hand, Swing and
            // ActiveLeaf under the current convention.
            get => Leaf == null ? null : DoorHanding.Resolve(HandingConvention, Leaf.Hand, Leaf.Swing, Leaf.ActiveLeaf);
            set
            {
                // A null selection leaves the leaf untouched.
                if (value == null) return;
                SetOnLeaf(l =>
                {
                    l.Hand = value.Hand;
                    l.Swing = value.Swing;
                    // Keeps ActiveLeaf consistent with Hand: a single hand gets None, and a pair
                    // without an active leaf gets Left. A pair's existing active leaf is kept.
                    if (l.Hand != Hand.Pair)
                        l.ActiveLeaf = ActiveLeaf.None;
                    else if (l.ActiveLeaf == ActiveLeaf.None)
                        l.ActiveLeaf = ActiveLeaf.Left;
                }, unchanged: false, linked: EntranceLinkedField.Handing);
            }
        }

        public ActiveLeaf ActiveLeaf
        {
            get => Leaf?.ActiveLeaf ?? ActiveLeaf.None;
            // Changing the active leaf is reported to State under the same Handing link as hand
            // and swing.
            set => SetOnLeaf(l => l.ActiveLeaf = value, Leaf?.ActiveLeaf == value, EntranceLinkedField.Handing);
        }

        /// <summary>
        /// Derived from the same four values as SelectedHanding. It refreshes because SetOnLeaf
        /// ends with ReadFromDraft.
        /// </summary>
        public string HandingAcronym =>
            Leaf == null ? string.Empty : DoorHanding.GetAcronym(HandingConvention, Leaf.Hand, Leaf.Swing, Leaf.ActiveLeaf);

        // ---- pivots / gaps ----

        public Pivot Hinge
        {
            get => Leaf?.Hinge ?? Pivot.None;
            // Hinge and ClosureType each carry their own linked field when reported to State.
            set => SetOnLeaf(l => l.Hinge = value, Leaf?.Hinge == value, EntranceLinkedField.Hinge);
        }

        public ClosureType ClosureType
        {
            get => Leaf?.ClosureType ?? ClosureType.None;
            set => SetOnLeaf(l => l.ClosureType = value, Leaf?.ClosureType == value, EntranceLinkedField.Closure);
        }

        public double HingeSideGap
        {
            get => Leaf?.HingeSideGap ?? 0.0;
            set => SetOnLeaf(l => l.HingeSideGap = value, Leaf?.HingeSideGap == value);
        }

        public double LatchSideGap
        {
            get => Leaf?.LatchSideGap ?? 0.0;
            set => SetOnLeaf(l => l.LatchSideGap = value, Leaf?.LatchSideGap == value);
        }

        public double TopGap
        {
            get => Leaf?.TopGap ?? 0.0;
            set => SetOnLeaf(l => l.TopGap = value, Leaf?.TopGap == value);
        }

        public double BottomGap
        {
            get => Leaf?.BottomGap ?? 0.0;
            set => SetOnLeaf(l => l.BottomGap = value, Leaf?.BottomGap == value);
        }

        public double ThresholdHeight
        {
            get => Leaf?.ThresholdHeight ?? 0.0;
            set => SetOnLeaf(l => l.ThresholdHeight = value, Leaf?.ThresholdHeight == value);
        }

        public double DefaultProfile
        {
            get => Leaf?.DefaultProfile ?? 0.0;
            set => SetOnLeaf(l => l.DefaultProfile = value, Leaf?.DefaultProfile == value);
        }

        // ---- mid rails ----

        public bool HasMidRails => MidRails.Count > 0;

        /// <summary>
        /// When true, the leaf's mid rail heights are computed evenly across the glass opening rather
        /// than read from each row's Height box.
        /// </summary>
        public bool EquallySpacedMidRails
        {
            // Without a leaf, equal spacing reads as off.
            get => Leaf?.EquallySpacedMidRails ?? false;
            set
            {
                // The unchanged flag is passed as false, so the no-op check is done here. No
                // linked field is passed. The preview then runs through ReadFromDraft,
                // SyncMidRailRows and ApplyEquallySpacedPreview.
                if (Leaf == null || Leaf.EquallySpacedMidRails == value) return;

                SetOnLeaf(l => l.EquallySpacedMidRails = value, unchanged: false);
            }
        }

        /// <summary>
        /// Set only by ApplyEquallySpacedPreview. Null means no overflow and hides the message.
        /// </summary>
        private string _equallySpacedOverflowMessage;
        public bool HasEquallySpacedOverflow => !string.IsNullOrEmpty(EquallySpacedOverflowMessage);
        public string EquallySpacedOverflowMessage
        {
            get => _equallySpacedOverflowMessage;
            private set
            {
                // HasEquallySpacedOverflow is derived from this value, so both properties are
                // raised together, and only on a real change.
                if (_equallySpacedOverflowMessage == value) return;
                _equallySpacedOverflowMessage = value;
                RaisePropertyChanged(nameof(EquallySpacedOverflowMessage));
                RaisePropertyChanged(nameof(HasEquallySpacedOverflow));
            }
        }

        private DelegateCommand _addMidRailCommand;
        /// <summary>
        /// There is no CanExecute. Without a leaf, AddMidRail simply returns.
        /// </summary>
        public DelegateCommand AddMidRailCommand => _addMidRailCommand ?? (_addMidRailCommand = new DelegateCommand(AddMidRail));

        private DelegateCommand<EntranceMidRailRowViewModel> _removeMidRailCommand;
        public DelegateCommand<EntranceMidRailRowViewModel> RemoveMidRailCommand =>
            _removeMidRailCommand ?? (_removeMidRailCommand = new DelegateCommand<EntranceMidRailRowViewModel>(RemoveMidRail));

        private void AddMidRail()
        {
            var leaf = Leaf;
            if (leaf == null) return;

            // Both lists are created on demand, so a leaf loaded with null collections can still
            // take its first rail.
            leaf.MidRails ??= new List<MidRail>();
            leaf.Assemblies ??= new List<DoorLeafAssembly>();

            var midAssemblies = ReadMidRailAssemblies(leaf);
            // If the leaf has no MidRail assembly, one is created with the leaf's DefaultProfile
            // and added to the leaf. The list is then re-read, so index 0 below exists.
            if (midAssemblies.Count == 0)
            {
                var da = (DoorLeafAssembly)AssemblyFactory.Create(AssemblyType.MidRail);
                da.Name = "Default Mid Rail";
                da.Profile = leaf.DefaultProfile;
                leaf.Assemblies.Add(da);
                midAssemblies = ReadMidRailAssemblies(leaf);
            }

            // A new rail uses the first mid-rail assembly and height 0. With equal spacing on, the
            // preview replaces the height shown in its row.
            leaf.MidRails.Add(new MidRail { AssemblyId = midAssemblies[0].Id, Height = 0 });
            // Rows are synced before State is notified. The notification passes no linked field.
            SyncMidRailRows();
            State.NotifyLeafChanged(null);
        }

        private void RemoveMidRail(EntranceMidRailRowViewModel row)
        {
            var leaf = Leaf;
            if (row == null || leaf?.MidRails == null) return;
            // The rail is removed by reference to the row's model. If the model is no longer in
            // the list, nothing changes and State is not notified.
            if (!leaf.MidRails.Remove(row.Model)) return;
            SyncMidRailRows();
            State.NotifyLeafChanged(null);
        }

        private void SyncMidRailRows()
        {
            var leaf = Leaf;
            // A missing leaf or a null MidRails list counts as empty, which clears all rows.
            var models = leaf?.MidRails ?? new List<MidRail>();
            var assemblies = leaf != null ? ReadMidRailAssemblies(leaf) : System.Array.Empty<DoorLeafAssembly>();

            // Fast path: if the rows already wrap the same models in the same order, and the
            // assembly list matches element by element, the existing rows are kept and only the
            // preview is refreshed.
            if (MidRails.Count == models.Count
                && MidRails.Select(r => r.Model).SequenceEqual(models)
                && MidRailAssemblies.SequenceEqual(assemblies))
            {
                ApplyEquallySpacedPreview();
                return;
            }

            // Otherwise every row is rebuilt. Each row gets the current assembly list and the
            // OnMidRailEdited callback.
            MidRailAssemblies = assemblies;
            MidRails.Clear();
            foreach (var m in models)
                MidRails.Add(new EntranceMidRailRowViewModel(m, assemblies, OnMidRailEdited));

            RaisePropertyChanged(nameof(MidRailAssemblies));
            RaisePropertyChanged(nameof(HasMidRails));

            // The preview runs after the rebuild, so new rows show the computed heights.
            ApplyEquallySpacedPreview();
        }

        /// <summary>
        /// Set while the preview writes row heights, so a nested call to ApplyEquallySpacedPreview
        /// during that time returns at once.
        /// </summary>
        private bool _applyingEquallySpaced;

        /// <summary>
        /// When the equally spaced toggle is on, shows the computed heights in the row view models and
        /// flags rails that do not fit. Clears the overflow message when off.
        /// </summary>
        private void ApplyEquallySpacedPreview()
        {
            if (_applyingEquallySpaced) return;
            var leaf = Leaf;
            // With no leaf or with equal spacing off, only the message is cleared. Rows keep
            // whatever heights they last showed.
            if (leaf == null || !leaf.EquallySpacedMidRails)
            {
                EquallySpacedOverflowMessage = null;
                return;
            }

            _applyingEquallySpaced = true;
            try
            {
                // Layout entries and rows are paired by index, and the loop stops at the shorter
                // list. For example, with 4 rails and 3 drawn, rows 0 to 2 take computed heights.
                var layout = FendeVio.Models.MidRailLayout.Resolve(leaf);
                // Rows beyond the Drawn count (overflow) keep their existing Height values.
                for (int i = 0; i < layout.Drawn.Count && i < MidRails.Count; i++)
                    MidRails[i].SetHeightWithoutNotification(layout.Drawn[i].Height);

                EquallySpacedOverflowMessage = layout.HasOverflow
                    ? "Not all midrails fit in the glass opening. Extra midrails will not be drawn."
                    : null;
            }
            finally
            {
                // The flag is reset even if Resolve throws, so later previews are not locked out.
                _applyingEquallySpaced = false;
            }
        }

        private static IReadOnlyList<DoorLeafAssembly> ReadMidRailAssemblies(DoorLeaf leaf)
        {
            // A null Assemblies list gives an empty array. Otherwise a new list is built on each
            // call, which is why SyncMidRailRows compares elements rather than list identity.
            IReadOnlyList<DoorLeafAssembly> list = leaf.Assemblies?.Where(a => a.Type == AssemblyType.MidRail)?.ToList();
            return list ?? System.Array.Empty<DoorLeafAssembly>();
        }

        private void OnMidRailEdited()
        {
            // Row edits notify State with no linked field. Unlike SetOnLeaf, this path does not
            // call ReadFromDraft.
            State?.NotifyLeafChanged(null);
        }

        // ---- validation highlights ----

        /// <summary>Door-handing highlight: set when the hand or the swing is invalid.</summary>
        public bool IsHandingInvalid => IsHandInvalid || IsSwingInvalid;
        /// <summary>
        /// Each flag asks State's validation results about one DoorLeaf property name, so these
        /// names must match the ones validation reports.
        /// </summary>
        public bool IsHandInvalid => IsInvalid(nameof(DoorLeaf.Hand));
        public bool IsOpeningWidthInvalid => IsInvalid(nameof(DoorLeaf.OpeningWidth));
        public bool IsOpeningHeightInvalid => IsInvalid(nameof(DoorLeaf.OpeningHeight));

        public bool IsSwingInvalid => IsInvalid(nameof(DoorLeaf.Swing));
        public bool IsHingeInvalid => IsInvalid(nameof(DoorLeaf.Hinge));
        public bool IsClosureTypeInvalid => IsInvalid(nameof(DoorLeaf.ClosureType));
        public bool IsHingeSideGapInvalid => IsInvalid(nameof(DoorLeaf.HingeSideGap));
        public bool IsLatchSideGapInvalid => IsInvalid(nameof(DoorLeaf.LatchSideGap));
        public bool IsTopGapInvalid => IsInvalid(nameof(DoorLeaf.TopGap));
        public bool IsBottomGapInvalid => IsInvalid(nameof(DoorLeaf.BottomGap));
        public bool IsThresholdHeightInvalid => IsInvalid(nameof(DoorLeaf.ThresholdHeight));
        public bool IsMidRailInvalid => IsInvalid(nameof(DoorLeaf.MidRails));

        /// <summary>
        /// Without State, no field is flagged.
        /// </summary>
        private bool IsInvalid(string propertyName) =>
            State?.Validation.IsLeafFieldInvalid(propertyName) ?? false;

        /// <summary>
        /// Applies a leaf-draft mutation and notifies the state, marking the given linked field.
        /// <paramref name="unchanged"/> skips edits that resolve to the current value.
        /// </summary>
        private void SetOnLeaf(System.Action<DoorLeaf> apply, bool unchanged, EntranceLinkedField? linked = null)
        {
            var leaf = Leaf;
            // Leaf is null whenever State is null, so past this guard State can be used safely.
            if (leaf == null || unchanged) return;
            // The change is applied and reported before ReadFromDraft, so the UI reads values
            // after State has reacted.
            apply(leaf);
            State.NotifyLeafChanged(linked);
            ReadFromDraft(); // refresh derived labels (e.g. handing acronym)
        }

        // ---- EntranceComponentPanelViewModelBase hooks ----

        protected override void ReadFromDraft()
        {
            // Every bound leaf property, including derived ones, is raised here after each edit. A
            // new bindable property must be added here or its control will not refresh.
            RaisePropertyChanged(nameof(Description));
            RaisePropertyChanged(nameof(HasDescription));
            RaisePropertyChanged(nameof(LeafType));
            RaisePropertyChanged(nameof(UsesStiles));
            RaisePropertyChanged(nameof(UsesRails));
            RaisePropertyChanged(nameof(UsesGlass));
            RaisePropertyChanged(nameof(ShowDoorStile));
            RaisePropertyChanged(nameof(DoorStile));
            RaisePropertyChanged(nameof(OpeningWidth));
            RaisePropertyChanged(nameof(OpeningHeight));
            RaisePropertyChanged(nameof(IsPair));
            RaisePropertyChanged(nameof(HandingOptions));
            RaisePropertyChanged(nameof(SelectedHanding));
            RaisePropertyChanged(nameof(HandingAcronym));
            RaisePropertyChanged(nameof(ActiveLeaf));
            RaisePropertyChanged(nameof(ShowShowroomDoors));
            RaisePropertyChanged(nameof(IsShowroomDoors));
            RaisePropertyChanged(nameof(ShowShowroomWidths));
            RaisePropertyChanged(nameof(LeftLeafWidth));
            RaisePropertyChanged(nameof(RightLeafWidth));
            RaisePropertyChanged(nameof(Hinge));
            RaisePropertyChanged(nameof(ClosureType));
            RaisePropertyChanged(nameof(PanicType));
            RaisePropertyChanged(nameof(HingeSideGap));
            RaisePropertyChanged(nameof(LatchSideGap));
            RaisePropertyChanged(nameof(TopGap));
            RaisePropertyChanged(nameof(BottomGap));
            RaisePropertyChanged(nameof(ThresholdHeight));
            RaisePropertyChanged(nameof(DefaultProfile));
            RaisePropertyChanged(nameof(DefaultGlassBite));
            RaisePropertyChanged(nameof(Notes));
            RaisePropertyChanged(nameof(Url));
            RaisePropertyChanged(nameof(HasLink));
            RaisePropertyChanged(nameof(EquallySpacedMidRails));
            // Mid-rail rows are resynced last. Components is null when BuildComponents returned
            // null, hence the null-conditional call.
            SyncMidRailRows();
            Components?.RefreshSlotVisibility();
        }

        protected override void RaiseValidationHighlights()
        {
            // Kept separate from ReadFromDraft. The combined IsHandingInvalid is raised along with
            // its two parts.
            RaisePropertyChanged(nameof(IsHandInvalid));
            RaisePropertyChanged(nameof(IsOpeningWidthInvalid));
            RaisePropertyChanged(nameof(IsOpeningHeightInvalid));
            RaisePropertyChanged(nameof(IsSwingInvalid));
            RaisePropertyChanged(nameof(IsHandingInvalid));
            RaisePropertyChanged(nameof(IsHingeInvalid));
            RaisePropertyChanged(nameof(IsClosureTypeInvalid));
            RaisePropertyChanged(nameof(IsHingeSideGapInvalid));
            RaisePropertyChanged(nameof(IsLatchSideGapInvalid));
            RaisePropertyChanged(nameof(IsTopGapInvalid));
            RaisePropertyChanged(nameof(IsBottomGapInvalid));
            RaisePropertyChanged(nameof(IsThresholdHeightInvalid));
            RaisePropertyChanged(nameof(IsMidRailInvalid));
        }

        private void SelectLeafAction()
        {
            // Without a context or a window manager, selection does nothing.
            if (Context == null || WindowManager == null) return;
            try
            {
                // Feed the picker the vendor of the open entrance.
                var request = new DoorLeavesPickerRequest(Context.Vendor.Id);
                // Any dialog result other than a DoorLeaf, such as a cancel, ends the action.
                if (WindowManager.ShowDialog("DoorLeavesPickerView", request) is not DoorLeaf selected) return;

                // The leaf is attached first. In Frame mode the frame is then promoted to a new
                // entrance carrying the leaf; otherwise an existing entrance is pointed at the
                // leaf and marked dirty. If neither applies, only the attach happens.
                State.AttachLeaf(selected);
                if (Context.EditorMode == EntranceEditorMode.Frame)
                    PromoteFrameToEntrance(selected);
                else if (State.Entrance != null)
                {
                    State.Entrance.DoorLeaf1Id = selected.Id;
                    State.IsEntranceDirty = true;
                }
            }
            catch (System.Exception ex) { ErrorLogger.Catch(ex, true); }
        }

        private void PromoteFrameToEntrance(DoorLeaf selected)
        {
            if (Context == null || State == null) return;
            var frame = State.DoorFrame;
            // The new entrance gets a freshly generated ObjectId string, the vendor, and the
            // frame's id, with an empty string when there is no frame. It also gets the leaf's id
            // and a description copied from the frame.
            var entrance = new Entrance
            {
                Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString(),
                VendorId = Context.Vendor.Id,
                DoorFrameId = frame?.Id ?? string.Empty,
                DoorLeaf1Id = selected.Id,
                Description = frame?.Description
            };
            State.PromoteToEntrance(entrance);
        }

        private void RemoveLeafAction()
        {
            if (State == null) return;

            // A new entrance demotes back to a bare frame; otherwise the leaf is detached from the entrance.
            if (State.IsNewEntrance)
            {
                // Demoting ends the action; the entrance fields below are not touched.
                State.DemoteToFrame();
                return;
            }

            // Detaching clears both the id and the loaded leaf on the entrance, then marks the
            // entrance dirty.
            State.AttachLeaf(null);
            if (State.Entrance != null)
            {
                State.Entrance.DoorLeaf1Id = null;
                State.Entrance.DoorLeaf1 = null;
                State.IsEntranceDirty = true;
            }
        }

        /// <summary>
        /// Validates and persists the pending leaf, returning the saved version or null. A job leaf is
        /// embedded on its entrance; a catalog leaf is either saved in place or created as a new
        /// " - copy" leaf that the entrance is then pointed at.
        /// </summary>
        protected override async Task<object> PersistAsync()
        {
            var leaf = Leaf;
            if (leaf == null || Context == null) return null;

            // A leaf counts as catalog-sourced when it has no Id or no DatasetId, and such a leaf
            // always saves as a copy.
            bool isPredefinedSource = string.IsNullOrEmpty(leaf.Id) || leaf.DatasetId == null;
            bool saveAsCopy = isPredefinedSource;
            // Only a leaf read from the CALVOBEX catalog (no Id or no DatasetId) while the editor is in
            // predefined mode gets the copy prompt. A predefined-source leaf outside that mode
            // still saves as a copy, because saveAsCopy stays true, but no prompt is shown.
            if (isPredefinedSource && Context.IsPredefined)
            {
                if (!MessageDialog.Prompt(
                        "This door leaf came from the CALVOBEX Catalog. It will be saved as a separate copy in your catalog. Both will be available in the full list. Continue?",
                        "Save user copy?"))
                    return null;
            }
            else if (!isPredefinedSource)
            {
                // A leaf that has its own row asks whether other entrances share it. For example,
                // if two others use it, Yes saves a copy, No overwrites, and Cancel aborts the
                // save.
                var shared = await ConfirmSharedLeafSaveAsync(leaf);
                if (shared is null) return null;
                saveAsCopy = shared.Value;
            }

            // The "default" rule set is always checked, and the "ShowroomDoors" rule set is added
            // when the leaf's showroom flag is set.
            var validationRulesets = new List<string> { "default" };
            if (leaf.IsShowroomDoors)
                validationRulesets.Add("ShowroomDoors");

            var result = new FendeVio.Models.Validators.DoorLeafValidator().Validate(leaf, options =>
            {
                options.IncludeRuleSets(validationRulesets.ToArray());
            });
            if (!result.IsValid)
            {
                // Only the first failure is shown as a toast. Nothing is saved and the method
                // returns null.
                ValidationFailure failure = result.Errors.First();
                QuickToaster?.ShowError(string.Format("Field '{0}' is invalid: {1}", failure.PropertyName, failure.ErrorMessage));
                return null;
            }

            // The vendor and the local-time stamp are set after validation and before either save
            // path.
            leaf.VendorId = Context.Vendor.Id;
            leaf.LastModified = System.DateTime.Now;

            // Job leaf: embedded on the job's entrance.
            if (Context.Scope == ObjectScope.Job)
            {
                // The job path ignores the copy decision. The leaf is placed on the job's entrance
                // in memory, and no ApiClient call is made here.
                await PersistLeafToJobAsync(leaf);
                State.MarkLeafSaved(leaf);
                return leaf;
            }

            DoorLeaf persisted;
            if (saveAsCopy)
            {
                // A deep copy keeps the draft's own Id and DatasetId intact. The copy is mapped to
                // a create request, and persisted is the leaf the API returns.
                var copy = leaf.DeepCopy();
                copy.Id = null;            // new catalog row on Create
                copy.DatasetId = null;
                copy.Description = AppendCopySuffix(leaf.Description);
                persisted = await ApiClient.DoorLeaves.CreateAsync(Mapper.Map<CreateDoorLeafRequest>(copy));
            }
            else
            {
                // An in-place update keeps the draft object itself as the persisted leaf.
                await ApiClient.DoorLeaves.UpdateAsync(leaf);
                persisted = leaf;
            }

            // For a copy, State receives the returned leaf rather than the draft.
            State.MarkLeafSaved(persisted);

            if (saveAsCopy && State.Entrance != null)
            {
                // The entrance is repointed to the new copy and marked dirty. The entrance itself
                // is not saved here.
                State.Entrance.DoorLeaf1Id = persisted.Id;
                State.IsEntranceDirty = true;
            }

            return persisted;
        }

        private async Task PersistLeafToJobAsync(DoorLeaf leaf)
        {
            // A missing job, a missing entrance id or an entrance absent from the job throws
            // InvalidOperationException. Nothing catches it here, so it leaves PersistAsync.
            var job = AppService.Job ?? throw new System.InvalidOperationException("Cannot save. The current job is null.");
            string entranceId = Context?.EntranceId ?? throw new System.InvalidOperationException("Cannot save a job leaf without an entrance id.");
            var entrance = job.Entrances.FirstOrDefault(e => e.Id == entranceId)
                ?? throw new System.InvalidOperationException($"Entrance '{entranceId}' was not found in the job.");

            // Parts are added to the job only when a job data cache exists.
            if (AppService.JobDataCache != null)
                await JobOperations.EnsureDoorLeafPartsAreInJob(AppService.JobDataCache, leaf);

            // Both the embedded leaf and its id are set. Elevations that use this entrance are
            // then marked dirty.
            entrance.DoorLeaf1 = leaf;
            entrance.DoorLeaf1Id = leaf.Id;
            MarkElevationsUsingEntranceDirty(job, entrance.Id);
        }

        /// <summary>
        /// Leaf shared with other entrances: ask whether to save a copy (true), overwrite (false) or
        /// cancel (null). A leaf used by no other entrance saves in place.
        /// </summary>
        private async Task<bool?> ConfirmSharedLeafSaveAsync(DoorLeaf leaf)
        {
            // A leaf without an id has no catalog row to share, so it saves without prompting.
            if (Context == null || string.IsNullOrEmpty(leaf.Id)) return false;

            var all = await ApiClient.Entrances.GetAllByVendorIdAsync(Context.Vendor.Id);
            // The entrance being edited is excluded, so a leaf used only here counts as unshared.
            var other = CatalogChangeImpact.OtherEntrancesUsingLeaf(all, leaf.Id, State?.Entrance?.Id);
            if (other.Count == 0) return false;

            var modal = MessageDialog.PromptModal(CatalogChangeImpact.ForSharedDoorLeaf(other, leaf.Description));
            // Yes maps to a copy and No to an overwrite. Cancel and any other result map to null,
            // which aborts the save.
            return modal switch
            {
                ModalReturn.Yes => true,
                ModalReturn.No => false,
                ModalReturn.Cancel => null,
                _ => null
            };
        }

        private static string AppendCopySuffix(string description)
        {
            // A blank description becomes "Door leaf", and others are trimmed. For example, "
            // Narrow  " becomes "Narrow - copy", while "Narrow - COPY" is returned unchanged
            // because the check ignores case.
            var name = string.IsNullOrWhiteSpace(description) ? "Door leaf" : description.Trim();
            if (name.EndsWith(" - copy", System.StringComparison.OrdinalIgnoreCase))
                return name;
            return name + " - copy";
        }

        /// <summary>
        /// Opens the standalone full-leaf editor on a copy of the leaf and swaps the result into the
        /// pending state.
        /// </summary>
        protected override void OpenFullEditor()
        {
            var leaf = Leaf;
            if (leaf == null || Context == null) return;
            try
            {
                // The editor works on a deep copy, so cancelling leaves the draft untouched.
                var request = new FendeVio.Modules.Main.UI.DoorLeaves.EditDoorLeafNavigationRequest(Context.Vendor.Id, leaf.DeepCopy());
                if (WindowManager.ShowDialog("EditDoorLeafView", request) is not DoorLeaf edited) return;
                // Only a returned DoorLeaf replaces the draft in State. Failures are logged rather
                // than thrown.
                State.ReplaceLeaf(edited);
            }
            catch (System.Exception ex) { ErrorLogger.Catch(ex, true); }
        }
    }
}
