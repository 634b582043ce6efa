using System;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Models;

namespace FendeVio.Core.Drawing
{
    public enum DimensionSide
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// Places dimensions in rows around a drawing's bounds: each side has its own row count, and
    /// each row sits one step further out than the last, so dimensions on a side never overlap.
    /// </summary>
    public class DimensionLayout
    {
        private const double TextHeightInches = 2.5;
        private const double RowStepInches = 8;
        private const double GapInches = 6;

        private readonly RoamingDrawingSettings _settings;
        private readonly bool _isMetric;
        private readonly bool _isOverlay;
        private readonly Dictionary<DimensionSide, int> _rows = new();
        private double _left, _bottom, _right, _top;

        public DimensionLayout(RoamingDrawingSettings settings, bool isMetric, bool isOverlay)
        {
            _settings = settings;
            _isMetric = isMetric;
            _isOverlay = isOverlay;
        }

        private double Scale => _isMetric ? 25.4 : 1.0;

        public void SetBounds(double left, double bottom, double right, double top)
        {
            _left = left;
            _bottom = bottom;
            _right = right;
            _top = top;
        }

        /// <summary>Moves the next dimension on <paramref name="side"/> one row further out.</summary>
        public void NextRow(DimensionSide side)
        {
            _rows[side] = Row(side) + 1;
        }

        private int Row(DimensionSide side) => _rows.TryGetValue(side, out var row) ? row : 0;

        /// <summary>A dimension from <paramref name="p1"/> to <paramref name="p2"/> in the current row of <paramref name="side"/>.</summary>
        public LinearDim Create(DimensionSide side, Point3D p1, Point3D p2)
        {
            var offset = (GapInches + RowStepInches * Row(side)) * Scale;
            Plane plane;
            Point3D position;
            switch (side)
            {
                case DimensionSide.Top:
                    plane = Plane.XY;
                    position = new Point3D((p1.X + p2.X) / 2, _top + offset);
                    break;
                case DimensionSide.Bottom:
                    plane = Plane.XY;
                    position = new Point3D((p1.X + p2.X) / 2, _bottom - offset);
                    break;
                case DimensionSide.Left:
                    plane = new Plane(Point3D.Origin, new Vector3D(0, 1, 0), new Vector3D(-1, 0, 0));
                    position = new Point3D(_left - offset, (p1.Y + p2.Y) / 2);
                    break;
                default:
                    plane = new Plane(Point3D.Origin, new Vector3D(0, -1, 0), new Vector3D(1, 0, 0));
                    position = new Point3D(_right + offset, (p1.Y + p2.Y) / 2);
                    break;
            }

            var dimension = new LinearDim(plane, p1, p2, position, TextHeightInches * Scale)
            {
                LayerName = "WBP_Dimensions",
                LeftArrowhead = arrowheadType.ArrowTick,
                RightArrowhead = arrowheadType.ArrowTick,
                TextLocation = elementPositionType.Inside,
                LinearDimensionUnits = !_isMetric && _settings?.DimensionFormat == DimensionFormat.Architectural
                    ? linearDimensionUnitsType.Architectural
                    : linearDimensionUnitsType.Decimal,
                ColorMethod = _isOverlay ? colorMethodType.byEntity : colorMethodType.byLayer
            };
            if (_isMetric) dimension.TextSuffix = " mm";
            return dimension;
        }
    }
}
