/*
 * Severity levels for entrance validation issues, from least to most severe.
 */
namespace FendeVio.Core.Entrances.Validation
{
    public enum EntranceIssueSeverity
    {
        Info,
        Warning,
        Error
    }
}
