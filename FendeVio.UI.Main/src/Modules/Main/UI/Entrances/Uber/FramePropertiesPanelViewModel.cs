/*
 * A property panel for the door frame in the shared editing state. The frame object is the draft
 * itself: every setter sends a change through SetOnFrame, which changes the frame in place, tells
 * the state which linked field changed, and raises change notice for all bound properties again.
 * Each assembly profile is read from the frame's assembly list or falls back to a computed
 * default. Each transom side holds a stop id, and the stop code shares, copies, reattaches or
 * adopts stop assemblies so that the sides and the assembly list stay consistent. PersistAsync
 * validates the frame and writes it into the current job or through the API, and OpenFullEditor
 * edits a copy in a dialog and swaps the result into the state.
 */
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Core.Entrances;
using AutoMapper;
using FluentValidation;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

/// <summary>
/// Getters read straight from the frame each time and fall back to defaults when there is none, so
/// the panel holds no copy of frame values apart from the two handing memories and the detached
/// stop ids.
/// </summary>
public class FramePropertiesPanelViewModel : EntranceComponentPanelViewModelBase
{
    /// <summary>
    /// The frame's single-door hand, saved when IsPair is turned on so that turning it off can
    /// restore it.
    /// </summary>
    private Hand _lastSingleHand;
    /// <summary>
    /// The pair's active leaf, saved when IsPair is turned off. While it is still None, turning
    /// IsPair on picks Both.
    /// </summary>
    private ActiveLeaf _lastPairActiveLeaf;
    /// <summary>
    /// Fixed scan order of the sides. AdoptStop uses this order to break ties.
    /// </summary>
    private static readonly TransomSide[] AllTransomSides =
    [
        TransomSide.Left, TransomSide.Top, TransomSide.Right, TransomSide.Bottom,
    ];
    /// <summary>
    /// The id each side pointed to when it was last turned off. It is written in ApplyStop and read
    /// in StopToTurnOn. A later detach of the same side overwrites it, and reattaching does not
    /// remove it.
    /// </summary>
    private readonly Dictionary<TransomSide, string> _detachedStops = [];

    public FramePropertiesPanelViewModel(IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService,
        IApiClient apiClient, IErrorLogger errorLogger, IMapper mapper, IMessageDialog messageDialog, IEditorPermissionContext editorPermissionContext, IAppService appService, IJobOperationsService jobOperationsService)
        : base(eventAggregator, localUserSettingsService, apiClient, errorLogger, mapper, messageDialog, editorPermissionContext, appService, jobOperationsService)
    {
    }

    /// <summary>
    /// Null when there is no state or the state has no frame. Every getter below then returns its
    /// fallback and every setter does nothing.
    /// </summary>
    private DoorFrame Frame => State?.DoorFrame;

    public override bool HasComponent => Frame is not null;

    /// <summary>
    /// With no context the panel counts as editable. Only the ReadOnly editor mode turns editing
    /// off.
    /// </summary>
    public override bool IsEditable => Context == null || Context.EditorMode != EntranceEditorMode.ReadOnly;

    public override bool IsDirty => State?.IsFrameDirty ?? false;

    protected override string DraftPropertyName => nameof(EntranceEditingState.DoorFrame);

    /// <summary>
    /// The draft is the live frame object, not a copy, so each edit is already in the state before
    /// it is saved.
    /// </summary>
    protected override object CurrentDraft => Frame;

    /// <summary>
    /// Returns null when there is no frame or context. If the constructor throws, the error is
    /// logged and null is returned, so the panel opens without the components view.
    /// </summary>
    protected override EntranceComponentsViewModelBase BuildComponents()
    {
        var frame = Frame;
        if (frame == null || Context == null)
        {
            return null;
        }

        try
        {
            return new FrameComponentsViewModel(this, Context, WindowManager, ErrorLogger, frame);
        }
        catch (Exception ex)
        {
            ErrorLogger.Catch(ex, true);
            return null;
        }
    }

    #region Lookups

    /// <summary>
    /// These filters depend on enum declaration order: any DoorFrameType declared after Subframe,
    /// or any Pivot declared after ContinuousGear, is left out of the pick list.
    /// </summary>
    public IEnumerable<DoorFrameType> FrameTypes => Enum.GetValues<DoorFrameType>().Where(v => v <= DoorFrameType.Subframe);
    public IEnumerable<Pivot> Pivots => Enum.GetValues<Pivot>().Where(v => v <= Pivot.ContinuousGear);
    public IEnumerable<ClosureType> ClosureTypes => Enum.GetValues<ClosureType>();
    public IEnumerable<PanicType> PanicTypes => Enum.GetValues<PanicType>();
    public IEnumerable<FillerAlongBulkheadSettings> FillerAlongBulkheadSettings => Enum.GetValues<FillerAlongBulkheadSettings>();
    public IEnumerable<GlassPosition> GlassPositions => GlassPosition.GetPositions();

    #endregion

    #region Components

    /// <summary>
    /// Setters follow one pattern: the caller works out "unchanged" by comparing with the current
    /// frame value, so writing the same value again sends no notice. With no frame that comparison
    /// is false, but SetOnFrame still returns at once.
    /// </summary>
    public string Description
    {
        get => Frame?.Description ?? string.Empty;
        set => SetOnFrame(f => f.Description = value, Frame?.Description == value);
    }

    public bool HasDescription => !string.IsNullOrWhiteSpace(Frame?.Description);

    public DoorFrameType FrameType
    {
        get => Frame?.FrameType ?? default;
        set => SetOnFrame(f => f.FrameType = value, Frame?.FrameType == value);
    }

    public double Width
    {
        get => Frame?.Width ?? 0d;
        // Width, Height, Pivot, Closure and Handing changes pass a linked field to
        // NotifyFrameChanged. Other fields pass null.
        set => SetOnFrame(f => f.Width = value, Frame?.Width == value, EntranceLinkedField.Width);
    }

    public double Height
    {
        get => Frame?.Height ?? 0d;
        set => SetOnFrame(f => f.Height = value, Frame?.Height == value, EntranceLinkedField.Height);
    }

    public double DefaultProfile
    {
        get => Frame?.DefaultProfile ?? 0d;
        set => SetOnFrame(f => f.DefaultProfile = value, Frame?.DefaultProfile == value);
    }

    public Pivot Pivot
    {
        get => Frame?.Pivot ?? default;
        set => SetOnFrame(f => f.Pivot = value, Frame?.Pivot == value, EntranceLinkedField.Hinge);
    }

    public ClosureType ClosureType
    {
        get => Frame?.ClosureType ?? default;
        set => SetOnFrame(f => f.ClosureType = value, Frame?.ClosureType == value, EntranceLinkedField.Closure);
    }

    public PanicType PanicType
    {
        get => Frame?.PanicType ?? default;
        set => SetOnFrame(f => f.PanicType = value, Frame?.PanicType == value);
    }

    /// <summary>
    /// Turning the mullion on makes sure its assembly exists. Turning it off leaves the assembly on
    /// the frame. Either way, the width contribution before the change is subtracted from the one
    /// after, and the difference goes to ApplyDelta with the state's door leaf. For example, 0
    /// before and 1.5 after passes 1.5.
    /// </summary>
    public bool HasRemovableMullion
    {
        get => Frame?.HasRemovableMullion ?? false;
        set
        {
            if (Frame == null || Frame.HasRemovableMullion == value) return;

            // The change in the mullion's width contribution is passed on to the door leaf
            var before = RemovableMullionOpening.WidthContribution(Frame);
            SetOnFrame(f =>
            {
                f.HasRemovableMullion = value;
                if (value)
                {
                    EnsureAssembly(f, AssemblyType.RemovableMullion);
                }
                RemovableMullionOpening.ApplyDelta(f, State?.DoorLeaf, RemovableMullionOpening.WidthContribution(f) - before);
            }, unchanged: false, linked: EntranceLinkedField.Width);
            // Runs after SetOnFrame, so the leaf is notified only once the frame change and
            // ApplyDelta have both run.
            NotifyLinkedLeaf();
        }
    }

    public bool IsRemovableMullionHinge
    {
        get => Frame?.IsRemovableMullionHinge ?? false;
        set => SetOnFrame(f => f.IsRemovableMullionHinge = value, Frame?.IsRemovableMullionHinge == value);
    }

    /// <summary>
    /// Only meaningful for pairs, so the options stay hidden on a single door even when a mullion
    /// is set.
    /// </summary>
    public bool ShowRemovableMullionOptions => IsPair && HasRemovableMullion;

    public double RemovableMullionProfile
    {
        get => AssemblyProfile(AssemblyType.RemovableMullion);
        // Goes through the special branch of SetProfile, so a change of profile also moves the
        // door leaf.
        set => SetProfile(AssemblyType.RemovableMullion, value);
    }

    public FieldValueSource RemovableMullionProfileSource
        => ProfileSource(AssemblyType.RemovableMullion);

    /// <summary>
    /// With no context the Legacy convention is used both to resolve and to abbreviate the handing.
    /// </summary>
    public HandingConvention HandingConvention => Context?.HandingConvention ?? HandingConvention.Legacy;

    /// <summary>
    /// Toggling on: save the current hand, set Pair, and pick the saved pair leaf (Both if none was
    /// saved). Toggling off: save the active leaf, restore the saved hand (a saved Pair becomes LH)
    /// and clear the leaf. The early equality check makes a repeat set a no-op.
    /// </summary>
    public bool IsPair
    {
        get => Frame?.Hand == Hand.Pair;
        set
        {
            if (Frame == null || value == IsPair) return;

            SetOnFrame(f =>
            {
                if (value)
                {
                    _lastSingleHand = f.Hand;
                    f.Hand = Hand.Pair;
                    // A toggled-in pair opens both leaves unless a leaf was picked before
                    f.ActiveLeaf = _lastPairActiveLeaf == ActiveLeaf.None ? ActiveLeaf.Both : _lastPairActiveLeaf;
                }
                else
                {
                    _lastPairActiveLeaf = f.ActiveLeaf;
                    f.Hand = _lastSingleHand == Hand.Pair ? Hand.LH : _lastSingleHand;
                    f.ActiveLeaf = ActiveLeaf.None;
                }
            }, unchanged: false, linked: EntranceLinkedField.Handing);
        }
    }

    /// <summary>
    /// The options depend on IsPair, so ReadFromDraft raises this list again after every edit.
    /// </summary>
    public IReadOnlyList<HandingOption> HandingOptions => DoorHanding.GetOptions(HandingConvention, IsPair);

    public IReadOnlyList<ActiveLeafOption> ActiveLeafOptions => DoorHanding.GetPairActiveLeafOptions();

    /// <summary>
    /// The getter builds the option from hand, swing and active leaf. The setter ignores null and
    /// keeps the leaf consistent with the hand: a single door gets None, a pair with None gets
    /// Both, and a pair that already has a leaf keeps it.
    /// </summary>
    public HandingOption SelectedHanding
    {
        get => Frame != null ? DoorHanding.Resolve(HandingConvention, Frame.Hand, Frame.Swing, Frame.ActiveLeaf) : null;
        set
        {
            if (value == null) return;
            SetOnFrame(f =>
            {
                f.Hand = value.Hand;
                f.Swing = value.Swing;
                // A pair opens both leaves unless a leaf is already chosen
                if (f.Hand != Hand.Pair)
                {
                    f.ActiveLeaf = ActiveLeaf.None;
                }
                else if (f.ActiveLeaf == ActiveLeaf.None)
                {
                    f.ActiveLeaf = ActiveLeaf.Both;
                }
            }, unchanged: false, linked: EntranceLinkedField.Handing);
        }
    }

    public ActiveLeaf ActiveLeaf
    {
        get => Frame?.ActiveLeaf ?? default;
        set => SetOnFrame(f => f.ActiveLeaf = value, Frame?.ActiveLeaf == value, EntranceLinkedField.Handing);
    }

    /// <summary>
    /// Empty when there is no frame. Otherwise the text comes from the same four inputs as
    /// SelectedHanding.
    /// </summary>
    public string HandingAcronym => Frame != null ? DoorHanding.GetAcronym(HandingConvention, Frame.Hand, Frame.Swing, Frame.ActiveLeaf) : string.Empty;

    #endregion

    #region Assemblies

    /// <summary>
    /// The jamb, header and mullion profiles all read through AssemblyProfile and write through
    /// SetProfile. Each Source property tells the view whether the number comes from an assembly or
    /// from the component default.
    /// </summary>
    public double LeftJambProfile
    {
        get => AssemblyProfile(AssemblyType.LeftDoorJamb);
        set => SetProfile(AssemblyType.LeftDoorJamb, value);
    }

    public FieldValueSource LeftJambProfileSource => ProfileSource(AssemblyType.LeftDoorJamb);

    public double RightJambProfile
    {
        get => AssemblyProfile(AssemblyType.RightDoorJamb);
        set => SetProfile(AssemblyType.RightDoorJamb, value);
    }

    public FieldValueSource RightJambProfileSource => ProfileSource(AssemblyType.RightDoorJamb);

    public double DoorHeaderProfile
    {
        get => AssemblyProfile(AssemblyType.DoorHeader);
        set => SetProfile(AssemblyType.DoorHeader, value);
    }

    public FieldValueSource DoorHeaderProfileSource => ProfileSource(AssemblyType.DoorHeader);

    public double TransomHeaderProfile
    {
        get => AssemblyProfile(AssemblyType.TransomHeader);
        set => SetProfile(AssemblyType.TransomHeader, value);
    }

    public FieldValueSource TransomHeaderProfileSource => ProfileSource(AssemblyType.TransomHeader);

    // 0 means "no reveal" and is stored as none
    public double TransomHeaderReveal
    {
        get => FindAssembly(AssemblyType.TransomHeader)?.Reveal ?? 0d;
        // Any value that is not above zero is stored as null, so -1 reads back as 0. The unchanged
        // check uses the getter, so setting 0 when there is no transom header assembly creates
        // none. Any other value creates the assembly if it is missing.
        set => SetOnFrame(f => EnsureAssembly(f, AssemblyType.TransomHeader).Reveal = value > 0d ? value : null,
            TransomHeaderReveal == value);
    }

    /// <summary>
    /// Same test as HasTransom, which means two bindings can read one frame-type check.
    /// </summary>
    public bool HasTransomHeader => FrameType == DoorFrameType.FrameWithTransomHeader;

    /// <summary>
    /// With no frame this gives 0. With no assembly of that type it gives the computed default, so
    /// the view shows a value before any assembly exists.
    /// </summary>
    private double AssemblyProfile(AssemblyType type)
    {
        if (Frame == null) return 0d;
        return FindAssembly(type)?.Profile ?? DefaultProfileFor(type);
    }

    /// <summary>
    /// A missing assembly is reported as the component default. Otherwise the source is labelled
    /// with the assembly's name.
    /// </summary>
    private FieldValueSource ProfileSource(AssemblyType type)
    {
        var assembly = FindAssembly(type);
        if (assembly == null)
        {
            return FieldValueSource.FromComponentDefault(type);
        }
        return FieldValueSource.FromAssembly(type, assembly.Name);
    }

    private double DefaultProfileFor(AssemblyType type)
    {
        // Builds the default from the frame's DefaultProfile and whether the vendor is metric.
        // With no context the vendor counts as not metric.
        return AssemblyProfileDefaults.For(type, Frame?.DefaultProfile ?? 0d, Context?.Vendor.IsMetric ?? false);
    }

    /// <summary>
    /// The mullion branch works like HasRemovableMullion: it measures the width contribution before
    /// and after the change, applies the difference to the leaf, then notifies the leaf. Other
    /// types just set the profile. Because the unchanged check compares with AssemblyProfile,
    /// setting a missing assembly to its default value creates nothing.
    /// </summary>
    private void SetProfile(AssemblyType type, double value)
    {
        if (type == AssemblyType.RemovableMullion)
        {
            if (Frame == null || AssemblyProfile(type) == value) return;

            // The change in the mullion's width contribution moves the door leaf by the same amount
            var before = RemovableMullionOpening.WidthContribution(Frame);
            SetOnFrame(f =>
            {
                EnsureAssembly(f, type).Profile = value;
                RemovableMullionOpening.ApplyDelta(f, State?.DoorLeaf, RemovableMullionOpening.WidthContribution(f) - before);
            }, unchanged: false, linked: EntranceLinkedField.Width);
            NotifyLinkedLeaf();
            return;
        }

        SetOnFrame(f => EnsureAssembly(f, type).Profile = value, AssemblyProfile(type) == value);
    }

    // Tells the door leaf, when there is one, that its widths may have changed
    private void NotifyLinkedLeaf()
    {
        if (State?.DoorLeaf == null)
        {
            return;
        }
        State.NotifyLeafChanged(null);
    }

    // Assemblies live on the frame. An existing one is reused in place, otherwise it is
    // created with the type's name and default profile.
    private DoorFrameAssembly FindAssembly(AssemblyType type)
    {
        // Takes the first assembly of the type. Any further assemblies of the same type are never
        // read through here.
        var frame = Frame;
        return frame?.Assemblies.FirstOrDefault(a => a.Type == type);
    }

    /// <summary>
    /// Works on the frame passed in, which in SetOnFrame is the same object as Frame, so
    /// DefaultProfileFor reads the matching DefaultProfile. A new assembly gets the type's
    /// description as its name and is added to the frame's list.
    /// </summary>
    private DoorFrameAssembly EnsureAssembly(DoorFrame frame, AssemblyType type)
    {
        var existing = frame.Assemblies.FirstOrDefault(a => a.Type == type);
        if (existing != null)
        {
            return existing;
        }

        var created = (DoorFrameAssembly)AssemblyFactory.Create(type);
        created.Name = type.GetDescription();
        created.Profile = DefaultProfileFor(type);
        frame.Assemblies.Add(created);
        return created;
    }

    #endregion

    #region Transom

    public bool HasTransom => FrameType is DoorFrameType.FrameWithTransomHeader;

    public bool IsSubframe => FrameType == DoorFrameType.Subframe;

    public string TransomGlassPosition
    {
        get => Frame?.TransomGlassPosition;
        set => SetOnFrame(f => f.TransomGlassPosition = value, Frame?.TransomGlassPosition == value);
    }

    // The frame's own transom stops
    public IReadOnlyList<DoorFrameAssembly> TransomStopChoices
        => Frame?.Assemblies.Where(a => a.Type == AssemblyType.TransomStop).ToList() ?? (IReadOnlyList<DoorFrameAssembly>)Array.Empty<DoorFrameAssembly>();

    /// <summary>
    /// Stored as a plain id. Here it is not checked against the frame's assemblies.
    /// </summary>
    public string SideLiteStopId
    {
        get => Frame?.SideLiteStopId;
        set => SetOnFrame(f => f.SideLiteStopId = value, Frame?.SideLiteStopId == value);
    }

    public double GlassBiteLeft
    {
        get => Frame?.GlassBiteLeft ?? 0d;
        set => SetOnFrame(f => f.GlassBiteLeft = value, Frame?.GlassBiteLeft == value);
    }

    public double GlassBiteTop
    {
        get => Frame?.GlassBiteTop ?? 0d;
        set => SetOnFrame(f => f.GlassBiteTop = value, Frame?.GlassBiteTop == value);
    }

    public double GlassBiteRight
    {
        get => Frame?.GlassBiteRight ?? 0d;
        set => SetOnFrame(f => f.GlassBiteRight = value, Frame?.GlassBiteRight == value);
    }

    public double GlassBiteBottom
    {
        get => Frame?.GlassBiteBottom ?? 0d;
        set => SetOnFrame(f => f.GlassBiteBottom = value, Frame?.GlassBiteBottom == value);
    }

    /// <summary>
    /// True only when the side's id resolves to a transom stop on the frame (see StopAssembly).
    /// Setting it goes through ApplyStop.
    /// </summary>
    public bool IsTransomStopLeftApplied
    {
        get => StopAssembly(TransomSide.Left) != null;
        set => ApplyStop(TransomSide.Left, value);
    }

    public bool IsTransomStopTopApplied
    {
        get => StopAssembly(TransomSide.Top) != null;
        set => ApplyStop(TransomSide.Top, value);
    }

    public bool IsTransomStopRightApplied
    {
        get => StopAssembly(TransomSide.Right) != null;
        set => ApplyStop(TransomSide.Right, value);
    }

    public bool IsTransomStopBottomApplied
    {
        get => StopAssembly(TransomSide.Bottom) != null;
        set => ApplyStop(TransomSide.Bottom, value);
    }

    /// <summary>
    /// Null when the side has no stop. The setter ignores null, so clearing the field changes
    /// nothing.
    /// </summary>
    public double? TransomStopProfileLeft
    {
        get => StopProfile(TransomSide.Left);
        set => SetStopProfile(TransomSide.Left, value);
    }

    public FieldValueSource TransomStopProfileLeftSource => StopProfileSource(TransomSide.Left);

    public double? TransomStopProfileTop
    {
        get => StopProfile(TransomSide.Top);
        set => SetStopProfile(TransomSide.Top, value);
    }

    public FieldValueSource TransomStopProfileTopSource => StopProfileSource(TransomSide.Top);

    public double? TransomStopProfileRight
    {
        get => StopProfile(TransomSide.Right);
        set => SetStopProfile(TransomSide.Right, value);
    }

    public FieldValueSource TransomStopProfileRightSource => StopProfileSource(TransomSide.Right);

    public double? TransomStopProfileBottom
    {
        get => StopProfile(TransomSide.Bottom);
        set => SetStopProfile(TransomSide.Bottom, value);
    }

    public FieldValueSource TransomStopProfileBottomSource => StopProfileSource(TransomSide.Bottom);

    private DoorFrameAssembly StopAssembly(TransomSide side)
    {
        var frame = Frame;
        var id = frame == null ? null : StopId(frame, side);
        // A side counts as having a stop only if its id is non-empty and matches a transom stop
        // on the frame. A dangling id reads as no stop.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        // Only a transom stop carrying the side's id counts
        return frame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.TransomStop && a.Id == id);
    }

    private double? StopProfile(TransomSide side)
        => StopAssembly(side)?.Profile;

    /// <summary>
    /// There are three results: no stop, a stop shared with another side, or a stop used by this
    /// side alone. The shared label warns that editing it will split off a copy.
    /// </summary>
    private FieldValueSource StopProfileSource(TransomSide side)
    {
        var frame = Frame;
        var assembly = StopAssembly(side);
        if (frame == null || assembly == null)
        {
            return FieldValueSource.FromNoStop(AssemblyType.TransomStop);
        }

        // More than one side may reference the same stop
        return IsSharedWithAnotherSide(frame, side, assembly)
            ? FieldValueSource.FromSharedAssembly(AssemblyType.TransomStop, assembly.Name)
            : FieldValueSource.FromAssembly(AssemblyType.TransomStop, assembly.Name);
    }

    /// <summary>
    /// Does nothing when the side is already in the wanted state. Turning a side off records its
    /// stop id and then clears it, and the assembly stays on the frame. For example, turning Left
    /// off with stop A stores A for Left. Turning Left on again reattaches A if A is still a
    /// transom stop.
    /// </summary>
    private void ApplyStop(TransomSide side, bool applied)
    {
        var current = StopAssembly(side);
        if (applied == (current != null))
        {
            return;
        }

        if (current != null)
        {
            _detachedStops[side] = current.Id;
        }

        // The stop is picked inside the SetOnFrame action, so any assembly created by AdoptStop is
        // added during the same frame change that assigns it.
        SetOnFrame(f => AssignStop(f, side, applied ? StopToTurnOn(f, side).Id : null), unchanged: false);
    }

    private DoorFrameAssembly StopToTurnOn(DoorFrame frame, TransomSide side)
    {
        // A remembered stop counts only if it is still a transom stop on this frame. If it is
        // gone, the side falls through to adopting one.
        if (_detachedStops.TryGetValue(side, out var previous))
        {
            var reattached = frame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.TransomStop && a.Id == previous);
            if (reattached != null)
            {
                return reattached;
            }
        }
        // Reached when no id was remembered or the remembered stop has gone.
        return AdoptStop(frame);
    }

    /// <summary>
    /// Does nothing for null, for a side without a stop, or for an equal profile. Example: Left and
    /// Top share stop A at 1, and Left is set to 2. Left gets a new copy ending in " - Left" at 2,
    /// and Top keeps A at 1. A stop not shared with another side is changed in place.
    /// </summary>
    private void SetStopProfile(TransomSide side, double? value)
    {
        var current = StopAssembly(side);
        if (value == null || current == null || current.Profile == value)
        {
            return;
        }

        SetOnFrame(f =>
        {
            if (IsSharedWithAnotherSide(f, side, current))
            {
                // Changing the thickness of a stop shared with the
                // other transom sides would silently change those too, so this one gets
                // its own copy
                var own = CopyStop(f, current, side);
                own.Profile = value.Value;
                AssignStop(f, side, own.Id);
            }
            else
            {
                current.Profile = value.Value;
            }
        }, unchanged: false);
    }

    private DoorFrameAssembly AdoptStop(DoorFrame frame)
    {
        // The stop used by most sides is reused first, then a stop no side references,
        // and only otherwise a new one is created.
        var reused = AllTransomSides
            .Select(StopAssembly)
            .Where(a => a != null)
            .GroupBy(a => a.Id)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();
        // Sides without a stop are dropped before grouping. The side being turned on has no stop,
        // so it never counts. OrderByDescending is stable, so on a tie the stop met first in Left,
        // Top, Right, Bottom order wins. Example: Top→A, Right→B, Bottom→B gives B.
        if (reused != null)
        {
            return reused.First();
        }

        // The set holds the raw ids of all four sides, including null for sides that have none.
        var referenced = AllTransomSides.Select(s => StopId(frame, s)).ToHashSet();
        // An orphan is a transom stop that no side points to, such as one left behind when its
        // last side was turned off.
        var orphan = frame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.TransomStop && !referenced.Contains(a.Id));
        if (orphan != null)
        {
            return orphan;
        }

        // Created like EnsureAssembly does it, but always added, because the search above found
        // nothing to reuse.
        var created = (DoorFrameAssembly)AssemblyFactory.Create(AssemblyType.TransomStop);
        created.Name = AssemblyType.TransomStop.GetDescription();
        created.Profile = DefaultProfileFor(AssemblyType.TransomStop);
        frame.Assemblies.Add(created);
        return created;
    }

    /// <summary>
    /// The deep copy keeps every setting of the source. It gets a fresh ObjectId string as its id
    /// and a name ending in the side, such as " - Top", so it differs from the shared stop in both
    /// id and label.
    /// </summary>
    private static DoorFrameAssembly CopyStop(DoorFrame frame, DoorFrameAssembly source, TransomSide side)
    {
        var copy = (DoorFrameAssembly)source.DeepCopy();
        copy.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
        copy.Name = $"{AssemblyType.TransomStop.GetDescription()} - {side}";
        frame.Assemblies.Add(copy);
        return copy;
    }

    /// <summary>
    /// Compares the raw ids on the other three sides, so a side counts as sharing even if its id
    /// would not resolve to an assembly.
    /// </summary>
    private bool IsSharedWithAnotherSide(DoorFrame frame, TransomSide side, DoorFrameAssembly assembly) =>
        AllTransomSides.Any(s => s != side && StopId(frame, s) == assembly.Id);

    /// <summary>
    /// Maps each side to its id field on the frame. An unknown side gives null, which StopAssembly
    /// reads as no stop.
    /// </summary>
    private static string StopId(DoorFrame frame, TransomSide side) => side switch
    {
        TransomSide.Left => frame.TransomStopIdLeft,
        TransomSide.Top => frame.TransomStopIdTop,
        TransomSide.Right => frame.TransomStopIdRight,
        TransomSide.Bottom => frame.TransomStopIdBottom,
        _ => null,
    };

    /// <summary>
    /// Passing null clears the side. An unknown side is ignored.
    /// </summary>
    private static void AssignStop(DoorFrame frame, TransomSide side, string id)
    {
        switch (side)
        {
            case TransomSide.Left: frame.TransomStopIdLeft = id; break;
            case TransomSide.Top: frame.TransomStopIdTop = id; break;
            case TransomSide.Right: frame.TransomStopIdRight = id; break;
            case TransomSide.Bottom: frame.TransomStopIdBottom = id; break;
        }
    }

    #endregion

    #region SubFrame

    public bool JambsAreClosedBack
    {
        get => Frame?.JambsAreClosedBack ?? false;
        set => SetOnFrame(f => f.JambsAreClosedBack = value, Frame?.JambsAreClosedBack == value);
    }

    /// <summary>
    /// Shown only while the jambs are not closed back. It changes together with JambsAreClosedBack
    /// because ReadFromDraft raises both.
    /// </summary>
    public bool ShowBulkheadFiller => !JambsAreClosedBack;

    public FillerAlongBulkheadSettings FillerAlongBulkheadSetting
    {
        get => Frame?.FillerAlongBulkheadSetting ?? default;
        set => SetOnFrame(f => f.FillerAlongBulkheadSetting = value, Frame?.FillerAlongBulkheadSetting == value);
    }

    /// <summary>
    /// Caulk widths are nullable, and null passes through unchanged, so the view can tell an empty
    /// field from 0.
    /// </summary>
    public double? CaulkBetweenSubFrameLeft
    {
        get => Frame?.CaulkBetweenSubFrameLeft;
        set => SetOnFrame(f => f.CaulkBetweenSubFrameLeft = value, Frame?.CaulkBetweenSubFrameLeft == value);
    }

    public double? CaulkBetweenSubFrameTop
    {
        get => Frame?.CaulkBetweenSubFrameTop;
        set => SetOnFrame(f => f.CaulkBetweenSubFrameTop = value, Frame?.CaulkBetweenSubFrameTop == value);
    }

    public double? CaulkBetweenSubFrameRight
    {
        get => Frame?.CaulkBetweenSubFrameRight;
        set => SetOnFrame(f => f.CaulkBetweenSubFrameRight = value, Frame?.CaulkBetweenSubFrameRight == value);
    }

    #endregion

    public string Notes
    {
        get => Frame?.Notes ?? string.Empty;
        set => SetOnFrame(f => f.Notes = value, Frame?.Notes == value);
    }

    public string Link
    {
        get => Frame?.Link ?? string.Empty;
        set => SetOnFrame(f => f.Link = value, Frame?.Link == value);
    }

    public bool HasLink => !string.IsNullOrWhiteSpace(Link);

    private DelegateCommand _openLinkCommand;
    /// <summary>
    /// Created lazily. CanExecute is checked again whenever Link is raised, which ReadFromDraft
    /// does after every edit.
    /// </summary>
    public DelegateCommand OpenLinkCommand => _openLinkCommand ??= new DelegateCommand(OpenLink, () => HasLink).ObservesProperty(() => Link);

    /// <summary>
    /// UseShellExecute lets the operating system choose the handler, so both web addresses and file
    /// paths open. Any failure is logged and shown, not thrown.
    /// </summary>
    private void OpenLink()
    {
        var link = Link;
        if (string.IsNullOrWhiteSpace(link))
        {
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ErrorLogger.Catch(ex, true);
        }
    }

    #region Validation

    /// <summary>
    /// The combined flag for the handing control, set when either hand or swing fails validation.
    /// </summary>
    public bool IsHandingInvalid => IsHandInvalid || IsSwingInvalid;

    public bool IsHandInvalid => IsInvalid(nameof(DoorFrame.Hand));

    public bool IsWidthInvalid => IsInvalid(nameof(DoorFrame.Width));

    public bool IsHeightInvalid => IsInvalid(nameof(DoorFrame.Height));

    public bool IsSwingInvalid => IsInvalid(nameof(DoorFrame.Swing));

    public bool IsPivotInvalid => IsInvalid(nameof(DoorFrame.Pivot));

    public bool IsClosureTypeInvalid => IsInvalid(nameof(DoorFrame.ClosureType));

    /// <summary>
    /// Reads the field result from the state's validation. With no state every field counts as
    /// valid.
    /// </summary>
    private bool IsInvalid(string propertyName) => State?.Validation.IsFrameFieldInvalid(propertyName) ?? false;

    #endregion

    /// <summary>
    /// Applies a value to the frame in the shared state, so the elevations that also
    /// draw this entrance update as you type
    /// </summary>
    private void SetOnFrame(Action<DoorFrame> apply, bool unchanged, EntranceLinkedField? linked = null)
    {
        // The order matters: change the frame, then tell the state (with the linked field, if
        // any), then raise all panel properties, so the bindings read values that are already
        // changed.
        var frame = Frame;
        if (frame == null || unchanged)
        {
            return;
        }

        apply(frame);
        State.NotifyFrameChanged(linked);
        ReadFromDraft();
    }

    /// <summary>
    /// Raises every bound property rather than tracking which ones changed. A new bindable property
    /// must be added here or the view will not refresh after edits. Validation flags are raised
    /// separately in RaiseValidationHighlights.
    /// </summary>
    protected override void ReadFromDraft()
    {
        RaisePropertyChanged(nameof(Description));
        RaisePropertyChanged(nameof(HasDescription));
        RaisePropertyChanged(nameof(FrameType));
        RaisePropertyChanged(nameof(HasTransom));
        RaisePropertyChanged(nameof(HasTransomHeader));
        RaisePropertyChanged(nameof(Width));
        RaisePropertyChanged(nameof(Height));
        RaisePropertyChanged(nameof(DefaultProfile));
        RaisePropertyChanged(nameof(Pivot));
        RaisePropertyChanged(nameof(ClosureType));
        RaisePropertyChanged(nameof(IsPair));
        RaisePropertyChanged(nameof(HandingOptions));
        RaisePropertyChanged(nameof(SelectedHanding));
        RaisePropertyChanged(nameof(HandingAcronym));
        RaisePropertyChanged(nameof(ActiveLeaf));
        RaisePropertyChanged(nameof(LeftJambProfile));
        RaisePropertyChanged(nameof(RightJambProfile));
        RaisePropertyChanged(nameof(DoorHeaderProfile));
        RaisePropertyChanged(nameof(TransomHeaderProfile));
        RaisePropertyChanged(nameof(TransomHeaderReveal));
        RaisePropertyChanged(nameof(LeftJambProfileSource));
        RaisePropertyChanged(nameof(RightJambProfileSource));
        RaisePropertyChanged(nameof(DoorHeaderProfileSource));
        RaisePropertyChanged(nameof(TransomHeaderProfileSource));
        RaisePropertyChanged(nameof(GlassBiteLeft));
        RaisePropertyChanged(nameof(GlassBiteTop));
        RaisePropertyChanged(nameof(GlassBiteRight));
        RaisePropertyChanged(nameof(GlassBiteBottom));
        RaisePropertyChanged(nameof(IsTransomStopLeftApplied));
        RaisePropertyChanged(nameof(IsTransomStopTopApplied));
        RaisePropertyChanged(nameof(IsTransomStopRightApplied));
        RaisePropertyChanged(nameof(IsTransomStopBottomApplied));
        RaisePropertyChanged(nameof(TransomStopProfileLeft));
        RaisePropertyChanged(nameof(TransomStopProfileTop));
        RaisePropertyChanged(nameof(TransomStopProfileRight));
        RaisePropertyChanged(nameof(TransomStopProfileBottom));
        RaisePropertyChanged(nameof(TransomStopProfileLeftSource));
        RaisePropertyChanged(nameof(TransomStopProfileTopSource));
        RaisePropertyChanged(nameof(TransomStopProfileRightSource));
        RaisePropertyChanged(nameof(TransomStopProfileBottomSource));
        RaisePropertyChanged(nameof(HasRemovableMullion));
        RaisePropertyChanged(nameof(IsRemovableMullionHinge));
        RaisePropertyChanged(nameof(ShowRemovableMullionOptions));
        RaisePropertyChanged(nameof(RemovableMullionProfile));
        RaisePropertyChanged(nameof(RemovableMullionProfileSource));
        RaisePropertyChanged(nameof(PanicType));
        RaisePropertyChanged(nameof(JambsAreClosedBack));
        RaisePropertyChanged(nameof(ShowBulkheadFiller));
        RaisePropertyChanged(nameof(FillerAlongBulkheadSetting));
        RaisePropertyChanged(nameof(IsSubframe));
        RaisePropertyChanged(nameof(CaulkBetweenSubFrameLeft));
        RaisePropertyChanged(nameof(CaulkBetweenSubFrameTop));
        RaisePropertyChanged(nameof(CaulkBetweenSubFrameRight));
        RaisePropertyChanged(nameof(TransomGlassPosition));
        RaisePropertyChanged(nameof(TransomStopChoices));
        RaisePropertyChanged(nameof(SideLiteStopId));
        RaisePropertyChanged(nameof(Notes));
        RaisePropertyChanged(nameof(Link));
        RaisePropertyChanged(nameof(HasLink));
        // The slot visibility in the components view is refreshed last, after the frame type and
        // other properties have been raised.
        Components?.RefreshSlotVisibility();
    }

    /// <summary>
    /// IsHandingInvalid is derived from two other flags, so it is raised along with them.
    /// </summary>
    protected override void RaiseValidationHighlights()
    {
        RaisePropertyChanged(nameof(IsHandInvalid));
        RaisePropertyChanged(nameof(IsWidthInvalid));
        RaisePropertyChanged(nameof(IsHeightInvalid));
        RaisePropertyChanged(nameof(IsSwingInvalid));
        RaisePropertyChanged(nameof(IsHandingInvalid));
        RaisePropertyChanged(nameof(IsPivotInvalid));
        RaisePropertyChanged(nameof(IsClosureTypeInvalid));
    }

    /// <summary>
    /// A null result means nothing was saved: no frame or context, the user declined the prompt, or
    /// validation failed. Validation runs the "default" rule set plus the Metric or Imperial set
    /// for the vendor, and only the first error is shown. The vendor id and a local-time
    /// LastModified are written onto the draft before either save path runs.
    /// </summary>
    protected override async Task<object> PersistAsync()
    {
        var frame = Frame;
        if (frame == null || Context == null)
        {
            return null;
        }

        // Worked out before anything else. A predefined frame counts as new even when it has an
        // id, so it is created rather than updated.
        var isNew = Context.IsPredefined || string.IsNullOrEmpty(frame.Id);

        // A catalog frame stays untouched — the edit is saved alongside it as a new
        // user copy, so the original is still there in the full list
        if (Context.IsPredefined &&
            !MessageDialog.Prompt("This frame came from the CALVOBEX Catalog. It will be saved as a separate copy in your catalog. Both will be available in the full list. Continue?", "Save user copy?"))
        {
            return null;
        }

        var measurementRuleset = Context.Vendor.IsMetric ? "Metric" : "Imperial";
        var result = new DoorFrameValidator().Validate(frame, options => options.IncludeRuleSets("default", measurementRuleset));
        if (!result.IsValid)
        {
            var firstRuleFailure = result.Errors.First();
            QuickToaster?.ShowError($"Field '{firstRuleFailure.PropertyName}' is invalid: {firstRuleFailure.ErrorMessage}");
            return null;
        }

        frame.VendorId = Context.Vendor.Id;
        frame.LastModified = DateTime.Now;

        // Job-scoped frames go into the in-memory job instead of the API, and the draft object
        // itself is returned.
        if (Context.Scope == ObjectScope.Job)
        {
            await PersistFrameToJobAsync(frame);
            State.MarkFrameSaved(frame);
            return frame;
        }

        DoorFrame saved;
        if (isNew)
        {
            // The API gets a deep copy with its ids cleared, so the draft in the state keeps its
            // own ids. The object the API returns is what is marked as saved.
            var draft = frame.DeepCopy();
            draft.Id = null;
            draft.DatasetId = null;
            saved = await ApiClient.DoorFrames.CreateAsync(Mapper.Map<CreateDoorFrameRequest>(draft));
        }
        else
        {
            await ApiClient.DoorFrames.UpdateAsync(frame);
            saved = frame;
        }

        State.MarkFrameSaved(saved);
        return saved;
    }

    /// <summary>
    /// Throws InvalidOperationException when the job, the entrance id or the entrance is missing,
    /// and the exception reaches PersistAsync's caller. The entrance is given the frame object
    /// itself, and the first leaf's opening size is copied from the frame. Left and right leaf
    /// widths are copied from the state's leaf only for showroom doors.
    /// </summary>
    private async Task PersistFrameToJobAsync(DoorFrame frame)
    {
        var job = AppService.Job ?? throw new InvalidOperationException("Cannot save. The current job is null.");
        var entranceId = Context?.EntranceId ?? throw new InvalidOperationException("Cannot save a job frame without an entrance id.");
        var entrance = job.Entrances.FirstOrDefault(e => e.Id == entranceId)
                       ?? throw new InvalidOperationException($"Entrance '{entranceId}' was not found in the job.");

        if (AppService.JobDataCache != null)
        {
            await JobOperations.EnsureDoorFramePartsAreInJob(AppService.JobDataCache, frame);
        }

        entrance.DoorFrame = frame;
        entrance.DoorFrameId = frame.Id;
        var leaf = State?.DoorLeaf;
        if (leaf != null && entrance.DoorLeaf1 != null)
        {
            entrance.DoorLeaf1.OpeningWidth = frame.Width;
            entrance.DoorLeaf1.OpeningHeight = frame.Height;
            if (leaf.IsShowroomDoors)
            {
                entrance.DoorLeaf1.LeftLeafWidth = leaf.LeftLeafWidth;
                entrance.DoorLeaf1.RightLeafWidth = leaf.RightLeafWidth;
            }
        }

        // Runs last, after the entrance holds the new frame and leaf sizes.
        MarkElevationsUsingEntranceDirty(job, entrance.Id);
    }

    /// <summary>
    /// The dialog edits a deep copy. Any result that is not a DoorFrame, such as a cancel, leaves
    /// the state as it was. Otherwise ReplaceFrame swaps in the edited frame. Errors are logged and
    /// shown.
    /// </summary>
    protected override void OpenFullEditor()
    {
        var frame = Frame;
        if (frame == null || Context == null)
        {
            return;
        }

        try
        {
            // An independent copy, so a half-finished edit never reaches the panel
            var request = new EditDoorFrameNavigationRequest(Context.Vendor.Id, frame.DeepCopy());
            if (WindowManager.ShowDialog(nameof(EditDoorFrameView), request) is not DoorFrame edited)
            {
                return;
            }
            State.ReplaceFrame(edited);
        }
        catch (Exception ex)
        {
            ErrorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// The four sides, each mapped to its own stop id field by StopId and AssignStop.
    /// </summary>
    private enum TransomSide { Left, Top, Right, Bottom }
}
