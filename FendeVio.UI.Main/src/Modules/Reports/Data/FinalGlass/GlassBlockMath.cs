using System;

namespace FendeVio.Modules.Reports.Data.FinalGlass;

/// <summary>
/// Glass is ordered and priced by block: each dimension is taken up to the block size (imperial: the
/// next even inch, so 35.2 becomes 36 and 36.5 becomes 38; metric: the next whole millimetre), and a
/// block is charged on at least the product's minimum area. Areas are in square inches or square
/// millimetres; the minimum and the price are per square foot or square metre.
/// </summary>
public static class GlassBlockMath
{
    public static double SquareBaseUnitsPerSquareLargeUnit(bool isMetric) => isMetric ? 1000d * 1000d : 144d;

    public static double BlockDimension(double value, bool isMetric)
    {
        var rounded = Math.Ceiling(value);
        if (isMetric)
            return rounded;
        return rounded % 2 != 0 ? rounded + 1 : rounded;
    }

    /// <summary>Block width times block height, in square base units.</summary>
    public static double BlockArea(double width, double height, bool isMetric)
        => BlockDimension(width, isMetric) * BlockDimension(height, isMetric);

    /// <summary>The area charged, in square large units: the block area, but not less than the minimum.</summary>
    public static double BillableArea(double blockArea, double minimumBlockArea, bool isMetric)
        => Math.Max(blockArea / SquareBaseUnitsPerSquareLargeUnit(isMetric), minimumBlockArea);

    public static decimal BlockPrice(double blockArea, double minimumBlockArea, decimal pricePerSquareUnit, bool isMetric)
        => (decimal)BillableArea(blockArea, minimumBlockArea, isMetric) * pricePerSquareUnit;

    public static bool IsUnderMinimum(double blockArea, double minimumBlockArea, bool isMetric)
        => blockArea < minimumBlockArea * SquareBaseUnitsPerSquareLargeUnit(isMetric);
}
