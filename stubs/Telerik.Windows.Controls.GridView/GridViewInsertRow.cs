// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): only the members this tree uses.
// The insert row's switch is kept as data; the stand-in grid draws no insert row.
using System.Windows;

namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewDataControl
    {
        public static readonly DependencyProperty ShowInsertRowProperty =
            DependencyProperty.Register(nameof(ShowInsertRow), typeof(bool), typeof(GridViewDataControl));

        public bool ShowInsertRow
        {
            get => (bool)GetValue(ShowInsertRowProperty);
            set => SetValue(ShowInsertRowProperty, value);
        }
    }
}
