/*
 * Two-way multi-binding converter. values[0] is the measurement, values[1] a prefer-fraction flag
 * and values[2] a MeasurementsEnum unit. Convert renders fraction or decimal text with an inch
 * mark or "mm". ConvertBack parses edited text back and returns it with the flag and unit kept in
 * fields from the last Convert. A converter instance shared by several bindings shares those
 * fields too.
 */
using System;
using System.Windows;
using System.Windows.Data;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Enums;
using FendeVio.Modules.Main.Utils;
using System.Text.RegularExpressions;

namespace FendeVio.Modules.Main.Converters
{
    public class MeasurementConverterMulti : IMultiValueConverter
    {
        /// <summary>
        /// Both fields carry the last settings read in Convert into ConvertBack; before any Convert
        /// they hold false and the enum's default.
        /// </summary>
        bool _preferFraction;
        MeasurementsEnum _unit;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dVal =0;
            // Inputs are read only when the third unit binding is present; otherwise dVal stays 0
            // and the previous call's flag and unit are reused.
            if (values.Length > 2 && values[2] != DependencyProperty.UnsetValue)
            {
                _unit = (MeasurementsEnum)values[2];

                if (values[1] != DependencyProperty.UnsetValue)
                {
                    // Text that isn't "True" or "False" sets _preferFraction to false.
                    bool.TryParse(values[1].ToString(), out _preferFraction);
                }
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    dVal = 0;
                }
                else
                {
                    // Non-numeric text leaves dVal at 0.
                    double.TryParse(values[0].ToString(), out dVal);
                }
            }
            string v = dVal.ToString();
            if (_preferFraction == true)
            {
                // The fraction text is built at a precision of 0.0078125, which is 1/128.
                string _sFrac = FractionConverter.Convert(FractionConverter.Convert(v), false, 0.0078125m);

                if (_unit == MeasurementsEnum.Inch)
                    v = _sFrac + "\"";
                else
                    v = _sFrac + "mm";
            }
            else
                if (_unit== MeasurementsEnum.Inch)
                    v = dVal + "\"";
                else
                    v = dVal + "mm";
            return v;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null edit writes 0 back along with the stored flag and unit.
            if (value == null)
                return new object[] { 0, _preferFraction, _unit };

            string s = value.ToString();
            double dVal = 0;
            // TrimEnd removes every trailing inch mark or 'm', so "3 1/2"" becomes "3 1/2" and
            // then matches the fraction pattern.
            if (s.EndsWith("\""))
                s = s.TrimEnd('\"');
            if (s.EndsWith("mm"))
                s = s.TrimEnd('m', 'm');
            if (!String.IsNullOrEmpty(s))
            {
                //if string contains fraction then convert it to double and save it in dval
                var regExFrac = new Regex(@"^-?(\d+([\/]|[\\])\d+|\d+(\s\d+([\/]|[\\])\d+)?)$");
                Match matchFraction = regExFrac.Match(s);

                // Here the integer part is optional, so ".5" parses as 0.5; text matching neither
                // pattern leaves dVal at 0.
                Regex regExNumeric = new Regex(@"^-?\d*(\.\d+)?$");
                Match matchNumeric = regExNumeric.Match(s);
                Fract frac = new Fract();
                if (matchFraction.Success)
                {
                    dVal = frac.FractStrToDouble(s);
                }
                //else if numeric then parse it
                else if (matchNumeric.Success)
                {
                    dVal = double.Parse(s);
                }

            }

            // Returns the parsed value with the stored flag and unit so all three sources of the
            // multi-binding get written.
            return new object[] { dVal, _preferFraction, _unit };
        }
    }
}
