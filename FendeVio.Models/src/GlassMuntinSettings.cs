/*
 * Describes how a muntin grid is laid out on each axis and turns those settings into bar origins
 * and thicknesses for a given opening size. GetHorizontalBarSpans and GetVerticalBarSpans pass one
 * axis's settings, with most nulls turned into zeros, to GetBarSpans. That method sends Prairie
 * style to a layout measured in from both edges and any other style to an equal-spacing layout,
 * whose bar count comes from ResolveEqualCount. GetGapsBetweenBars works the other way round,
 * turning bars that cross an exposure into the open intervals between them.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;

namespace FendeVio.Models
{
    /// <summary>
    /// The grid of muntin bars drawn across an exposed glass surface.
    ///
    /// A profile of zero disables the axis. A count replaces spacing as the way that axis is
    /// laid out, and zero means spacing decides.
    /// </summary>
    public class GlassMuntinSettings
    {
        /// <summary>
        /// How close two measured distances have to be to count as the same one.
        /// </summary>
        public const double LayoutTolerance = 1d / 64;

        /// <summary>
        /// Prairie lays bars in from both edges using the edge distance and between spacing; any
        /// other value lays them out evenly using the count and spacing limits.
        /// </summary>
        public GlassMuntinStyle Style { get; set; }

        [BsonIgnoreIfNull] public double? HorizontalProfile { get; set; }
        [BsonIgnoreIfNull] public double? VerticalProfile   { get; set; }

        /// <summary>
        /// Counts, maximum and minimum spacing drive the equal layout; the Prairie layout uses only
        /// the count, as bars per edge.
        /// </summary>
        [BsonIgnoreIfNull] public int?    HorizontalCount      { get; set; }
        [BsonIgnoreIfNull] public int?    VerticalCount        { get; set; }
        [BsonIgnoreIfNull] public double? MaxHorizontalSpacing { get; set; }
        [BsonIgnoreIfNull] public double? MaxVerticalSpacing   { get; set; }
        [BsonIgnoreIfNull] public double? MinHorizontalSpacing { get; set; }
        [BsonIgnoreIfNull] public double? MinVerticalSpacing   { get; set; }

        /// <summary>
        /// These two pairs are read only by the Prairie layout: the first bar's distance from each
        /// edge and the gap between neighbouring bars.
        /// </summary>
        [BsonIgnoreIfNull] public double? HorizontalEdgeDistance { get; set; }
        [BsonIgnoreIfNull] public double? VerticalEdgeDistance   { get; set; }
        [BsonIgnoreIfNull] public double? HorizontalSpacing      { get; set; }
        [BsonIgnoreIfNull] public double? VerticalSpacing        { get; set; }

        /// <summary>
        /// A null profile, count or maximum spacing compares as false here. In Equal style a
        /// maximum spacing alone is enough to draw, while other styles need a positive count.
        /// </summary>
        public bool WouldDrawHorizontal =>
            HorizontalProfile > 0
            && (HorizontalCount > 0
                || (Style == GlassMuntinStyle.Equal && MaxHorizontalSpacing > 0));

        public bool WouldDrawVertical =>
            VerticalProfile > 0
            && (VerticalCount > 0
                || (Style == GlassMuntinStyle.Equal && MaxVerticalSpacing > 0));

        public bool HasDrawableMuntins => WouldDrawHorizontal || WouldDrawVertical;

        /// <summary>
        /// Horizontal bars are stacked up the height, so the height is the opening they divide.
        /// </summary>
        public IReadOnlyList<GlassMuntinBarSpan> GetHorizontalBarSpans(double openingHeight) =>
            GetBarSpans(
                opening: openingHeight,
                profile: HorizontalProfile ?? 0,
                count: HorizontalCount ?? 0,
                maxSpacing: MaxHorizontalSpacing,
                minSpacing: MinHorizontalSpacing,
                edgeDistance: HorizontalEdgeDistance ?? 0,
                betweenSpacing: HorizontalSpacing ?? 0);

        public IReadOnlyList<GlassMuntinBarSpan> GetVerticalBarSpans(double openingWidth) =>
            GetBarSpans(
                opening: openingWidth,
                profile: VerticalProfile ?? 0,
                count: VerticalCount ?? 0,
                maxSpacing: MaxVerticalSpacing,
                minSpacing: MinVerticalSpacing,
                edgeDistance: VerticalEdgeDistance ?? 0,
                betweenSpacing: VerticalSpacing ?? 0);

        /// <summary>
        /// The intervals between the bars that cross the exposure.
        /// </summary>
        /// <remarks>
        /// <paramref name="crossingBars"/> are clipped to the opening. Bars, and gaps, no wider
        /// than <see cref="LayoutTolerance"/> are left out.
        /// </remarks>
        public static IReadOnlyList<GlassMuntinBarSpan> GetGapsBetweenBars(double opening, IReadOnlyList<GlassMuntinBarSpan>? crossingBars)
        {
            // An opening no wider than the tolerance has no gaps worth reporting, even if it has
            // no bars.
            if (opening <= LayoutTolerance)
                return Array.Empty<GlassMuntinBarSpan>();

            if (crossingBars == null || crossingBars.Count == 0)
                return new[] { new GlassMuntinBarSpan(0, opening) };

            // The bars are copied before sorting, so the caller's list keeps its order.
            var sorted = new GlassMuntinBarSpan[crossingBars.Count];
            for (var i = 0; i < crossingBars.Count; i++)
                sorted[i] = crossingBars[i];
            Array.Sort(sorted, (a, b) => a.Origin.CompareTo(b.Origin));

            var gaps = new List<GlassMuntinBarSpan>();
            double cursor = 0;

            foreach (var bar in sorted)
            {
                // Bars of zero or negative thickness cover nothing and are skipped.
                if (bar.Thickness <= 0)
                    continue;

                var within = bar.Origin;
                var end    = bar.Origin + bar.Thickness;
                // Clipping to the opening lets a bar that sticks out past either edge still cover
                // its part. A bar wholly outside the opening ends up with a zero or negative width
                // and is skipped below.
                if (within < 0) within = 0;
                if (end > opening) end = opening;

                if (end - within <= LayoutTolerance)
                    continue;

                // For example, with an opening of 10 and bars at (-1, 2) and (3, 1), the first
                // covers 0 to 1 and the second leaves the gap (1, 2). The final gap is then (4,
                // 6).
                if (within - cursor > LayoutTolerance)
                    gaps.Add(new GlassMuntinBarSpan(cursor, within - cursor));

                // The cursor only moves forward, so a bar lying inside an earlier, overlapping bar
                // does not reopen space already covered.
                if (end > cursor)
                    cursor = end;
            }

            if (opening - cursor > LayoutTolerance)
                gaps.Add(new GlassMuntinBarSpan(cursor, opening - cursor));

            return gaps;
        }

        /// <summary>
        /// How many equally spaced bars to draw: the larger of the explicit count and the count
        /// the maximum spacing calls for, capped by how many fit, and reduced until the minimum
        /// spacing holds.
        /// </summary>
        public static int ResolveEqualCount(
            double opening, double profile, int explicitCount,
            double? maxSpacing, double? minSpacing = null)
        {
            // Without a positive opening and profile there is nothing to lay out, whatever the
            // count says.
            if (opening <= 0 || profile <= 0)
                return 0;

            int fromMax = 0;
            if (maxSpacing is > 0)
            {
                double step = maxSpacing.Value + profile;
                // For n bars the gap is (opening - n * profile) / (n + 1), which stays within
                // maxSpacing once n is at least (opening - maxSpacing) / (maxSpacing + profile).
                // For example, an opening of 30, a profile of 1 and a maximum of 10 give 20 / 11,
                // about 1.82, so 2 bars. The small subtraction keeps an exact quotient from
                // rounding up.
                fromMax = (int)Math.Ceiling((opening - maxSpacing.Value) / step - 1e-9);
                if (fromMax < 0) fromMax = 0;
            }

            int count = Math.Max(explicitCount, fromMax);

            // Capacity is how many profiles fit side by side with no gaps at all, which is 30 for
            // the example above.
            int fitCapacity = (int)Math.Floor(opening / profile + 1e-9);
            if (fitCapacity < 0) fitCapacity = 0;
            count = Math.Min(count, fitCapacity);

            if (minSpacing is > 0)
            {
                // Each step removes one bar and rechecks the gap. Continuing the example with a
                // minimum of 12, 2 bars leave gaps of about 9.33, too small, and 1 bar leaves
                // 14.5, so the result is 1. The count can fall to zero.
                while (count > 0)
                {
                    double gap = (opening - count * profile) / (count + 1);
                    if (gap + 1e-9 >= minSpacing.Value)
                        break;
                    count--;
                }
            }

            return count;
        }

        /// <summary>
        /// Every member is a value type or a nullable one, so copying each property is enough to
        /// share nothing.
        /// </summary>
        public GlassMuntinSettings DeepCopy() =>
            new()
            {
                Style                  = Style,
                HorizontalProfile      = HorizontalProfile,
                VerticalProfile        = VerticalProfile,
                HorizontalCount        = HorizontalCount,
                VerticalCount          = VerticalCount,
                MaxHorizontalSpacing   = MaxHorizontalSpacing,
                MaxVerticalSpacing     = MaxVerticalSpacing,
                MinHorizontalSpacing   = MinHorizontalSpacing,
                MinVerticalSpacing     = MinVerticalSpacing,
                HorizontalEdgeDistance = HorizontalEdgeDistance,
                VerticalEdgeDistance   = VerticalEdgeDistance,
                HorizontalSpacing      = HorizontalSpacing,
                VerticalSpacing        = VerticalSpacing,
            };

        private IReadOnlyList<GlassMuntinBarSpan> GetBarSpans(
            double opening, double profile, int count,
            double? maxSpacing, double? minSpacing,
            double edgeDistance, double betweenSpacing)
        {
            if (opening <= 0 || profile <= 0)
                return Array.Empty<GlassMuntinBarSpan>();

            // Any style other than Prairie, including unset, takes the equal layout, and that
            // layout ignores the edge distance and between spacing.
            if (Style == GlassMuntinStyle.Prairie)
                return GetPrairieBarSpans(opening, profile, count, edgeDistance, betweenSpacing);

            return GetEqualBarSpans(opening, profile, count, maxSpacing, minSpacing);
        }

        private static IReadOnlyList<GlassMuntinBarSpan> GetEqualBarSpans(double opening, double profile, int count, double? maxSpacing, double? minSpacing)
        {
            int bars = ResolveEqualCount(opening, profile, count, maxSpacing, minSpacing);

            if (bars <= 0)
                return Array.Empty<GlassMuntinBarSpan>();

            // For example, with an opening of 30, a profile of 1 and 2 bars, each of the three
            // gaps is 28 / 3, about 9.33. That puts the bars at about 9.33 and 19.67.
            double gap = (opening - bars * profile) / (bars + 1);
            var spans = new GlassMuntinBarSpan[bars];

            for (int i = 0; i < bars; i++)
            {
                var value = gap + i * (profile + gap);
                spans[i] = new GlassMuntinBarSpan(value, profile);
            }

            return spans;
        }

        private static IReadOnlyList<GlassMuntinBarSpan> GetPrairieBarSpans(double opening, double profile, int count, double edgeDistance, double betweenSpacing)
        {
            if (count <= 0)
                return Array.Empty<GlassMuntinBarSpan>();

            // This is the width of one set of bars from its first bar to its last, with count - 1
            // spacings between them.
            double totalWidth = count * profile + Math.Max(0, count - 1) * betweenSpacing;

            // The two sets of bars are measured in from opposite edges; when they would overlap
            // by more than the tolerance there is nothing to draw.
            if (2 * (edgeDistance + totalWidth) - opening > LayoutTolerance)
                return Array.Empty<GlassMuntinBarSpan>();

            // The first count entries are measured from the start edge and the remaining count
            // entries mirror them from the far edge.
            var spans  = new GlassMuntinBarSpan[count * 2];
            double step = profile + betweenSpacing;

            for (int i = 0; i < count; i++)
            {
                spans[i] = new GlassMuntinBarSpan(edgeDistance + i * step, profile);
                // For example, with an opening of 40, a profile of 1, a count of 2, an edge
                // distance of 2 and a spacing of 1, the total width is 3 and the step is 2. The
                // near-edge bars start at 2 and 4, the far ones at 35 and 37, ending 2 short of
                // 40.
                double near = opening - edgeDistance - totalWidth + i * step;
                spans[count + i] = new GlassMuntinBarSpan(near, profile);
            }

            return spans;
        }
    }
}
