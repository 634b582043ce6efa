/*
 * Report output targets: individual PDFs, one combined PDF, or a printer.
 */
namespace FendeVio.Modules.Main.UI.Reporting;

public enum ReportOutputKind
{
	PdfIndividual,
	PdfOne,
	Printer
}
