/*
 * Frame-side components panel of the entrance editor. It wraps the frame draft in a
 * DoorFrameViewModel, sorts its assembly lists into named groups, and opens the detail dialog to
 * create or edit an assembly. An edited assembly replaces the original in its group. When the
 * draft changes, any change in the removable mullion's width contribution is first pushed to the
 * leaf, and then the shared editing state is told the frame changed. RefreshSlotVisibility shows
 * or hides groups that apply only to some frame types or handings.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Regions;
using FendeVio.Core.Entrances;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Util;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public class FrameComponentsViewModel : EntranceComponentsViewModelBase
{
    /// <summary>
    /// Width contribution seen at the last draft change; its difference from the current value is
    /// the delta passed on with the leaf.
    /// </summary>
    private double _rmWidthContribution;

    public FrameComponentsViewModel(
        EntranceComponentPanelViewModelBase owner,
        EntranceEditorContext context,
        IWindowManager windowManager,
        IErrorLogger errorLogger,
        FendeVio.Models.DoorFrame draft)
        : base(owner, context, windowManager, errorLogger)
    {
        // Frame must be assigned before BuildGroups reads its component lists.
        Frame = new DoorFrameViewModel(draft, context.Parts, context.Vendor.IsMetric, errorLogger);
        InitializeGroups(BuildGroups());

        // The baseline is taken from the draft at construction, so the first change applies only
        // what changed after that.
        _rmWidthContribution = RemovableMullionOpening.WidthContribution(Frame.Model);
    }

    public DoorFrameViewModel Frame { get; }

    public override Accessories.AccessoryListViewModel PerEntranceAccessories => Frame.PerEntranceAccessories;

    public override bool ShowPerEntranceAccessories => true;

    /// <summary>
    /// The transom header, transom stop and removable mullion groups pass frame flags as the last
    /// argument where the others pass true; RefreshSlotVisibility later sets IsVisible for these
    /// groups from the current draft.
    /// </summary>
    private IEnumerable<EntranceAssemblyGroup> BuildGroups() => new[]
    {
        new EntranceAssemblyGroup("Left Door Jamb", AssemblyType.LeftDoorJamb, Frame.LeftDoorJambComponents, false, true),
        new EntranceAssemblyGroup("Right Door Jamb", AssemblyType.RightDoorJamb, Frame.RightDoorJambComponents, false, true),
        new EntranceAssemblyGroup("Removable Mullion", AssemblyType.RemovableMullion, Frame.RemovableMullionComponents, false, Frame.ShowRemovableMullionOptions),
        new EntranceAssemblyGroup("Door Header", AssemblyType.DoorHeader, Frame.DoorHeaderComponents, false, true),
        new EntranceAssemblyGroup("Transom Header", AssemblyType.TransomHeader, Frame.TransomHeaderComponents, true, Frame.HasTransomHeader),
        new EntranceAssemblyGroup("Transom Stops", AssemblyType.TransomStop, Frame.TransomStopComponents, false, Frame.HasTransom),
        new EntranceAssemblyGroup("Left Jamb Door Stop", AssemblyType.LeftJambDoorStop, Frame.LeftJambDoorStopComponents, false, true),
        new EntranceAssemblyGroup("Right Jamb Door Stop", AssemblyType.RightJambDoorStop, Frame.RightJambDoorStopComponents, false, true),
        new EntranceAssemblyGroup("Door Header Door Stop", AssemblyType.HeaderDoorStop, Frame.HeaderDoorStopComponents, false, true),
        new EntranceAssemblyGroup("Threshold", AssemblyType.Threshold, Frame.ThresholdComponents, false, true),
        new EntranceAssemblyGroup("Left Side Lite Filler", AssemblyType.LeftDoorJambFiller, Frame.LeftDoorJambFillerComponents, false, true),
        new EntranceAssemblyGroup("Right Side Lite Filler", AssemblyType.RightDoorJambFiller, Frame.RightDoorJambFillerComponents, false, true),
        new EntranceAssemblyGroup("Flat Filler (Wall Jamb)", AssemblyType.DoorWallJambFiller, Frame.DoorWallJambFillerComponents, false, true)
    };

    /// <summary>
    /// Creates a new assembly of the requested type and opens the detail dialog in Create mode. The
    /// result is the dialog's view model, or null when the dialog returns something else. The cast
    /// throws InvalidCastException if the factory returns another type.
    /// </summary>
    protected override object CreateAndEditNewAssembly(AssemblyType assemblyType)
    {
        DoorFrameAssemblyViewModel vm = (DoorFrameAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorFrameSystem(
            AssemblyFactory.Create(assemblyType), IsMetric, Parts);

        // Assemblies with a profile start with the frame's default profile; transom stops are
        // excluded.
        if (vm is DoorFrameComponentWithProfileViewModel sized && assemblyType != AssemblyType.TransomStop)
        {
            sized.Profile = Frame.DefaultProfile;
        }

        return ShowDetailDialog(vm, ModificationMode.Create);
    }

    /// <summary>
    /// Returns false when the argument is not a frame assembly view model, when the dialog returns
    /// none, or when no group holds the original.
    /// </summary>
    protected override bool EditExistingAssembly(object assembly)
    {
        if (assembly is not DoorFrameAssemblyViewModel existing) return false;

        DoorFrameAssemblyViewModel? edited = ShowDetailDialog(existing, ModificationMode.Edit);
        if (edited is null) return false;

        return ReplaceInSlot(existing, edited);
    }

    /// <summary>
    /// Puts the edited view model into the first group that holds the original, at the same index,
    /// so the order is kept.
    /// </summary>
    private bool ReplaceInSlot(DoorFrameAssemblyViewModel existing, DoorFrameAssemblyViewModel edited)
    {
        foreach (EntranceAssemblyGroup group in Groups)
        {
            int index = group.Items.IndexOf(existing);
            if (index < 0) continue;

            group.Items[index] = edited;
            return true;
        }

        return false;
    }

    private DoorFrameAssemblyViewModel? ShowDetailDialog(
        DoorFrameAssemblyViewModel assembly,
        ModificationMode mode)
    {
        // The dialog gets a new list from Parts.ToList() rather than Parts itself, together with
        // the live frame draft.
        DoorFrameAssemblyDetailNavigationRequest request = new(
            Vendor.Id,
            assembly,
            Parts.ToList(),
            Frame.Model,
            mode);

        NavigationParameters parameters = new()
        {
            { "request", request }
        };

        // The as cast gives null whenever the dialog returns anything other than a frame assembly
        // view model.
        return WindowManager.ShowDialog("DoorFrameAssemblyDetailView", parameters)
            as DoorFrameAssemblyViewModel;
    }

    protected override void SyncWrapperToDraft() => Frame.UpdateModel();

    /// <summary>
    /// The mullion delta is applied first, so the frame notification and its rebuild see the
    /// adjusted leaf. Both notifications restart the same state timer, so they lead to one rebuild.
    /// </summary>
    protected override void NotifyDraftChanged()
    {
        ApplyRemovableMullionWidthDelta();

        State.NotifyFrameChanged();
    }

    public override void RefreshSlotVisibility()
    {
        FendeVio.Models.DoorFrame draft = Frame.Model;

        // Covers frames without a transom and frames with a transom header.
        bool isArrowShaped = draft.FrameType is FendeVio.Models.DoorFrameType.FrameWithoutTransom
            or FendeVio.Models.DoorFrameType.FrameWithTransomHeader;

        foreach (EntranceAssemblyGroup group in Groups)
        {
            switch (group.AssemblyType)
            {
                case AssemblyType.TransomHeader:
                    group.IsVisible = draft.FrameType == FendeVio.Models.DoorFrameType.FrameWithTransomHeader;
                    break;

                // Transom stops need both a matching frame type and a transom. For example,
                // FrameWithoutTransom with HasTransom false hides them.
                case AssemblyType.TransomStop:
                    group.IsVisible = isArrowShaped && Frame.HasTransom;
                    break;

                case AssemblyType.RemovableMullion:
                    // Shown only for a pair frame that has a removable mullion.
                    group.IsVisible = draft.Hand == FendeVio.Models.Hand.Pair && draft.HasRemovableMullion;
                    break;

                default:
                    group.IsVisible = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Compares the current contribution with the stored one. Example: 2.0 before and 0.0 now gives
    /// a delta of -2.0, which ApplyDelta receives along with the state's leaf; the stored value
    /// then becomes 0.0.
    /// </summary>
    private void ApplyRemovableMullionWidthDelta()
    {
        FendeVio.Models.DoorFrame draft = Frame.Model;

        double current = RemovableMullionOpening.WidthContribution(draft);
        double delta = current - _rmWidthContribution;

        // ApplyDelta is called even for a zero delta, and the baseline is updated either way.
        RemovableMullionOpening.ApplyDelta(draft, State.DoorLeaf, delta);
        _rmWidthContribution = current;

        // The approximate zero test keeps small floating-point remainders from marking the leaf
        // dirty; without a leaf, no leaf change is reported.
        if (!MathEx.AreApproximatelySame(delta, 0.0) && State.DoorLeaf is not null)
        {
            State.NotifyLeafChanged();
        }
    }
}
