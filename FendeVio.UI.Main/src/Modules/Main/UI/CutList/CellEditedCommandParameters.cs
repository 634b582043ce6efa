/*
 * Carries the details of one grid cell edit: the property name, its value before and after, and
 * the row view model it belongs to.
 */
using FendeVio.Modules.Main.UI.CutList;

namespace FendeVio.Modules.Main.UI.CutList;

public class CellEditedCommandParameters
{
    public CellEditedCommandParameters(string propertyName, object oldValue, object newValue, CutListGridItemViewModel itemViewModel)
    {
        PropertyName = propertyName;
        OldValue = oldValue;
        NewValue = newValue;
        ItemViewModel = itemViewModel;
    }

    public string PropertyName { get; }
    public object OldValue { get; }
    public object NewValue { get; }
    public CutListGridItemViewModel ItemViewModel { get; }
}
