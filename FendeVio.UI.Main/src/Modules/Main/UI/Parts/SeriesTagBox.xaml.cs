/*
 * Keeps a list of names, edited as chips, in sync with the bound Series property. Series holds the
 * stored value and Chips only mirrors it for display; every edit goes through Commit or
 * RemoveSeries into WriteSeries, which sets Series and rebuilds Chips. Typing reaches Commit on a
 * comma, on Enter or on focus loss, with a popup of suggestions filtered from Suggestions. The
 * _writingSeries and _writingInput flags stop the change handlers from reacting to values the
 * control writes itself.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts;

/// <summary>
/// A chip/tag editor for <see cref="FendeVio.Models.Part.Series"/>: one outlined box holding
/// the committed chips and the type-in, plus autocomplete against the Parts-page filter's
/// <see cref="Suggestions"/>.
/// </summary>
public partial class SeriesTagBox : UserControl
{
    /// <summary>
    /// The property binds two-way by default, so a Series written by WriteSeries reaches the bound
    /// source without the binding requesting it.
    /// </summary>
    public static readonly DependencyProperty SeriesProperty =
        DependencyProperty.Register(nameof(Series), typeof(IList<string>), typeof(SeriesTagBox),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSeriesChanged));

    public static readonly DependencyProperty SuggestionsProperty =
        DependencyProperty.Register(nameof(Suggestions), typeof(IEnumerable), typeof(SeriesTagBox),
            new PropertyMetadata(null));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(SeriesTagBox),
            new PropertyMetadata(false, OnReadOnlyChanged));

    /// <summary>
    /// True only while WriteSeries assigns Series, so OnSeriesChanged does not rebuild Chips from
    /// the control's own write.
    /// </summary>
    private bool _writingSeries;

    /// <summary>
    /// True only while SetInput replaces the text, so OnInputTextChanged neither splits on commas
    /// nor refreshes suggestions.
    /// </summary>
    private bool _writingInput;

    /// <summary>
    /// Set on mouse down in the suggestion list, so that a LostFocus raised during the click skips
    /// its commit; the flag is cleared in OnSuggestionClick.
    /// </summary>
    private bool _pickingSuggestion;

    /// <summary>
    /// Enter takes the highlighted suggestion only after Up or Down has set this flag; otherwise
    /// Enter commits the typed text.
    /// </summary>
    private bool _suggestionMoved;

    public SeriesTagBox()
    {
        InitializeComponent();
        RemoveCommand = new DelegateCommand<string>(RemoveSeries);
        Chips.CollectionChanged += OnChipsChanged;
        Loaded += OnLoaded;
    }

    public ObservableCollection<string> Chips { get; } = new();

    public DelegateCommand<string> RemoveCommand { get; }

    public IList<string>? Series
    {
        get => (IList<string>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public IEnumerable? Suggestions
    {
        get => (IEnumerable?)GetValue(SuggestionsProperty);
        set => SetValue(SuggestionsProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ApplyReadOnly();
        UpdateChipRow();
        if (!IsReadOnly)
            Input.Focus();
    }

    private void OnChipsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        => UpdateChipRow();

    private void UpdateChipRow()
    {
        bool any = Chips.Count > 0;
        ChipRow.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
        // The 4-pixel top gap separates the input from the chip row only while chips are shown.
        InputRow.Margin = any ? new Thickness(0, 4, 0, 0) : new Thickness(0);
    }

    private static void OnReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((SeriesTagBox)d).ApplyReadOnly();

    private void ApplyReadOnly()
    {
        Focusable = !IsReadOnly;
        IsTabStop = !IsReadOnly;
    }

    private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (SeriesTagBox)d;
        if (self._writingSeries)
            return;
        // Any value that is not an IList<string> is treated as null, which clears the chips.
        var series = e.NewValue as IList<string>;
        // Skips the rebuild when the new list equals the chips item by item.
        if (Same(series, self.Chips))
            return;
        self.Chips.Clear();
        if (series == null)
            return;
        // Blank names are left out, so Chips can hold fewer items than Series.
        foreach (string name in series)
            if (!string.IsNullOrWhiteSpace(name))
                self.Chips.Add(name);
    }

    private void OnInputKeyDown(object sender, KeyEventArgs e)
    {
        if (IsReadOnly) return;

        if (e.Key == Key.Escape)
        {
            if (SuggestionPopup.IsOpen)
            {
                SuggestionPopup.IsOpen = false;
                e.Handled = true;
            }
            return;
        }

        if (e.Key == Key.Enter)
        {
            // For example, typing 'ab' highlights 'Abc' on row 0, yet Enter commits 'ab' unless Up
            // or Down was pressed first.
            if (_suggestionMoved && SuggestionPopup.IsOpen &&
                SuggestionList.SelectedItem is string picked)
            {
                Commit(picked);
            }
            else if (string.IsNullOrWhiteSpace(Input.Text))
            {
                return;
            }
            else
            {
                Commit(Input.Text);
            }
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Down && SuggestionPopup.IsOpen)
        {
            MoveSuggestion(1);
            _suggestionMoved = true;
            e.Handled = true;
        }
        else if (e.Key == Key.Up && SuggestionPopup.IsOpen)
        {
            MoveSuggestion(-1);
            _suggestionMoved = true;
            e.Handled = true;
        }
        else if (e.Key == Key.Back && Input.Text.Length == 0 && Chips.Count > 0)
        {
            // Backspace in an empty input removes the last chip, and through RemoveSeries it also
            // removes every entry equal to that chip ignoring case.
            RemoveSeries(Chips[^1]);
            e.Handled = true;
        }
    }

    private void OnInputTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_writingInput || IsReadOnly) return;
        string all = Input.Text;
        // For example, 'a,b,c' commits 'a' and leaves 'b,c' in the input. SetInput suppresses this
        // handler, so the remainder is not rescanned and waits for Enter or focus loss, where
        // Commit splits it into two names.
        int comma = all.IndexOf(',');
        if (comma >= 0)
        {
            string committed = all[..comma];
            string remainder = all[(comma + 1)..];
            Commit(committed);
            SetInput(remainder);
        }
        else
        {
            ClearError();
            UpdateSuggestions(all);
        }
    }

    private void OnInputLostFocus(object sender, RoutedEventArgs e)
    {
        // A chip click still in flight routes its own commit through OnSuggestionClick.
        if (_pickingSuggestion || IsReadOnly) return;
        // Blank text only clears the input and closes the popup.
        Commit(Input.Text);
    }

    private void OnSuggestionMouseDown(object sender, MouseButtonEventArgs e)
        => _pickingSuggestion = true;

    private void OnSuggestionClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (SuggestionList.SelectedItem is not string picked) return;
            Commit(picked);
            Input.Focus();
        }
        finally
        {
            _pickingSuggestion = false;
        }
    }

    private void Commit(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            SetInput(string.Empty);
            SuggestionPopup.IsOpen = false;
            return;
        }
        try
        {
            // The existing names plus each comma-separated piece of the text go to
            // Part.NormalizeSeries, and its result replaces Series.
            var combined = new List<string>();
            if (Series != null) combined.AddRange(Series);
            combined.AddRange((text ?? string.Empty).Split(','));
            var normalized = Part.NormalizeSeries(combined);
            WriteSeries(normalized);
            ClearError();
            SetInput(string.Empty);
            SuggestionPopup.IsOpen = false;
        }
        catch (ArgumentException ex)
        {
            // On an ArgumentException the message shows under the box, and both Series and the
            // typed text stay as they were, so the entry can be corrected.
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
        }
    }

    private void RemoveSeries(string? series)
    {
        if (string.IsNullOrEmpty(series) || Series == null) return;
        // Removal ignores case, so removing 'abc' also drops 'ABC'. An empty result is written as
        // null rather than as an empty list.
        var remaining = Series.Where(
            s => !string.Equals(s, series, StringComparison.OrdinalIgnoreCase)).ToList();
        WriteSeries(remaining.Count == 0 ? null : remaining);
        ClearError();
    }

    private void WriteSeries(IList<string>? next)
    {
        _writingSeries = true;
        try
        {
            Series = next;
        }
        finally
        {
            _writingSeries = false;
        }
        // OnSeriesChanged was suppressed above, so Chips is rebuilt here to match the written
        // list.
        Chips.Clear();
        if (next == null) return;
        foreach (string name in next) Chips.Add(name);
    }

    private void UpdateSuggestions(string text)
    {
        SuggestionList.Items.Clear();
        if (string.IsNullOrWhiteSpace(text) || Suggestions == null)
        {
            SuggestionPopup.IsOpen = false;
            return;
        }
        foreach (object item in Suggestions)
        {
            // Keeps strings that contain the trimmed text, ignoring case, and that are not already
            // chips; non-string items are skipped.
            if (item is string name && !string.IsNullOrWhiteSpace(name) &&
                name.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0 &&
                !Chips.Any(chip => string.Equals(chip, name, StringComparison.OrdinalIgnoreCase)))
            {
                SuggestionList.Items.Add(name);
            }
        }
        SuggestionPopup.IsOpen = SuggestionList.Items.Count > 0;
        // The default highlight on row 0 is not a deliberate pick.
        _suggestionMoved = false;
        if (SuggestionPopup.IsOpen)
            SuggestionList.SelectedIndex = 0;
    }

    private void MoveSuggestion(int delta)
    {
        if (SuggestionList.Items.Count == 0) return;
        // The index is clamped without wrapping: with three items, Down on row 2 stays on row 2
        // and Up on row 0 stays on row 0.
        int next = SuggestionList.SelectedIndex + delta;
        if (next < 0) next = 0;
        if (next >= SuggestionList.Items.Count)
            next = SuggestionList.Items.Count - 1;
        SuggestionList.SelectedIndex = next;
    }

    private void SetInput(string text)
    {
        _writingInput = true;
        try
        {
            Input.Text = text;
            // The caret moves to the end so typing continues after any kept remainder.
            Input.CaretIndex = text.Length;
        }
        finally
        {
            _writingInput = false;
        }
    }

    private void ClearError()
    {
        ErrorText.Text = string.Empty;
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private static bool Same(IList<string>? left, ObservableCollection<string> chips)
    {
        // A null list matches only an empty chip set. Items compare ordinally, so a case change
        // such as 'abc' to 'ABC' still triggers a rebuild.
        if (left == null) return chips.Count == 0;
        if (left.Count != chips.Count) return false;
        for (int i = 0; i < left.Count; i++)
            if (!string.Equals(left[i], chips[i], StringComparison.Ordinal)) return false;
        return true;
    }
}
