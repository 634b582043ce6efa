/*
 * Grid column with width and its limits fixed at zero, so it takes no visible space.
 */
using Telerik.Windows.Controls;

namespace FendeVio.UI.Common.UI
{
    public class DummyGridColumn : GridViewColumn
    {
        public DummyGridColumn()
        {
            this.Width = 0;
            this.MaxWidth = 0;
            this.MinWidth = 0;
        }
    }
}
