/*
 * Maps each frame category to the labor rate category with the same name. Any value outside the
 * six listed members, such as an integer cast to the enum, throws ArgumentOutOfRangeException, so
 * a new FrameCategory member needs its own arm here.
 */
namespace FendeVio.Models;

public static class LaborRateCategoryMapping
{
    public static LaborRateCategory FromFrameCategory(FrameCategory category)
    {
        return category switch
        {
            FrameCategory.Storefront => LaborRateCategory.Storefront,
            FrameCategory.CurtainWall => LaborRateCategory.CurtainWall,
            FrameCategory.WindowWall => LaborRateCategory.WindowWall,
            FrameCategory.FramelessPartition => LaborRateCategory.FramelessPartition,
            FrameCategory.Other => LaborRateCategory.Other,
            FrameCategory.Window => LaborRateCategory.Window,
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, "Unknown frame category")
        };
    }
}
