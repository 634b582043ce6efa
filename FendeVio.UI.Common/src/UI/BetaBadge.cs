using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FendeVio.UI.Common.UI
{
    /// <summary>Central presentation toggle + visual building blocks for β (Beta) feature flagging.
    /// The toggle is the application resource <c>BetaEnabled</c>.</summary>
    public static class BetaBadge
    {
        /// <summary>Greek glyph used everywhere we denote a Beta item. Defined once so markers stay consistent.</summary>
        public const string Glyph = "β";

        /// <summary>Master switch read once per call: Application.Resources["BetaEnabled"] as a bool.
        /// False when the resource is missing or is not a bool.</summary>
        public static bool IsEnabled =>
            Application.Current?.Resources["BetaEnabled"] is bool enabled && enabled;

        /// <summary>β marker TextBlock to drop into menus/headers. Bold, small gap on the right, centered.
        /// Callers must only insert it when <see cref="IsEnabled"/> is true.</summary>
        public static TextBlock CreateMarker() => new()
        {
            Text = Glyph,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0)
        };

        /// <summary>Wrapping tooltip body that starts with a bold "BETA: " followed by <paramref name="text"/>.</summary>
        public static TextBlock CreateTooltip(string text)
        {
            // Wrapping lets a long Beta explanation flow over several lines inside the tooltip.
            var tb = new TextBlock { TextWrapping = TextWrapping.Wrap };
            tb.Inlines.Add(new Run("BETA: ") { FontWeight = FontWeights.Bold });
            // A separate run keeps the caller's text at normal weight. For example, "Rakes"
            // renders as "BETA: Rakes" with only "BETA:" in bold.
            tb.Inlines.Add(new Run(text));
            return tb;
        }
    }
}
