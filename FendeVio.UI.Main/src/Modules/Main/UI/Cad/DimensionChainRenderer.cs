/*
 * Draws a row of horizontal linear dimensions as temporary entities of a drawing viewport, one per
 * gap between consecutive x positions. Update rebuilds the row only when its inputs change, which
 * it tracks with a text signature. The dimensions it adds are kept in _entities so the next Update
 * or Clear can remove exactly those. Reset forgets them without touching the drawing.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RegenParams = devDept.Eyeshot.RegenParams;
using System.Drawing;
using System.Linq;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// Maintains a dynamic chain of horizontal dimensions spanning consecutive component breaks.
    /// </summary>
    public class DimensionChainRenderer
    {
        private readonly System.Collections.Generic.List<LinearDim> _entities = new();
        private string? _signature;
        private const double TOLERANCE = 0.0001;
        private const double ARROW_SIZE = 3.0;
        private const int PRECISION = 5;
        private const double DEFAULT_TEXT_HEIGHT = 2.5;

        public void Update(
            DrawingViewportLayout drawing,
            System.Collections.Generic.IEnumerable<double> xPositions,
            double pointY,
            double offsetY,
            Color color,
            System.Func<double, string> formatDistance,
            double textHeight = DEFAULT_TEXT_HEIGHT)
        {
            if (drawing == null)
            {
                return;
            }

            // Sorts the positions, then drops any value within TOLERANCE of the last kept one.
            // Example: {10, 0, 10.00005, 25} sorts to 0, 10, 10.00005, 25 and keeps 0, 10, 25,
            // giving the gaps 0–10 and 10–25.
            var sorted = xPositions
                .OrderBy(x => x)
                .Aggregate(new System.Collections.Generic.List<double>(), (acc, x) =>
                {
                    if (acc.Count == 0 || System.Math.Abs(x - acc[acc.Count - 1]) > TOLERANCE)
                    {
                        acc.Add(x);
                    }
                    return acc;
                });

            // Values are rounded to four decimals here, so smaller moves do not rebuild.
            // textHeight and formatDistance are not included, so changing only those keeps the
            // existing dimensions.
            var newSignature = $"{pointY:F4}|{offsetY:F4}|{color.ToArgb()}|{string.Join(",", sorted.Select(x => x.ToString("F4")))}";
            if (newSignature == _signature)
            {
                return;
            }

            _signature = newSignature;
            RemoveEntities(drawing);

            // With fewer than two distinct positions, the old dimensions are still removed and
            // none are added, and the drawing is still invalidated.
            if (sorted.Count >= 2)
            {
                var plane = new Plane();
                // Each dimension measures between points at pointY. Its dimension line passes
                // through the gap's midpoint at pointY + offsetY.
                double dimLineY = pointY + offsetY;

                for (int i = 0; i < sorted.Count - 1; i++)
                {
                    var start = sorted[i];
                    var end = sorted[i + 1];

                    if (end - start <= TOLERANCE)
                    {
                        continue;
                    }

                    var dim = BuildDimension(
                        drawing,
                        plane,
                        new Point2D(start, pointY),
                        new Point2D(end, pointY),
                        new Point2D((start + end) / 2.0, dimLineY),
                        color,
                        textHeight,
                        formatDistance);

                    _entities.Add(dim);
                    drawing.TempEntities.Add(dim);
                }
            }

            drawing.Invalidate();
        }

        /// <summary>
        /// With no drawing or nothing drawn, it only resets state and skips the redraw. Otherwise
        /// it removes its dimensions and clears the signature, so the next Update rebuilds even
        /// with identical inputs.
        /// </summary>
        public void Clear(DrawingViewportLayout drawing)
        {
            if (drawing == null || _entities.Count == 0)
            {
                Reset();
                return;
            }

            RemoveEntities(drawing);
            _signature = null;
            drawing.Invalidate();
        }

        /// <summary>
        /// Resets internal state without touching the viewport. Use when the caller handles cleanup separately.
        ///     NOTE: This is a naive implementation that could orphan dims if not careful, but sufficient for current usage.
        /// </summary>
        public void Reset()
        {
            _entities.Clear();
            _signature = null;
        }

        private void RemoveEntities(DrawingViewportLayout drawing)
        {
            foreach (var entity in _entities)
            {
                drawing.TempEntities.Remove(entity);
            }
            _entities.Clear();
        }

        private static LinearDim BuildDimension(
            DrawingViewportLayout drawing,
            Plane plane,
            Point2D startPoint,
            Point2D endPoint,
            Point2D dimLinePosition,
            Color color,
            double textHeight,
            System.Func<double, string> formatDistance)
        {
            var dim = new LinearDim(plane, startPoint, endPoint, dimLinePosition, textHeight)
            {
                LeftArrowhead = devDept.Eyeshot.Entities.arrowheadType.ArrowClosed,
                RightArrowhead = devDept.Eyeshot.Entities.arrowheadType.ArrowClosed,
                ArrowheadSize = ARROW_SIZE,
                Precision = PRECISION,
                ColorMethod = colorMethodType.byEntity,
                Color = color
            };

            // The label is the caller's formatting of the measured distance and replaces the
            // default text. Regen then builds the entity against the drawing before it is added.
            dim.TextOverride = formatDistance(dim.Distance);
            dim.Regen(new RegenParams(0.01, drawing));

            return dim;
        }
    }
}
