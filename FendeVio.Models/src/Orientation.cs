using System.ComponentModel;

namespace FendeVio.Models;

/// <summary>
/// Various Horizontal/Vertical options.
/// </summary>
public enum Orientation
{
    /// <summary>
    /// Descriptions are adverbs so they read inside a sentence.
    /// </summary>
    [Description("Horizontally")]
    Horizontal,

    [Description("Vertically")]
    Vertical
}
