/*
 * Pins down how Fract reads text as inches and writes inches as fractions. Parsing accepts
 * decimals, mixed fractions, dash-joined and inch-marked forms, and feet with inches, and throws
 * FormatException on malformed text. Formatting reduces the fraction, rounds to the denominator,
 * and with the flag set shows feet. The rounding helpers are checked on one value each.
 */
using System;
using FendeVio.Services;
using Xunit;

namespace Estimating.Tests.V15Logic
{
    /// <summary>Fractions as the host reads and writes them through Fract.</summary>
    public class FractTests
    {
        readonly Fract fract = new Fract();

        [Theory]
        [InlineData("63.5", 63.5)]
        [InlineData("63 1/2", 63.5)]
        [InlineData("63-1/2\"", 63.5)]
        [InlineData("5' 3 1/2\"", 63.5)]
        [InlineData("5'-3\"", 63)]
        [InlineData("-3/8", -0.375)]
        public void ParsesFractionsFeetAndInches(string text, double inches)
        {
            // Expected values are in inches, so "5' 3 1/2\"" is 60 + 3.5.
            Assert.Equal(inches, fract.FractStrToDouble(text));
        }

        [Theory]
        [InlineData("3 1/2/4")]
        [InlineData("1/0")]
        [InlineData("abc")]
        [InlineData("")]
        public void RejectsABadFraction(string text)
        {
            Assert.Throws<FormatException>(() => fract.FractStrToDouble(text));
        }

        [Fact]
        public void FormatsReducedFractionsRoundedToTheDenominator()
        {
            Assert.Equal("63 1/2\"", fract.MakeFraction(63.5));
            // With the flag, 63.5 is written as 5 feet 3 1/2 inches. A whole number of feet drops
            // the inch part, so 24 becomes "2'".
            Assert.Equal("5'-3 1/2\"", fract.MakeFraction(63.5, true));
            Assert.Equal("2'", fract.MakeFraction(24, true));
            Assert.Equal("3/8\"", fract.MakeFraction(0.375));
            Assert.Equal("-1 1/4\"", fract.MakeFraction(-1.25));
            // At the default denominator, 2.999 rounds up to a whole 3.
            Assert.Equal("3\"", fract.MakeFraction(2.999));
            // With denominator 16, 2.07 is 33.12 sixteenths, which rounds to 33 and is shown as 2
            // 1/16.
            Assert.Equal("2 1/16\"", fract.MakeFraction(2.07, false, 16));
            Assert.Equal("0\"", fract.MakeFraction(0));
        }

        [Fact]
        public void RoundsToSixteenthsAndThirtySeconds()
        {
            // 3.3 comes back as 3.25. Then 2.04 is 32.64 sixteenths, which rounds to 33 and gives
            // 2.0625.
            Assert.Equal(3.25, fract.Round32nd(3.3, -2));
            Assert.Equal(2.0625, fract.RoundToNearestFractionalPrecision(2.04, -4));
            // Trunc cuts toward zero, so -2.7 gives -2 rather than -3.
            Assert.Equal(-2, fract.Trunc(-2.7));
        }
    }
}
