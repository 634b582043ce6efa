/*
 * Code-behind that passes UI events of the reports view to ReportsViewModel. A drop on the reports
 * list queues the reorder command, and a click on a Border tagged "CloseOnClick" closes print
 * settings. Opening either template drop-down builds a Telerik context menu from the view model's
 * items and stars the default template.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.IO.Compression;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;


namespace FendeVio.Modules.Main.UI.Reporting;

using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.UI.Main.Reports;

public partial class ReportsView : UserControl
{
    /// <summary>
    /// Pack URI to an icon embedded in the FendeVio.UI.Main assembly; a new BitmapImage is created
    /// for each starred item.
    /// </summary>
    private static readonly Uri BlackStarUri = new Uri("pack://application:,,,/FendeVio.UI.Main;component/Resources/black_star.png");

    public ReportsView()
    {
        InitializeComponent();
    }

    private async void ReportsList_Drop(object sender, DragEventArgs e)
    {
        if (DataContext is not ReportsViewModel viewModel)
            return;

        // Background priority puts the reorder after dispatcher work of higher priority that is
        // already queued from the drop.
        await Dispatcher.InvokeAsync(() =>
        {
            viewModel.ReorderReportsCommand.Execute();
        }, DispatcherPriority.Background);
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Border border && border.Tag?.ToString() == "CloseOnClick")
        {
            ((ReportsViewModel)DataContext).ClosePrintSettings();
        }
    }

    private void DefaultTemplate_DropDownOpened(object? sender, RoutedEventArgs e)
    {
        if (sender is not UIElement btnElement || DataContext is not ReportsViewModel viewModel)
            return;

        BuildAndOpenTemplateContextMenu(btnElement, viewModel.DefaultTemplateContextMenuItems, viewModel.DefaultTemplateName);
    }

    private void DeleteTemplate_DropDownOpened(object? sender, RoutedEventArgs e)
    {
        if (sender is not UIElement btnElement || DataContext is not ReportsViewModel viewModel)
            return;

        // The delete menu also stars the current default template, so both menus mark the same
        // name.
        BuildAndOpenTemplateContextMenu(btnElement, viewModel.DeleteTemplateContextMenuItems, viewModel.DefaultTemplateName);
    }

    private void BuildAndOpenTemplateContextMenu(UIElement placementTarget, List<FendeVio.Modules.Main.UI.Editor.Explorer.MenuItemViewModel>? items, string? defaultName)
    {
        var ctxMenu = new RadContextMenu();

        if (items is not null && items.Count > 0)
        {
            foreach (var mi in items)
            {
                var menuItem = new RadMenuItem
                {
                    Header = mi.Text,
                    Command = mi.Command,
                    CommandParameter = mi.Text
                };
                // The name comparison ignores case, so "Standard" and "standard" both get the
                // star.
                if (!string.IsNullOrEmpty(defaultName) && string.Equals(mi.Text, defaultName, StringComparison.OrdinalIgnoreCase))
                    menuItem.Icon = new Image { Source = new BitmapImage(BlackStarUri), Width = 16, Height = 16 };
                ctxMenu.Items.Add(menuItem);
            }
        }

        ctxMenu.PlacementTarget = placementTarget;
        // Opening is deferred at Input priority until the current handler returns; the menu opens
        // even when it has no items.
        Dispatcher.BeginInvoke(new Action(() => { ctxMenu.IsOpen = true; }), DispatcherPriority.Input);
    }
}
