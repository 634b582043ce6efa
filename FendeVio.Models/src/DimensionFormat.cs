namespace FendeVio.Models;

/// <summary>
/// How a job displays its dimensions.
/// </summary>
public enum DimensionFormat
{
  /// <summary>decimal inches.</summary>
  Decimal,

  /// <summary>fractional inches.</summary>
  Fractional,

  /// <summary>feet and inches.</summary>
  Architectural,

  /// <summary>decimal inches (the same format as Decimal).</summary>
  DecimalInches = Decimal,

  /// <summary>fractional inches (the same format as Fractional).</summary>
  MixedFractionInches = Fractional
}
