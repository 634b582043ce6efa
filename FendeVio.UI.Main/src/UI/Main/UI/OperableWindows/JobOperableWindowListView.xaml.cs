/*
 * Code-behind that copies the grid's displayed and total item counts into the view model and keeps
 * the toolbar's split toggle in step with what the split helper actually applied.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.UI.Controls;

namespace FendeVio.UI.Main.UI.OperableWindows;

public partial class JobOperableWindowListView : UserControl
{
    public JobOperableWindowListView()
    {
        InitializeComponent();
        PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
    }

    private void OnCollectionChanged(object sender, System.EventArgs e)
    {
        if (DataContext != null)
        {
            // The cast throws if DataContext is set to any other type.
            var viewModel = (JobOperableWindowListViewModel)DataContext;
            viewModel.DisplayedResults = PickerViewGridView.Items.Count;
            viewModel.TotalResults = PickerViewGridView.Items.TotalItemCount;
        }
    }

    private void OnSplitClicked(object sender, RoutedEventArgs e)
    {
        bool applied = PaneSplitHelper.Apply(this, Toolbar.IsSplitEnabled);
        // When the helper reports a state other than the one requested, the toggle is reset to
        // match it.
        if (applied != Toolbar.IsSplitEnabled)
            Toolbar.IsSplitEnabled = applied;
    }
}
