/*
 * Groups the editing state with the vendor, scope, modification mode, handing convention, part
 * list and optional entrance id and job command, so editor panels receive them as one object.
 * These values are fixed at construction. EditorMode is the exception: it reads State.Mode, so it
 * follows PromoteToEntrance and DemoteToFrame.
 */
using System.Collections.Generic;
using FendeVio.Core.Entrances;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public class EntranceEditorContext
{
    /// <summary>
    /// Each context creates its own view state.
    /// </summary>
    public EntranceEditorViewState ViewState { get; } = new();

    public EntranceEditorContext(
        EntranceEditingState state,
        Vendor vendor,
        ObjectScope scope,
        ModificationMode mode,
        bool isPredefined,
        HandingConvention handingConvention,
        IReadOnlyList<Part> parts,
        string? entranceId = null,
        EntranceCommand? jobCommand = null)
    {
        State = state;
        Vendor = vendor;
        Scope = scope;
        Mode = mode;
        IsPredefined = isPredefined;
        HandingConvention = handingConvention;
        Parts = parts;
        EntranceId = entranceId;
        JobCommand = jobCommand;
    }

    public EntranceEditingState State { get; }

    public Vendor Vendor { get; }
    public ObjectScope Scope { get; }
    public ModificationMode Mode { get; }
    public bool IsPredefined { get; }
    public HandingConvention HandingConvention { get; }
    public IReadOnlyList<Part> Parts { get; }
    public string? EntranceId { get; }
    public EntranceCommand? JobCommand { get; }
    public EntranceEditorMode EditorMode => State.Mode;
}
