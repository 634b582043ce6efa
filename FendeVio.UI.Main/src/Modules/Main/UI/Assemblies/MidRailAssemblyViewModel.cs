/*
 * Extends the door leaf view model for a mid rail assembly and adds an optional mid rail center
 * position, written through SetModelProperty.
 */
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies;

public class MidRailAssemblyViewModel : DoorLeafAssemblyViewModel
{
    public MidRailAssemblyViewModel(MidRailAssembly assembly, bool useMetricValidation, IEnumerable<Models.Part> parts)
        : base(assembly, useMetricValidation, parts)
    {
    }

    /// <summary>
    /// The constructor only accepts a MidRailAssembly and hands it to the base as the model, so
    /// this cast matches the model passed in.
    /// </summary>
    private MidRailAssembly MidRailModel => (MidRailAssembly)Model;

    public double? MidRailCenterPosition
    {
        get => MidRailModel.MidRailCenterPosition;
        set => SetModelProperty(() => MidRailModel.MidRailCenterPosition, (x) => MidRailModel.MidRailCenterPosition = x, value);
    }
} // End of MidRailAssemblyViewModel
