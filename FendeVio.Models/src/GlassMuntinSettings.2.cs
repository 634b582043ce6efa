#nullable enable
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    /// <summary>
    /// Grid-bar (muntin) layout inside a glass block: dividers that run
    /// horizontally (<see cref="HorizontalProfile"/>/<see cref="HorizontalCount"/>) and
    /// vertically (<see cref="VerticalProfile"/>/<see cref="VerticalCount"/>).
    /// <para>
    /// Layout rules: a zero profile means no muntins; a missing count means "as many as fit at
    /// <see cref="MaxHorizontalSpacing"/>/<see cref="MaxVerticalSpacing"/>" (bars stay equally spaced);
    /// a present count is an explicit minimum of bars. See <see cref="GetGapsBetweenBars"/>.
    /// </para>
    /// </summary>
    public class GlassMuntinSettings
    {
        /// <summary>
        /// Anything within 1/64" of an edge is treated as touching it.
        /// </summary>
        public const double LayoutTolerance = 1d / 64d;

        public GlassMuntinStyle Style { get; set; }

        /// <summary>Thickness of each divider that runs horizontally.</summary>
        [BsonIgnoreIfNull] public double? HorizontalProfile { get; set; }

        /// <summary>Thickness of each divider that runs vertically.</summary>
        [BsonIgnoreIfNull] public double? VerticalProfile { get; set; }

        /// <summary>"Number of Horizontal Bars": explicit minimum count drawn across the height. Missing
        /// count means "as many as fit under <see cref="MaxHorizontalSpacing"/>".</summary>
        [BsonIgnoreIfNull] public int? HorizontalCount { get; set; }

        /// <summary>"Number of Vertical Bars": explicit minimum count drawn across the width. Missing
        /// count means "as many as fit under <see cref="MaxVerticalSpacing"/>".</summary>
        [BsonIgnoreIfNull] public int? VerticalCount { get; set; }

        /// <summary>"Max Horizontal Spacing": maximum visual space between adjacent horizontal bars.</summary>
        [BsonIgnoreIfNull] public double? MaxHorizontalSpacing { get; set; }

        /// <summary>"Max Vertical Spacing": maximum visual space between adjacent vertical bars.</summary>
        [BsonIgnoreIfNull] public double? MaxVerticalSpacing { get; set; }

        /// <summary>"Min Horizontal Spacing": smallest allowed visual space between adjacent horizontal
        /// bars. <c>0</c> or missing means no floor.</summary>
        [BsonIgnoreIfNull] public double? MinHorizontalSpacing { get; set; }

        /// <summary>"Min Vertical Spacing": smallest allowed visual space between adjacent vertical
        /// bars. <c>0</c> or missing means no floor.</summary>
        [BsonIgnoreIfNull] public double? MinVerticalSpacing { get; set; }

        /// <summary>"Prairie style - Distance from Horizontal Ends": used in
        /// <see cref="GlassMuntinStyle.Prairie"/> layout only.</summary>
        [BsonIgnoreIfNull] public double? HorizontalEdgeDistance { get; set; }

        /// <summary>"Prairie style - Distance from Vertical Ends": used in
        /// <see cref="GlassMuntinStyle.Prairie"/> layout only.</summary>
        [BsonIgnoreIfNull] public double? VerticalEdgeDistance { get; set; }

        /// <summary>"Prairie style - Horizontal Spacing between Bars": used in
        /// <see cref="GlassMuntinStyle.Prairie"/> layout only.</summary>
        [BsonIgnoreIfNull] public double? HorizontalSpacing { get; set; }

        /// <summary>"Prairie style - Vertical Spacing between Bars": used in
        /// <see cref="GlassMuntinStyle.Prairie"/> layout only.</summary>
        [BsonIgnoreIfNull] public double? VerticalSpacing { get; set; }

        /// <summary>
        /// Whether <see cref="GetHorizontalBarSpans"/> would draw anything (before crossing bars).
        /// </summary>
        public bool WouldDrawHorizontal =>
            (HorizontalProfile ?? 0d) > 0d &&
            ((HorizontalCount ?? 0) > 0
                ? true
                : Style == GlassMuntinStyle.Equal && (MaxHorizontalSpacing ?? 0d) > 0d);

        /// <summary>
        /// Whether <see cref="GetVerticalBarSpans"/> would draw anything (before crossing bars).
        /// </summary>
        public bool WouldDrawVertical =>
            (VerticalProfile ?? 0d) > 0d &&
            ((VerticalCount ?? 0) > 0
                ? true
                : Style == GlassMuntinStyle.Equal && (MaxVerticalSpacing ?? 0d) > 0d);

        /// <summary>
        /// True when either orientation draws at least one bar.
        /// </summary>
        public bool HasDrawableMuntins => WouldDrawHorizontal || WouldDrawVertical;

        /// <summary>Horizontal bar positions along the height: <see cref="GlassMuntinBarSpan.Origin"/>
        /// is measured from the top edge, <see cref="GlassMuntinBarSpan.Thickness"/> is the divider's
        /// vertical extent. Empty when <see cref="HorizontalProfile"/> is 0 or a layout can't fit.</summary>
        public IReadOnlyList<GlassMuntinBarSpan> GetHorizontalBarSpans(double openingHeight) =>
            GetBarSpans(openingHeight, HorizontalProfile ?? 0d, HorizontalCount ?? 0, MaxHorizontalSpacing,
                MinHorizontalSpacing, HorizontalEdgeDistance ?? 0d, HorizontalSpacing ?? 0d);

        /// <summary>Vertical bar positions along the width: <see cref="GlassMuntinBarSpan.Origin"/>
        /// is measured from the left edge, <see cref="GlassMuntinBarSpan.Thickness"/> is the divider's
        /// horizontal extent. Empty when <see cref="VerticalProfile"/> is 0 or a layout can't fit.</summary>
        public IReadOnlyList<GlassMuntinBarSpan> GetVerticalBarSpans(double openingWidth) =>
            GetBarSpans(openingWidth, VerticalProfile ?? 0d, VerticalCount ?? 0, MaxVerticalSpacing,
                MinVerticalSpacing, VerticalEdgeDistance ?? 0d, VerticalSpacing ?? 0d);

        /// <summary>
        /// The spans of <paramref name="opening"/> (measured along the bars' direction) that the
        /// perpendicular <paramref name="crossingBars"/> (each given with origin/thickness along the
        /// same axis) leave uncovered. Spans no wider than <see cref="LayoutTolerance"/> are dropped;
        /// overlapping or out-of-range crossing bars are clamped/merged.
        /// </summary>
        public static IReadOnlyList<GlassMuntinBarSpan> GetGapsBetweenBars(
            double opening, IReadOnlyList<GlassMuntinBarSpan> crossingBars)
        {
            // An opening at or under the tolerance has no gap wide enough to keep, so nothing is
            // returned.
            if (opening <= LayoutTolerance)
            {
                return Array.Empty<GlassMuntinBarSpan>();
            }
            // With no crossing bars the whole opening is one uncovered span.
            if (crossingBars == null || crossingBars.Count == 0)
            {
                return new[] { new GlassMuntinBarSpan(0d, opening) };
            }

            // Sorting works on a copy so the caller's list keeps its order; the gap scan below
            // needs bars in origin order.
            GlassMuntinBarSpan[] ordered = new GlassMuntinBarSpan[crossingBars.Count];
            for (int i = 0; i < crossingBars.Count; i++)
            {
                ordered[i] = crossingBars[i];
            }
            Array.Sort(ordered, (a, b) => a.Origin.CompareTo(b.Origin));

            List<GlassMuntinBarSpan> gaps = new List<GlassMuntinBarSpan>();
            double cursor = 0d;
            for (int i = 0; i < ordered.Length; i++)
            {
                GlassMuntinBarSpan bar = ordered[i];
                // Zero or negative thickness covers nothing and would otherwise move the cursor.
                if (bar.Thickness <= 0d) continue;
                double start = bar.Origin;
                double end = bar.Origin + bar.Thickness;
                // Clamping to 0..opening keeps bars that stick out past an edge from making
                // negative or oversized gaps.
                if (start < 0d) start = 0d;
                if (end > opening) end = opening;
                // A bar that covers no more than the tolerance after clamping is ignored, so
                // slivers do not split a gap.
                if (end - start <= LayoutTolerance) continue;
                // Only a space wider than the tolerance before this bar counts as a gap; e.g.
                // opening 30, bars at 9..10 and 20..21 give gaps 0..9, 10..20 and 21..30.
                if (start - cursor > LayoutTolerance)
                {
                    gaps.Add(new GlassMuntinBarSpan(cursor, start - cursor));
                }
                // The cursor only moves forward, so a bar inside an earlier bar's span cannot
                // reopen space it already covered.
                if (end > cursor)
                {
                    cursor = end;
                }
            }
            // Whatever is left after the last bar is the trailing gap, under the same tolerance
            // rule.
            if (opening - cursor > LayoutTolerance)
            {
                gaps.Add(new GlassMuntinBarSpan(cursor, opening - cursor));
            }
            return gaps;
        }

        /// <summary>
        /// The effective equal-tray bar count. A positive max spacing supplies a default; an explicit
        /// count is a minimum; the result is capped at what fits and reduced while the spaces fall
        /// below a positive minimum spacing.
        /// </summary>
        public static int ResolveEqualCount(
            double opening, double profile, int explicitCount, double? maxSpacing,
            double? minSpacing = null)
        {
            // Nothing can be laid out in a zero opening or with zero-thickness bars.
            if (opening <= 0d || profile <= 0d) return 0;
            // The epsilon keeps exact fits from being pushed up or down by floating-point error in
            // Ceiling and Floor.
            const double fitEpsilon = 1e-9;
            // A positive max-spacing rule supplies a default count, ceil((opening - max) / (profile + max));
            // otherwise the default is zero. Either way the count is capped at what fits.
            int count = 0;
            if (maxSpacing is > 0d)
            {
                double max = maxSpacing.Value;
                // Example: opening 30, profile 1, max 10 gives ceil(20 / 11) = 2 bars, leaving
                // spaces of 28 / 3, about 9.33, which is under 10.
                count = (int)Math.Ceiling((opening - max) / (profile + max) - fitEpsilon);
                if (count < 0) count = 0;
            }
            // An explicit count acts as a floor on the spacing-derived count, never as a cap.
            count = Math.Max(explicitCount, count);
            // At most opening / profile bars fit side by side; e.g. opening 30, profile 1 allows
            // 30.
            int maxCount = (int)Math.Floor(opening / profile + fitEpsilon);
            if (maxCount < 0) maxCount = 0;
            count = Math.Min(count, maxCount);
            if (minSpacing is > 0d)
            {
                // Bars are removed one at a time until each of the count + 1 spaces reaches the
                // minimum; e.g. opening 30, profile 1, 5 bars leave spaces of 25 / 6, about 4.17,
                // so a minimum of 5 drops the count to 4, giving 26 / 5 = 5.2.
                while (count > 0 && (opening - count * profile) / (count + 1) + fitEpsilon < minSpacing.Value)
                {
                    count--;
                }
            }
            return count;
        }

        /// <summary>
        /// All members are values or nullable values, so a member-by-member copy is a full copy.
        /// </summary>
        public GlassMuntinSettings DeepCopy() => new GlassMuntinSettings
        {
            Style = Style,
            HorizontalProfile = HorizontalProfile,
            VerticalProfile = VerticalProfile,
            HorizontalCount = HorizontalCount,
            VerticalCount = VerticalCount,
            MaxHorizontalSpacing = MaxHorizontalSpacing,
            MaxVerticalSpacing = MaxVerticalSpacing,
            MinHorizontalSpacing = MinHorizontalSpacing,
            MinVerticalSpacing = MinVerticalSpacing,
            HorizontalEdgeDistance = HorizontalEdgeDistance,
            VerticalEdgeDistance = VerticalEdgeDistance,
            HorizontalSpacing = HorizontalSpacing,
            VerticalSpacing = VerticalSpacing
        };

        private IReadOnlyList<GlassMuntinBarSpan> GetBarSpans(
            double opening, double profile, int count, double? maxSpacing,
            double? minSpacing, double edgeDistance, double betweenSpacing)
        {
            // Both styles need a positive opening and profile; this check runs before the style is
            // chosen.
            if (opening <= 0d || profile <= 0d) return Array.Empty<GlassMuntinBarSpan>();
            // Prairie ignores max and min spacing and uses edge distance and bar spacing instead.
            if (Style == GlassMuntinStyle.Prairie)
            {
                return GetPrairieBarSpans(opening, profile, count, edgeDistance, betweenSpacing);
            }

            return GetEqualBarSpans(opening, profile, count, maxSpacing, minSpacing);
        }

        /// <summary>Equally spaced bars: the resolved count with equal clear spaces between bars and
        /// at both ends.</summary>
        private static IReadOnlyList<GlassMuntinBarSpan> GetEqualBarSpans(
            double opening, double profile, int count, double? maxSpacing, double? minSpacing)
        {
            int bars = ResolveEqualCount(opening, profile, count, maxSpacing, minSpacing);
            if (bars <= 0) return Array.Empty<GlassMuntinBarSpan>();
            // Clear space is shared equally among the count + 1 spaces between bars and at both
            // ends.
            double clear = (opening - bars * profile) / (bars + 1);
            GlassMuntinBarSpan[] spans = new GlassMuntinBarSpan[bars];
            for (int i = 0; i < bars; i++)
            {
                // Example: opening 30, profile 1, 2 bars gives clear 28 / 3, so origins are about
                // 9.33 and 19.67.
                double origin = clear + i * (profile + clear);
                spans[i] = new GlassMuntinBarSpan(origin, profile);
            }
            return spans;
        }

        private static IReadOnlyList<GlassMuntinBarSpan> GetPrairieBarSpans(
            double opening, double profile, int count, double edgeDistance, double betweenSpacing)
        {
            // Prairie has no default count, so it needs a positive count to draw anything.
            if (count <= 0) return Array.Empty<GlassMuntinBarSpan>();
            // `count` bars near EACH end, `edgeDistance` in from the edge and `betweenSpacing` apart:
            //   extent = count * profile + (count - 1) * between        (the span one end's bars occupy)
            double extent = count * profile + Math.Max(0, count - 1) * betweenSpacing;
            // Both groups, with their edge distances, must fit; overrunning the opening by up to
            // the tolerance is still accepted.
            if (2d * (edgeDistance + extent) - opening > LayoutTolerance)
            {
                // No bar fits in the opening
                return Array.Empty<GlassMuntinBarSpan>();
            }

            // The first count entries are the group from the leading edge and the rest the group
            // from the far edge, each in increasing origin order.
            GlassMuntinBarSpan[] spans = new GlassMuntinBarSpan[count * 2];
            double step = profile + betweenSpacing;
            for (int i = 0; i < count; i++)
            {
                spans[i] = new GlassMuntinBarSpan(edgeDistance + i * step, profile);
                // The far group is mirrored, ending edgeDistance before the far edge; e.g. opening
                // 30, profile 1, count 2, edge 2, spacing 1 gives extent 3 and far origins 25 and
                // 27.
                double originB = (opening - edgeDistance - extent) + i * step;
                spans[count + i] = new GlassMuntinBarSpan(originB, profile);
            }
            return spans;
        }
    }
}
