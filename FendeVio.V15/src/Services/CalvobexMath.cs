using System;
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("7e8983bd-6983-46df-bfc9-87488afab0ab")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CalvobexMath
    {
        /// <summary>
        /// The PI constant
        /// </summary>
        public double PI => 3.141592653589793;

        /// <summary>
        /// Converts a slope to angle.
        /// </summary>
        /// <param name="Slope">The slope.</param>
        /// <returns>The angle</returns>
        public double SlopeToAngle(double Slope)
        {
            return Math.Atan(Slope);
        }

        public double Asin(double Sine)
        {
            return Math.Asin(Sine);
        }
        
        public double GetAdjacentLength(double hypotenuse, double angle)
        {
            return hypotenuse * Math.Cos(angle);
        }

        /// <summary>
        /// Gets the cut length required for mitered end.
        /// </summary>
        /// <param name="Profile">The profile.</param>
        /// <param name="slopeAngle">The angle of slope.</param>
        /// <returns></returns>
        public double GetCutLengthRequiredForMiteredEnd(double Profile, double slopeAngle)
        {
            // A zero angle returns 0 at once, which also keeps the complement at exactly π/2,
            // where the tangent is huge rather than meaningful.
            if (slopeAngle == 0)
                return 0.0;

            var complement = (PI / 2) - slopeAngle;

            // The tangent of the complement is the cotangent, so this equals
            // Profile·tan(slopeAngle). For example, Profile 4 and slopeAngle atan(0.5) give 2. Abs
            // makes negative angles give the same positive length.
            return Math.Abs(Profile / Math.Tan(complement));
        }

        public double CalculateSlopedHorizontalCutLength(double xDistance, double profile, double slope)
        {
            
            if (slope == 0)
                return xDistance;

            var slopeAngle = SlopeToAngle(slope);

            // x / cos(atan(s)) equals x·√(1+s²). For example, x 10 and slope 0.75 give 12.5, and
            // profile 4 adds 3, for 15.5.
            var distance = xDistance / Math.Cos(slopeAngle);


            var proof = Math.Abs(profile * slope);

            return distance + proof;
        }


        public double Hipo(double slope)
        {
            // Gives the sloped length per unit of run, the same factor as 1/cos(atan(slope)). For
            // example, slope 0.75 gives 1.25.
            return Math.Sqrt(1.0 + (slope * slope));
        }


        public int RoundUpToEvenInteger(double value)
        {
            // Values that are not already even integers move up to the next even integer: 3 gives
            // 4, 4.2 gives 6 and -3 gives -2. Even integers such as 4 are cast unchanged.
            return (value % 2) != 0
                ? (int)(Math.Floor(value / 2) * 2 + 2)
                : (int)value;
        }


    }
}
