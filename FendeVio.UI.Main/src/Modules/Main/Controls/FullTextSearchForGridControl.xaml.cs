/*
 * Search box whose SearchText feeds a single Telerik GridViewSearchFilterDescriptor.
 * CreateFilterDescriptor must be called with the target RadGridView; it builds the descriptor's
 * column filters and adds the descriptor to that grid's FilterDescriptors. After that, each
 * SearchText change updates the descriptor's Value and so the grid's filtering.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.Controls
{
    public partial class FullTextSearchForGridControl : RadWatermarkTextBox
    {
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(FullTextSearchForGridControl), new UIPropertyMetadata(string.Empty, OnSearch));

        private readonly GridViewSearchFilterDescriptor _searchFilterDescriptor = new GridViewSearchFilterDescriptor();

        public FullTextSearchForGridControl()
        {
            InitializeComponent();
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public void CreateFilterDescriptor(RadGridView picker)
        {
            // Builds the filters from the grid's columns as they are at call time.
            _searchFilterDescriptor.CreateFilterDescriptors(picker.Columns);
            picker.FilterDescriptors.Add(_searchFilterDescriptor);
        }

        /// <summary>
        /// The new text replaces the descriptor's search value; a value that is not a string
        /// becomes null.
        /// </summary>
        private static void OnSearch(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((FullTextSearchForGridControl)sender)._searchFilterDescriptor.Value = args.NewValue as string;
        }
    }
}
