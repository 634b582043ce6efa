/*
 * Describes one drawn piece of an entrance: a kind, a bounding rectangle from X and Y with Width
 * and Height, an optional leaf index and label, and an optional custom outline.
 */
using System.Collections.Generic;

namespace FendeVio.Core.Entrances.Geometry
{
    public class EntrancePart
    {
        public EntrancePart(
            EntrancePartKind kind,
            double x,
            double y,
            double width,
            double height,
            int leafIndex = 0,
            string? label = null,
            IReadOnlyList<EntrancePoint>? outline = null)
        {
            Kind = kind;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            LeafIndex = leafIndex;
            Label = label;
            Outline = outline;
        }

        public EntrancePartKind Kind { get; }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }

        public double Right => X + Width;

        public double Top => Y + Height;

        public int LeafIndex { get; }

        public string? Label { get; }

        public IReadOnlyList<EntrancePoint>? Outline { get; }

        public IReadOnlyList<EntrancePoint> GetPath()
        {
            // A supplied outline is returned as it is and is not checked against the rectangle.
            if (Outline != null)
            {
                return Outline;
            }

            // The rectangle path is closed by repeating the first corner: X 0, Y 0, width 36,
            // height 84 gives (0,0), (36,0), (36,84), (0,84), (0,0).
            return new[]
            {
                new EntrancePoint(X, Y),
                new EntrancePoint(Right, Y),
                new EntrancePoint(Right, Top),
                new EntrancePoint(X, Top),
                new EntrancePoint(X, Y)
            };
        }
    }
}
