/*
 * Binds a receptor assembly to a framing system view model and checks it with the receptor
 * assembly validator. It adds the optional vertical trim to the base framing properties.
 */
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies;

/// <summary>
/// Class ReceptorAssemblyViewModel.
/// </summary>
public class ReceptorAssemblyViewModel : FramingSystemAssemblyViewModel<ReceptorAssembly>
{
    public ReceptorAssemblyViewModel(ReceptorAssembly assembly, FramingSystemViewModel system, bool useMetricValidation, 
        IEnumerable<Models.Part> parts)
        : base(assembly, new ReceptorAssemblyValidator(), system, useMetricValidation, parts)
    {
    }

    /// <summary>
    /// Gets / sets the VerticalTrim.
    /// </summary>
    public double? VerticalTrim
    {
        get => Model.VerticalTrim;
        // Edits go through SetModelProperty, and the validator requires the trim to lie between
        // zero and the profile.
        set => SetModelProperty(() => Model.VerticalTrim, (x) => Model.VerticalTrim = x, value);
    }

} // End of class ReceptorAssemblyViewModel
