/*
 * Pairs an elevation type with the caption shown for it.
 */
namespace FendeVio.Controls.Elevations {
    public class ElevationTypeOption{
        public FendeVio.Entities.ElevationType Type { get; set; }
        public string Caption { get; set; }
    }
}
