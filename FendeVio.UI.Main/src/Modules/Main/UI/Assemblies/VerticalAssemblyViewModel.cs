/*
 * Binds a vertical assembly to a framing system view model and checks it with a vertical assembly
 * validator. It adds no members, and the base's vertical checks and head and sill interrupt flags
 * act on it.
 */
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies;

/// <summary>
/// Class VerticalAssemblyViewModel.
/// </summary>
public class VerticalAssemblyViewModel : FramingSystemAssemblyViewModel<VerticalAssembly>
{
    public VerticalAssemblyViewModel(VerticalAssembly assembly, FramingSystemViewModel system, 
        bool useMetricValidation, IEnumerable<Models.Part> parts)
        : base(assembly, new VerticalAssemblyValidator(), system, useMetricValidation, parts)
    {
    }

} // End of class VerticalAssemblyViewModel
