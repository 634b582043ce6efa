using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Entrances.Geometry
{
    /// <summary>A point of an entrance drawing, in inches (Y up).</summary>
    public readonly record struct EntrancePoint(double X, double Y);

    /// <summary>The left and right edges of a door leaf in the elevation, which the plan view repeats.</summary>
    public readonly record struct DoorPlanLeafBound(double Left, double Right)
    {
        public double Width => Right - Left;
    }

    /// <summary>A removable mullion between the leaves of a pair, as the plan view draws it.</summary>
    public readonly record struct DoorPlanMullion(double Left, double Right, double Profile, bool IsHinge);

    /// <summary>
    /// Where a removable mullion stands in a pair opening and how the two leaves sit beside it.
    /// For showroom doors the mullion stands at the left leaf's width, else in the middle.
    /// </summary>
    public readonly struct RemovableMullionLayout
    {
        private RemovableMullionLayout(double left, double profile, bool isHinge)
        {
            Left = left;
            Profile = profile;
            IsHinge = isHinge;
        }

        public double Left { get; }
        public double Profile { get; }
        public double Right => Left + Profile;

        /// <summary>Whether the leaves hang on the mullion (their hinges on it) rather than latch to it.</summary>
        public bool IsHinge { get; }

        /// <summary>
        /// The layout, or null when the mullion does not fit: no profile, or a leaf of no width on
        /// either side.
        /// </summary>
        public static RemovableMullionLayout? TryCreate(double profile, double openingLeft, double openingRight,
            double openingBottom, double openingTop, bool isHinge, bool isShowroomDoors, double leftLeafWidth)
        {
            if (profile <= 0 || openingRight - openingLeft <= profile || openingTop <= openingBottom)
            {
                return null;
            }

            var centre = isShowroomDoors ? openingLeft + leftLeafWidth : (openingLeft + openingRight) / 2.0;
            var left = centre - profile / 2.0;
            if (left <= openingLeft || left + profile >= openingRight)
            {
                return null;
            }

            return new RemovableMullionLayout(left, profile, isHinge);
        }

        /// <summary>
        /// The leaves' horizontal extents: each leaf keeps the hinge-side gap on its hinge edge and
        /// the latch-side gap on its latch edge.
        /// </summary>
        public void GetLeafHorizontalExtents(double openingLeft, double openingRight, double hingeSideGap, double latchSideGap,
            out double leftLeafLeft, out double leftLeafRight, out double rightLeafLeft, out double rightLeafRight)
        {
            // Leaf 0 (left): hinged on the jamb unless it hangs on the mullion.
            leftLeafLeft = openingLeft + (HingeOnLeft(0) ? hingeSideGap : latchSideGap);
            leftLeafRight = Left - (HingeOnLeft(0) ? latchSideGap : hingeSideGap);
            // Leaf 1 (right): hinged on the jamb (its right edge) unless it hangs on the mullion.
            rightLeafLeft = Right + (HingeOnLeft(1) ? hingeSideGap : latchSideGap);
            rightLeafRight = openingRight - (HingeOnLeft(1) ? latchSideGap : hingeSideGap);
        }

        /// <summary>
        /// Whether leaf <paramref name="leafIndex"/> (0 left, 1 right) has its hinge on its left
        /// edge: on the jambs normally, on the mullion when the leaves hang on it.
        /// </summary>
        public bool HingeOnLeft(int leafIndex) => IsHinge ? leafIndex == 1 : leafIndex == 0;
    }

    /// <summary>A rectangle of the plan view (a jamb block).</summary>
    public sealed record DoorPlanBlock(double Left, double Bottom, double Width, double Height);

    /// <summary>A leaf (or fixed panel, drawn dashed) of the plan view, as a closed outline.</summary>
    public sealed record DoorPlanPanel(IReadOnlyList<EntrancePoint> Outline, bool IsDashed);

    /// <summary>A quarter circle showing which way a leaf swings.</summary>
    public sealed record DoorPlanSwingArc(EntrancePoint Centre, double Radius, double StartAngle, double EndAngle)
    {
        /// <summary>The arc as <paramref name="segments"/> straight segments.</summary>
        public IReadOnlyList<EntrancePoint> GetPolyline(int segments)
        {
            var points = new List<EntrancePoint>(segments + 1);
            for (var i = 0; i <= segments; i++)
            {
                var a = StartAngle + (EndAngle - StartAngle) * i / segments;
                points.Add(new EntrancePoint(Centre.X + Radius * Math.Cos(a), Centre.Y + Radius * Math.Sin(a)));
            }
            return points;
        }
    }

    /// <summary>
    /// The plan view drawn below an entrance: the jambs, each leaf as a thin panel in its closed
    /// position and the arc it swings through (outward swings below the wall line, inward above).
    /// </summary>
    public sealed class DoorPlanLayout
    {
        /// <summary>Thickness of a leaf in the plan view, in inches.</summary>
        public const double LeafThickness = 1.75;

        /// <summary>How far below the opening the plan view sits, in inches.</summary>
        public const double PlanOffset = 12;

        public List<DoorPlanBlock> JambBlocks { get; } = new();
        public List<DoorPlanPanel> LeafPanels { get; } = new();
        public List<DoorPlanSwingArc> SwingArcs { get; } = new();

        /// <summary>
        /// The plan view, or null when there are no leaves to draw. <paramref name="planY"/> is the
        /// wall line; by default it sits <see cref="PlanOffset"/> below the floor.
        /// </summary>
        public static DoorPlanLayout? Build(DoorFrame? frame, DoorLeaf leaf, IReadOnlyList<DoorPlanLeafBound> leafBounds,
            double? planY, bool isMetric, DoorPlanMullion? mullion)
        {
            if (leaf == null || leafBounds == null || leafBounds.Count == 0)
            {
                return null;
            }

            var scale = isMetric ? 25.4 : 1.0;
            var y = planY ?? -PlanOffset * scale;
            var thickness = LeafThickness * scale;
            var outward = leaf.Swing != Swing.In;
            var layout = new DoorPlanLayout();

            var left = leafBounds.Min(b => b.Left);
            var right = leafBounds.Max(b => b.Right);
            if (frame != null)
            {
                // Jambs: from the frame's outer edges to the leaves.
                var jambDepth = Math.Max(thickness, frame.DefaultProfile);
                layout.JambBlocks.Add(new DoorPlanBlock(left - Math.Max(frame.DefaultProfile, thickness), y - jambDepth / 2, Math.Max(frame.DefaultProfile, thickness), jambDepth));
                layout.JambBlocks.Add(new DoorPlanBlock(right, y - jambDepth / 2, Math.Max(frame.DefaultProfile, thickness), jambDepth));
            }
            if (mullion is DoorPlanMullion m)
            {
                layout.JambBlocks.Add(new DoorPlanBlock(m.Left, y - thickness / 2, m.Profile, thickness));
            }

            for (var i = 0; i < leafBounds.Count; i++)
            {
                var bound = leafBounds[i];
                var panelBottom = outward ? y - thickness : y;
                layout.LeafPanels.Add(new DoorPlanPanel(new[]
                {
                    new EntrancePoint(bound.Left, panelBottom),
                    new EntrancePoint(bound.Right, panelBottom),
                    new EntrancePoint(bound.Right, panelBottom + thickness),
                    new EntrancePoint(bound.Left, panelBottom + thickness),
                    new EntrancePoint(bound.Left, panelBottom)
                }, false));

                // Hinged on its outer edge: the left leaf of a pair (or a left-hand single) on its
                // left, otherwise on its right.
                var hingeLeft = leafBounds.Count > 1
                    ? i == 0
                    : leaf.Hand is Hand.LH or Hand.LHR or Hand.Left;
                var centre = new EntrancePoint(hingeLeft ? bound.Left : bound.Right, y);
                var start = hingeLeft ? 0.0 : Math.PI;
                var end = hingeLeft
                    ? (outward ? -Math.PI / 2 : Math.PI / 2)
                    : (outward ? Math.PI * 1.5 : Math.PI / 2);
                layout.SwingArcs.Add(new DoorPlanSwingArc(centre, bound.Width, start, end));
            }

            return layout;
        }
    }
}
