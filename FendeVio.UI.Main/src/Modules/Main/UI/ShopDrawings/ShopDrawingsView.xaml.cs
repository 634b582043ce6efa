/*
 * Code-behind for a shop drawings user control that hands its injected services to the embedded
 * drawing view and sends print, close and export clicks to that view. The print and export
 * handlers cast DataContext to ShopDrawingsViewModel, so that view model must be set before any
 * click. Each export shows a success toast with the returned path, or logs the exception and shows
 * an error toast, so Toaster must be assigned first. The small option classes pair display text
 * with a color display, a drawing distribution or a scale value.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.ShopDrawings;

/// <summary>
/// Pairs display text with a color display; both values are fixed by the constructor and have no
/// setters.
/// </summary>
public class ColorOption
{
	public string Description
	{
		get;
	}

	public ColorDisplay ColorDisplay
	{
		get;
	}

	public ColorOption(string description, ColorDisplay colorDisplay)
	{
		Description = description;
		ColorDisplay = colorDisplay;
	}
}

/// <summary>
/// Pairs display text with a drawing distribution; Description starts empty rather than null.
/// </summary>
public class DrawingDistributionOption
{
	public string Description { get; set; } = string.Empty;
	public DrawingDistribution Distribution { get; set; }
}

/// <summary>
/// The primary constructor arguments only seed the properties, which stay settable afterwards.
/// </summary>
public class ScaleOption(string description, double scale)
{
	public string Description { get; set; } = description;
	public double Scale { get; set; } = scale;
}

public partial class ShopDrawingsView : UserControl, IDisposable, IToasterAware
{
    private readonly IErrorLogger _errorLogger;
    private readonly IMessageDialog _messageDialog;
    private readonly IFileService _fileService;
    private readonly ILoggerFactory _loggerFactory;

    public ToastNotifications.Notifier Toaster { get; set; }
	public ToastNotifications.Notifier QuickToaster { get; set; }
	public ToastNotifications.Notifier ToasterQuickTip { get; set; }
	/// <summary>
	/// InitializeComponent must run first so that drawingView exists before the logger factory,
	/// error logger and dialog are assigned to it.
	/// </summary>
	public ShopDrawingsView(IErrorLogger errorLogger, IMessageDialog messageDialog, IFileService fileService, ILoggerFactory loggerFactory)
	{
		InitializeComponent();
		_errorLogger = errorLogger;
		_messageDialog = messageDialog;
		_fileService = fileService;
		_loggerFactory = loggerFactory;

		this.drawingView.LoggerFactory = loggerFactory;
		this.drawingView.ErrorLogger = _errorLogger;
		this.drawingView.MessageDialog = _messageDialog;
	}

	/// <summary>
	/// Disposing this control only disposes the embedded drawing view.
	/// </summary>
	public void Dispose()
	{
		this.drawingView.Dispose();
	}

    public void Print()
    {
        var viewModel = (ShopDrawingsViewModel)DataContext;
        var settings = viewModel.ShopDrawingSettingsViewModel;
    }

	private bool IsValidFilename(string path)
	{
		string str = new string(Path.GetInvalidFileNameChars());
		for (int i = 0; i < str.Length; i++)
		{
			char value = str[i];
			if (path.IndexOf(value) != -1)
			{
				return false;
			}
		}
		return true;
	}

	private void PrintAllButton_Click(object sender, RoutedEventArgs e)
	{
		var viewModel = (ShopDrawingsViewModel)DataContext;
		// If the model is not ready or has no pages, the click does nothing.
		if (viewModel.ModelReady && viewModel.Pages.Count > 0)
		{
			this.drawingView.PrintAll();
		}
	}

	private void PrintAllSelectedButton_Click(object sender, RoutedEventArgs e)
	{
		var viewModel = (ShopDrawingsViewModel)DataContext;
		if (viewModel.ModelReady && viewModel.Pages.Count > 0)
		{
			List<int> list = new List<int>();
			// Collects each selected page's position in PageList.Items, in selection order:
			// selecting the third page and then the first gives [2, 0].
			foreach (object selectedItem in this.PageList.SelectedItems)
			{
				list.Add(this.PageList.Items.IndexOf(selectedItem));
			}
			this.drawingView.PrintSelectionSheet(list);
		}
	}

	private void Close_Click(object sender, RoutedEventArgs e)
	{
		// Closes the whole window hosting this control, not just the control.
		Window.GetWindow(this).Close();
	}

	private void Export_To_DXF_Click(object sender, RoutedEventArgs e)
	{
		try
		{
            var viewModel = (ShopDrawingsViewModel)DataContext;
            // The view model's inversion flag goes to the export, and a null result shows no
            // toast.
            string? text = this.drawingView.ExportTo("dxf", viewModel.IsInverted);
			if (text != null)
				Toaster.ShowSuccessfulExportWithOpenFileLocationAction(text, _fileService);
		}
		catch (Exception ex)
		{
			// The exception is logged under a tag naming this export before the error toast
			// appears.
			_errorLogger.Catch2(ex, false, LogTailContext.BuildLogTailData("ShopDrawings.Export.DXF"));
			Toaster.ShowError($"The drawings failed to export.\r\nError Message:{((ex.Message == null) ? ex.InnerException : ex.Message)}");
		}
	}

	private void Export_To_DWG_Click(object sender, RoutedEventArgs e)
	{
		try
		{
            var viewModel = (ShopDrawingsViewModel)DataContext;
            // Follows the same steps as the DXF export, with a different format string and log
            // tag.
            string? text = this.drawingView.ExportTo("dwg", viewModel.IsInverted);
			if (text != null)
				Toaster.ShowSuccessfulExportWithOpenFileLocationAction(text, _fileService);
        }
		catch (Exception ex)
		{
			_errorLogger.Catch2(ex, false, LogTailContext.BuildLogTailData("ShopDrawings.Export.DWG"));
			Toaster.ShowError($"The drawings failed to export.\r\nError Message:{((ex.Message == null) ? ex.InnerException : ex.Message)}");
		}
	}
}
