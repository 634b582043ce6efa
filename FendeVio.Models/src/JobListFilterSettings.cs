namespace FendeVio.Models;

/// <summary>
/// User-selected filter preferences for the jobs list.
/// </summary>
public class JobListFilterSettings
{
    public JobListFilterSettings()
    {
        // Only ShowFilters starts on. A null on the other flags means the user made no choice.
        ShowFilters = true;
    }

    public string VendorName { get; set; }
    public string Estimator { get; set; }
    public string Status { get; set; }
    public bool? ShowFilters { get; set; }
    public bool? ShowArchived { get; set; }
    public bool? ShowPinnedOnly { get; set; }
}
