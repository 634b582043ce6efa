/*
 * Code-behind for the labor ruleset editor. It restores the line-item grid's saved column layout
 * on first load and saves it each time the view unloads. It also focuses the name box for a
 * ruleset with no name, routes row deletion through the ruleset's command after committing any
 * pending edit, and seeds rows added through the grid's insert row.
 */
using System.Windows;
using System.Windows.Controls;
using CalvaVex.MVVM.IO;
using Prism.Ioc;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Labor;

public partial class LaborSettingsView : UserControl
{
    private const string LayoutFile = "LaborLineItemsGrid";

    private readonly GridLayoutService _gridLayoutService;
    private bool _isGridLoaded;

    /// <summary>
    /// XAML uses this parameterless constructor, which resolves the file service and error logger
    /// from the Prism container.
    /// </summary>
    public LaborSettingsView()
        : this(ContainerLocator.Container.Resolve<IFileService>(), ContainerLocator.Container.Resolve<IErrorLogger>())
    {
    }

    public LaborSettingsView(IFileService fileService, IErrorLogger errorLogger)
    {
        InitializeComponent();
        _gridLayoutService = new GridLayoutService(fileService, errorLogger);
        Unloaded += OnViewUnloaded;
    }

    private void OnGridLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the view is shown again, so the saved layout is applied only
        // once per view instance.
        if (_isGridLoaded)
            return;
        _isGridLoaded = true;
        _gridLayoutService.LoadLayoutFor(RadGridView, LayoutFile);
    }

    private void OnViewUnloaded(object sender, RoutedEventArgs e)
    {
        _gridLayoutService.SaveLayoutFor(RadGridView, LayoutFile);
    }

    private void TextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is LaborRulesetViewModel vm)
        {
            if (sender is TextBox txt && vm.Name is null)
                txt.Focus();
        }
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        var root = (LaborRulesetViewModel)RadGridView.DataContext;
        if (sender is FrameworkElement fe && fe.DataContext is LaborRule lineItem)
        {
            // Commits the row being edited first. If the commit fails, the delete is skipped, and
            // if no row is in edit mode, the delete goes ahead.
            if (RadGridView.RowInEditMode?.CommitEdit() ?? true)
            {
                root.DeleteLineItemCommand.Execute(lineItem);
            }
        }
    }

    private void RadGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
    {
        // New rows from the insert row start with an empty name, fabrication labor, per elevation
        // and no minutes.
        e.NewObject = new LaborRule(string.Empty, LaborCategory.Fabrication, LaborApplication.PerElevation, null);
    }
}
