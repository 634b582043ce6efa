/*
 * Lists four export formats: Excel, ExcelML, Word and CSV.
 */
using System.Windows.Controls;

using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

namespace FendeVio.UI.Common.Extensions
{
    public enum ExportFormat
    {
        Excel,
        ExcelML,
        Word,
        CSV,
    }
}
