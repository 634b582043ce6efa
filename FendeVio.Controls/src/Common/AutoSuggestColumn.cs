/*
 * Defines a RadGridView column that shows a value as plain text and edits it with a
 * RadAutoSuggestBox. The column's Text property carries a binding rather than a value. Both cell
 * builders read the path of the binding set on Text and rebind that path, two-way, against the
 * cell's own data item. The editor gets its suggestions from the DataContext of the nearest
 * UserControl, and its text changes are re-raised through the column's TextChanged event.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.AutoSuggestBox;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Controls.Common
{
    public class AutoSuggestColumn : GridViewBoundColumnBase
    {
        /// <summary>
        /// Raised for every text change in any edit box this column creates, with that
        /// RadAutoSuggestBox as the sender.
        /// </summary>
        public event EventHandler<Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs> TextChanged;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoSuggestColumn), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(AutoSuggestColumn), new PropertyMetadata(null));

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public static readonly DependencyProperty TextMemberPathProperty =
                   DependencyProperty.Register("TextMemberPath", typeof(string), typeof(AutoSuggestColumn), new PropertyMetadata(null));

        public string TextMemberPath
        {
            get { return (string)GetValue(TextMemberPathProperty); }
            set { SetValue(TextMemberPathProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
                  DependencyProperty.Register("Text", typeof(string), typeof(AutoSuggestColumn), new PropertyMetadata(null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
                  DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutoSuggestColumn), new PropertyMetadata(null));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Cell elements are used to visualize the underlying data.
        /// </summary>
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            // A TextBlock already in the cell is returned as it is and keeps its existing binding;
            // only a newly created one gets bound here.
            TextBlock element = cell.Content as TextBlock;

            if (element == null)
            {
                element = new TextBlock();
                // If Text on the column is bound to Name, this binds the TextBlock to Name on the
                // row item, not to the column's own Text value.
                element.SetBinding(TextBlock.TextProperty, CreateBinding(BindingOperations.GetBinding(this, TextProperty)?.Path.Path));
            }

            return element;
        }

        /// <summary>
        /// Cell editor elements are used to update the underlying data.
        /// </summary>
        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            RadAutoSuggestBox suggestBox = new RadAutoSuggestBox();
            // A new editor is built on each call, and its theme, hidden buttons, empty-result text
            // and minimum drop-down width are fixed here rather than taken from the column.
            suggestBox.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            suggestBox.ClearButtonVisibility = ClearButtonVisibility.Collapsed;
            suggestBox.QueryButtonVisibility = Visibility.Collapsed;
            suggestBox.NoResultsContent = "No Matches";
            suggestBox.MinDropDownWidth = 140;
            // The member paths and the item template are copied once, at creation, so later
            // changes to them on the column reach only editors created afterwards.
            suggestBox.TextMemberPath = TextMemberPath;
            suggestBox.DisplayMemberPath = DisplayMemberPath;
            // TwoWay with PropertyChanged writes each keystroke straight back to the row item's
            // bound member.
            suggestBox.SetBinding(RadAutoSuggestBox.TextProperty, CreateBinding(BindingOperations.GetBinding(this, TextProperty)?.Path?.Path));
            suggestBox.TextChanged += SuggestBox_TextChanged;
            suggestBox.ItemTemplate = ItemTemplate;

            // Searches upward for the first UserControl ancestor and binds to Suggestions on its
            // DataContext; if no ancestor is found, ItemsSource gets no value from this binding.
            var binding = new Binding("DataContext.Suggestions");
            binding.RelativeSource = new RelativeSource()
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(UserControl)
            };

            suggestBox.SetBinding(RadAutoSuggestBox.ItemsSourceProperty, binding);

            return suggestBox;
        }

        private Binding CreateBinding(string property)
        {
            return new Binding(property)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        void SuggestBox_TextChanged(object sender, Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs e)
        {
            TextChanged?.Invoke(sender, e);
        }

        public override object GetNewValueFromEditor(object editor)
        {
            // The editor's text is itself the new cell value and is passed on without conversion.
            return (editor as RadAutoSuggestBox).Text;
        }
    }
}
