/*
 * Base class that raises PropertyChanged through OnPropertyChanged, so WPF bindings to derived
 * view models refresh after a change.
 */
using System.ComponentModel;

namespace FendeVio.App
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
