/*
 * Sends the view model's shop drawing pages either to a printer or to one PDF file per page. Both
 * paths build settings from the settings view model, initialise the GUI document once through
 * ShopDrawingService, and then reuse the document's first layout: for each page they clear its
 * entities, call DrawToLayout, and then print or save that layout. Print wraps all pages in one
 * print job started and ended on the printer's PrintController; SaveToPdf asks for a folder first
 * and opens it when done.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using VectorDraw.Professional.Components;
using FendeVio.App.Services.ShopDrawings;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.IO;

namespace FendeVio.App.Views.ShopDrawings
{
    /// <summary>
    /// Interaction logic for ShopDrawingsWindow.xaml
    /// </summary>
    public partial class ShopDrawingsWindow : Window
    {
        public ShopDrawingsWindow()
        {
            InitializeComponent();
        }

        public void Print()
        {
            ShopDrawingsViewModel viewModel = (ShopDrawingsViewModel) DataContext;
            ShopDrawingSettingsViewModel settingsViewModel = viewModel.ShopDrawingSettingsViewModel;

            // First, configure the print subsystem and make sure our preferences are correct.
            VectorDraw.Professional.vdObjects.vdPrint print = new VectorDraw.Professional.vdObjects.vdPrint();
            // Printer, paper, orientation, colour and margin come from the settings view model and
            // are applied with Update before the PrintDocument is taken from them.
            print.PrinterName = settingsViewModel.SelectedPrinter;
            print.SelectPaper(settingsViewModel.SelectedPaperSize.PaperSize.PaperName);
            print.LandScape = settingsViewModel.IsLandscape;
            print.ColorPalette = settingsViewModel.SelectedColorOption.ColorDisplay;
            print.SetTotalMargin(settingsViewModel.TopMargin);
            print.Update();
            PrintDocument printDocument = print.UpdatePrinterFromProperties();
            PrintEventArgs printArgs = new PrintEventArgs();
            print.UpdatePropertiesFromPrinter(printDocument);
            // Starting here and ending after the loop puts every page in one print job.
            printDocument.PrintController.OnStartPrint(printDocument, printArgs);

            // Next, use the print subsystem prepared above to draw the shop drawing pages onto the print window using drawing layout in the GUI.
            VectorDraw.Professional.Components.vdDocumentComponent guiComponent = viewModel.VectorDrawComponent;
            print.SetUnRegisterDocument(guiComponent.Document);
            VectorDraw.Professional.vdPrimaries.vdLayout layout = guiComponent.Document.LayOuts[0];
            // The same 25.4 over 100 scale ratio is set on the layout printer here, on print for
            // each page, and on the layout in SaveToPdf.
            layout.Printer.PrintScale.Numerator = 25.4;
            layout.Printer.PrintScale.Denumerator = 100;
            layout.Printer.LandScape = print.LandScape;
            layout.Printer.margins = print.margins;
            // The printable area is taken once, after margins are copied from print, and reused as
            // the print window for every page.
            VectorDraw.Geometry.Box printableArea = layout.Printer.GetPrintableArea();
            ShopDrawingSettings modelFromViewModel = viewModel.ShopDrawingSettingsViewModel.GetModelFromViewModel();
            ShopDrawingService service = new ShopDrawingService();
            service.InitializeDocument(guiComponent.Document, viewModel.DrawingSettings, modelFromViewModel);
            foreach (var shopDrawingPage in viewModel.Pages)
            {
                // Draw the shop drawing page, apply the margins and draw area, then print.
                layout.Entities.RemoveAll();
                // The layout is shared by all pages; its entities are cleared just above so each
                // page prints only its own drawings.
                shopDrawingPage.DrawToLayout(layout, modelFromViewModel);
                print.SetLayout(layout);
                print.PrintScale.Numerator = 25.4;
                print.PrintScale.Denumerator = 100;
                print.PrintWindow = printableArea;
                print.Update();
                print.PrintOutPage();
            }

            printDocument.PrintController.OnEndPrint(printDocument, printArgs);
        }

        private void SaveToPdf()
        {
            // First, export the layout pages to the output folder using vdDocument.SaveAs and the page names.
            ShopDrawingsViewModel viewModel = (ShopDrawingsViewModel) DataContext;
            // The default folder is VendorLocation\Jobs\<job name>, created first so the dialog
            // can start there; a trailing backslash is added when missing.
            string jobFolderLocation = Path.Combine(viewModel.VendorLocation, "Jobs", viewModel.Job.Name);
            Directory.CreateDirectory(jobFolderLocation);
            string outputDirectory =
                new OpenFileDialogService()
                    .ShowOpenDirectoryDialog("Select a Save Location",
                        jobFolderLocation + (jobFolderLocation.EndsWith("\\") ? string.Empty : "\\"));
            if (outputDirectory == null)
            {
                // Cancelled.
                return;
            }
            Directory.CreateDirectory(outputDirectory);

            VectorDraw.Professional.vdObjects.vdDocument document = viewModel.VectorDrawComponent.Document;
            document.FileProperties.PDFExportProperties =
                VectorDraw.Professional.vdObjects.vdFileProperties.PDFExportPropertiesFlags.Embedfonts;

            ShopDrawingSettings modelFromViewModel = viewModel.ShopDrawingSettingsViewModel.GetModelFromViewModel();
            ShopDrawingService service = new ShopDrawingService();
            service.InitializeDocument(document.Document, viewModel.DrawingSettings, modelFromViewModel);

            VectorDraw.Professional.vdPrimaries.vdLayout layout = document.LayOuts[0];
            var printer = layout.Printer;
            // Printer settings here come from the ShopDrawingSettings model, not from the view
            // model that Print reads.
            printer.PrinterName = modelFromViewModel.PrinterName;
            printer.SelectPaper(modelFromViewModel.PaperName);
            printer.LandScape = modelFromViewModel.IsLandscape;
            printer.ColorPalette = (VectorDraw.Render.vdRender.ColorDisplay) modelFromViewModel.ColorDisplay;
            layout.Printer.PrintScale.Numerator = 25.4;
            layout.Printer.PrintScale.Denumerator = 100;
            printer.SetTotalMargin(modelFromViewModel.TopMargin);
            document.ActiveLayOut = layout;
            VectorDraw.Geometry.Box printableArea = layout.Printer.GetPrintableArea();
            printer.PrintWindow = printableArea;

            int pageCounter = 1;
            foreach (ShopDrawingPage shopDrawingPage in viewModel.Pages)
            {
                // Draw the shop drawing page, apply the margins and draw area, then save.
                layout.Entities.RemoveAll();
                printer.SetTotalMargin(modelFromViewModel.TopMargin);
                shopDrawingPage.DrawToLayout(layout, modelFromViewModel);

                // Figure out the margins to use.
                VectorDraw.Professional.vdObjects.MARGINS margins = printer.margins;
                // Every side gets TopMargin × 100 cast to int, which truncates, so 0.375 gives 37.
                margins.Top = margins.Bottom = (int) (modelFromViewModel.TopMargin*100);
                margins.Right = margins.Left = margins.Top;
                string outputFileName =
                    Path.Combine(outputDirectory, $"{shopDrawingPage.Description}.pdf");
                // Descriptions with characters not allowed in file names fall back to "Page N",
                // where N is the page's 1-based position in Pages.
                if (!IsValidFilename(shopDrawingPage.Description))
                {
                    outputFileName =
                        Path.Combine(outputDirectory, $"Page {pageCounter}.pdf");
                }
                document.BackupOnSave = false;
                // A failed save shows a message, and the loop goes on with the next page.
                if (!document.SaveAs(outputFileName))
                {
                    MessageBox.Show(
                        $"Unable to save page {shopDrawingPage.Description} to '{outputFileName}'.",
                        "Error Generating CAD Files");
                }

                // The counter rises for every page, so fallback names match page order even when
                // other pages used their descriptions.
                pageCounter++;
            }

            // The folder is opened with the shell once all pages have been tried, including after
            // failed saves.
            System.Diagnostics.Process.Start($"\"{outputDirectory}\"");
        }

        /// <summary>
        /// Returns false as soon as any character from Path.GetInvalidFileNameChars occurs in the
        /// name, and an empty name passes; for example, "A/B" fails on '/'.
        /// </summary>
        private bool IsValidFilename(string path)
        {
            string invalidChars = new string(Path.GetInvalidFileNameChars());
            for (int i = 0; i < invalidChars.Length; i++)
            {
                var c = invalidChars[i];
                if (path.IndexOf(c) != -1)
                    return false;
            }

            return true;
        }

        private void CopyPageLayoutSettings(VectorDraw.Professional.vdObjects.vdPrint from, VectorDraw.Professional.vdObjects.vdPrint to)
        {
            to.LandScape = from.LandScape;
            to.PrintScale = from.PrintScale;
            to.margins = from.margins;
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            ShopDrawingsViewModel viewModel = (ShopDrawingsViewModel) DataContext;
            // Printing is skipped silently when no preview can be shown or there are no pages.
            if (!viewModel.CanShowPreview)
                return;

            if (viewModel.Pages.Count == 0)
                return;

            Print();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Exports without the preview or page checks that PrintButton_Click makes.
            SaveToPdf();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
