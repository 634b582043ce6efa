/*
 * Lists three report output kinds: two PDF variants and a printer.
 */
namespace FendeVio.Modules.Main.UI.Reporting;

public enum ReportOutputKind
{
    PdfIndividual,
    PdfOne,
    Printer,
}
