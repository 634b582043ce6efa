/*
 * Lists the product families that labor rates are grouped by; numbers follow declaration order
 * from zero, and every member except Storefront has a Description attribute.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
    public enum LaborRateCategory
    {
        Storefront,

        [Description("Curtain Wall")]
        CurtainWall,

        [Description("Window Wall")]
        WindowWall,

        [Description("Frameless Partition")]
        FramelessPartition,

        [Description("Other")]
        Other,

        [Description("Window")]
        Window,

        [Description("Punched Openings")]
        PunchedOpening
    }
}
