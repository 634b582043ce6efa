using System.Text;

namespace FendeVio.Modules.Main.Utils;

/// <summary>
/// Converts between decimal dimensions and fraction text such as "3 1/8", and formats decimal feet
/// as feet and inches.
/// </summary>
public static class FractionConverter
{
    /// <summary>
    /// Rounds to the nearest multiple of roundingFactor unless skipRounding is set; the default
    /// 0.0078125 rounds to 1/128ths, e.g. 2.3 -&gt; 2.3046875 -&gt; "2 39/128".
    /// </summary>
    public static string Convert(decimal pvalue, bool skipRounding = false, decimal roundingFactor = 0.0078125m) 
    {
        decimal p = pvalue;
        var isNeg = false;
        if (pvalue < 0)
        {
            // Works on the magnitude so truncation and the fraction digits stay positive; the sign
            // is prefixed again on return.
            p *= -1;
            isNeg = true;
        }
        if (!skipRounding)
            p = DecimalRound(p, roundingFactor);
        
        // Whole values return early, so zero gives "0" rather than an empty string.
        if (p == Math.Round(p)) //check for whole number where remainder is zero
        {
            if (isNeg)
                return "-" + p;
            else
                return p.ToString();
        }

        var trunc = Math.Truncate(p); 
        decimal fracVal = p - trunc;
        uint denom = 0, numer = 1;
        if (fracVal > 0)
        {
            //use the length of the remainder for the denominator
            var s = fracVal.ToString().Remove(0, 2);
            uint power = (uint)s.Length;
            denom = (uint)Math.Pow(10, power); 
            // A parse failure leaves numer at 0, and the fraction then reduces to 0/1.
            uint.TryParse(s, out numer);

            //reduce the fraction to lowest terms
            var gcd = GreatestCommonDivisor(numer, denom);
            // Dividing by the GCD reduces the fraction, e.g. 375/1000 with GCD 125 -> 3/8.
            denom = denom / gcd;
            numer = numer / gcd;
        }

        var sb = new StringBuilder();
        // A value below one prints only the fraction, such as "3/8" rather than "0 3/8".
        if (trunc > 0) 
            sb.Append(trunc.ToString());
        if (fracVal > 0)
        {
            if (sb.Length > 0)
                sb.Append(" ");
            sb.Append(numer);  
            sb.Append("/");
            sb.Append(denom);    
        }
        
        var doubleRet = sb.ToString();
        if (isNeg)
            return "-" + doubleRet;
        else
            return doubleRet;  
    }
    
    /// <summary>
    /// Parses "W N/D", "N/D" or a plain number back to a decimal; text that fails to parse yields
    /// 0, and a leading '-' negates the result.
    /// </summary>
    public static decimal Convert(string value)
    {
        //according to memory, forwardslash in a deserialized string ALSO checks out fine as a forward slash, but backslash does not: https://stackoverflow.com/questions/18632401/string-containing-a-vs-forward-slash
        var val = value.Replace('\\', '/');
    
        //strip off negative if necessary (we'll put it back on with our final calculation)
        if (val.StartsWith('-'))
            val = val.Substring(1, val.Length - 1);

        var ret = -1m;
        //default these to empty, in case there's only one element in the convertee string (either whole number or fractional, see below)
        string wholeNumber = "0";
        string fractional = "";
        
        //split on space and extract the parts
        string[] parts = val.Split(' ');
        // With more than two space-separated parts, wholeNumber stays "0" and fractional stays
        // empty.
        var partCount = parts.Count();
        if (partCount == 2)
        {//2 components _should_ = wholeNumber + fractional
            wholeNumber = parts[0];
            fractional = parts[1];
        }
        else if (partCount == 1)
        {//only one arg given, could be either one whole number OR one fractional piece
            fractional = parts[0];
        }
        
        string[] vals = fractional.Split('/');
        // With one slash, the value is the whole part plus the quotient, e.g. "3 3/8" -> 3 + 0.375
        // = 3.375.
        if (vals.Count() == 2) //fractional is divisible
        {
            //sort out all the numbers and calculate the ret
            try
            {
                decimal leftOfSlash = System.Convert.ToDecimal(vals[0]);
                decimal rightOfSlash = System.Convert.ToDecimal(vals[1]);
                ret = leftOfSlash / rightOfSlash;
                ret = System.Convert.ToDecimal(wholeNumber) + ret;
            }
            catch (Exception)
            {
                // A bad number or a zero denominator lands here and gives 0.
                ret = default;
            }
        }
        else //fractional is NOT divisible
        {
            try
            {
                // The two parts are joined as text; with one part wholeNumber is "0", so "5" is
                // read as "05" = 5.
                ret = System.Convert.ToDecimal(wholeNumber + fractional);
            }
            catch (Exception)
            {
                ret = default;
            }
        }
        //re-add a minus sign if we have one (we stripped it at the beginning so we didn't have to deal with it here)
        if (value.StartsWith('-'))
            return -ret;
        else
            return ret;
    }

    /// <summary>
    /// Subtraction-based GCD; returning the other value when one is zero keeps a 0 numerator from
    /// looping forever.
    /// </summary>
    private static uint GreatestCommonDivisor(uint valA, uint valB)
    {
        if (valA == 0 && valB == 0) 
            return 0;
        if (valA == 0 && valB != 0) 
            return valB;
        if (valA != 0 && valB == 0) 
            return valA;
      
        uint d1 = valA;
        uint d2 = valB;

        while (d1 != d2)
        {
          if (d1 > d2)
              d1 =  d1 - d2;
          else 
              d2 = d2 - d1;
        }
        return d1;
    }

    /// <summary>
    /// Reformat a decimal feet string as feet and inches, e.g., "5.5" -> "5' 6""
    /// </summary>
    public static bool ReformatForFeetAndInches(ref string lineType, bool zeroForBlank = true)
    {
        if (string.IsNullOrEmpty(lineType))
        {
            if (zeroForBlank)
                lineType = "0'";
            return true;
        }
        
        // The input must be decimal text, or ToDecimal throws; only an empty or null value is
        // treated as blank.
        decimal val = System.Convert.ToDecimal(lineType);
        // Floor keeps a negative value's inches positive, e.g. -0.5 -> feet -1, inches 6.
        decimal feet = Math.Floor(val);
        decimal inches = val - feet;
        // Inches are rounded to two places before the 1/128 fraction rounding, e.g. 5.5 -> 5' and
        // 0.5 * 12 = 6 -> "5' 6\"".
        inches = Math.Round(inches*12, 2);
        if (inches >= 12)
        {
            feet += 1;
            inches -= 12;
        }
        
        var feetString = feet == 0 ? "" : feet.ToString() + "'";
        var inchesString = (inches == 0) ? "" : Convert(inches, false, 0.0078125m) + "\"";
        
        // Trim removes the separator when one side is empty, e.g. "6\"" when the feet are zero.
        lineType = (feetString + " " + inchesString).Trim();
        if (string.IsNullOrEmpty(lineType))
        {
            if (zeroForBlank)
                lineType = "0'";
            return true;
        }
        return true;
    }
    
    private static decimal DecimalRound(decimal val, decimal places)
    {
        // Uses the fraction form of the rounding step as the denominator, e.g. 0.0078125 ->
        // "1/128" -> 128; skipRounding avoids recursing back into this method.
        var parts = Convert(places, true).Split('/');
        if (parts.Count() == 2)
        {
            int denominator = System.Convert.ToInt32(parts[1]);
            return Math.Round(val * denominator) / denominator;
        }
        // A step that does not reduce to a 1/N fraction leaves the value unrounded.
        return val;
    }
}
