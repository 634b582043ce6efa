using System;
using System.Collections.Generic;

namespace ValvoTec.Controls.Input
{
    public class MeasurementUtils
    {
        /// <summary>
        /// Floors to a power-of-two fraction: 0 = whole, -1 = halves, down to -5 = 1/32. Any value
        /// outside 0..-5 falls back to sixteenths (-4). Example: 3.3 at -2 gives floor(13.2)/4 =
        /// 3.25.
        /// </summary>
        public static double RoundDownToPrecision(double value, int precision)
        {
            if (precision > 0 || precision < -5) { //validate precision argument
                precision = -4;
            }
            switch (precision)
            {
                case 0:
                    return Math.Floor(value);
                case -1:
                    return Math.Floor(value * 2) / 2;
                case -2:
                    return Math.Floor(value * 4) / 4;
                case -3:
                    return Math.Floor(value * 8) / 8;
                case -4:
                    return Math.Floor(value * 16) / 16;
                case -5:
                    return Math.Floor(value * 32) / 32;
                default:
                    // Should not hit this point due to validation above.
                    throw new ArgumentException($"Invalid precision ({precision}).");
            }
        }


        /// <summary>
        /// Turns decimal inches into fraction text. With showFeet it also splits out whole feet, as
        /// in 14.5 becoming 1'-2 1/2". The fraction part is truncated, not rounded, to the
        /// denominator.
        /// </summary>
        public static string MakeFraction(Double DecimalNumber, Boolean showFeet = false, Int16 LargestDenominator = 64)
        {
            if (DecimalNumber == 0)
            {
                return "0\"";
            }
            if (LargestDenominator > 64)
            {
                throw new ArgumentException("Denominator cannot be larger than 32", nameof(LargestDenominator));
            }
            // The cast truncates toward zero, so for negative input Whole is negative and the
            // fraction is taken from the absolute remainder.
            int Whole = (int)DecimalNumber;
            int Denominator = LargestDenominator;
            // Example: 2.3 with denominator 64 gives 0.3 * 64 = 19.2, which truncates to 19, shown
            // as 19/64.
            int Numerator = (int)(Denominator * Math.Abs(DecimalNumber - Whole));
            string Feet = "";
            if (Numerator == Denominator) //in case of rounding
            {
                return "0";
            }
            string fraction;
            if (Numerator > 0)
            {
                // Euclid's GCD of the denominator and numerator reduces the fraction. Example:
                // 32/64 gives GCD 32 and becomes 1/2.
                int mdc = LargestDenominator, mdc2 = Numerator, mdc3;
                do { mdc3 = mdc % mdc2; mdc = mdc2; mdc2 = mdc3; } while (mdc3 != 0);
                Numerator /= mdc;
                Denominator /= mdc;
                fraction = Numerator.ToString() + "/" + Denominator.ToString();
            }
            else
            {
                fraction = "";
            }
            if (showFeet)
            {
                // Whole inches are split into feet and leftover inches. Example: 30 gives 2 feet
                // and Whole = 6.
                Int32 feet = Math.Abs(Whole / 12);
                Whole = Whole % 12;
                if (feet < 1)
                {
                    Feet = "";
                }
                else
                {
                    Feet = feet.ToString() + "'";
                }
            }
            if (!String.IsNullOrEmpty(Feet))
            {
                if (Whole > 0 || !String.IsNullOrEmpty(fraction))
                {
                    Feet += "-";
                }
            }
            
            if (Whole != 0)
            {
                Feet += Math.Abs(Whole).ToString();
                if (!String.IsNullOrEmpty(fraction))
                {
                    Feet += " ";
                }
            }
            
            if (String.IsNullOrEmpty(fraction) && Whole == 0)
            {
                // A whole number of feet with no inches or fraction, such as 24 becoming 2', gets
                // no inch mark.
                return (DecimalNumber < 0 ? "-" : "") + Feet;
            }
            if (!String.IsNullOrEmpty(fraction))
            {
                return (DecimalNumber < 0 ? "-" : "") + Feet + fraction + "\"";
            }
            if (Whole == 0)
            {
                return (DecimalNumber < 0 ? "-" : "") + Feet;
            }
            return (DecimalNumber < 0 ? "-" : "") + Feet + "\"";
        }

        /// <summary>
        /// Metric values are always shown as plain millimetres; displayFormat only affects imperial
        /// output.
        /// </summary>
        public static String FormatMeasurement(Double value, Boolean isMetric, string displayFormat)
        {
            if (isMetric)
            {
                return FormatMetricMeasurement(value);
            }
            else
            {
                return FormatImperialMeasurement(value, displayFormat);
            }
        }

        public static String FormatImperialMeasurement(Double value, string displayFormat)
        {
            if (displayFormat == "Fractional")
            {
                return MakeFraction(value, false);
            }
            else if (displayFormat == "Decimal")
            {
                // Decimal output uses the current culture's number format and has no rounding.
                return value.ToString() + "\"";
            }
            else if (displayFormat == "Architectural")
            {
                return MakeFraction(value, true);
            }
            // An unknown displayFormat gives a bare number with no unit mark.
            return value.ToString();
        }

        public static void FormatImperialMeasurement(Measurement measurement)
        {
            measurement.Text = FormatImperialMeasurement(measurement.Value, measurement.DisplayFormat);
        }

        public static String FormatMetricMeasurement(Double value)
        {
            return value.ToString() + "mm";
        }

        public static void FormatMetricMeasurement(Measurement measurement)
        {
            measurement.Text = FormatMetricMeasurement(measurement.Value);
        }

        public static void FormatMeasurement(Measurement measurement)
        {
            if (measurement.IsMetric)
            {
                FormatMetricMeasurement(measurement);
            }
            else
            {
                FormatImperialMeasurement(measurement);
            }
        }

        /// <summary>
        /// Parse a string into msmt in mm
        /// </summary>
        /// <param name="metricValue">string value in mm (ex: "123.4mm", "123.4")</param>
        /// <returns>value as a double</returns>
        public static Double ParseMillimeters(String metricValue)
        {
            // A trailing "mm" is optional. What is left must parse as a double in the current
            // culture, or Double.Parse throws.
            if (metricValue.Contains("mm"))
            {
                metricValue = metricValue.Replace("mm", "");
            }
            return Double.Parse(metricValue);
        }


        /// <summary>
        /// Turns a string into a list of tokens.
        /// A token is either a space, a dash, a single digit, or a continuous string of internal characters.
        /// Internal characters are those that do not represent operands.
        /// IE: 
        /// "5"      ---> [5]
        /// "5'-6"   ---> [5 ' - 6]
        /// "10 1/2" ---> [10 SPACE 1/2]
        /// "1/10"   ---> [1/10]
        /// "5.2"    ---> [5.2]
        /// "5 222 123" ---> [5 "222" "123"]
        /// </summary>
        /// <param name="measurementStr">string representation of a measurement</param>
        /// <returns>a list of tokens (tokens are blocks of characters that are not operands)</returns>
        private static String[] TokenizeMeasurement(String measurementStr)
        {
            Int32 start = 0;
            var tokens = new List<String>();

            // Read string and build up tokens.
            for (Int32 i = 0; i < measurementStr.Length; i++)
            {
                if (measurementStr[i] == ' '
                    || (measurementStr[i] == '-' && i != 0))
                {
                    // If we identify an operand (space or dash), 
                    // then we should take the current chars by themselves a single token.

                    // Check if there are multiple operands in a row.
                    if (start == i)
                    {
                        // Skip the extra operand.
                        start = start + 1;
                    }
                    // Add the first set of non-operand tokens to this list.
                    else
                    {
                        tokens.Add(measurementStr.Substring(start, i - start));
                        start = i + 1;
                    }
                }
                else if (measurementStr[i] == '\'' || measurementStr[i] == '"' || i == measurementStr.Length - 1)
                {
                    tokens.Add(measurementStr.Substring(start, i + 1 - start));
                    start = i + 1;
                }
            }

            return tokens.ToArray();
        }

        /// <summary>
        /// Parses a string representation of a double or a fraction.
        /// </summary>
        /// <param name="strValue">string representation of a decimal or fraction</param>
        /// <returns>A double representation of the value from the source string.</returns>
        internal static double ParseDoubleOrFraction(string strValue)
        {
            // A lone "." counts as zero.
            if (strValue == ".")
            {
                return 0.0;
            }
            if (strValue.Contains("/") == false && strValue.Contains("\\") == false)
            {
                return Convert.ToDouble(strValue);
            }
            Int32 divider = strValue.IndexOf("/");
            if (divider == -1)
            {
                divider = strValue.IndexOf("\\");
            }

            // Both sides of a fraction must be integers. A zero denominator gives infinity or NaN,
            // not an exception.
            Double numerator = Convert.ToDouble(Convert.ToInt32(strValue.Substring(0, divider))); ;
            Double denominator = Convert.ToDouble(Convert.ToInt32(strValue.Substring(divider + 1)));

            return numerator / denominator;
        }

        /// <summary>
        /// Any text with an inch or foot mark is read as imperial and converted; otherwise it is
        /// read as millimetres. Either way the result is rounded to whole millimetres. Example: 1"
        /// becomes 25.4 mm, which rounds to 25.
        /// </summary>
        public static Measurement ParseToMillimeters(string input)
        {
            if (input.Contains("\""))
            {
                var value = Math.Round(InchesToMilimeters(ParseToInches(input, "Inches")));
                var measurement = new Measurement() { 
                    DisplayFormat = "Decimal", 
                    Value = value, 
                    Text = value.ToString(),
                    IsMetric = true
                };
                measurement.Text = MeasurementUtils.FormatMetricMeasurement(measurement.Value);
                return measurement;
            }
            else if (input.Contains("'"))
            {
                var value = Math.Round(InchesToMilimeters(ParseToInches(input, "Inches")));
                var measurement = new Measurement()
                {
                    DisplayFormat = "Decimal",
                    Value = value,
                    Text = value.ToString(),
                    IsMetric = true
                };
                measurement.Text = MeasurementUtils.FormatMetricMeasurement(measurement.Value);
                return measurement;
            }
            else
            {
                var value = Math.Round(ParseMillimeters(input));
                var measurement = new Measurement()
                {
                    DisplayFormat = "Decimal",
                    Value = value,
                    Text = value.ToString(),
                    IsMetric = true
                };
                measurement.Text = MeasurementUtils.FormatMetricMeasurement(measurement.Value);
                return measurement;
            }
        }

        public static Measurement ParseToInchesMeasurement(string measurementStr)
        {
            var result = new Measurement() {
                Value = ParseToInches(measurementStr)
            };
            result.Text = result.Value.ToString() + "\"";
            result.DisplayFormat = "Decimal";
            result.IsMetric = false;
            return result;
        }

        /// <summary>
        /// Parses a measurement string and turns it into a number of inches.
        /// Also checks the validity of the format. Will throw a FormatException if the expression
        /// is invalid.
        /// Some input examples include
        /// "5 1/2"
        /// "5'-7 "
        /// "5'-6\""
        /// "5\""
        /// "6'"
        /// "6' 6 \1/2\""
        /// Cannot parse: 6' 6-1/2"   ---> must include a space between whole number and fraction
        /// Cannot parse: 6-1/2"      ---> must include the " on fractions
        /// </summary>
        /// <param name="measurementStr">String representation of a measurement in inches or feet</param>
        /// <param name="defaultFormat">Format that is assumed if it cannot be determined from the string.</param>
        /// <returns>Number of inches as a double.</returns>
        public static double ParseToInches(String measurementStr, String defaultFormat = "Inches")
        {
            Double result = 0.0;
            bool usedFeetExplicitly = false;

            // The empty check runs before the null check, so for null input the comparison is
            // false and the null check is still reached.
            if (measurementStr == "")
            {
                throw new FormatException();
            }
            if (measurementStr == null)
            {
                throw new ArgumentNullException();
            }

            measurementStr = measurementStr.Trim();

            Int32 negativeFlag = 1;

            // The sign is stripped once and applied to every component, so "-5' 6"" means -(5'+6")
            // and gives -66.
            if (measurementStr.StartsWith("-"))
            {
                measurementStr = measurementStr.Substring(1, measurementStr.Length - 1);
                negativeFlag = -1;
            }

            // Millimetre input is converted and rounded to the nearest 1/16 inch, with the sign
            // taken off above applied to it.
            if (measurementStr.Contains("mm"))
            {
                result = MilimetersToInches(ParseMillimeters(measurementStr)) * negativeFlag;
                return RoundTo16th(result);
            }

            var components = TokenizeMeasurement(measurementStr);
            for (Int32 i = 0; i <= components.Length - 1; i++)
            {
                var token = components[i];
                // Starts from the default unit; an explicit mark on this token or a peek at the
                // next token can change it.
                var assignToFeet = defaultFormat == "Feet";

                // If we still don't know the state, and this isn't the last component, peek ahead to the next symbol
                // to see if we can guess whether or not this is feet or inches.

                if (token.Contains("/")    // Components with these characters cannot be feet, because they 
                    || token.Contains("."))// are fractions or decimals.
                {
                    // A decimal or fraction may only appear in the last token, so "5.5 3" is
                    // rejected.
                    if (i != (components.Length - 1)) // A fraction or a decimal must be the last token.
                    {
                        throw new System.FormatException();
                    }
                }

                Double component;
                if (token.Contains("'"))
                {// We have an explicit symbol for feet.
                    assignToFeet = true;
                    usedFeetExplicitly = true;
                }
                else if (token.Contains("\""))
                {// We have an explicit symbol for inches.
                    assignToFeet = false;
                }
                else if (!token.Contains("'") || !token.Contains("\""))
                {// We do not have an inch or a foot symbol.
                    // Compare to next value to see if it uses an inch or foot symbol.

                    if (i == components.Length - 1)
                    {// We're on the last component.  There's nothing after this one to peek at.
                        // Use feet only when the default is feet and no explicit feet value has been read yet.
                        assignToFeet = defaultFormat == "Feet" && !usedFeetExplicitly;
                    }
                    else //(i < components.Length - 1)
                    {
                        var nextToken = components[i + 1];

                        if (nextToken.Contains("'"))
                        {// The next component is feet.
                            assignToFeet = true;
                        }
                        else if (nextToken.Contains("\""))
                        {// The next component is inches.
                            assignToFeet = false;
                        }
                        else
                        {// The next component has neither feet or inch symbol.  Assign value to the default.
                            assignToFeet = defaultFormat == "Feet" && !usedFeetExplicitly;
                        }

                        // Throw an exception if the next component is not a fraction.
                        if (!nextToken.Contains("/"))
                        {
                            throw new FormatException($"The measurement \"{measurementStr}\" is not a valid format.");
                        }
                    }
                }

                // Turn the requested component into a number.
                // The component can be a fraction, Decimal or Integer.
                component = ParseDoubleOrFraction(token.Replace("'", "").Replace("\"", ""));

                // Add the value to the total result.
                if (assignToFeet)
                {// A feet value, converted to inches.
                    // Example: "5'-6"" gives 5*12 + 6 = 66 inches.
                    result += (component * 12) * negativeFlag;
                }
                else
                {// An inch value.
                    result += (component) * negativeFlag;
                }
            }
            return result;
        }

        public static double InchesToMilimeters(double value)
        {
            return value * 25.4;
        }

        public static double MilimetersToInches(double value)
        {
            return value / 25.4;
        }

        public static double InchesToFeet(double value)
        {
            return value / 12.0;
        }

        /// <summary>
        /// Rounds a double up or down to the nearest 16th.
        /// StandardRounding -> 3.125 --> 3.125 ; 3.13 --> 3.125 ; 3.111 --> 3.125 ; 0.11 --> 0.125 ; 0.06 --> 0.0625 ; 0.05 --> 0.0625 ; 0.03 --> 0.0
        /// </summary>
        /// <param name="value">The double representation of the fraction, not to the 16th place.</param>
        /// <returns></returns>
        public static double RoundTo16th(double value)
        {
            // Example: 3.13 * 16 = 50.08, which rounds to 50, giving 3.125. Midpoints such as
            // 0.03125 round away from zero, up to 0.0625.
            return value == 0.0 ? 0.0 : Math.Round(value * 16.0, MidpointRounding.AwayFromZero) / 16.0;
        }
    }
}
