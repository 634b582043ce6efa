/*
 * Grid column whose filter-row editor is a plain TextBox that filters by substring once typing
 * pauses. Each text change restarts a 250 ms timer, and when the timer fires the column replaces
 * its previously added descriptor in the parent grid with a new contains-style descriptor for the
 * typed text. Setting FilterText writes text back into the last editor that raised a change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace FendeVio.UI.Common.UI
{
    public class CustomGridViewDataColumn : GridViewDataColumn
    {
        /// <summary>
        /// One shared debounce timer, restarted on every keystroke, so only the text present 250 ms
        /// after the last keystroke gets applied.
        /// </summary>
        readonly DispatcherTimer _timer = new DispatcherTimer();

        private string _filter = String.Empty;
        private FilterDescriptor? _lastAppliedDescriptor;
        private TextBox? _textBox;

        public CustomGridViewDataColumn()
        {
            _timer.Tick += OnTimer;
            _timer.Interval = TimeSpan.FromMilliseconds(250);
        }

        public override FrameworkElement CreateFieldFilterEditor()
        {
            var txtEditor = new TextBox { Text = _filter };
            txtEditor.TextChanged += OnFilterEditorTextChanged;
            return txtEditor;
        }

        private void OnTimer(object sender, EventArgs e)
        {
            _timer.Stop();

            var grid = this.ParentOfType<RadGridView>();
            if (grid == null)
            {
                return;
            }

            // Removing the earlier descriptor keeps filters from this column from piling up in the
            // grid on every pause.
            if (_lastAppliedDescriptor != null && grid.FilterDescriptors.Contains(_lastAppliedDescriptor))
            {
                grid.FilterDescriptors.Remove(_lastAppliedDescriptor);
            }

            // For a binding path Name and typed text "ab", the row matches when Name.ToString()
            // contains "ab".
            _lastAppliedDescriptor = new CustomGridViewDataColumnFilterDescriptor(this.DataMemberBinding.Path.Path, _filter);
            grid.FilterDescriptors.Add(_lastAppliedDescriptor);
        }

        void OnFilterEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            _textBox = (TextBox)sender;
            _filter = _textBox.Text;

            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Does nothing until some editor has raised TextChanged, since that is the only place
        /// _textBox is set; writing Text raises TextChanged again, which restarts the timer and
        /// reapplies the filter.
        /// </summary>
        void FilterEdited()
        {
            if (_textBox is not null)
            {
                _textBox.Text = FilterText;
            }
        }

        private string? _filterText;
        public string? FilterText
        {
            get { return _filterText; }
            set
            {
                _filterText = value;
                FilterEdited();
            }
        }
    }
}
