/*
 * Traces where bars fall for the equal and prairie muntin styles and the gaps left between them.
 */
using FendeVio.Models;
using Xunit;

namespace Estimating.Tests.Models;

public class GlassMuntinTests
{
    private static (double, double)[] Spans(IReadOnlyList<GlassMuntinBarSpan> spans) =>
        spans.Select(s => (s.Origin, s.Thickness)).ToArray();

    [Fact]
    public void EqualBarsSpreadEvenlyAndPrairieBarsMirrorFromBothEdges()
    {
        var equal = new GlassMuntinSettings { Style = GlassMuntinStyle.Equal, HorizontalProfile = 1, MaxHorizontalSpacing = 8 };
        // Three 1-wide bars leave 27, split into four gaps of 6.75, so the bars start at 6.75,
        // 14.5 and 22.25.
        Assert.Equal(new[] { (6.75, 1d), (14.5, 1d), (22.25, 1d) }, Spans(equal.GetHorizontalBarSpans(30)));
        // Three bars would sit 6.75 apart, which is under the minimum of 7, so two bars are used.
        Assert.Equal(2, GlassMuntinSettings.ResolveEqualCount(30, 1, 0, 8, minSpacing: 7));

        var prairie = new GlassMuntinSettings
        {
            Style = GlassMuntinStyle.Prairie, VerticalProfile = 1, VerticalCount = 2, VerticalEdgeDistance = 3, VerticalSpacing = 2
        };
        var bars = prairie.GetVerticalBarSpans(30);
        // Bars start at the edge distance 3, then at 3 + 1 + 2 = 6, and are mirrored from the
        // right edge to 26 and 23.
        Assert.Equal(new[] { (3d, 1d), (6d, 1d), (23d, 1d), (26d, 1d) }, Spans(bars));
        Assert.Equal(new[] { (0d, 3d), (4d, 2d), (7d, 16d), (24d, 2d), (27d, 3d) }, Spans(GlassMuntinSettings.GetGapsBetweenBars(30, bars)));
        // At width 10 the left bars (3 to 7) and the mirrored right bars (also 3 to 7) coincide,
        // and no bars are returned.
        Assert.Empty(prairie.GetVerticalBarSpans(10));
    }
}
