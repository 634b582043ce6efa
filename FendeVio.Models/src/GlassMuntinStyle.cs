using System.ComponentModel;

namespace FendeVio.Models;

/// <summary>
/// Muntin layout style used by Muntin Maximizer.
///
/// Equal Lites — evenly-spaced grid must-cuts.
/// Prairie — must-cut columns define the lite regions; crossbar placement is determined
///           by solution strategy (center-band rule / stock-piece limit).
/// </summary>
public enum GlassMuntinStyle
{
  /// <summary>
  /// Explicit numbers keep stored values fixed. Equal is zero, so it is the value an unset style
  /// reads as.
  /// </summary>
  [Description("Equal")]
  Equal = 0,
  [Description("Prairie")]
  Prairie = 1
}
