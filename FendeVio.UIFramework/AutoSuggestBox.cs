using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FendeVio.UIFramework.Behaviors;

namespace FendeVio.UIFramework
{
    /// <summary>
    /// A text box that offers suggestions while typing: on each change of the text its
    /// <see cref="FilteringBehavior"/> picks the matching items of <see cref="AutoSuggestionList"/>,
    /// which are listed in a popup under the box. Choosing one (click, or Enter on the selection) puts
    /// its text (the <see cref="TextMemberPath"/> property of the item, or the item itself) in the box.
    /// </summary>
    public class AutoSuggestBox : TextBox
    {
        private readonly Popup popup;
        private readonly ListBox suggestions;
        private FilteringBehavior filteringBehavior;
        private bool choosing;

        public AutoSuggestBox()
        {
            suggestions = new ListBox { MaxHeight = 200, Focusable = false };
            suggestions.PreviewMouseLeftButtonUp += (s, e) => Choose(suggestions.SelectedItem);
            popup = new Popup
            {
                Child = suggestions,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false
            };
            FilteringBehavior = new FilteringBehavior();
            LostKeyboardFocus += (s, e) => popup.IsOpen = false;
        }

        /// <summary>The items suggestions are taken from; null offers none.</summary>
        public IEnumerable AutoSuggestionList { get; set; }

        /// <summary>The property of an item whose value is shown and chosen; empty uses the item itself.</summary>
        public string TextMemberPath
        {
            get => suggestions.DisplayMemberPath;
            set => suggestions.DisplayMemberPath = value;
        }

        public FilteringBehavior FilteringBehavior
        {
            get => filteringBehavior;
            set
            {
                filteringBehavior = value;
                if (filteringBehavior != null)
                    filteringBehavior.AutoSuggestBox = this;
            }
        }

        /// <summary>The text of an item: its TextMemberPath property, or the item itself.</summary>
        public string GetItemText(object item)
        {
            if (item == null)
                return string.Empty;
            if (string.IsNullOrEmpty(TextMemberPath))
                return item.ToString();
            var property = item.GetType().GetProperty(TextMemberPath);
            return property?.GetValue(item)?.ToString() ?? string.Empty;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (choosing || !IsKeyboardFocusWithin)
                return;

            var matches = FilteringBehavior?.Filter(Text);
            suggestions.ItemsSource = matches;
            popup.MinWidth = ActualWidth;
            popup.IsOpen = matches != null && matches.Count > 0;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (popup.IsOpen)
            {
                switch (e.Key)
                {
                    case Key.Down:
                        suggestions.SelectedIndex = System.Math.Min(suggestions.SelectedIndex + 1, suggestions.Items.Count - 1);
                        e.Handled = true;
                        break;
                    case Key.Up:
                        suggestions.SelectedIndex = System.Math.Max(suggestions.SelectedIndex - 1, 0);
                        e.Handled = true;
                        break;
                    case Key.Enter:
                    case Key.Tab:
                        if (suggestions.SelectedItem != null)
                        {
                            Choose(suggestions.SelectedItem);
                            e.Handled = e.Key == Key.Enter;
                        }
                        break;
                    case Key.Escape:
                        popup.IsOpen = false;
                        e.Handled = true;
                        break;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        private void Choose(object item)
        {
            popup.IsOpen = false;
            if (item == null)
                return;
            choosing = true;
            Text = GetItemText(item);
            CaretIndex = Text.Length;
            choosing = false;
        }
    }
}
