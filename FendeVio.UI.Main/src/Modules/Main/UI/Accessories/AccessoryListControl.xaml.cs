/*
 * Adds and trims blank entry rows in the AccessoryParts collection of the bound AccessoryList view
 * model as part selections change. AccessoryList, PartsList and Header are dependency properties
 * with null defaults for the host to set. The selection handler reads and edits
 * AccessoryList.AccessoryParts directly, so AccessoryList must be set before any selection
 * happens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Accessories;

namespace FendeVio.Modules.Main.UI.Accessories
{
    /// <summary>
    /// Interaction logic for AccessoryListControl.xaml
    /// </summary>
    public partial class AccessoryListControl : UserControl
    {
        public AccessoryListControl()
        {
            InitializeComponent();
        }

        public AccessoryListViewModel AccessoryList
        {
            get => (AccessoryListViewModel) GetValue(AccessoryListProperty);
            set => SetValue(AccessoryListProperty, value);
        }

        public static readonly DependencyProperty AccessoryListProperty = DependencyProperty.Register("AccessoryList", typeof(AccessoryListViewModel), typeof(AccessoryListControl),
            new PropertyMetadata(default(AccessoryListViewModel)));

        public IEnumerable<Part> PartsList
        {
            get => (IEnumerable<Part>) GetValue(PartsListProperty);
            set => SetValue(PartsListProperty, value);
        }

        public static readonly DependencyProperty PartsListProperty = DependencyProperty.Register("PartsList", typeof(IEnumerable<Part>), typeof(AccessoryListControl),
            new PropertyMetadata(default(IEnumerable<Part>)));

        public string Header
        {
            get => (string) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        // Using a DependencyProperty as the backing store for Header.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(AccessoryListControl),
            new PropertyMetadata(default(string))); 

        /// <summary>
        /// Appends a new blank row only when the list is non-empty and its last row already has a
        /// part number, so filling in the last row opens a fresh one. An empty list gets nothing
        /// here. Throws NullReferenceException if AccessoryList is unset.
        /// </summary>
        private void PartAutoCompleteBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AccessoryList.AccessoryParts.Count > 0 &&
                AccessoryList.AccessoryParts.Last().PartNumber != null)
            {
                if (e.AddedItems.Count > 0 &&
                    e.AddedItems[0] is Part)
                {
                    var part = e.AddedItems[0] as Part;
                    var ap = new AccessoryListPartViewModel();
                    if(part != null)
                        AccessoryList.AccessoryParts.Add(ap);
                }
                else
                {
                    AccessoryList.AccessoryParts.Add(new AccessoryListPartViewModel());
                }
            }
            // Then trims the end: while the row before the last has no part number, the last row
            // is removed. Example: rows with part numbers A, null, null lose the final row,
            // leaving A followed by one blank row.
            while (AccessoryList.AccessoryParts.Count > 1 &&
                   AccessoryList.AccessoryParts[AccessoryList.AccessoryParts.Count - 2].PartNumber == null)
            {
                AccessoryList.AccessoryParts.RemoveAt(AccessoryList.AccessoryParts.Count - 1);
            }
        }
    }
}
