// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Input): only the members this tree calls.
// Plain WPF controls; the auto-complete box filters its ItemsSource through its FilteringBehavior.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Primitives
{
    public enum AutoCompleteMode
    {
        Append,
        Suggest,
        SuggestAppend
    }

    public enum AutoCompleteSelectionMode
    {
        Single,
        Multiple
    }
}

namespace Telerik.Windows.Controls.Input
{
    /// <summary>Arguments of RadAutoCompleteBox.SearchTextChanged.</summary>
    public class SearchTextChangedEventArgs : RoutedEventArgs
    {
        public SearchTextChangedEventArgs(string searchText)
        {
            SearchText = searchText;
        }

        public string SearchText { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadComboBox : ComboBox
    {
        /// <summary>
        /// EmptyText is only stored in this stub; nothing shows it when no item is selected, unlike
        /// Telerik.
        /// </summary>
        public static readonly DependencyProperty EmptyTextProperty =
            DependencyProperty.Register(nameof(EmptyText), typeof(string), typeof(RadComboBox));

        public string EmptyText
        {
            get => (string)GetValue(EmptyTextProperty);
            set => SetValue(EmptyTextProperty, value);
        }
    }

    public enum TextSearchMode
    {
        StartsWith,
        Contains,
        StartsWithCaseSensitive,
        ContainsCaseSensitive
    }

    /// <summary>Picks the items that match the search text.</summary>
    public class FilteringBehavior
    {
        public virtual IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            var escaped = new HashSet<object>(escapedItems ?? Enumerable.Empty<object>());
            if (string.IsNullOrEmpty(searchText))
            {
                return items.Cast<object>().Where(i => !escaped.Contains(i)).ToList();
            }

            var comparison = textSearchMode is TextSearchMode.StartsWithCaseSensitive or TextSearchMode.ContainsCaseSensitive
                ? StringComparison.CurrentCulture
                : StringComparison.CurrentCultureIgnoreCase;
            bool contains = textSearchMode is TextSearchMode.Contains or TextSearchMode.ContainsCaseSensitive;

            return items.Cast<object>()
                .Where(i => !escaped.Contains(i))
                .Where(i =>
                {
                    var text = GetText(i, textSearchPath) ?? string.Empty;
                    return contains ? text.IndexOf(searchText, comparison) >= 0 : text.StartsWith(searchText, comparison);
                })
                .ToList();
        }

        private static string GetText(object item, string path)
        {
            if (item == null) return null;
            if (string.IsNullOrEmpty(path)) return item.ToString();
            return item.GetType().GetProperty(path)?.GetValue(item)?.ToString();
        }
    }

    /// <summary>A text box that suggests items of its ItemsSource (no drop-down template of its own).</summary>
    public partial class RadAutoCompleteBox : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(RadAutoCompleteBox), new PropertyMetadata(null, (d, e) => ((RadAutoCompleteBox)d).Populate()));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(RadAutoCompleteBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(RadAutoCompleteBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadAutoCompleteBox)d).Populate()));

        public static readonly DependencyProperty HighlightedIndexProperty =
            DependencyProperty.Register(nameof(HighlightedIndex), typeof(int), typeof(RadAutoCompleteBox), new PropertyMetadata(-1));

        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadAutoCompleteBox));

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register(nameof(DisplayMemberPath), typeof(string), typeof(RadAutoCompleteBox));

        public static readonly DependencyProperty TextSearchPathProperty =
            DependencyProperty.Register(nameof(TextSearchPath), typeof(string), typeof(RadAutoCompleteBox));

        public static readonly DependencyProperty DropDownItemTemplateProperty =
            DependencyProperty.Register(nameof(DropDownItemTemplate), typeof(DataTemplate), typeof(RadAutoCompleteBox));

        private IEnumerable _filteredItems = new ObservableCollection<object>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public int HighlightedIndex
        {
            get => (int)GetValue(HighlightedIndexProperty);
            set => SetValue(HighlightedIndexProperty, value);
        }

        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public string TextSearchPath
        {
            get => (string)GetValue(TextSearchPathProperty);
            set => SetValue(TextSearchPathProperty, value);
        }

        public DataTemplate DropDownItemTemplate
        {
            get => (DataTemplate)GetValue(DropDownItemTemplateProperty);
            set => SetValue(DropDownItemTemplateProperty, value);
        }

        public TextSearchMode TextSearchMode { get; set; } = TextSearchMode.StartsWith;

        public AutoCompleteMode AutoCompleteMode { get; set; } = AutoCompleteMode.SuggestAppend;

        public AutoCompleteSelectionMode SelectionMode { get; set; } = AutoCompleteSelectionMode.Multiple;

        public FilteringBehavior FilteringBehavior { get; set; } = new FilteringBehavior();

        /// <summary>The items the last search kept.</summary>
        public IEnumerable FilteredItems => _filteredItems;

        public event EventHandler Populated;

        public event EventHandler<Telerik.Windows.Controls.Input.SearchTextChangedEventArgs> SearchTextChanged;

        private void Populate()
        {
            var items = ItemsSource as IList ?? ItemsSource?.Cast<object>().ToList();
            _filteredItems = items == null
                ? new List<object>()
                : new List<object>((FilteringBehavior ?? new FilteringBehavior()).FindMatchingItems(SearchText, items, Enumerable.Empty<object>(), TextSearchPath, TextSearchMode));
            // Raised also when ItemsSource changes, not only when the search text does as in
            // Telerik.
            SearchTextChanged?.Invoke(this, new Telerik.Windows.Controls.Input.SearchTextChangedEventArgs(SearchText));
            Populated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Handles a key; returns true when it was consumed.</summary>
        protected virtual bool HandleKeyDown(Key key)
        {
            var filtered = _filteredItems.Cast<object>().ToList();
            switch (key)
            {
                case Key.Down when HighlightedIndex < filtered.Count - 1:
                    HighlightedIndex++;
                    return true;
                case Key.Up when HighlightedIndex > 0:
                    HighlightedIndex--;
                    return true;
                case Key.Enter or Key.Tab when HighlightedIndex >= 0 && HighlightedIndex < filtered.Count:
                    SelectedItem = filtered[HighlightedIndex];
                    return key == Key.Enter;
                default:
                    return false;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && HandleKeyDown(e.Key))
            {
                e.Handled = true;
            }
        }
    }
}
