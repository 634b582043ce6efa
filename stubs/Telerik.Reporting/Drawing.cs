// Stand-in for Telerik Reporting (Telerik.Reporting.Drawing): only the members this tree calls.
using System;
using System.Collections.Generic;

namespace Telerik.Reporting.Drawing
{
    public enum UnitType { Pixel, Point, Pica, Inch, Mm, Cm }

    public struct Unit
    {
        public Unit(double value, UnitType type) { Value = value; Type = type; }
        public double Value { get; }
        public UnitType Type { get; }
        public static readonly Unit Empty = default;
        public bool IsEmpty => Value == 0 && Type == default;

        private static double PerInch(UnitType t) => t switch
        {
            UnitType.Inch => 1, UnitType.Point => 72, UnitType.Pica => 6, UnitType.Mm => 25.4,
            UnitType.Cm => 2.54, _ => 96,
        };

        public static Unit Inch(double v) => new(v, UnitType.Inch);
        public static Unit Point(double v) => new(v, UnitType.Point);
        public static Unit Pixel(double v) => new(v, UnitType.Pixel);
        public static Unit Cm(double v) => new(v, UnitType.Cm);
        public static Unit Mm(double v) => new(v, UnitType.Mm);
        public Unit ChangeType(UnitType type) => new(Value / PerInch(Type) * PerInch(type), type);
        public static Unit operator +(Unit a, Unit b) => new(a.Value + b.ChangeType(a.Type).Value, a.Type);
        public static Unit operator -(Unit a, Unit b) => new(a.Value - b.ChangeType(a.Type).Value, a.Type);
        public static Unit operator *(Unit a, double b) => new(a.Value * b, a.Type);
        public static Unit operator /(Unit a, double b) => new(a.Value / b, a.Type);
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + Type.ToString().ToLowerInvariant();
    }

    public struct PointU
    {
        public PointU(Unit x, Unit y) { X = x; Y = y; }
        public Unit X { get; set; }
        public Unit Y { get; set; }
    }

    public struct SizeU
    {
        public SizeU(Unit width, Unit height) { Width = width; Height = height; }
        public Unit Width { get; set; }
        public Unit Height { get; set; }
    }

    public class MarginsU
    {
        public MarginsU() { }
        public MarginsU(Unit left, Unit right, Unit top, Unit bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public Unit Left { get; set; }
        public Unit Right { get; set; }
        public Unit Top { get; set; }
        public Unit Bottom { get; set; }
    }

    public enum HorizontalAlign { Left, Center, Right, Justify }
    public enum VerticalAlign { Top, Middle, Bottom }
    public enum BorderType { None, Solid, Dashed, Dotted, Double }

    public class BorderSides<T>
    {
        public T Default { get; set; } = default!;
        public T Left { get; set; } = default!;
        public T Right { get; set; } = default!;
        public T Top { get; set; } = default!;
        public T Bottom { get; set; } = default!;
    }

    public class Padding
    {
        public Unit Left { get; set; }
        public Unit Right { get; set; }
        public Unit Top { get; set; }
        public Unit Bottom { get; set; }
    }

    public class Font
    {
        public string Name { get; set; } = "Segoe UI";
        public Unit Size { get; set; } = Unit.Point(10);
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
    }

    public class Style
    {
        public Font Font { get; set; } = new();
        public System.Drawing.Color Color { get; set; }
        public System.Drawing.Color BackgroundColor { get; set; }
        public HorizontalAlign? TextAlign { get; set; }
        public VerticalAlign? VerticalAlign { get; set; }
        public Padding Padding { get; set; } = new();
        public BorderSides<Unit> BorderWidth { get; set; } = new();
        public BorderSides<BorderType> BorderStyle { get; set; } = new();
        public BorderSides<System.Drawing.Color> BorderColor { get; set; } = new();
        public bool Visible { get; set; } = true;
        public Unit LineWidth { get; set; }
    }

    public interface ISelector { }

    public class TypeSelector : ISelector
    {
        public TypeSelector() { }
        public TypeSelector(Type type) { Type = type; }
        public Type? Type { get; set; }
    }

    public class StyleSelector : ISelector
    {
        public StyleSelector() { }
        public StyleSelector(string styleName) { StyleName = styleName; }
        public string? StyleName { get; set; }
    }

    public class StyleRule
    {
        public Style Style { get; } = new();
        public List<ISelector> Selectors { get; } = new();
    }

    public class StyleSheet : List<StyleRule> { }

}

namespace Telerik.Reporting
{
    public class Filter
    {
        public Filter() { }
        public Filter(string expression, FilterOperator op, string value) { Expression = expression; Operator = op; Value = value; }
        public string? Expression { get; set; }
        public FilterOperator Operator { get; set; }
        public string? Value { get; set; }
    }

    public class FilterCollection : List<Filter>
    {
        public void Add(string expression, FilterOperator op, string value) => Add(new Filter(expression, op, value));
    }

    public class Sorting
    {
        public Sorting() { }
        public Sorting(string expression, SortDirection direction) { Expression = expression; Direction = direction; }
        public string? Expression { get; set; }
        public SortDirection Direction { get; set; }
    }

    public enum SortDirection { Asc, Desc }
    public enum FilterOperator { Equal, NotEqual, GreaterThan, GreaterOrEqual, LessThan, LessOrEqual, Like, NotLike, In, NotIn, TopN, BottomN }
}

namespace Telerik.Reporting.Drawing.Shapes
{
    public enum LineDirection { NS, EW, NE, NW }

    public class LineShape
    {
        public LineShape() { }
        public LineShape(LineDirection direction) { Direction = direction; }
        public LineDirection Direction { get; set; }
    }
}
