/*
 * Computes sqrt(1 + slope²), the length along a slope for a run of 1; for example, slope 0.75
 * gives 1.25.
 */
using System;

namespace FendeVio.Core
{
    public static class CalvobexMath
    {
        public static double Hipo(double slope)
        {
            return Math.Sqrt(1 + slope * slope);
        }
    }
}
