/*
 * Multi-binding converter that formats a double as measurement text. values[0] must be a boxed
 * double, and values[1] is a bool that chooses the suffix. The UnitFormat application resource
 * decides between fraction and decimal text. Each failed cast is rethrown with the offending value
 * in the message. The double's own text is read back through the fraction and numeric patterns
 * before formatting. Only the "Fractional" format produces fraction text; the bool then adds "mm"
 * when true and an inch mark otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Main.Utils;
using System.Text.RegularExpressions;

namespace FendeVio.Modules.Main.Converters
{
    public class MeasurementFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object first = values[0];
            // A null or unset first value, or WPF's internal NamedObject placeholder (such as the
            // disconnected-item sentinel), gives null so nothing is shown.
            if ((first == DependencyProperty.UnsetValue) || (first == null)|| first.GetType().FullName == "MS.Internal.NamedObject")
            {
                return null;
            }

            double dValue;

            try
            {
                // A direct unboxing, so only a boxed double passes; an int or a string lands in
                // the catch.
                dValue = (double)first;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to cast 1st argument to MeasurementFormatConverter to a double. Got '" + first.ToString() + "'", ex);
            }

            bool prefFraction = false;
            object second = values[1];
            // Are we using a fraction, or decimal based gauge?
            try
            {
                if (second != DependencyProperty.UnsetValue && second != null)
                {
                    // Any non-bool second value counts as false; a string "True" gives false
                    // because nothing is parsed.
                    prefFraction = (second is bool) ? (bool)second : false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to cast 2nd argument to MeasurementFormatConverter to a boolean. Got '" + (second?.ToString()??"null") + "'", ex);
            }

            // Find out what unit measurement type has been selected.
            string unit = null;
            // res is kept only for the error message. A missing key gives null, and that null
            // falls through to decimal output.
            var res = Application.Current.Resources["UnitFormat"];
            try
            {
                unit = (string)Application.Current.Resources["UnitFormat"];


            }
            catch (Exception ex)
            {
                throw new Exception("Failed to cast resource 'UnitFormat' in MeasurementFormatConverter to a string. Got '" + res.ToString() + "'", ex);
            }

            // Reading the double's own text back gives the same number in the usual cases: "2.5"
            // matches the numeric pattern.
            string v = dValue.ToString();
            if (!String.IsNullOrEmpty(v))
            {

                //if string contains fraction then convert it to double and save it in dval
                var regExFrac = new Regex(@"^-?(\d+([\/]|[\\])\d+|\d+(\s\d+([\/]|[\\])\d+)?)$");
                Match matchFraction = regExFrac.Match(v);

                Regex regExNumeric = new Regex(@"^-?\d+(\.\d+)?$");
                Match matchNumeric = regExNumeric.Match(v);
                Fract frac = new Fract();
                if (matchFraction.Success)
                {
                    dValue = frac.FractStrToDouble(v);
                }
                //else if numeric then parse it
                else if (matchNumeric.Success)
                {
                    dValue = double.Parse(v);
                }

            }

            // Only "Fractional" gives fraction text, built at a precision of 0.0078125, which is
            // 1/128.
            if (unit == "Fractional")
            {
                string sNumber = dValue.ToString();
                if (sNumber.EndsWith("\""))
                    sNumber = sNumber.TrimEnd('\"');
                else if (sNumber.EndsWith("mm"))
                    sNumber = sNumber.TrimEnd('m', 'm');
                string _sFrac = FractionConverter.Convert(FractionConverter.Convert(sNumber), false, 0.0078125m);

                // prefFraction picks the suffix here and in the decimal branch below: false or
                // missing gives an inch mark, and true gives "mm". In decimal output, 2.5 with
                // true shows 2.5mm.
                if (!prefFraction)
                    v = _sFrac + "\"";
                else
                    v = _sFrac + "mm";
            }
            else if (!prefFraction)
                v = dValue.ToString() + "\"";
            else
                v = dValue.ToString() + "mm";


            return v;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
