/*
 * Binds a horizontal assembly to a framing system view model and checks it with a horizontal
 * assembly validator. It adds no members, so the base's splice properties act on this model.
 */
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies;

/// <summary>
/// Class HorizontalAssemblyViewModel.
/// </summary>
public class HorizontalAssemblyViewModel : FramingSystemAssemblyViewModel<HorizontalAssembly>
{
    public HorizontalAssemblyViewModel(HorizontalAssembly assembly, FramingSystemViewModel system, 
        bool useMetricValidation, IEnumerable<Models.Part> parts)
        : base(assembly, new HorizontalAssemblyValidator(), system, useMetricValidation, parts)
    {
    }

} // End of class HorizontalAssemblyViewModel
