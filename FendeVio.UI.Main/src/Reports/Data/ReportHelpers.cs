/*
 * Exposes measurement formatting to Telerik report expressions as static functions, each handing
 * its value on to the shared measurement formatters.
 */
using System;
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;
using Telerik.Reporting.Expressions;

namespace FendeVio.Reports.Data
{
    public class ReportHelpers
    {
        /// <summary>
        /// Registered as a Telerik expression function under the CALVOBEX namespace so report
        /// expressions can call it by that name.
        /// </summary>
        [FunctionAttribute(
            Category = "Custom Functions",
            Description = "Format a measurement value based on the display format and whether the measurement is metric or imperial",
            Namespace = "CALVOBEX",
            IsVisible = true)]
        public static string FormatMeasurement(object value, bool isMetric, string displayFormat)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return MeasurementFormatters.FormatMeasurement(Convert.ToDouble(value), isMetric, displayFormat);
        }

        [FunctionAttribute(
            Category = "Custom Functions",
            Namespace = "CALVOBEX",
            IsVisible = true)]
        public static string FormatImperialMeasurement(double value, string displayFormat)
        {
            return MeasurementFormatters.FormatImperialMeasurement(value, displayFormat);
        }

        [FunctionAttribute(
            Category = "Custom Functions",
            Namespace = "CALVOBEX",
            IsVisible = true)]
        public static string FormatMetricMeasurement(double value)
        {
            return MeasurementFormatters.FormatMetricMeasurement(value);
        }
    }
}
