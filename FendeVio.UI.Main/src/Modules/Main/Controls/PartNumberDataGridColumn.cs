/*
 * Defines a WPF DataGrid column for choosing a Part. Read-only cells show the row's
 * Part.DisplayPartNumber with a red badge for obsolete parts, and edit cells host a
 * PartAutoCompleteBox. Each new editor receives the column's ItemsSource, FinishesById, optional
 * SelectedItemBinding and EditingElementStyle. Later changes to ItemsSource or FinishesById reach
 * open editors through NotifyPropertyChanged and RefreshCellContent. Starting an edit focuses the
 * box, selects its text, seeds the search with a typed character and returns the current
 * selection; CancelCellEdit writes that selection back to the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using FendeVio.Models;
using Path = System.Windows.Shapes.Path;

namespace FendeVio.Modules.Main.Controls;

public class PartNumberDataGridColumn : DataGridColumn
{
    public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(
        nameof(DisplayMemberPath), typeof(string), typeof(PartNumberDataGridColumn));

    public string DisplayMemberPath
    {
        get => (string)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    /// <summary>
    /// This is a plain field rather than a dependency property, so a change affects only editors
    /// generated afterwards.
    /// </summary>
    private BindingBase _selectedItemBinding;

    public BindingBase SelectedItemBinding
    {
        get => _selectedItemBinding;
        set => _selectedItemBinding = value;
    }

    // Styles to use for element and editing element
    public static readonly DependencyProperty EditingElementStyleProperty = DependencyProperty.Register(
        nameof(EditingElementStyle), typeof(Style), typeof(PartNumberDataGridColumn));

    public Style EditingElementStyle
    {
        get => (Style)GetValue(EditingElementStyleProperty);
        set => SetValue(EditingElementStyleProperty, value);
    }

    public static readonly DependencyProperty ElementStyleProperty = DependencyProperty.Register(
        nameof(ElementStyle), typeof(Style), typeof(PartNumberDataGridColumn));

    public Style ElementStyle
    {
        get => (Style)GetValue(ElementStyleProperty);
        set => SetValue(ElementStyleProperty, value);
    }

    // ItemsSource for whole data grid
    public static readonly DependencyProperty ItemsSourceProperty = RadAutoCompleteBox.ItemsSourceProperty.AddOwner(
        typeof(PartNumberDataGridColumn), new FrameworkPropertyMetadata(null, NotifyPropertyChangedForRefreshContent));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    // Finishes for rendering popup of part finishes
    public static readonly DependencyProperty FinishesByIdProperty = PartAutoCompleteBox.FinishesByIdProperty.AddOwner(
        typeof(PartNumberDataGridColumn), new FrameworkPropertyMetadata(null, NotifyPropertyChangedForRefreshContent));

    public IReadOnlyDictionary<string, Finish> FinishesById
    {
        get => (IReadOnlyDictionary<string, Finish>)GetValue(FinishesByIdProperty);
        set => SetValue(FinishesByIdProperty, value);
    }

    /// <summary>
    /// Passes the property's name, "ItemsSource" or "FinishesById", which RefreshCellContent
    /// switches on.
    /// </summary>
    private static void NotifyPropertyChangedForRefreshContent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((PartNumberDataGridColumn)d).NotifyPropertyChanged(e.Property.Name);

    // Editing element, generated per cell
    protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
    {
        var autoCompleteBox = new PartAutoCompleteBox();

        if (SelectedItemBinding != null)
        {
            // The same BindingBase is applied to every editor, and its path resolves against each
            // cell's row item through the inherited DataContext.
            BindingOperations.SetBinding(autoCompleteBox, RadAutoCompleteBox.SelectedItemProperty, SelectedItemBinding);
        }

        // Display and search text both use DisplayPartNumber, but PartFilteringBehavior scores by
        // part number, price numbers and description, whatever the search path.
        autoCompleteBox.DisplayMemberPath = nameof(Part.DisplayPartNumber);
        autoCompleteBox.TextSearchPath = nameof(Part.DisplayPartNumber);

        autoCompleteBox.FontSize = 12;

        // This copies the current values; later changes reach editing cells through
        // RefreshCellContent.
        autoCompleteBox.SetValue(RadAutoCompleteBox.ItemsSourceProperty, GetValue(ItemsSourceProperty));

        autoCompleteBox.SetValue(PartAutoCompleteBox.FinishesByIdProperty, GetValue(FinishesByIdProperty));

        if (EditingElementStyle != null)
        {
            autoCompleteBox.Style = EditingElementStyle;
        }

        return autoCompleteBox;
    }

    protected override bool CommitCellEdit(FrameworkElement editingElement)
    {
        return base.CommitCellEdit(editingElement);
    }

    protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue)
    {
        if (editingElement is RadAutoCompleteBox autoCompleteBox)
        {
            // SetCurrentValue restores the selection without removing the binding. UpdateSource
            // then pushes the restored value back to the source explicitly, whatever the binding's
            // update trigger.
            autoCompleteBox.SetCurrentValue(RadAutoCompleteBox.SelectedItemProperty, uneditedValue);
            BindingOperations.GetBindingExpressionBase(autoCompleteBox, RadAutoCompleteBox.SelectedItemProperty)?.UpdateSource();
        }
        base.CancelCellEdit(editingElement, uneditedValue);
    }

    protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
    {
        if (editingElement is not RadAutoCompleteBox autoCompleteBox)
        {
            // An editor that is not an auto-complete box yields null as the unedited value.
            return null;
        }

        autoCompleteBox.Focus();
        // The box's template must already contain a TextBox, or First throws.
        autoCompleteBox.ChildrenOfType<TextBox>().First().SelectAll();

        // Keep the original selection so it can be restored if the edit is canceled
        var uneditedValue = autoCompleteBox.SelectedItem;

        if (editingEventArgs is TextCompositionEventArgs editingText)
        {
            // For example, typing "7" on a cell starts the edit with SearchText set to "7".
            var newText = ConvertTextForEdit(editingText.Text);
            autoCompleteBox.SearchText = newText;
        }

        return uneditedValue;
    }

    protected override void RefreshCellContent(FrameworkElement element, string propertyName)
    {
        if (element is not DataGridCell cell)
        {
            base.RefreshCellContent(element, propertyName);
            return;
        }

        var isEditing = cell.IsEditing;

        if ((string.Compare(propertyName, nameof(ElementStyle), StringComparison.Ordinal) == 0 && !isEditing) ||
            (string.Compare(propertyName, nameof(EditingElementStyle), StringComparison.Ordinal) == 0 && isEditing))
        {
            return;
        }

        // This is null while the cell shows the display grid, so the ItemsSource and FinishesById
        // cases then do nothing.
        var autoCompleteBox = cell.Content as RadAutoCompleteBox;

        switch (propertyName)
        {
        case nameof(FinishesById):
            autoCompleteBox?.SetValue(PartAutoCompleteBox.FinishesByIdProperty, GetValue(FinishesByIdProperty));
            break;
        case nameof(ItemsSource):
            autoCompleteBox?.SetValue(RadAutoCompleteBox.ItemsSourceProperty, GetValue(ItemsSourceProperty));
            break;
        default:
            base.RefreshCellContent(element, propertyName);
            break;
        }
    }

    // A backspace that starts the edit begins with empty text
    private string ConvertTextForEdit(string s) => s == "\x08" ? string.Empty : s;

    // Element visible in non-editing mode, with a badge shown when the part is obsolete
    protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
    {
        var textBlock = new TextBlock()
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness( 5, 3, 5, 3 )
        };

        // Binds to the row's Part property directly, not through SelectedItemBinding, so every row
        // item needs a Part member.
        var binding = new Binding($"Part.DisplayPartNumber") { Mode = BindingMode.OneWay };

        textBlock.SetBinding(TextBlock.TextProperty, binding);

        if (ElementStyle is not null)
        {
            textBlock.Style = ElementStyle;
        }

        // The grid overlays the text and the right-aligned badge in the same cell area.
        var grid = new Grid();
        grid.Children.Add(textBlock);

        // The Viewbox scales the 6 by 6 canvas up to 18 by 18, three times its size.
        var badge = new Viewbox
        {
            Width = 18,
            Height = 18,
            HorizontalAlignment = HorizontalAlignment.Right
        };

        var canvas = new Canvas() { Width = 6, Height = 6 };

        // A red circle of radius 3 centred at (3,3) fills the whole canvas.
        var path1 = new Path
        {
            UseLayoutRounding = false,
            SnapsToDevicePixels = false,
            Data = new EllipseGeometry(new Point(3, 3), 3, 3),
            Fill = Brushes.Red,
            Margin = new Thickness(0, 0, 0, 0)
        };

        // A white shape drawn over the circle, offset 2.5 to the right and 1 down.
        var path2 = new Path
        {
            UseLayoutRounding = false,
            SnapsToDevicePixels = false,
            Data = Geometry.Parse("M0,0 v2.3 A0.5,0.5 180 0 0 1,2.3 v -2.3 A0.5,0.5 180 0 0 0,0Z M0,3.75 A0.5,0.5 180 1 1 1,3.75 A0.5,0.5 180 1 1 0,3.75"),
            Fill = Brushes.White,
            Margin = new Thickness(2.5, 1, 0, 0)
        };

        canvas.Children.Add(path1);
        canvas.Children.Add(path2);

        badge.Child = canvas;
        badge.SetBinding(VisibilityProperty, new Binding("Part.IsObsolete") { Mode = BindingMode.OneWay, Converter = new Converters.BooleanToVisibilityConverter() });
        badge.ToolTip = "This part is obsolete";

        grid.Children.Add(badge);

        return grid;
    }
}
