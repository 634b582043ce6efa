/*
 * Holds the quick filter fields and the filter descriptors made from them. InitFilterDescriptors
 * adds one equality descriptor per field to both this list and the grid. The view can then change
 * a descriptor's value, and the grid refilters.
 */
using System.Collections.Generic;
using CalvaVex.MVVM.Dialogs;
using Prism.Mvvm;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.UI.Common.UI.QuickFilter
{
    public class QuickFilterViewModel : BindableBase
    {
        private readonly IMessageDialog _messageDialog;
        private readonly List<FilterField<EnumItem>> _filterableFieldsList;

        public readonly List<FilterDescriptor> FilterDescriptorsList = new List<FilterDescriptor>();

        public QuickFilterViewModel(IMessageDialog messageDialog,
            List<FilterField<EnumItem>> filterableFieldsList)
        {
            _messageDialog = messageDialog;
            _filterableFieldsList = filterableFieldsList;
        }

        public void InitFilterDescriptors(RadGridView gridView)
        {
            // A null field list adds nothing. Calling this twice adds a second descriptor per
            // field to both lists.
            if (FilterableFieldsList != null)
                foreach (var field in FilterableFieldsList)
                {
                    FilterDescriptor descriptor = new FilterDescriptor();
                    descriptor.Member = field.FilterDescriptorMemberName;
                    descriptor.Operator = FilterOperator.IsEqualTo;
                    FilterDescriptorsList.Add(descriptor);
                    // The same instance goes into both lists, so setting its Value from the view
                    // changes the grid's filter directly.
                    gridView.FilterDescriptors.Add(descriptor);
                }
        }

        public List<FilterField<EnumItem>> FilterableFieldsList => _filterableFieldsList;
    }
}
