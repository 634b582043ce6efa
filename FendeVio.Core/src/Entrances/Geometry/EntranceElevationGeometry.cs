/*
 * Wraps a list of door parts and derives the drawing's bounding box from their positions, with
 * filters by part kind and a split between elevation and plan-view parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Core.Entrances.Geometry
{
    /// <summary>
    /// The drawing for one door: every visual part with its position and size. Immutable.
    /// </summary>
    public class EntranceElevationGeometry
    {
        public static readonly EntranceElevationGeometry Empty = new EntranceElevationGeometry(Array.Empty<EntrancePart>());

        public EntranceElevationGeometry(IReadOnlyList<EntrancePart> parts)
        {
            // Stores the caller's list without copying it.
            Parts = parts;
        }

        public IReadOnlyList<EntrancePart> Parts { get; }

        /// <summary>
        /// The parts excluding the plan-view parts (<see cref="IsPlanView"/>).
        /// </summary>
        public IEnumerable<EntrancePart> ElevationParts =>
            Parts.Where(p => !IsPlanView(p.Kind));

        public bool IsEmpty => Parts.Count == 0;
        /// <summary>
        /// The bounds cover all parts, plan-view wraps included; with no parts each returns zero
        /// instead of letting Min or Max throw.
        /// </summary>
        public double MinX => Parts.Count == 0 ? 0 : Parts.Min(p => p.X);
        public double MinY => Parts.Count == 0 ? 0 : Parts.Min(p => p.Y);
        public double MaxX => Parts.Count == 0 ? 0 : Parts.Max(p => p.Right);
        public double MaxY => Parts.Count == 0 ? 0 : Parts.Max(p => p.Top);
        /// <summary>
        /// For parts spanning X 0 to Right 900 and X 100 to Right 1000, MinX is 0, MaxX is 1000 and
        /// Width is 1000.
        /// </summary>
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;

        /// <summary>
        /// True for the plan-view parts.
        /// </summary>
        public static bool IsPlanView(EntrancePartKind kind) =>
            kind is EntrancePartKind.WrapLeft
                 or EntrancePartKind.WrapRight
                 or EntrancePartKind.WrapLeftInner
                 or EntrancePartKind.WrapRightInner;

        public IEnumerable<EntrancePart> OfKind(EntrancePartKind kind) => Parts.Where(p => p.Kind == kind);

        /// <summary>
        /// Gives the first match in list order, or the type's default when no part has that kind.
        /// </summary>
        public EntrancePart FirstOfKind(EntrancePartKind kind) => Parts.FirstOrDefault(p => p.Kind == kind);
    }
}
