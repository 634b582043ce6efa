/*
 * Supplies fixed color lists for a color picker as ColorItem collections, each color paired with a
 * hex string. GetCADColors assembles the extended palette from three ten-entry tables and a
 * computed grayscale run, and the GetColors property calls it anew on each read.
 * GetEssentialCADColors returns a separate fixed list of 16. Every call builds a new collection,
 * so callers can change their copy without affecting others.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using ColorPickerLib.Models;

namespace FendeVio.Modules.Main.UI.Settings;

public static class CadColorPalette
{
    /// <summary>
    ///     Extended CAD palette.
    /// </summary>
    public static ObservableCollection<ColorItem> GetColors => GetCADColors();

    /// <summary>
    ///     Extended CAD palette: 40 colors — 10 dark, 10 standard and 10 light colors, then 10 grayscale steps.
    /// </summary>
    public static ObservableCollection<ColorItem> GetCADColors()
    {
        (Color Color, string Hex, string Name)[] primaryColors =
        {
            (Color.FromRgb(0xB2, 0x00, 0x00), "B20000", "DarkRed"),
            (Color.FromRgb(0xCC, 0x6E, 0x00), "CC6E00", "DarkOrange"),
            (Color.FromRgb(0xB8, 0xA0, 0x00), "B8A000", "DarkGold"),
            (Color.FromRgb(0xB2, 0xB2, 0x00), "B2B200", "DarkYellow"),
            (Color.FromRgb(0x24, 0x8B, 0x24), "248B24", "DarkLimeGreen"),
            (Color.FromRgb(0x00, 0xB2, 0x00), "00B200", "DarkGreen"),
            (Color.FromRgb(0x00, 0xB2, 0xB2), "00B2B2", "DarkCyan"),
            (Color.FromRgb(0x00, 0x00, 0xB2), "0000B2", "DarkBlue"),
            (Color.FromRgb(0x60, 0x00, 0x60), "600060", "DarkPurple"),
            (Color.FromRgb(0xB2, 0x00, 0xB2), "B200B2", "DarkMagenta")
        };

        (Color Color, string Hex, string Name)[] secondaryColors =
        {
            (Colors.Red, "FF0000", "Red"),
            (Color.FromRgb(0xFF, 0xA5, 0x00), "FFA500", "Orange"),
            (Colors.Gold, "FFFFD700", "Gold"),
            (Colors.Yellow, "FFFF00", "Yellow"),
            (Colors.LimeGreen, "FF32CD32", "LimeGreen"),
            (Color.FromRgb(0x00, 0xFF, 0x00), "00FF00", "Green"),
            (Colors.Cyan, "00FFFF", "Cyan"),
            (Colors.Blue, "0000FF", "Blue"),
            (Color.FromRgb(0x80, 0x00, 0x80), "800080", "Purple"),
            (Colors.Magenta, "FF00FF", "Magenta")
        };

        (Color Color, string Hex, string Name)[] notationColors =
        {
            (Color.FromRgb(0xFF, 0x66, 0x66), "FF6666", "LightRed"),
            (Color.FromRgb(0xFF, 0xBF, 0x66), "FFBF66", "LightOrange"),
            (Color.FromRgb(0xFF, 0xE6, 0x80), "FFE680", "LightGold"),
            (Color.FromRgb(0xFF, 0xFF, 0x99), "FFFF99", "LightYellow"),
            (Color.FromRgb(0x90, 0xEE, 0x90), "90EE90", "LightLimeGreen"),
            (Color.FromRgb(0x80, 0xFF, 0x80), "80FF80", "LightGreen"),
            (Color.FromRgb(0x80, 0xFF, 0xFF), "80FFFF", "LightCyan"),
            (Color.FromRgb(0x66, 0xB2, 0xFF), "66B2FF", "LightBlue"),
            (Color.FromRgb(0xBF, 0x80, 0xFF), "BF80FF", "LightPurple"),
            (Color.FromRgb(0xFF, 0x80, 0xFF), "FF80FF", "LightMagenta")
        };

        // Entries land in order: indexes 0 to 9 from the dark table, 10 to 19 standard, 20 to 29
        // light and 30 to 39 grayscale.
        var palette = new ObservableCollection<ColorItem>();
        // Each loop passes only the color and its hex text to ColorItem. The tuple's name element
        // labels the table entry and is not carried over.
        foreach (var (color, hex, _) in primaryColors) palette.Add(new ColorItem(color, hex));

        foreach (var (color, hex, _) in secondaryColors) palette.Add(new ColorItem(color, hex));

        foreach (var (color, hex, _) in notationColors) palette.Add(new ColorItem(color, hex));

        for (var i = 0; i < 10; i++)
        {
            // Multiplying before dividing spreads ten steps from 0 to 255 in integer math: i = 0
            // gives 0, i = 4 gives 1020 / 9 = 113, and i = 9 gives 2295 / 9 = 255, so the byte
            // cast never overflows.
            var grayValue = (byte)(i * 255 / 9);
            var grayColor = Color.FromRgb(grayValue, grayValue, grayValue);
            // X2 gives two uppercase hex digits per channel, so 113 becomes 717171 and 0 becomes
            // 000000, in six-digit RRGGBB form.
            var grayHex = $"{grayValue:X2}{grayValue:X2}{grayValue:X2}";
            palette.Add(new ColorItem(grayColor, grayHex));
        }

        return palette;
    }

    /// <summary>
    ///     Returns 16 essential CAD colors.
    /// </summary>
    public static ObservableCollection<ColorItem> GetEssentialCADColors()
    {
        // Built fresh on each call with a collection initializer. The 16 entries keep this written
        // order and share no instances with GetCADColors.
        return new ObservableCollection<ColorItem>
        {
            new(Colors.Red, "FF0000"),
            new(Color.FromRgb(0x00, 0xFF, 0x00), "00FF00"),
            new(Colors.Blue, "0000FF"),
            new(Colors.Yellow, "FFFF00"),
            new(Colors.Cyan, "00FFFF"),
            new(Colors.Magenta, "FF00FF"),
            new(Colors.White, "FFFFFF"),
            new(Colors.Black, "000000"),
            new(Color.FromRgb(0xFF, 0xA5, 0x00), "FFA500"),
            new(Color.FromRgb(0x80, 0x80, 0x80), "808080"),
            new(Color.FromRgb(0x8B, 0x45, 0x13), "8B4513"),
            new(Color.FromRgb(0xFF, 0xC0, 0xCB), "FFC0CB"),
            new(Color.FromRgb(0x00, 0x80, 0x00), "008000"),
            new(Color.FromRgb(0x00, 0x00, 0x80), "000080"),
            new(Color.FromRgb(0x80, 0x00, 0x80), "800080"),
            new(Color.FromRgb(0xC0, 0xC0, 0xC0), "C0C0C0")
        };
    }
}
