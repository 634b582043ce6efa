/*
 * Shows a list of selectable panels and raises SelectedItemsChanged whenever a listed item reports
 * an IsSelected change. SetItems wraps each source item in a new item, subscribes to it and binds
 * the list. GetItems returns new items built from the bound ones, so SetItems must run first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using FendeVio.UI.Controls;

namespace FendeVio.Controls.ToolTabs
{
    /// <summary>
    /// Interaction logic for QuickPanelSelector.xaml
    /// </summary>
    public partial class QuickPanelSelector : UserControl
    {
        public event System.EventHandler SelectedItemsChanged;
        public QuickPanelSelector()
        {
            InitializeComponent();
        }

        public void SetItems(QuickPanelSelectorItems sourceItems)
        {
            if (ListControl.ItemsSource != null)
            {
                // Detaching from the previous items stops them from raising SelectedItemsChanged
                // after they are replaced. The cast assumes that this method set ItemsSource.
                UnsubscribeAndClear((List<QuickPanelSelectorItem>)ListControl.ItemsSource);
            }
            List<QuickPanelSelectorItem> wrappedItems = new List<QuickPanelSelectorItem>();
            foreach(QuickPanelSelectorItem item in sourceItems)
            {
                QuickPanelSelectorItem wrapper = new QuickPanelSelectorItem(item);
                wrapper.PropertyChanged += OnItemPropertyChanged;
                wrappedItems.Add(wrapper);
            }
            this.ListControl.ItemsSource = wrappedItems;
        }

        private void UnsubscribeAndClear(List<QuickPanelSelectorItem> items)
        {
            foreach (QuickPanelSelectorItem item in items)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A panel selected or unselected is reported (IsSelected is the one property an item
            // raises changes for).
            if(e.PropertyName == "IsSelected")
            {
                // Call the events subscribers
                SelectedItemsChanged?.Invoke(this, new System.EventArgs());
            }
        }

        public QuickPanelSelectorItems GetItems()
        {
            QuickPanelSelectorItems items = new QuickPanelSelectorItems();
            // Each returned item is newly constructed, so the caller receives instances separate
            // from the bound list. A null ItemsSource makes this foreach throw.
            foreach(QuickPanelSelectorItem item in (List<QuickPanelSelectorItem>)ListControl.ItemsSource)
            {
                items.Add(new QuickPanelSelectorItem(item));
            }
            return items;
        }
    
    }
}
