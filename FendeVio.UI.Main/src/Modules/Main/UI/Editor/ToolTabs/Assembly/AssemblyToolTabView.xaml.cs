/*
 * Code-behind for the assembly grid: committed cell edits go to the view model's save command, and
 * losing focus can clear the selected assembly.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;

/// <summary>
/// Interaction logic for AssemblyToolTabView.xaml
/// </summary>
public partial class AssemblyToolTabView
{
    #region Constructor

    /// <summary>
    /// Creates an instance of <see cref="AssemblyToolTabView"/>
    /// </summary>
    public AssemblyToolTabView()
    {
        InitializeComponent();
    }

    #endregion

    #region Event Handlers

    private void ElementsGrid_OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
    {
        // Cancelled edits and edits whose old and new data are the same object are ignored, so a
        // save runs only on a real commit.
        if (args.EditAction != GridViewEditAction.Commit || ReferenceEquals(args.OldData, args.NewData))
        {
            return;
        }
        if (DataContext is null)
        {
            return;
        }

        ((AssemblyToolTabViewModel)DataContext).SaveCommand.Execute(args.Cell.DataContext);
    }

    private void ElementsGrid_LostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is AssemblyToolTabViewModel viewModel && sender is DependencyObject dependencyObject && ActiveToolViewModel.ShouldClearSelectionOnLostFocus(dependencyObject))
        {
            // Going through the property setter also clears the assembly highlight in the drawing.
            viewModel.SelectedAssembly = null;
        }
    }

    #endregion
}
