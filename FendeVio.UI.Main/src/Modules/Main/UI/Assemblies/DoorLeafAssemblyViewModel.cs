/*
 * Exposes a door leaf assembly model for binding and checks it with a door leaf component
 * validator. The profile and optional glass bite are read from the model and written through the
 * base class's SetModelProperty.
 */
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies;

public class DoorLeafAssemblyViewModel : AssemblyViewModelBase<DoorLeafAssembly>
{
    public DoorLeafAssemblyViewModel(DoorLeafAssembly assembly, bool useMetricValidation, IEnumerable<Models.Part> parts)
        : base(assembly, new DoorLeafComponentValidator(), useMetricValidation, parts)
    {
    }

    /// <summary>
    /// Gets / sets the Profile.
    /// </summary>
    public double Profile
    {
        get => Model.Profile;
        set => SetModelProperty(() => Model.Profile, (x) => Model.Profile = x, value);
    }

    /// <summary>
    /// Gets / sets the Glass Bite.
    /// </summary>
    public double? GlassBite
    {
        get => Model.GlassBite;
        set => SetModelProperty(() => Model.GlassBite, (x) => Model.GlassBite = x, value);
    }

    /// <summary>
    /// Returns false, where the framing system assembly view models return true.
    /// </summary>
    public override bool IsFramingSystemAssembly => false;
} // End of DoorLeafAssemblyViewModel
