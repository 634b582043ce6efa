/*
 * Adds framing-system geometry to the assembly view model: profile, default and per-side glass
 * bites, pressure plate and face cover end gaps and adds, SSG splice flags, reveal, silicone
 * width, depth, head and sill interruption, and end-dam length. Nullable members may stay unset,
 * unlike Profile and the default bites; IsHorizontalAssembly is read-only.
 */
namespace FendeVio.Modules.Main.UI.Assemblies;

public interface IFramingSystemAssemblyViewModel : IAssemblyViewModel
{
    double Profile { get; set; }
    double DefaultVerticalGlassBite { get; set; }
    double DefaultHorizontalGlassBite { get; set; }
    double? GlassBiteTop { get; set; }
    double? GlassBiteBottom { get; set; }
    double? GlassBiteLeft { get; set; }
    double? GlassBiteRight { get; set; }
    double PressurePlateGapAtEnds { get; set; }
    double FaceCoverGapAtEnds { get; set; }
    double? HorizontalPressurePlateAdd { get; set; }
    double? HorizontalFaceCoverAdd { get; set; }
    bool? SplicePressurePlateAtEverySsg { get; set; }
    bool? SpliceFaceCoverAtEverySsg { get; set; }
    bool IsHorizontalAssembly { get; }
    double? Reveal { get; set; }
    bool IsSsg { get; set; }
    double SiliconeWidth { get; set; }
    bool IsDeep { get; set; }
    bool DoesNotInterruptHead { get; set; }
    bool DoesNotInterruptSill { get; set; }
    double? AddLengthForEndDams { get; set; }
}
