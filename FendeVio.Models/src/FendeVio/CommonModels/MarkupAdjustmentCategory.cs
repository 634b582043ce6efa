/*
 * Categories a markup adjustment can apply to: metal, glass, labor.
 */
namespace FendeVio.CommonModels;

public enum MarkupAdjustmentCategory
{
    Metal,
    Glass,
    Labor,
}
