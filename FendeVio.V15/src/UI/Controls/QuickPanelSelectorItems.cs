/*
 * Holds a panel number with a selection flag for a COM-visible selector, and raises
 * PropertyChanged when the flag changes. The list type is a plain List that also exposes a
 * non-generic enumerator through IQuickPanelSelectorItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.UI.Controls
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D5D8C129-224C-4178-A015-D0963B9C91DD")]
    public class QuickPanelSelectorItem : IQuickPanelSelectorItem, INotifyPropertyChanged
    {
        private bool _isSelected;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Parameterless constructor needed for COM creation.
        /// </summary>
        public QuickPanelSelectorItem()
        {
        }

        /// <summary>
        /// Copies the number and selection but no event subscribers, so the new item starts without
        /// listeners and the IsSelected assignment here notifies nobody.
        /// </summary>
        public QuickPanelSelectorItem(QuickPanelSelectorItem item)
        {
            PanelNumber = item.PanelNumber;
            IsSelected = item.IsSelected;
        }
        
        public int PanelNumber { get; set; }

        /// <summary>
        /// The event fires only on a real change, so setting the same value again causes no
        /// notification.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }

    public class QuickPanelSelectorItems : List<QuickPanelSelectorItem>, IQuickPanelSelectorItems
    {
        /// <summary>
        /// Returns the List's own enumerator boxed as IEnumerator, so interface callers walk the
        /// items in list order.
        /// </summary>
        System.Collections.IEnumerator IQuickPanelSelectorItems.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
