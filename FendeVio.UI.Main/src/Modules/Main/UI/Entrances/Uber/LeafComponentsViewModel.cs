/*
 * Edits a bare door leaf's assemblies and accessories. It wraps a draft leaf, builds seven
 * assembly groups from the wrapper's component lists, and forwards the wrapper's accessory lists
 * and glazing gasket. Creating or editing an assembly opens a detail dialog through the window
 * manager. An edited result replaces the original in its group, and mid-rail rows are repointed to
 * it. Slot visibility is recomputed from the leaf model's flags, and the draft hooks push wrapper
 * state into the model and raise a leaf change through State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Modules.Main.UI.LinealComponents;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

/// <summary>
/// Components host for a bare leaf on the Leaf tab.
/// </summary>
public class LeafComponentsViewModel : EntranceComponentsViewModelBase
{
    public DoorLeafWrapper Leaf { get; }

    public LeafComponentsViewModel(EntranceComponentPanelViewModelBase owner, EntranceEditorContext context,
        IWindowManager? windowManager, IErrorLogger? errorLogger, DoorLeaf draft)
        : base(owner, context, windowManager, errorLogger)
    {
        // Leaf must exist before BuildGroups runs, because every group takes its component list
        // and starting visibility from this wrapper.
        Leaf = new DoorLeafWrapper(draft, context.Parts, context.Vendor);
        InitializeGroups(BuildGroups());
    }

    public override AccessoryListViewModel PerEntranceAccessories => Leaf.PerEntranceAccessories;
    public override AccessoryListViewModel PerDoorLeafAccessories => Leaf.PerDoorLeafAccessories;
    public override AccessoryListViewModel PerDoorLiteAccessories => Leaf.PerDoorLiteAccessories;
    public override LinealComponentViewModel GlazingGasketComponent => Leaf.GlazingGasketComponent;
    public override bool ShowPerEntranceAccessories => true;
    public override bool ShowPerDoorLeafAccessories => true;
    /// <summary>
    /// Per-lite accessories and the glazing gasket follow the glass flag, so a leaf without glass
    /// hides both.
    /// </summary>
    public override bool ShowPerDoorLiteAccessories => Leaf.ShowGlassAssemblies;
    public override bool ShowGlazingGasket => Leaf.ShowGlassAssemblies;

    /// <summary>
    /// These starting visibilities come from the wrapper's Show flags, and RefreshSlotVisibility
    /// later recomputes them from the model itself.
    /// </summary>
    private IEnumerable<EntranceAssemblyGroup> BuildGroups() =>
    [
        new EntranceAssemblyGroup("Hinge Stile", AssemblyType.HingeStile, Leaf.HingeStileComponents,
            isVisible: Leaf.ShowStileAssemblies),
        new EntranceAssemblyGroup("Lock Stile", AssemblyType.LockStile, Leaf.LockStileComponents,
            isVisible: Leaf.ShowStileAssemblies),
        new EntranceAssemblyGroup("Meeting Stile", AssemblyType.MeetingStile, Leaf.MeetingStileComponents,
            isVisible: Leaf.ShowMeetingStileAssemblies),
        new EntranceAssemblyGroup("Top Rail", AssemblyType.TopRail, Leaf.TopRailComponents,
            isVisible: Leaf.ShowRailAssemblies),
        new EntranceAssemblyGroup("Bottom Rail", AssemblyType.BottomRail, Leaf.BottomRailComponents,
            isVisible: Leaf.ShowRailAssemblies),
        new EntranceAssemblyGroup("Mid Rail / Muntin", AssemblyType.MidRail, Leaf.MidRailComponents,
            isVisible: Leaf.ShowRailAssemblies),
        new EntranceAssemblyGroup("Glass Stop", AssemblyType.GlassStop, Leaf.GlassStopComponents,
            isVisible: Leaf.ShowGlassAssemblies),
    ];

    protected override object? CreateAndEditNewAssembly(AssemblyType assemblyType)
    {
        // The new door-leaf assembly takes the leaf's default profile before the dialog opens in
        // Create mode, and the method returns null when the dialog gives back no assembly.
        var created = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(AssemblyFactory.Create(assemblyType, doorLeaf: true), IsMetric, Parts);
        created.Profile = Leaf.DefaultProfile;
        return ShowDetailDialog(created, ModificationMode.Create);
    }

    protected override bool EditExistingAssembly(object assembly)
    {
        // Any object of another type is reported as not edited, and no dialog opens.
        if (assembly is not DoorLeafAssemblyViewModel existing) return false;
        var edited = ShowDetailDialog(existing, ModificationMode.Edit);
        // A null result means the dialog closed without an assembly, so the slot keeps the
        // original.
        if (edited is null) return false;

        return ReplaceInSlot(existing, edited);
    }

    private bool ReplaceInSlot(DoorLeafAssemblyViewModel existing, DoorLeafAssemblyViewModel edited)
    {
        bool replaced = false;
        foreach (var group in Groups)
        {
            int idx = group.Items.IndexOf(existing);
            // The break means only the first group holding the instance is updated.
            if (idx >= 0) { group.Items[idx] = edited; replaced = true; break; }
        }

        // If no group held the assembly, the mid-rail rows are left alone and false is returned.
        if (!replaced) return false;

        // Without this step, mid-rail rows would keep selecting an instance that no group holds
        // any more.
        foreach (var row in Leaf.MidRails.Where(r => r.SelectedAssembly == existing))
            row.SelectedAssembly = edited;

        return true;
    }

    private DoorLeafAssemblyViewModel? ShowDetailDialog(DoorLeafAssemblyViewModel assembly, ModificationMode mode)
    {
        // The dialog gets a list copy of the parts, together with the leaf, the vendor id and the
        // mode.
        DoorLeafAssemblyDetailNavigationRequest request = new DoorLeafAssemblyDetailNavigationRequest(Leaf, Vendor.Id, assembly, Parts.ToList(), mode);
        var parameters = new Prism.Regions.NavigationParameters { { "request", request } };
        // With the as cast, a null or unrelated dialog result becomes null, which callers treat as
        // cancelled.
        return WindowManager.ShowDialog("DoorLeafAssemblyDetailView", parameters) as DoorLeafAssemblyViewModel;
    }

    protected override void SyncWrapperToDraft() => Leaf.UpdateModel();
    protected override void NotifyDraftChanged() => State.NotifyLeafChanged();

    /// <summary>
    /// Leaf visibility differs from the owner's: there is no Pair here, so
    /// the mid-rail slot is gated by <c>UsesRails</c> on its own.
    /// </summary>
    public override void RefreshSlotVisibility()
    {
        var leaf = Leaf.Model;
        foreach (var group in Groups)
        {
            // For example, a Pair leaf that uses stiles shows Meeting Stile, while any other hand
            // hides it; unlisted types stay visible.
            bool visible = group.AssemblyType switch
            {
                AssemblyType.HingeStile or AssemblyType.LockStile => leaf.UsesStiles,
                AssemblyType.MeetingStile => leaf.Hand == Hand.Pair && leaf.UsesStiles,
                AssemblyType.TopRail or AssemblyType.BottomRail or AssemblyType.MidRail => leaf.UsesRails,
                AssemblyType.GlassStop => leaf.UsesGlass,
                _ => true
            };

            group.IsVisible = visible;
        }

        // These two properties read the wrapper's glass flag rather than a group, so bindings must
        // be told to read them again.
        RaisePropertyChanged(nameof(ShowPerDoorLiteAccessories));
        RaisePropertyChanged(nameof(ShowGlazingGasket));
    }
}
