namespace FendeVio.Models;

/// <summary>
/// Settings stored once per dataset: the markup defaults a new job starts from.
/// </summary>
public class DatasetSettings
{
    public MarkupDefaults MarkupDefaults { get; set; } = new MarkupDefaults();
}
