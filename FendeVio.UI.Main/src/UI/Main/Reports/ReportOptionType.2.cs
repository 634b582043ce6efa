/*
 * Lists the five value types that a report option can have.
 */
namespace FendeVio.UI.Main.Reports;

public enum ReportOptionType
{
    Boolean,
    DateTime,
    Integer,
    Float,
    String
}
