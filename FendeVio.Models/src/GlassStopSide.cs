/*
 * Sides a glass stop is applied to. Exterior, Interior and None carry no Description attribute, so
 * they have no display label there.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
    public enum GlassStopSide
    {
        [Description("Both Sides")]
        Both,
        [Description("Top Only")]
        Top,
        [Description("Bottom Only")]
        Bottom,
        [Description("Left Only")]
        Left,
        [Description("Right Only")]
        Right,
        // Members the screens use.
        Exterior,
        Interior,
        None,
    }
}
