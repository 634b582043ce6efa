// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the current item of the grid's
// items (kept by the WPF item collection) and the scroll call with a failure callback.
using System;
using System.Windows;

namespace Telerik.Windows.Controls.GridView
{
    public partial class DataItemCollection
    {
        public object CurrentItem => _items.CurrentItem;

        public bool MoveCurrentToPosition(int position) => _items.MoveCurrentToPosition(position);
    }

    public partial class GridViewDataControl
    {
        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback, Action scrollFailedCallback) => ScrollIntoView(item);
    }
}
