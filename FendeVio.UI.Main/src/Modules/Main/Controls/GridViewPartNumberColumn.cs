/*
 * Defines a Telerik grid column that shows a bound part as its DisplayPartNumber text and edits it
 * with a PartAutoCompleteBox. Display cells bind a TextBlock under the column's data member path.
 * Edit cells bind the box's SelectedItem to that path itself, copying the mode and any non-default
 * update trigger. ItemsSource supplies the parts offered while editing, and changing it calls
 * Refresh on the column.
 */
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Primitives;

namespace FendeVio.Modules.Main.Controls;

public class GridViewPartNumberColumn : GridViewBoundColumnBase
{
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(GridViewPartNumberColumn),
            new PropertyMetadata(default(System.Collections.IEnumerable?), OnItemsSourceChanged));

    public System.Collections.IEnumerable? ItemsSource
    {
        get => (System.Collections.IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as GridViewPartNumberColumn)?.Refresh();

    public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
    {
        // An existing TextBlock in the cell is reused; a new one is built only when the column has
        // a data member binding and the cell holds no TextBlock yet.
        var textBlock = cell.Content as System.Windows.Controls.TextBlock;
        if (DataMemberBinding is not null && textBlock is null)
        {
            textBlock = new System.Windows.Controls.TextBlock();
            // For example, a DataMemberBinding path of "Part" binds the cell text to
            // "Part.DisplayPartNumber".
            textBlock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding($"{DataMemberBinding.Path.Path}.DisplayPartNumber"));
            return textBlock;
        }

        return textBlock!;
    }

    public override FrameworkElement? CreateCellEditElement(GridViewCell cell, object dataItem)
    {
        // The base editor wins; the auto-complete box is built only when the base returns none and
        // a binding path exists.
        var editElement = base.CreateCellEditElement(cell, dataItem);

        if (editElement is null && DataMemberBinding is not null && DataMemberBinding.Path is not null)
        {
            var autoCompleteBox = new PartAutoCompleteBox();
            autoCompleteBox.SelectionMode = AutoCompleteSelectionMode.Single;
            autoCompleteBox.DisplayMemberPath = "DisplayPartNumber";
            autoCompleteBox.WatermarkContent = "Part Number";

            var binding = new Binding(DataMemberBinding.Path.Path)
            {
                Mode = DataMemberBinding.Mode,
            };

            if (DataMemberBinding.UpdateSourceTrigger != UpdateSourceTrigger.Default)
            {
                binding.UpdateSourceTrigger = DataMemberBinding.UpdateSourceTrigger;
            }

            // Records SelectedItem as the editor property that carries the bound value, then binds
            // it to the column's path.
            BindingTarget = RadAutoCompleteBox.SelectedItemProperty;
            autoCompleteBox.SetBinding(BindingTarget, binding);

            // This is a plain assignment, not a binding, so an editor that is already open keeps
            // the list it was given.
            autoCompleteBox.ItemsSource = ItemsSource;

            if (EditorStyle is not null)
            {
                autoCompleteBox.Style = EditorStyle;
            }

            editElement = autoCompleteBox;
        }

        return editElement;
    }
}
