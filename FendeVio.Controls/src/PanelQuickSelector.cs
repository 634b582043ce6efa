/*
 * Builds a panel picker whose items each carry a panel number and a selected flag, and raises one
 * control-level SelectedPanelsChanged whenever any item's IsSelected changes. Assigning
 * SelectablePanels triggers the property-changed callback, which unhooks the item handlers from
 * the old collection and hooks them onto the new one. Each item turns its own IsSelected
 * dependency-property change into a plain .NET event, and the control forwards that event with
 * empty EventArgs, so listeners must read the items themselves to learn which panels are selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls
{
    public class PanelQuickSelector : Control
    {
        /// <inheritdoc />
        static PanelQuickSelector()
        {
            SelectablePanelsProperty = DependencyProperty.Register(
                "SelectablePanels",
                typeof(IEnumerable<PanelQuickSelectorItem>),
                typeof(PanelQuickSelector),
                new PropertyMetadata(null, SelectablePanelsChangedEvent));
            // Points WPF's default-style lookup at this type, so the control takes its template
            // from the theme style keyed to PanelQuickSelector and not from Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelQuickSelector), new FrameworkPropertyMetadata(typeof(PanelQuickSelector)));
        }

        public event EventHandler<EventArgs> SelectedPanelsChanged;

        public static readonly DependencyProperty SelectablePanelsProperty;
        public IEnumerable<PanelQuickSelectorItem> SelectablePanels
        {
            get => (IEnumerable<PanelQuickSelectorItem>)GetValue(SelectablePanelsProperty);
            set => SetValue(SelectablePanelsProperty, value);
        }

        /// <summary>
        /// Subscriptions are made once per assignment, from the items the enumerable yields at that
        /// moment. Items added to the same collection later are not hooked. Setting the property to
        /// null only unhooks the old items.
        /// </summary>
        private static void SelectablePanelsChangedEvent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as PanelQuickSelector;
            if (container != null)
            {
                var oldValue = e.OldValue as IEnumerable<PanelQuickSelectorItem>;
                if (oldValue != null)
                {
                    foreach (var panelQuickSelectorItem in oldValue)
                    {
                        panelQuickSelectorItem.IsSelectedPropertyChanged -= container.OnItemSelected;
                    }
                }
                var newValue = e.NewValue as IEnumerable<PanelQuickSelectorItem>;
                if (newValue != null)
                {
                    foreach (var panelQuickSelectorItem in newValue)
                    {
                        panelQuickSelectorItem.IsSelectedPropertyChanged += container.OnItemSelected;
                    }
                }
            }
        }

        private void OnItemSelected(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new empty EventArgs is sent on each change; the event does not say which item
            // changed or what its new value is.
            SelectedPanelsChanged?.Invoke(this, new EventArgs());
        }
    }


    public class PanelQuickSelectorItem : DependencyObject
    {
        /// <inheritdoc />
        public PanelQuickSelectorItem(int panelNumber, bool isSelected)
        {
            PanelNumber = panelNumber;
            // Index is a zero-based copy taken once, so panel 1 gives Index 0. Setting PanelNumber
            // later does not update it.
            Index = PanelNumber - 1;
            // Passing false changes nothing from the default, so no change callback runs. Passing
            // true does run the callback, but no handler can be attached yet, so nothing is
            // raised.
            IsSelected = isSelected;
        }

        public event EventHandler<System.ComponentModel.PropertyChangedEventArgs> IsSelectedPropertyChanged;

        public int Index { get; set; }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected", 
                typeof(bool), 
                typeof(PanelQuickSelectorItem), 
                new PropertyMetadata(false, OnIsSelectedPropertyChanged)
            );
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        private static void OnIsSelectedPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (PanelQuickSelectorItem) (object) d;
            // The callback runs only when the stored value actually changes, so setting IsSelected
            // to its current value raises nothing.
            obj.IsSelectedPropertyChanged?.Invoke(obj, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
        }

        public static readonly DependencyProperty PanelNumberProperty =
            DependencyProperty.Register(
                "PanelNumber",
                typeof(int),
                typeof(PanelQuickSelectorItem),
                new PropertyMetadata(0)
            );
        public int PanelNumber
        {
            get { return (int)GetValue(PanelNumberProperty); }
            set { SetValue(PanelNumberProperty, value); }
        }
    }
}
