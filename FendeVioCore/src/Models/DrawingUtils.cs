using System;

namespace FendeVio.Models.Drawing
{
    /// <summary>
    /// Angle constants of the drawing code, in radians (CoverPageDrawingService turns the 22x36
    /// title-block texts a quarter turn).
    /// </summary>
    public static class Utils
    {
        public const double PiOver2 = Math.PI / 2;
    }
}
