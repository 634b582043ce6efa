using devDept.Eyeshot.Translators;
namespace FendeVio.Modules.Main.UI.ShopDrawings;

/// <summary>
/// Keep this list matching the format list in the glass-drawings namespace.
/// </summary>
public enum formatType {
    /// <summary>   
    /// ISO drawings sizes
    /// </summary>
    A0_ISO,
    A1_ISO,
    A2_ISO,
    A3_ISO,
    A4_ISO,
    A4_LANDSCAPE_ISO,
    /// <summary>
    /// ANSI Engineering drawing sizes
    /// </summary>
    A_ANSI,
    A_LANDSCAPE_ANSI,
    B_ANSI,
    C_ANSI,
    D_ANSI,
    E_ANSI
};
