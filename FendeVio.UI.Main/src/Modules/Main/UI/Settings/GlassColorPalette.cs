/*
 * Builds the color list for the glass color picker: eleven rows of ten RGB triples, 110 entries in
 * all. Each color gets the same fixed alpha, so every entry is semi-transparent. Entries are
 * appended row by row, in the order the triples are written, and that order is the order the
 * collection exposes. GetColors and GetGlassColors both create a new collection on every call, so
 * changing one returned list never affects a later one.
 */
using System.Collections.ObjectModel;
using ColorPickerLib.Models;
using System.Windows.Media;

namespace FendeVio.Modules.Main.UI.Settings
{
    /// <summary>
    /// Color palette for the glass color picker. Every color is semi-transparent.
    /// </summary>
    public static class GlassColorPalette
    {
        /// <summary>
        /// 175 of 255 is about 68.6% opacity, applied to every entry.
        /// </summary>
        private const byte GlassOpacity = 175; // ~69%

        /// <summary>
        /// An expression-bodied property, so each read builds a fresh collection rather than
        /// returning a cached one.
        /// </summary>
        public static ObservableCollection<ColorItem> GetColors => GetGlassColors();

        public static ObservableCollection<ColorItem> GetGlassColors()
        {
            var colors = new ObservableCollection<ColorItem>();

            // Row 1: Deep purples → soft lavenders
            AddGradientRow(colors,
                (20, 0, 60), (35, 10, 90), (50, 20, 120), (70, 40, 150),
                (90, 60, 170), (110, 80, 190), (135, 105, 205), (160, 135, 220),
                (185, 165, 235), (210, 195, 248));

            // Row 2: Cool Blues → Sky Blues
            AddGradientRow(colors,
                (10, 60, 140), (13, 71, 161), (21, 101, 192), (30, 136, 229),
                (33, 150, 243), (66, 165, 245), (100, 181, 246), (130, 195, 248),
                (165, 212, 250), (200, 230, 252));

            // Row 3: Teals → Aquas
            AddGradientRow(colors,
                (0, 77, 82), (0, 96, 100), (0, 121, 131), (0, 151, 167),
                (0, 172, 193), (38, 198, 218), (77, 208, 225), (115, 218, 232),
                (155, 230, 240), (195, 242, 248));

            // Row 4: Forest Greens → Mint
            AddGradientRow(colors,
                (15, 75, 20), (27, 94, 32), (46, 125, 50), (56, 142, 60),
                (67, 160, 71), (102, 187, 106), (129, 199, 132), (160, 212, 162),
                (190, 225, 192), (218, 238, 220));

            // Row 5: Teal greens → Seafoam
            AddGradientRow(colors,
                (0, 85, 75), (0, 105, 92), (0, 121, 107), (0, 137, 123),
                (0, 150, 136), (38, 166, 154), (77, 182, 172), (115, 198, 190),
                (155, 215, 210), (195, 232, 228));

            // Row 6: Olive → Light greens
            AddGradientRow(colors,
                (35, 85, 20), (51, 105, 30), (85, 139, 47), (104, 159, 56),
                (124, 179, 66), (156, 204, 101), (174, 213, 129), (192, 222, 158),
                (212, 232, 188), (232, 242, 218));

            // Row 7: Deep Oranges & Terracottas
            AddGradientRow(colors,
                (170, 40, 0), (191, 54, 12), (216, 67, 21), (230, 81, 0),
                (245, 108, 40), (255, 138, 80), (255, 162, 115), (255, 185, 150),
                (255, 210, 185), (255, 235, 220));

            // Row 8: Ambers & Oranges
            AddGradientRow(colors,
                (200, 65, 0), (230, 81, 0), (245, 124, 0), (251, 140, 0),
                (255, 160, 0), (255, 183, 77), (255, 200, 115), (255, 218, 155),
                (255, 235, 195), (255, 248, 230));

            // Row 9: Vibrant warm oranges → peach
            AddGradientRow(colors,
                (255, 100, 0), (255, 125, 40), (255, 150, 75), (255, 170, 105),
                (255, 188, 135), (255, 205, 165), (255, 220, 190), (255, 232, 212),
                (255, 242, 230), (255, 250, 245));

            // Row 10: Blacks → Whites (grays)
            AddGradientRow(colors,
                (25, 25, 25), (50, 50, 50), (75, 75, 75), (100, 100, 100),
                (130, 130, 130), (160, 160, 160), (190, 190, 190), (215, 215, 215),
                (235, 235, 235), (250, 250, 250));

            // Row 11: Whites
            AddGradientRow(colors,
                (255, 255, 255), (255, 253, 245), (245, 255, 250), (255, 245, 245),
                (245, 245, 255), (250, 255, 245), (255, 250, 240), (253, 245, 230),
                (248, 248, 255), (255, 255, 240));

            // Holds 110 items: 11 rows of 10.
            return colors;
        }

        /// <summary>
        /// The params tuple array lets each row pass its triples inline. Each triple becomes a
        /// Color with GlassOpacity as alpha, paired with a matching ARGB hex string.
        /// </summary>
        private static void AddGradientRow(ObservableCollection<ColorItem> colors,
            params (byte r, byte g, byte b)[] gradient)
        {
            foreach (var (r, g, b) in gradient)
            {
                var mediaColor = Color.FromArgb(GlassOpacity, r, g, b);
                // Two hex digits per channel, alpha first. For example, (20, 0, 60) gives
                // "AF14003C", since 175 is 0xAF, 20 is 0x14 and 60 is 0x3C.
                var hex = $"{GlassOpacity:X2}{r:X2}{g:X2}{b:X2}";
                colors.Add(new ColorItem(mediaColor, hex));
            }
        }
    }
}
