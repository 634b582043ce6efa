namespace FendeVio.Models;

/// <summary>
/// One row in a flattened audit entry.
/// </summary>
public class AuditFieldChange
{
    /// <summary>
    /// Path, Operation, Before and After are all strings, so values from the delta are held as
    /// text.
    /// </summary>
    public string Path { get; set; }

    public string Operation { get; set; }

    public string Before { get; set; }

    public string After { get; set; }

    public AuditFieldChange()
    {

    }
}
