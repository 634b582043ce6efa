/*
 * Extends the Telerik auto-complete box for picking Part items. Every instance shares one
 * PartFilteringBehavior to rank matches, and the first match is highlighted after the list
 * populates. When Tab is pressed with nothing highlighted, and the typed text matches no part
 * number, the box raises the bubbling AddingNewPart event. If a handler sets PartWasAdded, the box
 * selects that part and consumes the key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Controls;

public class PartAutoCompleteBox : RadAutoCompleteBox
{
    public delegate void AddingNewPartEventHandler(object sender, AddingNewPartEventArgs e);

    /// <summary>
    /// One static instance serves every box; the constructor recreates it only if it is null.
    /// </summary>
    private static FilteringBehavior _partFilteringBehavior = new PartFilteringBehavior();

    public static readonly DependencyProperty FinishesByIdProperty = DependencyProperty.Register(
        nameof(FinishesById), typeof(IReadOnlyDictionary<string, Finish>), typeof(PartAutoCompleteBox));

    public static readonly RoutedEvent AddingNewPartEvent = EventManager.RegisterRoutedEvent(
        nameof(AddingNewPart), RoutingStrategy.Bubble, typeof(AddingNewPartEventHandler), typeof(PartAutoCompleteBox));

    public PartAutoCompleteBox()
    {
        if (_partFilteringBehavior is null)
        {
            _partFilteringBehavior = new PartFilteringBehavior();
        }

        FilteringBehavior = _partFilteringBehavior;

        Populated += OnPopulated;
    }

    private void OnPopulated(object? sender, EventArgs e)
    {
        // Auto-highlighting the first result means a Tab after a search that found parts takes the
        // highlighted item, because HandleKeyDown raises AddingNewPart only when HighlightedIndex
        // is below zero.
        if (FilteredItems is ICollection filteredItems &&
            filteredItems.Count > 0 &&
            HighlightedIndex < 0)
        {
            HighlightedIndex = 0;
        }
    }

    public event AddingNewPartEventHandler AddingNewPart
    {
        add => AddHandler(AddingNewPartEvent, value);
        remove => RemoveHandler(AddingNewPartEvent, value);
    }

    public IReadOnlyDictionary<string, Finish> FinishesById
    {
        get => (IReadOnlyDictionary<string, Finish>)GetValue(FinishesByIdProperty);
        set => SetValue(FinishesByIdProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (GetTemplateChild("PART_Popup") is Popup popup)
        {
            // This runs only when the template applies, so later changes to FinishesById are not
            // passed on to the popup.
            popup.SetValue(FinishesByIdProperty, FinishesById);
        }

        // Disable horizontal scrolling in the dropdown items list
        (GetTemplateChild("PART_ListBox") as RadListBox)?.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
    }

    protected override bool HandleKeyDown(Key key)
    {
        // If ItemsSource is not a sequence of Part, every key is reported unhandled and the base
        // handling is skipped too.
        if (ItemsSource is not IEnumerable<Part> parts)
        {
            return false;
        }

        if (key == Key.Tab)
        {
            // The user entered something in the Auto Complete box and pressed the Tab key
            if (HighlightedIndex < 0)
            {
                // But did not pick anything from the list
                var searchText = SearchText;
                // The existence check compares the stripped text, but the event receives the raw
                // SearchText.
                var strippedSearchText = Part.InvalidPartNumberRe.Replace(searchText, string.Empty);
                if (!string.IsNullOrWhiteSpace(searchText) &&
                    !parts.Any(p => strippedSearchText == p.PartNumber))
                {
                    var evt = new AddingNewPartEventArgs(AddingNewPartEvent, this, searchText);
                    RaiseEvent(evt);
                    if (evt.PartWasAdded)
                    {
                        // NOTE: Part was successfully added elsewhere, so select it
                        SelectedItem = parts.FirstOrDefault(p => p.PartNumber == evt.PartNumber);
                        // Returning true marks the Tab as handled, so base key handling does not
                        // run.
                        return true;
                    }
                }
            }
        }

        return base.HandleKeyDown(key);
    }
}
