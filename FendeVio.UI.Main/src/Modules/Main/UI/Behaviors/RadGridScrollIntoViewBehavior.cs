/*
 * Scrolls the attached RadGridView to the object that its DataContext exposes as
 * ScrollIntoViewObject, each time that property raises PropertyChanged. The subscription follows
 * the DataContext: it is added for a context present at attach time and moved from the old context
 * to the new one on each DataContextChanged.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Behaviors;

public class RadGridScrollIntoViewBehavior : Behavior<RadGridView>
{
    private RadGridView Grid => AssociatedObject;
    
    protected override void OnAttached()
    {
        base.OnAttached();

        Grid.DataContextChanged += GridDataContextChanged;
        
        // The DataContext must implement INotifyPropertyChanged, because the cast throws for any
        // other type.
        if (Grid.DataContext != null)
        {
            ((INotifyPropertyChanged)Grid.DataContext).PropertyChanged += DataContextOnPropertyChanged;
        }
    }

    private void GridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue != null)
        {
            ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= DataContextOnPropertyChanged;
        }

        if (e.NewValue != null)
        {
            ((INotifyPropertyChanged)e.NewValue).PropertyChanged += DataContextOnPropertyChanged;
        }
    }

    private void DataContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "ScrollIntoViewObject") return;

        // The value is read by reflection from the sender, so the sender needs a readable property
        // with this exact name; a null value scrolls nothing.
        var objectToScroll = sender.GetType().GetProperty(e.PropertyName).GetValue(sender, null);
        
        if (objectToScroll != null)
        {
            Grid.ScrollIntoView(objectToScroll);
        }
    }
}
