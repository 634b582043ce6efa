/*
 * Holds the door frame and door leaf being edited, tracks whether they and the entrance have
 * unsaved changes, and keeps elevation geometry and validation results in step with them. Callers
 * change the frame or leaf objects in place and then call NotifyFrameChanged or NotifyLeafChanged.
 * These mark the part dirty, copy linked fields to the other part in Entrance mode, raise change
 * notifications and restart a short timer whose tick runs Rebuild. The constructor, AttachLeaf,
 * PromoteToEntrance, DemoteToFrame and IncludePlanView rebuild at once instead. The Mark*Saved
 * methods copy identity fields from persisted results and clear the matching dirty flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Prism.Mvvm;
using FendeVio.Core.Entrances;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Core.Entrances.Validation;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public class EntranceEditingState : BindableBase, IDisposable
{
    /// <summary>
    /// Debounce interval: each ScheduleRebuild restarts it, so edits 50 ms apart lead to one
    /// rebuild 120 ms after the last edit.
    /// </summary>
    private static readonly TimeSpan RebuildDelay = TimeSpan.FromMilliseconds(120);

    /// <summary>
    /// A DispatcherTimer ticks on the dispatcher of the thread that created it, so timer-driven
    /// rebuilds run there.
    /// </summary>
    private readonly DispatcherTimer _rebuildTimer;

    private DoorFrame _doorFrame;
    private DoorLeaf _doorLeaf;

    /// <summary>
    /// These flags are set through their property setters, which re-raise IsAnythingDirty whenever
    /// one flips.
    /// </summary>
    private bool _isFrameDirty;
    private bool _isLeafDirty;
    private bool _isEntranceDirty;

    private bool _includePlanView;

    private readonly EntranceElevationGeometryBuilder _geometryBuilder = new();
    private readonly EntranceCompatibilityValidator _validator = new();

    /// <summary>
    /// Placeholders until the constructor's call to Rebuild replaces them.
    /// </summary>
    private EntranceElevationGeometry _geometry = EntranceElevationGeometry.Empty;
    private EntranceValidationResult _validation = EntranceValidationResult.Valid;

    public EntranceEditingState(
        EntranceEditorMode mode,
        DoorFrame doorFrame,
        DoorLeaf doorLeaf,
        Entrance? entrance = null,
        bool isMetric = false,
        bool includePlanView = false)
    {
        Mode = mode;
        Entrance = entrance;
        IsMetric = isMetric;
        _includePlanView = includePlanView;

        // The fields are set directly rather than through the properties, so no change
        // notification is raised during construction; a null argument leaves the field null.
        _doorFrame = doorFrame?.DeepCopy();
        _doorLeaf = doorLeaf?.DeepCopy();

        _rebuildTimer = new DispatcherTimer { Interval = RebuildDelay };
        _rebuildTimer.Tick += OnRebuildTick;

        // Computes the first geometry and validation synchronously; the timer has not been started
        // yet.
        Rebuild();
    }

    public EntranceEditorMode Mode { get; private set; }
    public Entrance? Entrance { get; private set; }
    /// <summary>
    /// Only PromoteToEntrance sets this to true; MarkEntranceSaved and DemoteToFrame clear it, and
    /// the constructor leaves it false.
    /// </summary>
    public bool IsNewEntrance { get; private set; }
    public bool IsMetric { get; }
    public bool IncludePlanView
    {
        get => _includePlanView;

        set
        {
            // SetProperty returns false for an unchanged value, so setting the same value skips
            // the rebuild.
            if (!SetProperty(ref _includePlanView, value)) return;

            // The plan-view flag is an input to the geometry builder, so a change rebuilds
            // immediately rather than waiting for the timer.
            Rebuild();
        }
    }

    public DoorFrame DoorFrame
    {
        get => _doorFrame;
        private set => SetProperty(ref _doorFrame, value);
    }

    public DoorLeaf? DoorLeaf
    {
        get => _doorLeaf;
        private set => SetProperty(ref _doorLeaf, value);
    }

    public EntranceElevationGeometry Geometry
    {
        get => _geometry;
        private set => SetProperty(ref _geometry, value);
    }

    public EntranceValidationResult Validation
    {
        get => _validation;

        private set
        {
            if (!SetProperty(ref _validation, value)) return;

            // HighlightedParts is read from Validation, so it has to be re-raised whenever
            // Validation changes.
            RaisePropertyChanged(nameof(HighlightedParts));
        }
    }

    public IReadOnlyList<EntrancePartKind> HighlightedParts => Validation.HighlightedParts;

    public bool IsFrameDirty
    {
        get => _isFrameDirty;

        private set
        {
            if (!SetProperty(ref _isFrameDirty, value)) return;

            RaisePropertyChanged(nameof(IsAnythingDirty));
        }
    }

    public bool IsLeafDirty
    {
        get => _isLeafDirty;
        private set
        {
            if (!SetProperty(ref _isLeafDirty, value)) return;

            RaisePropertyChanged(nameof(IsAnythingDirty));
        }
    }

    /// <summary>
    /// Unlike the frame and leaf flags, this one has a public setter, so code outside this class
    /// can mark entrance-level edits.
    /// </summary>
    public bool IsEntranceDirty
    {
        get => _isEntranceDirty;

        set
        {
            if (!SetProperty(ref _isEntranceDirty, value)) return;

            RaisePropertyChanged(nameof(IsAnythingDirty));
        }
    }

    public bool IsAnythingDirty => IsFrameDirty || IsLeafDirty || IsEntranceDirty;

    public object? LastSavedResult { get; set; }
    public DoorFrame? LastSavedFrame { get; private set; }
    public DoorLeaf? LastSavedLeaf { get; private set; }

    /// <summary>
    /// Call after changing the frame in place. When a linked field is given in Entrance mode, that
    /// value is copied onto the leaf. The leaf is marked dirty and notified only when the copy
    /// changed something. The rebuild is deferred through the timer.
    /// </summary>
    public void NotifyFrameChanged(EntranceLinkedField? linked = null)
    {
        IsFrameDirty = true;

        // MirrorFrameOntoLeaf returns true only when it wrote a new value, so a leaf that already
        // matches stays clean.
        if (linked is { } field && MirrorFrameOntoLeaf(field))
        {
            IsLeafDirty = true;

            RaisePropertyChanged(nameof(DoorLeaf));
        }

        // Raised even though the reference is the same, so bindings re-read the changed frame.
        RaisePropertyChanged(nameof(DoorFrame));

        ScheduleRebuild();
    }

    /// <summary>
    /// Works like NotifyFrameChanged in the other direction: it marks the leaf dirty, copies a
    /// linked field onto the frame when it differs, and defers the rebuild.
    /// </summary>
    public void NotifyLeafChanged(EntranceLinkedField? linked = null)
    {
        IsLeafDirty = true;

        if (linked is { } field && MirrorLeafOntoFrame(field))
        {
            IsFrameDirty = true;

            RaisePropertyChanged(nameof(DoorFrame));
        }

        RaisePropertyChanged(nameof(DoorLeaf));

        ScheduleRebuild();
    }

    /// <summary>
    /// Copies one linked field from the frame to the leaf and reports whether the leaf changed. It
    /// does nothing outside Entrance mode or when either part is null. Example: frame Width 38 and
    /// leaf OpeningWidth 36 sets OpeningWidth to 38 and returns true; with both at 36 it returns
    /// false. Sizes compare with MathEx.AreApproximatelySame, enums with ==.
    /// </summary>
    private bool MirrorFrameOntoLeaf(EntranceLinkedField field)
    {
        if (Mode != EntranceEditorMode.Entrance) return false;

        DoorFrame? frame = _doorFrame;
        DoorLeaf? leaf = _doorLeaf;

        if (frame is null || leaf is null) return false;

        switch (field)
        {
            case EntranceLinkedField.Width:
                if (MathEx.AreApproximatelySame(leaf.OpeningWidth, frame.Width)) return false;

                leaf.OpeningWidth = frame.Width;
                return true;

            case EntranceLinkedField.Height:
                if (MathEx.AreApproximatelySame(leaf.OpeningHeight, frame.Height)) return false;

                leaf.OpeningHeight = frame.Height;
                return true;

            case EntranceLinkedField.Closure:
                if (leaf.ClosureType == frame.ClosureType) return false;

                leaf.ClosureType = frame.ClosureType;
                return true;

            // The frame's Pivot corresponds to the leaf's Hinge.
            case EntranceLinkedField.Hinge:
                if (leaf.Hinge == frame.Pivot) return false;

                leaf.Hinge = frame.Pivot;
                return true;

            case EntranceLinkedField.Handing:
                // Hand, swing and active leaf are copied together whenever any one of them
                // differs.
                if (leaf.Hand == frame.Hand && leaf.Swing == frame.Swing && leaf.ActiveLeaf == frame.ActiveLeaf)
                    return false;

                leaf.Hand = frame.Hand;
                leaf.Swing = frame.Swing;
                leaf.ActiveLeaf = frame.ActiveLeaf;
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Same checks as MirrorFrameOntoLeaf, but leaf values are written onto the frame.
    /// </summary>
    private bool MirrorLeafOntoFrame(EntranceLinkedField field)
    {
        if (Mode != EntranceEditorMode.Entrance) return false;

        DoorFrame? frame = _doorFrame;
        DoorLeaf? leaf = _doorLeaf;

        if (frame is null || leaf is null) return false;

        switch (field)
        {
            case EntranceLinkedField.Width:
                if (MathEx.AreApproximatelySame(frame.Width, leaf.OpeningWidth)) return false;

                frame.Width = leaf.OpeningWidth;
                return true;

            case EntranceLinkedField.Height:
                if (MathEx.AreApproximatelySame(frame.Height, leaf.OpeningHeight)) return false;

                frame.Height = leaf.OpeningHeight;
                return true;

            case EntranceLinkedField.Closure:
                if (frame.ClosureType == leaf.ClosureType) return false;

                frame.ClosureType = leaf.ClosureType;
                return true;

            case EntranceLinkedField.Hinge:
                if (frame.Pivot == leaf.Hinge) return false;

                frame.Pivot = leaf.Hinge;
                return true;

            case EntranceLinkedField.Handing:
                if (frame.Hand == leaf.Hand && frame.Swing == leaf.Swing && frame.ActiveLeaf == leaf.ActiveLeaf)
                    return false;

                frame.Hand = leaf.Hand;
                frame.Swing = leaf.Swing;
                frame.ActiveLeaf = leaf.ActiveLeaf;
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Takes the result of DeepCopy as the new frame and treats it as an edit: the frame becomes
    /// dirty and a rebuild is scheduled. No linked field is passed, so nothing is copied to the
    /// leaf.
    /// </summary>
    public void ReplaceFrame(DoorFrame doorFrame)
    {
        DoorFrame = doorFrame?.DeepCopy();
        NotifyFrameChanged();
    }

    public void ReplaceLeaf(DoorLeaf doorLeaf)
    {
        DoorLeaf = doorLeaf?.DeepCopy();
        NotifyLeafChanged();
    }

    /// <summary>
    /// Unlike ReplaceLeaf, this sets the leaf without marking it dirty and rebuilds immediately.
    /// </summary>
    public void AttachLeaf(DoorLeaf doorLeaf)
    {
        DoorLeaf = doorLeaf?.DeepCopy();

        IsLeafDirty = false;

        RaisePropertyChanged(nameof(DoorLeaf));

        Rebuild();
    }

    /// <summary>
    /// Switches to Entrance mode, which turns on field copying between frame and leaf, and marks
    /// the entrance as new and dirty. A null entrance throws ArgumentNullException before any state
    /// changes.
    /// </summary>
    public void PromoteToEntrance(Entrance entrance)
    {
        if (entrance is null) throw new ArgumentNullException(nameof(entrance));

        Entrance = entrance;
        Mode = EntranceEditorMode.Entrance;
        IsNewEntrance = true;
        IsEntranceDirty = true;

        // Entrance, Mode and IsNewEntrance have private auto-setters that raise nothing, so each
        // is raised here.
        RaisePropertyChanged(nameof(Entrance));
        RaisePropertyChanged(nameof(Mode));
        RaisePropertyChanged(nameof(IsNewEntrance));

        Rebuild();
    }

    /// <summary>
    /// Returns to Frame mode, dropping the entrance and the leaf and clearing their dirty flags.
    /// IsFrameDirty is left as it was, so unsaved frame edits stay pending.
    /// </summary>
    public void DemoteToFrame()
    {
        Entrance = null;
        Mode = EntranceEditorMode.Frame;
        IsNewEntrance = false;
        DoorLeaf = null;
        IsLeafDirty = false;
        IsEntranceDirty = false;

        RaisePropertyChanged(nameof(Entrance));
        RaisePropertyChanged(nameof(Mode));
        RaisePropertyChanged(nameof(IsNewEntrance));
        RaisePropertyChanged(nameof(DoorLeaf));

        Rebuild();
    }

    /// <summary>
    /// Copies the persisted Id, LastModified, DatasetId and OriginalId onto the working frame and
    /// keeps its edited values. It then clears IsFrameDirty and records the saved frame. No rebuild
    /// follows.
    /// </summary>
    public void MarkFrameSaved(DoorFrame saved)
    {
        if (_doorFrame is not null)
        {
            _doorFrame.Id = saved.Id;
            _doorFrame.LastModified = saved.LastModified;
            _doorFrame.DatasetId = saved.DatasetId;
            _doorFrame.OriginalId = saved.OriginalId;
        }
        IsFrameDirty = false;
        LastSavedFrame = saved;
        RaisePropertyChanged(nameof(DoorFrame));
    }

    /// <summary>
    /// Clears the new-entrance and entrance-dirty flags; only IsNewEntrance is raised here, because
    /// IsEntranceDirty's setter raises its own notification.
    /// </summary>
    public void MarkEntranceSaved()
    {
        IsNewEntrance = false;
        IsEntranceDirty = false;
        RaisePropertyChanged(nameof(IsNewEntrance));
    }

    public void MarkLeafSaved(DoorLeaf saved)
    {
        if (_doorLeaf is not null)
        {
            _doorLeaf.Id = saved.Id;
            _doorLeaf.LastModified = saved.LastModified;
            _doorLeaf.DatasetId = saved.DatasetId;
            _doorLeaf.OriginalId = saved.OriginalId;
        }
        IsLeafDirty = false;
        LastSavedLeaf = saved;
        RaisePropertyChanged(nameof(DoorLeaf));
    }

    /// <summary>
    /// Stops any pending timer so a queued tick does not rebuild a second time. It then recomputes
    /// geometry and validation from the current frame, leaf, mode, units and plan-view setting.
    /// </summary>
    public void Rebuild()
    {
        _rebuildTimer.Stop();

        Geometry = _geometryBuilder.Build(new EntranceGeometryInput(
            DoorFrame,
            DoorLeaf,
            Mode,
            IsMetric,
            IncludePlanView));

        Validation = _validator.Validate(DoorFrame, DoorLeaf, Mode);
    }

    private void ScheduleRebuild()
    {
        // Stopping and then starting resets the countdown, which debounces rapid edits.
        _rebuildTimer.Stop();
        _rebuildTimer.Start();
    }

    private void OnRebuildTick(object sender, EventArgs e) => Rebuild();

    /// <summary>
    /// Once the handler is removed, a pending tick no longer reaches Rebuild.
    /// </summary>
    public void Dispose()
    {
        _rebuildTimer.Stop();
        _rebuildTimer.Tick -= OnRebuildTick;
    }
}
