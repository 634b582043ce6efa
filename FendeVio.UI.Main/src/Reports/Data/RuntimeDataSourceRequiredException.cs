using Microsoft.Extensions.Configuration;

namespace FendeVio.Reports.Data;

/// <summary>
/// Thrown when a report needs a runtime data source that has not been supplied.
/// </summary>
public class RuntimeDataSourceRequiredException : Exception
{
    /// <summary>
    /// The message is passed through unchanged; this type adds no state beyond the base exception.
    /// </summary>
    public RuntimeDataSourceRequiredException(string message)
        : base(message) { }
}
