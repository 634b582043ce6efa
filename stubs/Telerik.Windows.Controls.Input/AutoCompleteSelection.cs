// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Input): the auto-complete box's selection
// event the screens handle. The stand-in box raises it when its selected item changes.
using System.Collections;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public partial class RadAutoCompleteBox
    {
        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedItemProperty)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                    e.OldValue == null ? new ArrayList() : new ArrayList { e.OldValue },
                    e.NewValue == null ? new ArrayList() : new ArrayList { e.NewValue }));
            }
        }
    }
}
