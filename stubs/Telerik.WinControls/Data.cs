// Stand-in for Telerik UI for WinForms (Telerik.WinControls.Data): only the members this tree calls.
// The descriptors are held for the grid; the stand-in grid neither filters, sorts nor groups by them.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Telerik.WinControls.Data
{
    public class SortDescriptor
    {
        public SortDescriptor()
        {
        }

        public SortDescriptor(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }
    }

    public class GroupDescriptor
    {
        public GroupDescriptor()
        {
        }

        public GroupDescriptor(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; set; }
    }

    public class FilterDescriptor
    {
        public string PropertyName { get; set; }

        public object Value { get; set; }
    }

    public class SortDescriptorCollection : Collection<SortDescriptor>
    {
    }

    public class GroupDescriptorCollection : Collection<GroupDescriptor>
    {
    }

    public class FilterDescriptorCollection : Collection<FilterDescriptor>
    {
    }
}
