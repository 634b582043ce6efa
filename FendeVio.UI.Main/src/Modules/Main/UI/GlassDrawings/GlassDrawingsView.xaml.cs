/*
 * Code-behind for the glass drawings view. It receives a logger, a message dialog and a file
 * service through its constructor, and hands the first two to the drawingView control. The button
 * handlers cast DataContext to GlassDrawingsViewModel and then ask drawingView to print or export.
 * Export failures are logged and shown as toasts. The three Notifier properties are assigned from
 * outside and may stay null, so every use is null-conditional, and Dispose forwards to
 * drawingView.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.UI.Common.UI;
using ToastNotifications;
using ToastNotifications.Messages;

namespace FendeVio.Modules.Main.UI.GlassDrawings
{
    /// <summary>
    /// Interaction logic for GlassDrawingsView.xaml
    /// </summary>
    public partial class GlassDrawingsView : UserControl, IDisposable, IToasterAware
    {
        private IErrorLogger _errorLogger;
        private IMessageDialog _messageDialog;
        private IFileService _fileService;

        public Notifier? Toaster { get; set; }
        public Notifier? QuickToaster { get; set; }
        public Notifier? ToasterQuickTip { get; set; }

        public GlassDrawingsView(IErrorLogger errorLogger, IMessageDialog messageDialog, IFileService fileService)
        {
            InitializeComponent();
            _errorLogger = errorLogger;
            _messageDialog = messageDialog;
            _fileService = fileService;
            // drawingView needs the logger and dialog itself, while the file service stays here
            // for the open-file-location toast action.
            drawingView.ErrorLogger = _errorLogger;
            drawingView.MessageDialog = _messageDialog;
        }

        public void Dispose()
        {
            drawingView.Dispose();
        }

        private void PrintAllButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A DataContext of another type throws InvalidCastException, and a null one fails on
            // the ModelReady access.
            var viewModel = (GlassDrawingsViewModel)DataContext;
            // Printing is silently skipped when the model is not ready or there are no pages.
            if (viewModel.ModelReady && viewModel.Pages.Count > 0)
            {
                drawingView.PrintAll();
            }
        }

        private void PrintAllSelectedButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var viewModel = (GlassDrawingsViewModel)DataContext;
            if (viewModel.ModelReady && viewModel.Pages.Count > 0)
            {
                // Indices are collected in the order of SelectedItems; with nothing selected, an
                // empty list is passed on.
                var selectedIndices = new List<int>();
                foreach (var selectedItem in PageList.SelectedItems)
                {
                    selectedIndices.Add(PageList.Items.IndexOf(selectedItem));
                }
                drawingView.PrintSelectionSheet(selectedIndices);
            }
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // GetWindow returns null when the view is not hosted in a window, and the
            // null-conditional Close handles that case.
            var parent = System.Windows.Window.GetWindow(this);
            parent?.Close();
        }

        private void Export_To_DXF_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GlassDrawingsViewModel viewModel = (GlassDrawingsViewModel)DataContext;
                var exportedPath = drawingView.ExportTo("dxf", viewModel.IsInverted);
                // A null path means nothing was exported, so no toast is shown.
                if (exportedPath is null)
                {
                    return;
                }
                Toaster?.ShowSuccessfulExportWithOpenFileLocationAction(exportedPath, _fileService);
            }
            catch (Exception ex)
            {
                // The log tail is tagged with an operation key, which separates DXF failures from
                // DWG ones.
                var logData = LogTailContext.BuildLogTailData("GlassDrawings.Export.DXF");
                _errorLogger?.Catch2(ex, false, logData);
                // The full exception text, including the stack trace, is appended to the toast
                // message.
                Toaster?.ShowError($"The drawings failed to export. The error has been reported to Contoso Support.\r\n{ex}");
            }
        }

        /// <summary>
        /// Same flow as the DXF handler, differing only in the format string and the log key.
        /// </summary>
        private void Export_To_DWG_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GlassDrawingsViewModel viewModel = (GlassDrawingsViewModel)DataContext;
                var exportedPath = drawingView.ExportTo("dwg", viewModel.IsInverted);
                if (exportedPath is null)
                {
                    return;
                }
                Toaster?.ShowSuccessfulExportWithOpenFileLocationAction(exportedPath, _fileService);
            }
            catch (Exception ex)
            {
                var logData = LogTailContext.BuildLogTailData("GlassDrawings.Export.DWG");
                _errorLogger?.Catch2(ex, false, logData);
                Toaster?.ShowError($"The drawings failed to export. The error has been reported to Contoso Support.\r\n{ex}");
            }
        }
    }
}
