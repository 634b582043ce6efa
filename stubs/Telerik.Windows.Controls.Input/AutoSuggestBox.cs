// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Input): RadAutoSuggestBox, a plain text box
// whose suggestions (ItemsSource) the caller fills on TextChanged; no drop-down is drawn.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.AutoSuggestBox;

namespace Telerik.Windows.Controls.AutoSuggestBox
{
    public enum TextChangeReason { UserInput, ProgrammaticChange, SuggestionChosen }

    public enum ClearButtonVisibility { Auto, Visible, Collapsed }

    public class TextChangedEventArgs : RoutedEventArgs
    {
        public TextChangedEventArgs(TextChangeReason reason)
        {
            Reason = reason;
        }

        public TextChangeReason Reason { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadAutoSuggestBox : TextBox
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(RadAutoSuggestBox));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ClearButtonVisibility ClearButtonVisibility { get; set; }

        public Visibility QueryButtonVisibility { get; set; }

        public object NoResultsContent { get; set; }

        public double MinDropDownWidth { get; set; }

        public string TextMemberPath { get; set; }

        public string DisplayMemberPath { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public new event EventHandler<AutoSuggestBox.TextChangedEventArgs> TextChanged;

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // This stub never gives SuggestionChosen; the reason depends only on keyboard focus,
            // unlike Telerik, which reports a chosen suggestion.
            TextChanged?.Invoke(this, new AutoSuggestBox.TextChangedEventArgs(IsKeyboardFocusWithin ? TextChangeReason.UserInput : TextChangeReason.ProgrammaticChange));
        }
    }
}
