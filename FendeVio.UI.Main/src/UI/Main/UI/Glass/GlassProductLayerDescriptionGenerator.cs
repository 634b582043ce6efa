/*
 * Builds a one-line text for a glass product layer: its thickness in the chosen unit with the
 * other unit in parentheses, then its description if it has one. DescribeLayer picks a describer
 * by the layer's runtime type. Each describer writes the thickness into its own StringBuilder
 * through DescribeMeasurement and then appends the description.
 */
using System;
using System.Text;
using FendeVio.Core.Util;
using FendeVio.Models;
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;

namespace FendeVio.UI.Main.UI.Glass
{
    public class GlassProductLayerDescriptionGenerator
    {
        /// <summary>
        /// A null layer matches none of the type tests and, like any unhandled layer type, gets the
        /// placeholder text.
        /// </summary>
        public static string DescribeLayer(GlassProductLayer layer, bool useMetric, string format)
        {
            if (layer is LiteLayer liteLayer)
            {
                return DescribeLiteLayer(liteLayer, useMetric, format);
            }
            else if (layer is InsulatingLayer insLayer)
            {
                return DescribeInsulatingLayer(insLayer, useMetric, format);
            }
            else if (layer is LaminatingLayer lamLayer)
            {
                return DescribeLaminatingLayer(lamLayer, useMetric, format);
            }
            return "<unknown layer type>";
        }
        private static string DescribeLiteLayer(LiteLayer layer, bool useMetric, string format)
        {
            var sb = new StringBuilder();

            DescribeMeasurement(layer.Thickness, useMetric, format, sb);

            // The separating space is added only when there is a description, so a null or empty
            // one leaves just the measurement.
            if (!String.IsNullOrEmpty(layer.Description))
            {
                sb.Append(" ");
                sb.Append(layer.Description);
            }

            return sb.ToString();
        }
        private static void DescribeMeasurement(double measurement, bool useMetric, string format, StringBuilder sb)
        {
            if (!useMetric)
            {
                // The imperial text with a metric note is used only when rounding through
                // MathEx.RoundTo32nd leaves the value unchanged. For an input of 0.25 taking this
                // branch, the note is 25.4 × 0.25 = 6.35, which Math.Round turns into 6.
                if (MathEx.RoundTo32nd(measurement) == measurement)
                {
                    sb.Append(MeasurementFormatters.FormatImperialMeasurement(measurement, format));
                    sb.Append(" (");
                    sb.Append(MeasurementFormatters.FormatMetricMeasurement(Math.Round(measurement * 25.4)));
                    sb.Append(")");
                }
                else
                {
                    // Other inch values get plain decimals and an inch mark, with no metric part.
                    // A value of 0.1 reaching here prints as .100" in a culture using a period,
                    // because the leading # drops the zero.
                    sb.AppendFormat("{0:#.000#}\"", measurement);
                }
            }
            else
            {
                sb.Append(MeasurementFormatters.FormatMetricMeasurement(measurement));
                sb.Append(" (");
                // The metric value is converted to inches and kept to four places before
                // formatting, so 6 / 25.4 = 0.23622… becomes 0.2362.
                sb.Append(MeasurementFormatters.FormatImperialMeasurement(Math.Round(measurement / 25.4, 4), format));
                sb.Append(")");
            }
        }

        private static string DescribeInsulatingLayer(InsulatingLayer layer, bool useMetric, string format)
        {
            var sb = new StringBuilder();

            DescribeMeasurement(layer.Thickness, useMetric, format, sb);

            if (!String.IsNullOrEmpty(layer.Description))
            {
                sb.Append(" ");
                sb.Append(layer.Description);
            }

            return sb.ToString();
        }

        private static string DescribeLaminatingLayer(LaminatingLayer layer, bool useMetric, string format)
        {
            var sb = new StringBuilder();

            DescribeMeasurement(layer.Thickness, useMetric, format, sb);

            if (!String.IsNullOrEmpty(layer.Description))
            {
                sb.Append(" ");
                sb.Append(layer.Description);
            }

            return sb.ToString();
        }
    }
}
