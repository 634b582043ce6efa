/*
 * Grid output helpers for WPF and Telerik RadGridView. Export writes a grid to a file chosen in a
 * save dialog. ToPrintGrid builds a detached read-only grid whose result ToFixedDocument can cut
 * into fixed pages for a PrintDialog. ConvertPaperKindToPageMediaSize maps Windows Forms paper
 * sizes onto print ticket names.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.UI.Common.Extensions
{
    /// <summary>
    /// Export and print helpers for grids.
    /// </summary>
    public static class RadGridViewExtensions
    {
        /// <summary>
        /// Asks for a file and exports the grid, as it is displayed, in the given format. Nothing
        /// happens when the dialog is cancelled.
        /// </summary>
        public static void Export(this RadGridView gridView, ExportFormat format)
        {
            // Each format gets its extension and dialog filter; any format not listed falls back
            // to CSV.
            var (extension, filter) = format switch
            {
                ExportFormat.Excel => ("xlsx", "Excel Workbook (*.xlsx)|*.xlsx"),
                ExportFormat.ExcelML => ("xml", "Excel XML (*.xml)|*.xml"),
                ExportFormat.Word => ("doc", "Word Document (*.doc)|*.doc"),
                _ => ("csv", "CSV files (*.csv)|*.csv")
            };

            // The format's filter comes first, with an all-files entry after it, and FilterIndex
            // is 1-based, so the format's own filter is selected. The file name defaults to the
            // grid's Name, or GridExport when it has none.
            var dialog = new SaveFileDialog
            {
                DefaultExt = extension,
                Filter = filter + "|All files (*.*)|*.*",
                FilterIndex = 1,
                FileName = string.IsNullOrWhiteSpace(gridView.Name) ? "GridExport" : gridView.Name
            };

            // ShowDialog returns a nullable bool, so both false and null end here without writing
            // anything.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            using (var stream = dialog.OpenFile())
            {
                // Headers are always written; footers follow the grid's own settings, and the text
                // is UTF-8.
                gridView.Export(stream, new GridViewExportOptions
                {
                    Format = format,
                    ShowColumnHeaders = true,
                    ShowColumnFooters = gridView.ShowColumnFooters,
                    ShowGroupFooters = gridView.ShowGroupFooters,
                    Encoding = Encoding.UTF8
                });
            }
        }

        /// <summary>
        /// A read-only copy of the grid for printing: the same items and visible columns in display
        /// order, with no group panel.
        /// </summary>
        public static RadGridView ToPrintGrid(this GridViewDataControl source)
        {
            // The print grid binds to the source's ItemsSource, or to its Items collection when no
            // source is set, so both grids show the same data objects.
            var printGrid = new RadGridView
            {
                ItemsSource = source.ItemsSource ?? source.Items,
                AutoGenerateColumns = false,
                IsReadOnly = true,
                ShowGroupPanel = false,
                ShowColumnFooters = source.ShowColumnFooters,
                ShowGroupFooters = source.ShowGroupFooters,
                FontSize = source.FontSize
            };

            // Hidden columns are left out and the rest are added in on-screen order, so the
            // printed columns match what the user sees.
            foreach (var column in source.Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex))
            {
                // A header that is a UI element is replaced by the column's UniqueName, because a
                // WPF element can have only one parent and can't appear in both grids. Cell
                // templates are shared as they are.
                var copy = new GridViewDataColumn
                {
                    Header = column.Header is FrameworkElement ? column.UniqueName : column.Header,
                    UniqueName = column.UniqueName,
                    Width = column.Width,
                    CellTemplate = column.CellTemplate
                };
                if (column is GridViewBoundColumnBase bound)
                {
                    copy.DataMemberBinding = bound.DataMemberBinding;
                    copy.DataFormatString = bound.DataFormatString;
                }
                printGrid.Columns.Add(copy);
            }

            // The same sort and filter descriptor objects are added to the print grid, so rows
            // appear in the order and subset shown on screen.
            foreach (var descriptor in source.SortDescriptors) printGrid.SortDescriptors.Add(descriptor);
            foreach (var descriptor in source.FilterDescriptors) printGrid.FilterDescriptors.Add(descriptor);

            return printGrid;
        }

        /// <summary>
        /// Lays the element out at the page width of the print ticket (less the page settings'
        /// margins, in hundredths of an inch) and cuts it into pages, the title above the first.
        /// </summary>
        public static FixedDocument ToFixedDocument(this FrameworkElement element, PrintDialog printDialog, string title, PageSettings pageSettings)
        {
            var ticket = printDialog.PrintTicket;
            // Without a ticket size the page defaults to 816 by 1056 units, which is US Letter at
            // 96 units per inch.
            double pageWidth = ticket?.PageMediaSize?.Width ?? 816;
            double pageHeight = ticket?.PageMediaSize?.Height ?? 1056;
            // The swap happens only when the ticket says landscape but still gives a portrait
            // shape, so a size that is already wide is not turned back.
            if (ticket?.PageOrientation == PageOrientation.Landscape && pageWidth < pageHeight)
            {
                (pageWidth, pageHeight) = (pageHeight, pageWidth);
            }

            // Margins are in hundredths of an inch; WPF units are 1/96 inch.
            double left = (pageSettings?.Margins.Left ?? 50) * 0.96;
            // With the default of 50 on every side, each margin is 48 units, which leaves 720 by
            // 960 on a default portrait page.
            double right = (pageSettings?.Margins.Right ?? 50) * 0.96;
            double top = (pageSettings?.Margins.Top ?? 50) * 0.96;
            double bottom = (pageSettings?.Margins.Bottom ?? 50) * 0.96;
            double contentWidth = Math.Max(1, pageWidth - left - right);
            double contentHeight = Math.Max(1, pageHeight - top - bottom);

            var titleBlock = new TextBlock
            {
                Text = title ?? string.Empty,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8),
                TextWrapping = TextWrapping.Wrap
            };
            // This block is only measured. Its desired height, which includes the 8-unit bottom
            // margin, sets how far below the title the first slice starts.
            titleBlock.Measure(new Size(contentWidth, double.PositiveInfinity));
            double titleHeight = string.IsNullOrEmpty(title) ? 0 : titleBlock.DesiredSize.Height;

            // Measuring with unlimited height and arranging at the desired height lays out the
            // whole element at full length, so its total height is known before paging.
            element.Measure(new Size(contentWidth, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(0, 0), new Size(contentWidth, element.DesiredSize.Height)));
            element.UpdateLayout();
            double totalHeight = Math.Max(element.ActualHeight, element.DesiredSize.Height);

            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);

            double offset = 0;
            bool first = true;
            do
            {
                double available = contentHeight - (first ? titleHeight : 0);
                var page = new FixedPage { Width = pageWidth, Height = pageHeight };

                if (first && titleHeight > 0)
                {
                    var pageTitle = new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.Bold, Width = contentWidth, TextWrapping = TextWrapping.Wrap };
                    FixedPage.SetLeft(pageTitle, left);
                    FixedPage.SetTop(pageTitle, top);
                    page.Children.Add(pageTitle);
                }

                // Each page shows the next band of the element through a VisualBrush whose Viewbox
                // starts at offset, and the last band is cut to what remains. Example: a height of
                // 2000, 960 per page and a 30-unit title give bands of 930, 960 and 110 on three
                // pages.
                double sliceHeight = Math.Min(available, Math.Max(0, totalHeight - offset));
                if (sliceHeight > 0)
                {
                    var slice = new Rectangle
                    {
                        Width = contentWidth,
                        Height = sliceHeight,
                        Fill = new VisualBrush(element)
                        {
                            Stretch = Stretch.None,
                            AlignmentX = AlignmentX.Left,
                            AlignmentY = AlignmentY.Top,
                            ViewboxUnits = BrushMappingMode.Absolute,
                            Viewbox = new Rect(0, offset, contentWidth, sliceHeight)
                        }
                    };
                    FixedPage.SetLeft(slice, left);
                    FixedPage.SetTop(slice, top + (first ? titleHeight : 0));
                    page.Children.Add(slice);
                }

                var content = new PageContent();
                ((IAddChild)content).AddChild(page);
                document.Pages.Add(content);

                offset += available;
                first = false;
            }
            while (offset < totalHeight);

            return document;
        }

        /// <summary>
        /// The print-system name of a Windows Forms paper size; sizes with no match give Unknown.
        /// </summary>
        public static PageMediaSizeName ConvertPaperKindToPageMediaSize(this PaperKind paperKind)
        {
            // Ledger and Tabloid both map to NorthAmericaTabloid; the other entries map one to one
            // by name.
            return paperKind switch
            {
                PaperKind.A3 => PageMediaSizeName.ISOA3,
                PaperKind.A4 => PageMediaSizeName.ISOA4,
                PaperKind.A5 => PageMediaSizeName.ISOA5,
                PaperKind.A6 => PageMediaSizeName.ISOA6,
                PaperKind.B4 => PageMediaSizeName.JISB4,
                PaperKind.B5 => PageMediaSizeName.JISB5,
                PaperKind.Letter => PageMediaSizeName.NorthAmericaLetter,
                PaperKind.Legal => PageMediaSizeName.NorthAmericaLegal,
                PaperKind.Executive => PageMediaSizeName.NorthAmericaExecutive,
                PaperKind.Tabloid => PageMediaSizeName.NorthAmericaTabloid,
                PaperKind.Ledger => PageMediaSizeName.NorthAmericaTabloid,
                PaperKind.Statement => PageMediaSizeName.NorthAmericaStatement,
                PaperKind.Number10Envelope => PageMediaSizeName.NorthAmericaNumber10Envelope,
                PaperKind.DLEnvelope => PageMediaSizeName.ISODLEnvelope,
                _ => PageMediaSizeName.Unknown
            };
        }
    }
}
