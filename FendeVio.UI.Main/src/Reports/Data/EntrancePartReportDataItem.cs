/*
 * Immutable record for one entrance part row; instances compare by value.
 */
namespace FendeVio.Reports.Data;

public record EntrancePartReportDataItem(string ElevationId, string EntranceMark, string PartNumber, string PartDescription, double Quantity, string Component, int Handling, double? CutLength) { }
