// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml):
// only the names this tree uses. No spreadsheet engine.
namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    /// <summary>The Xlsx format provider (named by the tree; nothing is called on it).</summary>
    public class XlsxFormatProvider
    {
        public string Name => "Xlsx";

        public string FilesDescription => "Excel Workbook";
    }
}
