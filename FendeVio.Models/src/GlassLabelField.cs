namespace FendeVio.Models
{
  /// <summary>Defines single fields used on labels</summary>
  public enum GlassLabelField
  {
    /// <summary>
    /// Explicit numbers keep stored values fixed. JobElevationFull and JobElevationShorthand use 12
    /// and 13, the same as in LabelField.
    /// </summary>
    None = 0,
    ElevationMark = 1,
    JobName = 2,
    Description = 3,
    Perimeter = 4,
    Width = 5,
    Height = 6,
    GlassType = 7,
    ProductLabel = 8,
    Area = 9,
    CustomCut = 10,
    UnitedInches = 11,
    JobElevationFull = 12,
    JobElevationShorthand = 13,
    Lite = 14,
    Cut = 15,
    LiteThickness = 16,
    // Members the label menu uses.
    LineNumber = 17,
    Size = 18
  }
}
