/*
 * Extends IAssemblyViewModel with framing-system settings: profile, default and per-side glass
 * bites, pressure plate and face cover gaps and adds, SSG splicing, reveal, silicone width, head
 * and sill interruption, and end dam length.
 */
namespace FendeVio.Modules.Main.UI.Assemblies;

public interface IFramingSystemAssemblyViewModel : IAssemblyViewModel
{
    double Profile { get; set; }
    double DefaultVerticalGlassBite { get; set; }
    double DefaultHorizontalGlassBite { get; set; }
    /// <summary>
    /// Unlike the two default bites, the per-side glass bites are nullable, so a side can be left
    /// unset.
    /// </summary>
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

    bool DoesNotInterruptHead { get; set; }
    bool DoesNotInterruptSill { get; set; }
    double? AddLengthForEndDams { get; set; }
}
