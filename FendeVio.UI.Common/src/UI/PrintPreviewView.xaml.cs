/*
 * Shows a print preview of a RadGridView in a DocumentViewer, built with the ToPrintGrid and
 * ToFixedDocument extensions from a title and page settings. The last-used PageSettings is kept in
 * a field. The page setup button edits it and rebuilds the preview, and the print button copies
 * its paper size and orientation into the print ticket. Printing sends the viewer's current
 * document to the chosen queue and then closes the window that hosts this control.
 */
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FendeVio.UI.Common.Extensions;
using PageOrientation = System.Printing.PageOrientation;
using PageSettings = System.Drawing.Printing.PageSettings;
using PaperSize = System.Drawing.Printing.PaperSize;
using PrinterSettings = System.Drawing.Printing.PrinterSettings;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;

namespace FendeVio.UI.Common.UI
{
    public partial class PrintPreviewView : UserControl
    {
        private readonly RadGridView _radGridView;
        private readonly string _title;
        /// <summary>
        /// Set by every LoadDocument call, replaced by the page setup dialog, and read when
        /// printing.
        /// </summary>
        private PageSettings _pageSettings;
        /// <summary>
        /// Creates the control with no grid, title or document.
        /// </summary>
        public PrintPreviewView()
        {
            InitializeComponent();
        }

        public PrintPreviewView(RadGridView source, string title)
        {
            InitializeComponent();
            _radGridView = source;
            _title = title;
            LoadDocument(_radGridView, _title);
        }

        /// <summary>
        /// With no settings given, it defaults to landscape A4 with margins of 10 hundredths of an
        /// inch on each side. The A4 size comes from the default printer's list, and First throws
        /// when that list has no A4 entry.
        /// </summary>
        private void LoadDocument(GridViewDataControl source, string title, PageSettings pageSettings = null)
        {
            if (pageSettings == null)
            {
                pageSettings = new PageSettings();
                var printerSettings = new PrinterSettings();
                pageSettings.Landscape = true;
                pageSettings.Margins.Bottom = pageSettings.Margins.Top = pageSettings.Margins.Right =
                    pageSettings.Margins.Left = 10;
                PaperSize? paperSize = printerSettings.PaperSizes.Cast<PaperSize>().First(size => size.Kind == PaperKind.A4);
                pageSettings.PaperSize = paperSize;
            }

            // PaperSize is in hundredths of an inch and WPF units are 1/96 inch, so an A4 size of
            // 827 by 1169 becomes 793.92 by 1122.24.
            var printTicket = new PrintTicket
            {
                PageMediaSize = new PageMediaSize(pageSettings.PaperSize.Kind.ConvertPaperKindToPageMediaSize(), pageSettings.PaperSize.Width * 96.0 / 100.0, pageSettings.PaperSize.Height * 96.0 / 100.0)
            };

            if (pageSettings.Landscape)
            {
                printTicket.PageOrientation = PageOrientation.Landscape;
            }
            else
            {
                printTicket.PageOrientation = PageOrientation.Portrait;
            }
            
            // The PrintDialog here only carries the ticket into the document builder and is not
            // shown; a null result leaves the earlier document in the viewer.
            var document = source.ToPrintGrid().ToFixedDocument(new PrintDialog{ PrintTicket = printTicket }, title, pageSettings);

            if (document != null) DocumentViewer.Document = document;
            
            _pageSettings = pageSettings;
        }

        /// <summary>
        /// The dialog edits _pageSettings, and the preview is then rebuilt from it.
        /// </summary>
        private void PageSetup_Click(object sender, RoutedEventArgs e)
        {
            OpenPageSetup();
            LoadDocument(_radGridView, _title, _pageSettings);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // Enabling the page range, selection and current page options lets the user print part
            // of the previewed document.
            var printDialog = new PrintDialog {PrintQueue = LocalPrintServer.GetDefaultPrintQueue()};
            printDialog.UserPageRangeEnabled = true;
            printDialog.SelectedPagesEnabled = true;
            printDialog.CurrentPageEnabled = true;
            // The default queue's ticket is used, with page size and orientation taken from the
            // settings the preview was built with unless changed in the dialog.
            printDialog.PrintTicket = printDialog.PrintQueue.DefaultPrintTicket.Clone();
            if (_pageSettings != null)
            {
                printDialog.PrintTicket.PageMediaSize = new PageMediaSize(_pageSettings.PaperSize.Kind.ConvertPaperKindToPageMediaSize(), _pageSettings.PaperSize.Width * 96.0 / 100.0, _pageSettings.PaperSize.Height * 96.0 / 100.0);
                printDialog.PrintTicket.PageOrientation = _pageSettings.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            }
            
            // ShowDialog returns a nullable bool, so only an explicit confirmation prints;
            // cancelling leaves the preview open.
            if (printDialog.ShowDialog() == true)
            {
                // Prints the paginated document already shown in the viewer, not a freshly built
                // one.
                printDialog.PrintDocument(DocumentViewer.Document.DocumentPaginator,"Printing...");
                Window.GetWindow(this).Close();
            }
        }

        /// <summary>
        /// Opens the Windows Forms page setup dialog on the current settings and reads its
        /// PageSettings back without checking the dialog result.
        /// </summary>
        private void OpenPageSetup()
        {
            var w32PageSetupDialog = new System.Windows.Forms.PageSetupDialog {PageSettings = _pageSettings};
            w32PageSetupDialog.ShowDialog();
            _pageSettings = w32PageSetupDialog.PageSettings;
        }
    }
}
