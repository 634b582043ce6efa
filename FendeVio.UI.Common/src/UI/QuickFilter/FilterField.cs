/*
 * One quick filter field: its header, the grid member it filters, its enum type and choices, and
 * the selected value, where -1 means none.
 */
using System;
using System.Collections.ObjectModel;

namespace FendeVio.UI.Common.UI.QuickFilter
{
    public class FilterField<T>
    {
        public string Header { get; set; }
        public string FilterDescriptorMemberName { get; set; }
        public ObservableCollection<T> Items { get; set; }
        public Type Type { get; set; }
        public int SelectedValue { get; set; } = -1;
    }
}
