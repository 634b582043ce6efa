namespace FendeVio.Modules.Main.Utils;

/// <summary>
/// Reads a measurement typed as a fraction ("W N/D", "N/D", or a plain number; a backslash counts
/// as a slash) into a number, through <see cref="FractionConverter"/>.
/// </summary>
public class Fract
{
    /// <summary>decExpX is ignored.</summary>
    public double FractStrToDouble(string measurementStr, int decExpX = 0)
    {
        return (double)FractionConverter.Convert(measurementStr);
    }
}
