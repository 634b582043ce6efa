/*
 * Builds a resource key from a facing letter and a swing suffix for a handing option, then looks
 * the template up in the container's resources; a Pair hand uses no facing letter. A missing
 * handing or container gives the placeholder, and a key not found gives null.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.UI.Common.UI.DoorGlyphs
{
    /// <summary>
    /// Resolves the door glyph <see cref="DataTemplate"/> matching a door's swing and hand.
    /// Without a handing or a resource container it resolves to the placeholder.
    /// </summary>
    public class HandingGlyphTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var handing = item as HandingOption;
            var resourceContainer = container as FrameworkElement;
            if (handing == null || resourceContainer == null)
            {
                return FindTemplate(container, "DoorGlyph_Placeholder");
            }

            // Any swing other than Out or Both gets "In".
            var suffix = handing.Swing == Swing.Out
                ? "Out"
                : (handing.Swing == Swing.Both ? "Both" : "In");

            if (handing.Hand == Hand.Pair)
            {
                return FindTemplate(resourceContainer, "DoorGlyph_Pair_" + suffix);
            }

            // Out and Both keep the hand's own facing, while In flips it. Left with Swing.In gives
            // "DoorGlyph_R_In", and Left with Swing.Out gives "DoorGlyph_L_Out".
            var leftFacing = ((handing.Swing == Swing.Out || handing.Swing == Swing.Both) && handing.Hand == Hand.Left) ||
                             (handing.Swing == Swing.In && handing.Hand == Hand.Right);
            return FindTemplate(resourceContainer,
                "DoorGlyph_" + (leftFacing ? "L" : "R") + "_" + suffix);
        }

        private static DataTemplate FindTemplate(DependencyObject container, string key)
        {
            return (container as FrameworkElement)?.TryFindResource(key) as DataTemplate;
        }
    }
}
