/*
 * Declares the fonts directory, the available ShxFont list, and a try-pattern lookup of a font's
 * path by name.
 */
using System.Collections.Generic;

namespace FendeVio.UI.Main.Services;

public interface IFontService
{
    string FontsDirectory { get; }
    IReadOnlyList<ShxFont> AvailableFonts { get; }
    bool TryGetFontPath(string fontName, out string fontPath);
}
