/*
 * Two Telerik-based WPF controls. A combo box exposes an add-item command and parameter as
 * dependency properties. An autocomplete box over Part items ranks its suggestions through one
 * shared PartFilteringBehavior and highlights the first suggestion after each population. When Tab
 * is pressed with nothing highlighted and the typed text matches no part number, the box raises
 * the bubbling AddingNewPart routed event. A handler that adds the part sets PartWasAdded, and the
 * box then selects that part from its ItemsSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Telerik.Windows.Controls;

using FendeVio.Models;

namespace FendeVio.UI.Common.Controls;

public class ComboBox : RadComboBox
{
    public static readonly DependencyProperty AddItemCommandProperty = DependencyProperty.Register(nameof(AddItemCommand), typeof(ICommand), typeof(ComboBox));

    public static readonly DependencyProperty AddItemCommandParameterProperty = DependencyProperty.Register(nameof(AddItemCommandParameter), typeof(object), typeof(ComboBox));

    /// <summary>
    /// Overrides the default style key so WPF looks up a style keyed to this ComboBox type instead
    /// of using RadComboBox's.
    /// </summary>
    static ComboBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));

    public ICommand AddItemCommand { get => (ICommand)GetValue(AddItemCommandProperty); set => SetValue(AddItemCommandProperty, value); }

    public object AddItemCommandParameter { get => GetValue(AddItemCommandParameterProperty); set => SetValue(AddItemCommandParameterProperty, value); }
}

public class PartAutoCompleteBox : RadAutoCompleteBox
{
    #region Private Fields
    /// <summary>
    /// Static, so one behaviour instance is shared by every PartAutoCompleteBox.
    /// </summary>
    private static PartFilteringBehavior _partFilteringBehavior = new PartFilteringBehavior();
    #endregion

    public PartAutoCompleteBox()
    {
        _partFilteringBehavior ??= new PartFilteringBehavior();
        FilteringBehavior = _partFilteringBehavior;
        Populated += OnPopulated;
        AutoCompleteMode = Telerik.Windows.Controls.Primitives.AutoCompleteMode.Suggest;
        SelectionMode = Telerik.Windows.Controls.Primitives.AutoCompleteSelectionMode.Single;
    }

    private void OnPopulated(object sender, EventArgs e)
    {
        // Sets the highlight only when the filtered list has items and nothing is highlighted yet,
        // so a highlight already set is kept.
        if (FilteredItems is ICollection collection && collection.Count > 0 && HighlightedIndex < 0)
            HighlightedIndex = 0;
    }

    public static readonly DependencyProperty FinishesByIdProperty =
        DependencyProperty.Register(nameof(FinishesById), typeof(IReadOnlyDictionary<string, Finish>), typeof(PartAutoCompleteBox));

    public IReadOnlyDictionary<string, Finish> FinishesById
    {
        get => (IReadOnlyDictionary<string, Finish>)GetValue(FinishesByIdProperty);
        set => SetValue(FinishesByIdProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The popup gets the FinishesById value held when the template is applied.
        if (GetTemplateChild("PART_Popup") is Popup popup)
            popup.SetValue(FinishesByIdProperty, FinishesById);

        (GetTemplateChild("PART_ListBox") as Telerik.Windows.Controls.RadListBox)?.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
    }

    protected override bool HandleKeyDown(Key key)
    {
        // If ItemsSource is not a Part sequence, this returns false and the base key handling is
        // skipped for every key.
        if (ItemsSource is not IEnumerable<Part> allParts)
            return false;

        // Only Tab with no highlighted suggestion can offer a new part.
        if (key == Key.Tab && HighlightedIndex < 0)
        {
            var searchText = SearchText;
            // Part numbers are compared after removing the characters InvalidPartNumberRe matches,
            // but the event carries the unstripped text.
            var strippedSearchText = Part.InvalidPartNumberRe.Replace(searchText, string.Empty);
            // Whitespace-only text, or text that matches an existing part number, raises no event.
            if (!string.IsNullOrWhiteSpace(searchText) && !allParts.Any(p => strippedSearchText == p.PartNumber))
            {
                var evt = new AddingNewPartEventArgs(AddingNewPartEvent, this, searchText);
                RaiseEvent(evt);
                if (evt.PartWasAdded)
                {
                    // Selects the first part whose number equals the args' PartNumber, which is
                    // the unstripped typed text. Returning true keeps the base from handling this
                    // Tab.
                    SelectedItem = allParts.FirstOrDefault(p => p.PartNumber == evt.PartNumber);
                    return true;
                }
            }
        }
        return base.HandleKeyDown(key);
    }

    public delegate void AddingNewPartEventHandler(object sender, AddingNewPartEventArgs e);

    /// <summary>
    /// Occurs when the user has typed part number that is not
    /// in the list of parts that are displayed.  Allows the
    /// client app to choose whether to add the new part number
    /// and display it or to ignore the input.  Client should
    /// hook the event and add to the source collection.  If
    /// the part is added to the source collection it will
    /// already be in the list of items to display.
    /// </summary>
    public event AddingNewPartEventHandler AddingNewPart
    {
        add { AddHandler(AddingNewPartEvent, value); }
        remove { RemoveHandler(AddingNewPartEvent, value); }
    }

    /// <summary>
    /// Bubbles, so ancestor elements can handle it.
    /// </summary>
    public static readonly RoutedEvent AddingNewPartEvent =
        EventManager.RegisterRoutedEvent(
            nameof(AddingNewPart),
            RoutingStrategy.Bubble,
            typeof(AddingNewPartEventHandler),
            typeof(PartAutoCompleteBox));
}

/// <summary>
/// PartNumber is fixed at construction. PartWasAdded is how a handler reports back to the raising
/// control.
/// </summary>
public class AddingNewPartEventArgs(RoutedEvent routedEvent, object source, string partNumber) : RoutedEventArgs(routedEvent, source)
{
    public string PartNumber { get; } = partNumber;

    public bool PartWasAdded { get; set; }
}
