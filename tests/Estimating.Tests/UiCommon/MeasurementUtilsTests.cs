using System.Globalization;
using ValvoTec.Controls.Input;
using Xunit;

namespace Estimating.Tests.UiCommon;

/// <summary>
/// The measurement text the entry boxes read and show: imperial (feet, inches, fractions), metric
/// millimetres, and the formats they are shown in.
/// </summary>
public class MeasurementUtilsTests
{
    public MeasurementUtilsTests()
    {
        // Decimal points and separators follow the current culture in these helpers.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    [Fact]
    public void ParsesImperialTextToInches()
    {
        Assert.Equal(66, MeasurementUtils.ParseToInches("5'-6\""));
        Assert.Equal(5.5, MeasurementUtils.ParseToInches("5 1/2"));
        Assert.Equal(72, MeasurementUtils.ParseToInches("6'"));
        Assert.Equal(-66, MeasurementUtils.ParseToInches("-5' 6\""));
        Assert.Equal(30, MeasurementUtils.ParseToInches("2 1/2", "Feet"));
    }

    [Fact]
    public void ParsesMetricTextToMillimetres()
    {
        var fromInches = MeasurementUtils.ParseToMillimeters("1\"");
        Assert.Equal(25, fromInches.Value);
        Assert.Equal("25mm", fromInches.Text);
        Assert.True(fromInches.IsMetric);

        Assert.Equal(123, MeasurementUtils.ParseToMillimeters("123.4mm").Value);
        // Millimetres typed into an imperial box are rounded to the nearest 1/16".
        Assert.Equal(1, MeasurementUtils.ParseToInches("25.4mm"));
    }

    [Fact]
    public void NegativeMillimetresParseToNegativeInches()
    {
        Assert.Equal(-1, MeasurementUtils.ParseToInches("-25.4mm"));
    }

    [Theory]
    [InlineData("5 3")]      // two whole numbers with no fraction after the first
    [InlineData("5.5 3")]    // a decimal that is not the last part
    [InlineData("")]
    public void RejectsMalformedImperialText(string text)
    {
        Assert.Throws<FormatException>(() => MeasurementUtils.ParseToInches(text));
    }

    [Fact]
    public void FormatsFractionalArchitecturalDecimalAndMetric()
    {
        Assert.Equal("5 1/2\"", MeasurementUtils.FormatMeasurement(5.5, false, "Fractional"));
        Assert.Equal("1'-2 1/2\"", MeasurementUtils.FormatMeasurement(14.5, false, "Architectural"));
        Assert.Equal("2'", MeasurementUtils.FormatMeasurement(24, false, "Architectural"));
        Assert.Equal("5.5\"", MeasurementUtils.FormatMeasurement(5.5, false, "Decimal"));
        Assert.Equal("139.7mm", MeasurementUtils.FormatMeasurement(139.7, true, "Fractional"));
        // The fraction is cut down to the denominator, not rounded: 0.3 * 64 = 19.2 gives 19/64.
        Assert.Equal("2 19/64\"", MeasurementUtils.MakeFraction(2.3));
    }

    [Fact]
    public void NegativeArchitecturalValueKeepsItsFeet()
    {
        // -14.5" is one foot, two and a half inches below zero.
        Assert.Equal("-1'-2 1/2\"", MeasurementUtils.MakeFraction(-14.5, true));
        Assert.Equal("-2'", MeasurementUtils.MakeFraction(-24, true));
    }

    [Fact]
    public void FormattedFractionParsesBackToTheSameValue()
    {
        var text = MeasurementUtils.FormatMeasurement(66.75, false, "Architectural");
        Assert.Equal("5'-6 3/4\"", text);
        Assert.Equal(66.75, MeasurementUtils.ParseToInches(text));
    }
}
