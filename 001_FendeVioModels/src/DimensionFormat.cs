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
  Architectural
}
