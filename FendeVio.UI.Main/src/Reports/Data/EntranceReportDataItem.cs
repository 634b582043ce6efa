/*
 * Immutable record for one entrance report row; two instances are equal when every positional
 * property matches.
 */
namespace FendeVio.Reports.Data;

public record EntranceReportDataItem(string ElevationId, string ElevationMark, string EntranceMark, string Description, double Width, double Height, string Hand, string Hinge, string Stile, string Swing, string Panic, int LeafCount, int Quantity) { }
