namespace FendeVio.Modules.Main.UI.ShopDrawings;

/// <summary>
/// Designates the sheet format used when printing shop drawings.
/// </summary>
public enum formatType
{
    /// <summary>
    /// Sheet size for shop drawings; the LANDSCAPE entries turn that sheet sideways.
    /// </summary>
    A0_ISO,
    A1_ISO,
    A2_ISO,
    A3_ISO,
    A4_ISO,
    A4_LANDSCAPE_ISO,
    A_ANSI,
    A_LANDSCAPE_ANSI,
    B_ANSI,
    C_ANSI,
    D_ANSI,
    E_ANSI,
}
