/*
 * Read-only carrier for one finished cell edit: the edited property's name, its values before and
 * after, and the row it belongs to, all fixed when constructed.
 */
namespace FendeVio.Modules.Main.UI.Glass
{
    public class GlassCellEditedCommandParameters
    {
        public GlassCellEditedCommandParameters(string propertyName, object oldValue, object newValue, GlassCutsDataRow itemViewModel)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
            ItemViewModel = itemViewModel;
        }

        public string PropertyName { get; }

        public object OldValue { get; }

        public object NewValue { get; }

        public GlassCutsDataRow ItemViewModel { get; }
    }
}
