/*
 * Formats a measurement for grid text using the job vendor and unit format held in application
 * resources, not bindings. The value is rounded through MathEx.RoundTo64th, and its text is read
 * back as a fraction or decimal. The result is a fraction string when UnitFormat is "Fractional",
 * and a decimal otherwise, with "mm" or an inch mark taken from the vendor. ConvertBack strips
 * either suffix and returns the rest as text.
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
    public class MeasurementConverterForGridTextBlock : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Only values[0] is read; every cell follows the application-wide job settings.
            Vendor vend = (Vendor)Application.Current.Resources["JobVendor"];
            string currUnit = (string)Application.Current.Resources["UnitFormat"];
            // Without a vendor the unit is unknown, so the raw value is returned untouched.
            if (vend == null)
                return values[0];
            
            if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                return null;

            double dVal;
            // Text that isn't a number leaves dVal at 0 after TryParse, so it is shown as 0 with a
            // unit.
            string v = values[0].ToString();
            //we must make sure we round to 64 first or we will create more issues with inch unit, ie: 24.009999999999998 should ber rounded to 24.01 
            double.TryParse(v, out dVal);
            dVal = MathEx.RoundTo64th( dVal,  vend.IsMetric  );
            v = dVal.ToString();
            // v is now the rounded double's text. "24" matches the whole-number branch of the
            // fraction pattern and goes through FractStrToDouble, "24.01" matches the numeric
            // pattern, and text matching neither keeps dVal as it is.
            if (!String.IsNullOrEmpty(v) )
            {

                //if string contains fraction then convert it to double and save it in dval
                var regExFrac = new Regex(@"^-?(\d+([\/]|[\\])\d+|\d+(\s\d+([\/]|[\\])\d+)?)$");
                Match matchFraction = regExFrac.Match(v);

                Regex regExNumeric = new Regex(@"^-?\d+(\.\d+)?$");
                Match matchNumeric = regExNumeric.Match(v);
                Fract frac = new Fract();
                if (matchFraction.Success)
                {
                    dVal = frac.FractStrToDouble(v);
                }
                //else if numeric then parse it
                else if (matchNumeric.Success)
                {
                    dVal = double.Parse(v);
                }

            }
            // Only the exact resource text "Fractional" selects fraction output. A double's
            // ToString carries no unit suffix, so the trimming below leaves sNumber as it is.
            if (currUnit == "Fractional")
            {
                string sNumber = dVal.ToString();
                if (sNumber.EndsWith("\""))
                    sNumber = sNumber.TrimEnd('\"');
                else if (sNumber.EndsWith("mm"))
                    sNumber = sNumber.TrimEnd('m','m');
                // The fraction text is built at a precision of 0.015625, which is 1/64.
                string _sFrac = FractionConverter.Convert(FractionConverter.Convert(sNumber), false, System.Convert.ToDecimal(0.015625));
           
                if (!vend.IsMetric)
                     v = _sFrac + "\"";
                 else
                     v = _sFrac + "mm";
            }
            else if (!vend.IsMetric)
                v = dVal.ToString() + "\"";
            else
                v = dVal.ToString() + "mm";

         
            return v;

   
        }

        /// <summary>
        /// Removes a trailing "mm" (two characters) or inch mark (one character); null gives an
        /// empty string.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return new object[] { "" };

            string s = value.ToString();
            if (s.EndsWith("mm"))
                return new object[] { s.Substring(0, s.Length - 2) };
            else if (s.EndsWith("\""))
                return new object[] { s.Substring(0, s.Length - 1) };
            else
                return new object[] { s };
        }
    }
}
