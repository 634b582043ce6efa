/*
 * Holds job list filter choices; ShowFilters starts true, while ShowArchived and ShowPinnedOnly
 * start null.
 */
namespace FendeVio.Models;

public class JobListFilterSettings
{
    public JobListFilterSettings()
    {
        ShowFilters = true;
    }
    
    public string VendorName { get; set; }
    public string Estimator { get; set; }
    public string Status { get; set; }
    public bool? ShowFilters { get; set; }
    public bool? ShowArchived { get; set; }
    public bool? ShowPinnedOnly { get; set; }
}
