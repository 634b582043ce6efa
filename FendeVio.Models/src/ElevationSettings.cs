/*
 * Holds the options an elevation is calculated with. The constructor sets precision to the
 * sixteenth constant and turns on last-panel rounding and full-length horizontal stops, while the
 * other options start false or zero.
 */
using FendeVio.Models;

namespace FendeVio.Models
{
    public class ElevationSettings
    {
        private const int SIXTEENTH = -4;

        public ElevationSettings()
        {
            Precision = SIXTEENTH; // 16'ths
            RoundLastPanel = true;
            HorizontalStopsRunFullLength = true;
        }
        public int Precision { get; set; }

        public bool RoundLastPanel { get; set; }
        public bool HorizontalStopsRunFullLength { get; set; }
        public double AddToArchLength { get; set; }
        public double AddToStockLength { get; set; }
        public bool DisableAutoSplice { get; set; }
    }
}
