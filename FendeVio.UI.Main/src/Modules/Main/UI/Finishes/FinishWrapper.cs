using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Finishes;

/// <summary>
/// Row view model for one finish. Wraps a Finish and writes edits straight into it; CancelEdit
/// restores the values copied at BeginEdit. Multiplier state and CALVOBEX link choices are kept here so
/// they can change without touching the model until there is something valid to store.
/// </summary>
public class FinishWrapper : ValidatableBindableBase
{
    public const string FinishMultiplierHelp =
        "Check this when the vendor prices this finish as another finish times a number, like Bronze 2 = Bronze × 1.10. " +
        "Its prices come from that finish, so you do not enter them in the parts grid.\n" +
        "Prices it already has are kept, and are used again if you uncheck this.";

    public const string MultiplierNeedsBaseMessage =
        "Choose the finish this one is based on, or uncheck Use finish price multiplier.";

    public const string LockedBaseToolTip = "Set by CALVOBEX. Choose Not linked to pick a different base.";

    // Set while the checkbox is ticked but nothing is stored yet. Kept apart from the
    // source/multiplier pair so the checkbox and the base finish box can be filled in any order.
    private bool _isMultiplierPending;
    private decimal? _pendingMultiplier;

    // The finish named by a multiplier's CALVOBEX price source.
    private Finish _pendingCalvobexBase;

    // What was loaded for editing. Null unless a row is being edited.
    private Finish _editSnapshot;

    // IsDirty as it was when editing began, so CancelEdit can put it back.
    private bool _isDirtyBeforeEdit;

    // The CALVOBEX link a finish could have in each multiplier state, remembered so choosing a
    // different one does not make the user pick a link twice. Forgotten on EndEdit and
    // CancelEdit.
    private bool _calvobexLinksRemembered;
    private string _calvobexBaseLinkId;
    private string _calvobexMultiplierLinkId;
    private bool _isSyncingCalvobexLinks;
    private string _priceSourceError;
    private string _calvobexBaseError;

    /// <summary>
    /// Builds a new finish from its id, vendor and name. The wrapper starts clean, with IsDirty
    /// false.
    /// </summary>
    public FinishWrapper(string id, string vendorId, string name)
    {
        Model = new Finish(id, vendorId, name);
    }

    /// <summary>
    /// Wraps an existing finish without copying it, so every setter below changes this same
    /// instance.
    /// </summary>
    public FinishWrapper(Finish finish)
    {
        Model = finish;
    }

    public Finish Model { get; }

    public bool IsDirty { get; private set; }

    private FinishRowContext _context = FinishRowContext.Empty;

    public ObservableCollection<FinishPriceSourceOption> PriceSourceChoices { get; } = [];

    public ObservableCollection<CalvobexLinkOption> CalvobexLinkChoices { get; } = [];

    /// <summary>
    /// Clears IsDirty once the finish has been saved.
    /// </summary>
    public void MarkSaved()
    {
        IsDirty = false;
    }

    public string VendorId
    {
        get => Model.VendorId;
        set
        {
            Model.VendorId = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(VendorId), value);
        }
    }

    public string DatasetId
    {
        get => Model.DatasetId;
        set
        {
            Model.DatasetId = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(DatasetId), value);
        }
    }

    public string Name
    {
        get => Model.Name;
        set
        {
            // A blank or whitespace-only name is refused. The model keeps its old name, and the
            // change event makes the bound box show that name again.
            var name = value?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                RaisePropertyChanged();
                return;
            }

            // Compared after trimming, so "Bronze " over "Bronze" is no change and leaves the row
            // clean.
            if (Model.Name == name)
            {
                return;
            }

            Model.Name = name;
            IsDirty = true;
            RaisePropertyChanged();
            ValidateProperty(nameof(Name), name);
            // NameError is not validated by attributes. It depends on the snapshot and the
            // siblings, so it has to be raised by hand.
            RaisePropertyChanged(nameof(NameError));
            RaiseSaveStateChanged();
        }
    }

    public string PartSuffix
    {
        get => Model.PartSuffix;
        set
        {
            // Blank and whitespace-only suffixes are both stored as null, so clearing the box
            // cannot leave an empty string behind.
            var suffix = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            if (Model.PartSuffix == suffix)
            {
                return;
            }

            Model.PartSuffix = suffix;
            IsDirty = true;
            RaisePropertyChanged();
            ValidateProperty(nameof(PartSuffix), suffix);
        }
    }

    // The CALVOBEX finish this finish is linked to.
    public string ParentId
    {
        get => Model.ParentId;
        set
        {
            // SyncCalvobexLinkChoices re-raises this, and the ComboBox reporting its own value back
            // would write it twice.
            if (_isSyncingCalvobexLinks)
            {
                return;
            }

            // Before the guard below, so the link the row opened with is remembered.
            EnsureCalvobexLinks();

            if (Model.ParentId == value)
            {
                return;
            }

            Model.ParentId = value;
            // The new link is remembered under whichever multiplier state is showing, so toggling
            // the checkbox brings it back later.
            if (_calvobexLinksRemembered)
            {
                if (IsFinishMultiplier)
                {
                    _calvobexMultiplierLinkId = value;
                }
                else
                {
                    _calvobexBaseLinkId = value;
                }
            }

            IsDirty = true;
            RaisePropertyChanged();
            ValidateProperty(nameof(ParentId), value);
            // Linking a multiplier to a CALVOBEX finish can set or lock the base, so the base is worked
            // out again from the new link.
            if (IsFinishMultiplier)
            {
                ApplyCalvobexBase();
            }

            SyncCalvobexLinkChoices();
            RaisePriceSourceChanged();
        }
    }

    public string PriceSourceFinishId
    {
        get => Model.PriceSourceFinishId;
        set
        {
            // Clearing the source is not done through this setter; only unticking the checkbox
            // does that. A locked base also cannot be changed here. In both cases the event makes
            // the combo snap back to the stored value.
            if (string.IsNullOrEmpty(value) || IsPriceSourceLocked)
            {
                RaisePropertyChanged();
                return;
            }

            if (Model.PriceSourceFinishId == value)
            {
                return;
            }

            // For a first source, the multiplier typed while the row was still pending is used.
            // Otherwise the current multiplier is kept, and a missing value means 1. Example:
            // pending 1.10 with no source yet gives Bronze × 1.10.
            var keepMultiplier = Model.PriceSourceFinishId is null
                ? _pendingMultiplier ?? 1
                : Model.PriceMultiplier ?? 1;
            // TrySetPriceSource rolls the model back when the source is refused, so the error is
            // only shown and nothing invalid is stored.
            PriceSourceError = TrySetPriceSource(value, keepMultiplier);
            RaisePriceSourceChanged();
        }
    }

    public string PriceSourceError
    {
        get => _priceSourceError;
        private set
        {
            if (_priceSourceError == value)
            {
                return;
            }

            _priceSourceError = value;
            RaisePropertyChanged();
            RaiseSaveStateChanged();
        }
    }

    public void ClearPriceSourceError()
    {
        PriceSourceError = null;
    }

    public bool HasPriceSource => !string.IsNullOrEmpty(Model.PriceSourceFinishId);

    /// <summary>
    /// The Use finish price multiplier checkbox: prices come from the finish set in the base finish column.
    /// </summary>
    public bool IsFinishMultiplier
    {
        get => HasPriceSource || _isMultiplierPending;
        set
        {
            // Compared against the derived value, so ticking the box while a source exists, or
            // while the row is pending, does nothing.
            if (value == IsFinishMultiplier)
            {
                return;
            }

            // The link a row opens with is whichever one matches the state it is saved in, so
            // it has to be remembered before that state changes. Otherwise a row already in
            // multiplier mode would open with nothing in the base finish list to restore.
            EnsureCalvobexLinks();

            if (value)
            {
                // Refused while other finishes borrow this one's prices. The event un-ticks the
                // checkbox in the view.
                if (!CanBeFinishMultiplier)
                {
                    RaisePropertyChanged();
                    return;
                }

                // Only pending at this point. Nothing is stored until a base finish is chosen or a
                // CALVOBEX base is applied.
                _isMultiplierPending = true;
            }
            else
            {
                _isMultiplierPending = false;
                _pendingMultiplier = null;
                _pendingCalvobexBase = null;
                CalvobexBaseError = null;

                // Unticking drops the source and the multiplier from the model. The parts prices
                // the finish already has are not touched here.
                if (HasPriceSource)
                {
                    ClearPriceSource();
                    IsDirty = true;
                }
            }

            // Must run after the state flag changes, because ShowRememberedCalvobexLink picks the link
            // for the new state.
            var linkChanged = ShowRememberedCalvobexLink();
            if (value)
            {
                ApplyCalvobexBase();
            }

            SyncCalvobexLinkChoices();
            if (linkChanged)
            {
                // Raised only after the choices are rebuilt, so the ComboBox can find the new
                // ParentId in its list.
                RaisePropertyChanged(nameof(ParentId));
            }

            RaisePriceSourceChanged();
        }
    }

    /// <summary>
    /// A finish cannot take its prices from another finish while other finishes take their
    /// prices from it.
    /// </summary>
    public bool CanBeFinishMultiplier => Borrowers().Count == 0;

    public string FinishMultiplierToolTip
    {
        get
        {
            var borrowers = Borrowers();
            if (borrowers.Count == 0)
            {
                return FinishMultiplierHelp;
            }

            return string.Join(", ", borrowers) +
                   $" {(borrowers.Count == 1 ? "uses" : "use")} this finish's prices, so it stays a base finish.";
        }
    }

    public decimal? PriceMultiplier
    {
        // Without a source, a pending row shows its typed value or 1, and a plain finish shows
        // blank.
        get => HasPriceSource ? Model.PriceMultiplier : (_isMultiplierPending ? _pendingMultiplier ?? 1 : null);
        set
        {
            // Zero and negative values are refused, and the box shows the stored value again. Null
            // passes through and means 1 below.
            if (value <= 0)
            {
                RaisePropertyChanged();
                return;
            }

            // Without a source, the value is only held while the row is pending. With the box
            // unticked, the input is dropped.
            if (!HasPriceSource)
            {
                if (_isMultiplierPending)
                {
                    _pendingMultiplier = value;
                }

                RaisePropertyChanged();
                RaisePropertyChanged(nameof(CalvobexMultiplierNote));
                return;
            }

            // The multiplier decides what every part costs, so storing it marks the row dirty.
            var multiplier = value ?? 1;
            if (Model.PriceMultiplier == multiplier)
            {
                RaisePropertyChanged();
                return;
            }

            Model.PriceMultiplier = multiplier;
            IsDirty = true;
            RaisePropertyChanged();
            RaisePropertyChanged(nameof(PriceSourceSummary));
            RaisePropertyChanged(nameof(PriceSourceSummaryToolTip));
            RaisePropertyChanged(nameof(CalvobexLinkNote));
            RaisePropertyChanged(nameof(CalvobexMultiplierNote));
        }
    }

    /// <summary>
    /// CALVOBEX chose the base finish, so it cannot be changed here. The multiplier and the link
    /// stay editable.
    /// </summary>
    public bool IsPriceSourceLocked => IsFinishMultiplier && LinkedCalvobexMultiplier is not null;

    /// <summary>
    /// The CALVOBEX base finish a multiplier copies when it is saved, while no finish here matches it.
    /// </summary>
    public Finish PendingCalvobexBase => _pendingCalvobexBase;

    /// <summary>
    /// Shown in place of the base finish picker on a locked multiplier, whether or not the
    /// refresh that fills <see cref="PendingCalvobexBase"/> has run yet.
    /// </summary>
    public string LockedBaseName
    {
        get
        {
            // Null when the base can be picked, or when a CALVOBEX error explains why there is no base.
            if (!IsPriceSourceLocked || CalvobexBaseError is not null)
            {
                return null;
            }

            return _pendingCalvobexBase is null
                ? PriceSourceName
                : $"{_pendingCalvobexBase.Name} (copied from CALVOBEX when you save)";
        }
    }

    public string CalvobexBaseError
    {
        get => _calvobexBaseError;
        private set
        {
            if (_calvobexBaseError == value)
            {
                return;
            }

            _calvobexBaseError = value;
            RaisePropertyChanged();
            RaiseSaveStateChanged();
        }
    }

    public string CalvobexMultiplierNote
    {
        get
        {
            if (!IsPriceSourceLocked || LinkedCalvobexMultiplier is not { } calvobexMultiplier)
            {
                return null;
            }

            // A missing multiplier counts as 1 on both sides, so null against 1 gives no note.
            var calvobexValue = calvobexMultiplier.PriceMultiplier.GetValueOrDefault(1);
            var local = PriceMultiplier.GetValueOrDefault(1);
            if (calvobexValue == local)
            {
                return null;
            }

            return $"CALVOBEX uses × {FinishPriceMultiplierText.FormatMultiplier(calvobexValue)} for {calvobexMultiplier.Name}. " +
                   $"This finish uses × {FinishPriceMultiplierText.FormatMultiplier(local)}.";
        }
    }

    public Color? DisplayColor
    {
        get => Model.DisplayColor;
        set
        {
            if (Model.DisplayColor == value)
            {
                return;
            }

            Model.DisplayColor = value;
            IsDirty = true;
            RaisePropertyChanged();
            ValidateProperty(nameof(DisplayColor), value);
        }
    }

    /// <summary>
    /// Clean-up cuts must be between 0 and 50, or null. ValidateProperty checks this range after
    /// the value is stored.
    /// </summary>
    [Range(0, 50)]
    public double? CleanUpCutStart
    {
        get => Model.CleanUpCutStart;
        set
        {
            if (Model.CleanUpCutStart == value)
            {
                return;
            }

            Model.CleanUpCutStart = value;
            IsDirty = true;
            RaisePropertyChanged();
            ValidateProperty(nameof(CleanUpCutStart), value);
        }
    }

    [Range(0, 50)]
    public double? CleanUpCutEnd
    {
        get => Model.CleanUpCutEnd;
        set
        {
            if (Model.CleanUpCutEnd == value)
            {
                return;
            }

            Model.CleanUpCutEnd = value;
            IsDirty = true;
            RaisePropertyChanged();
            ValidateProperty(nameof(CleanUpCutEnd), value);
        }
    }

    private bool? _isJobFinish;

    public bool? IsJobFinish
    {
        get => _isJobFinish;
        set => SetProperty(ref _isJobFinish, value);
    }

    public bool IsEditing => _editSnapshot is not null;

    /// <summary>
    /// Whether anything changed since editing began.
    /// </summary>
    public bool HasChanges => _editSnapshot is not null &&
                              (_isMultiplierPending || !Model.HasSameValuesAs(_editSnapshot));

    /// <summary>
    /// The name as it was when editing began, or the current name when not editing.
    /// </summary>
    public string NameBeforeEdit => _editSnapshot?.Name ?? Model.Name;

    public void BeginEdit()
    {
        // Nested calls are ignored, so a second BeginEdit keeps the first snapshot.
        if (_editSnapshot is not null)
        {
            return;
        }

        // The snapshot is a deep copy, so later edits to Model cannot change it. CancelEdit relies
        // on this.
        _editSnapshot = Model.DeepCopy();
        _isDirtyBeforeEdit = IsDirty;

        // The link shown while editing comes from what was just loaded, not from something
        // remembered on an earlier visit.
        ForgetCalvobexLinks();
        var linkChanged = EnsureCalvobexLinks();
        SyncCalvobexLinkChoices();
        if (linkChanged)
        {
            RaisePropertyChanged(nameof(ParentId));
        }

        RaiseEditStateChanged();
    }

    public void EndEdit()
    {
        if (_editSnapshot is null)
        {
            return;
        }

        // The model's values are kept as they are. Only the edit state and the pending multiplier,
        // base and link memory are dropped. PriceSourceError is left as it is.
        _editSnapshot = null;
        _isMultiplierPending = false;
        _pendingMultiplier = null;
        _pendingCalvobexBase = null;
        _calvobexBaseError = null;
        ForgetCalvobexLinks();
        RaiseEditStateChanged();
    }

    public void CancelEdit()
    {
        if (_editSnapshot is null)
        {
            return;
        }

        // Restores every value, including ParentId, which the link memory may have switched.
        Model.CopyValuesFrom(_editSnapshot);
        _editSnapshot = null;
        _isMultiplierPending = false;
        _pendingMultiplier = null;
        _pendingCalvobexBase = null;
        _priceSourceError = null;
        _calvobexBaseError = null;

        ForgetCalvobexLinks();
        IsDirty = _isDirtyBeforeEdit;
        ClearErrors();
        SyncCalvobexLinkChoices();
        // An empty name tells bindings that every property may have changed.
        RaisePropertyChanged(string.Empty);
    }

    /// <summary>
    /// The problem saving the name would cause, if there is one. Null while the name is
    /// unchanged or nothing else in the dataset level already has it.
    /// </summary>
    public string NameError
    {
        get
        {
            // An unchanged name never conflicts, even when a sibling already shares it, so old
            // duplicates do not block saving.
            if (_editSnapshot is null || Model.Name == _editSnapshot.Name)
            {
                return null;
            }

            var other = _context.Siblings.FirstOrDefault(f =>
                !ReferenceEquals(f, Model) && string.Equals(f.Name, Model.Name, StringComparison.OrdinalIgnoreCase));
            return other is null ? null : $"There is already a finish named {other.Name}.";
        }
    }

    /// <summary>
    /// The reason save is off, at the point of use so the message cannot drift from the
    /// condition it describes.
    /// </summary>
    public string SaveBlockedReason => NameError
        ?? PriceSourceError
        ?? CalvobexBaseError
        ?? (_isMultiplierPending && !HasPriceSource && _pendingCalvobexBase is null
            ? MultiplierNeedsBaseMessage
            : null);

    public bool CanSaveEdit => SaveBlockedReason is null;

    /// <summary>
    /// Why save is disabled, or that save is available, for the button's tooltip.
    /// </summary>
    public string SaveToolTip => SaveBlockedReason ?? "Save this finish (Enter)";

    /// <summary>
    /// The source's own name.
    /// </summary>
    public string PriceSourceName => FindSibling(Model.PriceSourceFinishId)?.Name;

    /// <summary>
    /// <c>"Bronze × 1.10"</c>, for the base finish column in the grid.
    /// </summary>
    public string PriceSourceSummary
    {
        get
        {
            var source = PriceSourceName;
            return source is null ? null : $"{source} × {FormatMultiplier()}";
        }
    }

    public string PriceSourceSummaryToolTip
    {
        get
        {
            var source = PriceSourceName;
            return source is null ? null : $"Finish price multiplier: prices are {source}'s prices × {FormatMultiplier()}.";
        }
    }

    public string MultiplierToolTip => DescribePriceMultiplier(PriceSourceName);

    public static string DescribePriceMultiplier(string sourceName)
    {
        var source = sourceName ?? "the chosen finish";
        return string.Join("\n",
            $"This finish's part prices are {source}'s prices times this number.",
            $"For example, 1.10 makes every price 10% more than {source}.",
            "It only changes prices. The finish name, suffix, and everything else stay the same.",
            "You do not enter prices for this finish in the parts grid.",
            "The number must be more than 0. Blank means 1.");
    }

    public string CalvobexLinkLabel => "Update this finish & pricing when CALVOBEX updates";

    /// <summary>
    /// What pricing this finish will get - or, for a finish that is not linked, whether CALVOBEX
    /// could still set it.
    /// </summary>
    public string CalvobexLinkNote
    {
        get
        {
            var notes = new List<string>();

            if (IsFinishMultiplier)
            {
                if (LinkedCalvobexMultiplier is { } linkedMultiplier)
                {
                    notes.Add(CalvobexBaseOf(linkedMultiplier) is { } calvobexBase
                        ? $"CALVOBEX prices {linkedMultiplier.Name} as {calvobexBase.Name} × " +
                          $"{FinishPriceMultiplierText.FormatMultiplier(linkedMultiplier.PriceMultiplier)}, " +
                          "so CALVOBEX sets the base finish. You can change the multiplier."
                        : $"CALVOBEX prices {linkedMultiplier.Name} from another finish, so CALVOBEX sets the base finish. " +
                          "You can change the multiplier.");
                }
                else if (_context.ShowCalvobexLink && Model.ParentId is null)
                {
                    notes.Add(DescribeUnlinkedMultiplier());
                }
            }

            // The saved link belongs to the other multiplier state, so this save would drop it.
            if (HiddenSavedCalvobexLink is { } hiddenLink)
            {
                notes.Add($"Saving removes the link to CALVOBEX {hiddenLink.Name}. " +
                          $"{(IsFinishMultiplier ? "Uncheck" : "Check")} Use finish price multiplier to keep it.");
            }

            return notes.Count == 0 ? null : string.Join(" ", notes);
        }
    }

    private string DescribeUnlinkedMultiplier()
    {
        var source = FindSibling(Model.PriceSourceFinishId);
        if (source is null)
        {
            return "Only this finish is unlinked. Choose its base finish and multiplier below.";
        }

        var sourceUpdates = source.ParentId is not null && _context.CalvobexFinishesById.ContainsKey(source.ParentId);
        return "Only this finish is unlinked. CALVOBEX will not change its base or multiplier." +
               (sourceUpdates ? $" {source.Name} still gets its own CALVOBEX updates." : string.Empty);
    }

    /// <summary>
    /// The CALVOBEX link remembered for the state the finish is saved in, when it is not the one
    /// shown - which only happens while a finish is open for editing.
    /// </summary>
    private Finish HiddenSavedCalvobexLink
    {
        get
        {
            // Only applies while editing, once links are remembered and the shown link differs
            // from the saved one.
            if (!_calvobexLinksRemembered || _editSnapshot?.ParentId is not { } savedId || Model.ParentId == savedId)
            {
                return null;
            }

            // The saved link must be the one remembered for the state that is not showing.
            // Otherwise the user picked a new link on purpose.
            var shownId = IsFinishMultiplier ? _calvobexBaseLinkId : _calvobexMultiplierLinkId;
            return shownId != savedId ? null :
                _context.CalvobexFinishesById.TryGetValue(savedId, out var calvobexFinish) ? calvobexFinish : null;
        }
    }

    /// <summary>
    /// The name of the CALVOBEX finish this finish is linked to.
    /// </summary>
    public string CalvobexFinishName => LinkedCalvobexFinish?.Name;

    public bool IsCalvobexLinked => CalvobexFinishName is not null;

    /// <summary>
    /// Whether a finish's pricing is tied to another finish - either a CALVOBEX update to that
    /// finish's name, or a price source, which reads CALVOBEX updates to that finish.
    /// </summary>
    public bool ShowsPriceLink => IsCalvobexLinked || HasPriceSource;

    public bool PriceLinkIsPredefined
        => IsCalvobexLinked || IsPredefinedLink(FindSibling(PriceSourceFinishId)?.ParentId);

    /// <summary>
    /// True only when CALVOBEX linking is available for this finish.
    /// </summary>
    public bool ShowCalvobexLink => _context.ShowCalvobexLink;

    private Finish LinkedCalvobexFinish
    {
        get
        {
            return Model.ParentId is not null && _context.CalvobexFinishesById.TryGetValue(Model.ParentId, out var calvobex) ? calvobex : null;
        }
    }

    public string CalvobexToolTip
    {
        get
        {
            var source = FindSibling(PriceSourceFinishId);
            if (source is null)
            {
                return IsCalvobexLinked
                    ? $"Gets CALVOBEX price updates from {CalvobexFinishName}."
                    : "Not linked to CALVOBEX. Price updates skip this finish.";
            }

            if (LinkedCalvobexMultiplier is not null)
            {
                return $"Uses {source.Name}'s prices. CALVOBEX chose {source.Name} as the base " +
                       $"because this finish gets updates from {CalvobexFinishName}.";
            }

            if (IsCalvobexLinked)
            {
                return $"Uses {source.Name}'s prices, so CALVOBEX updates to {CalvobexFinishName} do not change what it costs.";
            }

            var updates = source.ParentId is not null && _context.CalvobexFinishesById.ContainsKey(source.ParentId);
            return updates
                ? $"Uses {source.Name}'s prices, so it follows CALVOBEX updates to {source.Name}."
                : $"Uses {source.Name}'s prices. {source.Name} is not linked to CALVOBEX either, so you keep those prices up to date.";
        }
    }

    public void SetContext(FinishRowContext context)
    {
        _context = context;

        // A pending multiplier whose prices other finishes now take cannot stay one.
        if (_isMultiplierPending && !CanBeFinishMultiplier)
        {
            _isMultiplierPending = false;
            _pendingMultiplier = null;
        }

        RaisePropertyChanged(nameof(CanBeFinishMultiplier));
        RaisePropertyChanged(nameof(FinishMultiplierToolTip));
        RaisePropertyChanged(nameof(NameError));
        SyncCalvobexLinkChoices();
        RaisePriceSourceChanged();
    }

    /// <summary>
    /// Applies the base chosen after the save prompt, keeping the pending multiplier when
    /// the choice is valid. Returns the error, or null - a bad pick is reported by the caller
    /// rather than silently reverting to the CALVOBEX base.
    /// </summary>
    public string ResolvePendingCalvobexBase(Finish baseFinish)
    {
        // Nothing is waiting for a base, so the call does nothing and reports no error.
        if (_pendingCalvobexBase is null)
        {
            return null;
        }

        // The multiplier typed while the row was pending is kept, with 1 when there is none.
        var error = TrySetPriceSource(baseFinish.Id, _pendingMultiplier ?? 1);
        if (error is null)
        {
            _pendingCalvobexBase = null;
        }

        RaisePriceSourceChanged();
        return error;
    }

    private void ApplyCalvobexBase()
    {
        // Any earlier CALVOBEX result is cleared first, so a change of link cannot leave an old error
        // or an old pending base behind.
        _pendingCalvobexBase = null;
        CalvobexBaseError = null;

        if (LinkedCalvobexMultiplier is not { } calvobexMultiplier)
        {
            return;
        }

        var calvobexBase = CalvobexBaseOf(calvobexMultiplier);
        if (calvobexBase is null)
        {
            CalvobexBaseError = $"CALVOBEX finish {calvobexMultiplier.Name} is based on a finish that is no longer in CALVOBEX. " +
                           "Choose Not linked to pick a base yourself.";
            return;
        }

        // The multiplier comes from CALVOBEX, and any multiplier typed earlier is replaced.
        // RefreshCalvobexBaseForName puts the typed one back afterwards.
        var multiplier = calvobexMultiplier.PriceMultiplier ?? 1;
        // Model.Id is passed so this finish is not picked as its own base.
        var counterpart = Finish.FindCalvobexCounterpart(calvobexBase.Id, calvobexBase.Name, _context.Siblings, Model.Id);
        switch (counterpart.Match)
        {
            case CalvobexCounterpartMatch.Linked:
            case CalvobexCounterpartMatch.SameName:
                var baseFinish = counterpart.Finish;
                // A base that has its own source would create a chain of multipliers, so it is
                // reported rather than applied.
                CalvobexBaseError = string.IsNullOrEmpty(baseFinish.PriceSourceFinishId)
                    ? TrySetPriceSource(baseFinish.Id, multiplier)
                    : $"{baseFinish.Name} uses another finish's prices, so it cannot be the base for " +
                      $"{calvobexMultiplier.Name}. Uncheck its finish price multiplier first, or choose Not linked.";
                break;
            case CalvobexCounterpartMatch.None:
                // Still a multiplier; its base is copied from CALVOBEX when the finish is saved.
                ClearPriceSource();
                _isMultiplierPending = true;
                _pendingMultiplier = multiplier;
                _pendingCalvobexBase = calvobexBase;
                break;
            case CalvobexCounterpartMatch.SeveralLinked:
                CalvobexBaseError =
                    $"{counterpart.Conflicts.Count} finishes get CALVOBEX price updates from {calvobexBase.Name}, and none is named {calvobexBase.Name}. " +
                    $"Unlink all but one of them, or choose Not linked.";
                break;
            case CalvobexCounterpartMatch.NameTaken:
                CalvobexBaseError = DescribeNameTaken(counterpart.Conflicts, calvobexBase, calvobexMultiplier);
                break;
        }
    }

    private string DescribeNameTaken(IReadOnlyList<Finish> sameName, Finish calvobexBase, Finish calvobexMultiplier)
    {
        // This finish itself holds the name the CALVOBEX base needs.
        if (sameName.Any(f => f.Id == Model.Id))
        {
            return $"This finish is named {Model.Name}, like the CALVOBEX finish {calvobexMultiplier.Name} is based on. " +
                   $"Rename it so {calvobexBase.Name} can be added, or choose Not linked.";
        }

        return sameName.Count > 1
            ? $"{sameName.Count} finishes are named {calvobexBase.Name}. Rename all but one of them, or choose Not linked."
            : $"{sameName[0].Name} gets CALVOBEX price updates from another finish, so it cannot be the base for " +
              $"{calvobexMultiplier.Name}. Rename it, or choose Not linked.";
    }

    private string TrySetPriceSource(string finishId, decimal multiplier)
    {
        var previousSource = Model.PriceSourceFinishId;
        var previousMultiplier = Model.PriceMultiplier;
        // The candidate is written into the model first, because GetPriceSourceError checks the
        // model together with its siblings.
        Model.PriceSourceFinishId = finishId;
        Model.PriceMultiplier = multiplier;

        var error = Finish.GetPriceSourceError(Model, _context.Siblings);
        if (error is not null)
        {
            Model.PriceSourceFinishId = previousSource;
            Model.PriceMultiplier = previousMultiplier;
            return error;
        }

        // Once a source is stored, the typed multiplier lives in the model, so the pending copy is
        // dropped.
        _pendingMultiplier = null;
        IsDirty = true;
        return null;
    }

    private void ClearPriceSource()
    {
        Model.PriceSourceFinishId = null;
        Model.PriceMultiplier = null;
        PriceSourceError = null;
    }

    /// <summary>
    /// Records the link a finish could have in each multiplier state, once, and switches it
    /// to the one that matches the state it opened in. Returns whether that changed what is
    /// shown, so the combo can be told.
    ///
    /// A finish keeps links of both kinds, so only the one that matches the open state is
    /// shown and saved.
    /// </summary>
    private bool EnsureCalvobexLinks()
    {
        // Runs once per edit, and only when CALVOBEX linking is available.
        if (_calvobexLinksRemembered || !_context.ShowCalvobexLink)
        {
            return false;
        }

        _calvobexLinksRemembered = true;

        // When the finish is linked, the kind of CALVOBEX finish decides which slot gets the link. When
        // it is not linked, the multiplier state decides.
        if (LinkedCalvobexFinish is { } calvobexFinish ? IsCalvobexMultiplier(calvobexFinish) : IsFinishMultiplier)
        {
            _calvobexMultiplierLinkId = Model.ParentId;
        }
        else
        {
            _calvobexBaseLinkId = Model.ParentId;
        }

        return ShowRememberedCalvobexLink();
    }

    /// <summary>
    /// Puts the remembered link for the current state into ParentId, waiting for that state's
    /// own choice when there is none.
    /// </summary>
    private bool ShowRememberedCalvobexLink()
    {
        if (!_calvobexLinksRemembered)
        {
            return false;
        }

        // When the current state has no remembered link, this gives null, and ParentId becomes not
        // linked until the user picks one.
        var link = IsFinishMultiplier ? _calvobexMultiplierLinkId : _calvobexBaseLinkId;
        if (Model.ParentId == link)
        {
            return false;
        }

        Model.ParentId = link;
        IsDirty = true;
        return true;
    }

    private void ForgetCalvobexLinks()
    {
        _calvobexLinksRemembered = false;
        _calvobexBaseLinkId = null;
        _calvobexMultiplierLinkId = null;
    }

    /// <summary>
    /// Lists base finishes or multipliers from the CALVOBEX map, matching how this finish is saved.
    /// The first entry lets the user opt out of CALVOBEX linking for this row.
    /// </summary>
    private void SyncCalvobexLinkChoices()
    {
        var isFinishMultiplier = IsFinishMultiplier;
        var options = new List<CalvobexLinkOption> { CalvobexLinkOption.NotLinked };
        options.AddRange(_context.CalvobexFinishes
            .Where(calvobex => !string.IsNullOrEmpty(calvobex.Id) && IsCalvobexMultiplier(calvobex) == isFinishMultiplier)
            .Select(calvobex => new CalvobexLinkOption(calvobex.Id, calvobex.Name)));

        // A link the finish already holds that CALVOBEX has since retired.
        var linked = LinkedCalvobexFinish;
        if (linked is not null && !options.Any(option => option.FinishId == linked.Id))
        {
            options.Add(new CalvobexLinkOption(linked.Id, linked.Name));
        }

        // Reuse the existing entries and only insert, move or remove where the list differs.
        _isSyncingCalvobexLinks = true;
        try
        {
            for (var index = 0; index < options.Count; index++)
            {
                var existingIndex = -1;
                // Only entries from the current index onward are searched, because the ones before
                // it are already in order.
                for (var i = index; i < CalvobexLinkChoices.Count; i++)
                {
                    if (CalvobexLinkChoices[i] == options[index])
                    {
                        existingIndex = i;
                        break;
                    }
                }

                if (existingIndex < 0)
                {
                    CalvobexLinkChoices.Insert(index, options[index]);
                }
                else if (existingIndex != index)
                {
                    CalvobexLinkChoices.Move(existingIndex, index);
                }
            }

            // Once all options are in place at the front, whatever is left over sits at the end.
            while (CalvobexLinkChoices.Count > options.Count)
            {
                CalvobexLinkChoices.RemoveAt(CalvobexLinkChoices.Count - 1);
            }
        }
        finally
        {
            _isSyncingCalvobexLinks = false;
        }
    }

    /// <summary>
    /// Recomputes the pending base after the name box loses focus, so the save warns about
    /// - or applies - the finish being typed rather than the one CALVOBEX last suggested.
    /// </summary>
    public void RefreshCalvobexBaseForName()
    {
        // Runs only for a CALVOBEX-locked multiplier that is either waiting for a copied base or
        // showing a base error.
        if (LinkedCalvobexMultiplier is null || (_pendingCalvobexBase is null && _calvobexBaseError is null))
        {
            return;
        }

        var pending = _pendingMultiplier;
        ApplyCalvobexBase();

        // Keep the multiplier entered before ApplyCalvobexBase replaced it.
        if (_pendingCalvobexBase is not null && pending is not null)
        {
            _pendingMultiplier = pending;
        }

        RaisePriceSourceChanged();
    }

    private bool IsPredefinedLink(string finishId) =>
        finishId is not null && _context.CalvobexFinishesById.ContainsKey(finishId);

    /// <summary>
    /// The CALVOBEX finish this finish is linked to, when CALVOBEX prices it as a multiplier.
    /// </summary>
    private Finish LinkedCalvobexMultiplier
    {
        get
        {
            var calvobex = LinkedCalvobexFinish;
            return calvobex is not null && IsCalvobexMultiplier(calvobex) ? calvobex : null;
        }
    }

    /// <summary>
    /// The finish a CALVOBEX multiplier is built from, per CALVOBEX.
    /// </summary>
    private Finish CalvobexBaseOf(Finish calvobexMultiplier) =>
        calvobexMultiplier.PriceSourceFinishId is not null &&
        _context.CalvobexFinishesById.TryGetValue(calvobexMultiplier.PriceSourceFinishId, out var calvobex)
            ? calvobex
            : null;

    /// <summary>
    /// A CALVOBEX finish with a price source of its own is a multiplier.
    /// </summary>
    private static bool IsCalvobexMultiplier(Finish calvobexFinish) => !string.IsNullOrEmpty(calvobexFinish.PriceSourceFinishId);

    private Finish FindSibling(string finishId)
    {
        // A null or empty id matches no sibling.
        return string.IsNullOrEmpty(finishId)
            ? null
            : _context.Siblings.FirstOrDefault(f => f.Id == finishId);
    }

    /// <summary>
    /// Other finishes in the dataset level whose prices come from this finish. Matches by id
    /// only; a finish with no id yet has no borrowers because nothing can point at it yet.
    /// </summary>
    private List<string> Borrowers()
    {
        // A finish with no id can have no borrowers. This keeps empty ids on two unsaved finishes
        // from matching each other.
        if (string.IsNullOrEmpty(Model.Id))
        {
            return [];
        }

        return _context.Siblings
            .Where(f => f.Id != Model.Id && f.PriceSourceFinishId == Model.Id)
            .Select(f => f.Name)
            .ToList();
    }

    private string FormatMultiplier() => FinishPriceMultiplierText.FormatMultiplier(Model.PriceMultiplier);

    private void RaisePriceSourceChanged()
    {
        RaisePropertyChanged(nameof(PriceSourceFinishId));
        RaisePropertyChanged(nameof(HasPriceSource));
        RaisePropertyChanged(nameof(IsFinishMultiplier));
        RaisePropertyChanged(nameof(PriceMultiplier));
        RaisePropertyChanged(nameof(PriceSourceSummary));
        RaisePropertyChanged(nameof(PriceSourceSummaryToolTip));
        RaisePropertyChanged(nameof(MultiplierToolTip));
        RaisePropertyChanged(nameof(IsPriceSourceLocked));
        RaisePropertyChanged(nameof(PendingCalvobexBase));
        RaisePropertyChanged(nameof(LockedBaseName));
        RaisePropertyChanged(nameof(CalvobexMultiplierNote));
        RaiseCalvobexDisplayChanged();
        RaiseSaveStateChanged();
    }

    private void RaiseSaveStateChanged()
    {
        RaisePropertyChanged(nameof(SaveBlockedReason));
        RaisePropertyChanged(nameof(CanSaveEdit));
        RaisePropertyChanged(nameof(SaveToolTip));
    }

    private void RaiseEditStateChanged()
    {
        RaisePropertyChanged(nameof(IsEditing));
        RaisePropertyChanged(nameof(NameError));
        RaisePriceSourceChanged();
    }

    private void RaiseCalvobexDisplayChanged()
    {
        RaisePropertyChanged(nameof(PriceSourceName));
        RaisePropertyChanged(nameof(CalvobexFinishName));
        RaisePropertyChanged(nameof(IsCalvobexLinked));
        RaisePropertyChanged(nameof(ShowsPriceLink));
        RaisePropertyChanged(nameof(PriceLinkIsPredefined));
        RaisePropertyChanged(nameof(ShowCalvobexLink));
        RaisePropertyChanged(nameof(CalvobexToolTip));
        RaisePropertyChanged(nameof(CalvobexLinkLabel));
        RaisePropertyChanged(nameof(CalvobexLinkNote));
    }
}
