/*
 * Holds one labor line per elevation for the labor report, exposing readable names for its enums.
 * Extensions.GetDescription supplies the application name from a DescriptionAttribute, falling
 * back to the enum's plain name.
 */
namespace FendeVio.Reports.Data;

public class LaborReportDataItem
{
    public LaborReportDataItem(string label, LaborCategory category, LaborApplication application, double totalMinutes, string elevationMark, string elevationDescripion, int elevationSortOrder, int elevationQuantity, decimal laborCategoryHourlyRate, string? calculation = null)
    {
        Label = label;
        Application = application;
        Category = category;
        // The totalMinutes argument is stored unchanged as the per-elevation minutes; it is not
        // multiplied by ElevationQuantity here.
        MinutesPerElevation = totalMinutes;
        ElevationMark = elevationMark;
        ElevationDescription = elevationDescripion;
        ElevationSortOrder = elevationSortOrder;
        ElevationQuantity = elevationQuantity;
        LaborCategoryHourlyRate = laborCategoryHourlyRate;
        Calculation = calculation;
    }

    public string Label { get; set; }
    public LaborApplication Application { get; set; }
    public string ApplicationFriendlyName => Application.GetDescription();
    public LaborCategory Category { get; set; }
    /// <summary>
    /// Uses ToString rather than GetDescription, so any DescriptionAttribute on a category is not
    /// shown.
    /// </summary>
    public string CategoryFriendlyName => Category.ToString();
    /// <summary>
    /// True only for per-door-jamb, per-door-leaf and per-entrance applications.
    /// </summary>
    public bool IsEntranceRelated => Application == LaborApplication.PerDoorJamb || Application == LaborApplication.PerDoorLeaf || Application == LaborApplication.PerEntrance;
    public double MinutesPerElevation { get; set; }
    public decimal LaborCategoryHourlyRate { get; set; }
    public string ElevationMark { get; set; }
    public string ElevationDescription { get; }
    public int ElevationSortOrder { get; set; }
    public int ElevationQuantity { get; set; }
    public string Calculation { get; }
    public bool IsModified { get; init; }
}

public static class Extensions
{
    public static string GetDescription(this Enum value)
    {
        // Looks up the field by the enum's name. A combined flags value or an undefined number has
        // no matching field, which leads to the plain ToString result below.
        var field = value.GetType().GetField(value.ToString());
        if (field != null)
        {
            // Reads only attributes declared directly on the field, and uses the first one found.
            var attribute = (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attribute != null && attribute.Length > 0)
                return attribute[0].Description;
        }
        return value.ToString();
    }
}
