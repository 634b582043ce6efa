/*
 * Wraps any FramingSystemAssembly, the type the base constraint names, and checks it with the
 * framing system component validator. It adds no members, so every property comes from the generic
 * base.
 */
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies;

/// <summary>
/// Class StandardAssemblyViewModel.
/// </summary>
public class StandardAssemblyViewModel : FramingSystemAssemblyViewModel<FramingSystemAssembly>
{
    public StandardAssemblyViewModel(FramingSystemAssembly assembly, FramingSystemViewModel system, 
        bool useMetricValidation, IEnumerable<Models.Part> parts)
        : base(assembly, new FramingSystemComponentValidator(), system, useMetricValidation, parts)
    {
    }

} // End of class StandardAssemblyViewModel
