using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Commands;

namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// An entry of a context menu built in code: its header, whether it can be chosen, and the
    /// entries of its submenu.
    /// </summary>
    public class ContextMenuItem
    {
        public ContextMenuItem(string header)
        {
            Header = header;
        }

        public string Header { get; }

        public bool IsEnabled { get; set; } = true;

        public ObservableCollection<ContextMenuItem> SubItems { get; set; } = new ObservableCollection<ContextMenuItem>();

        public virtual ICommand Command => null;
    }

    /// <summary>An entry that runs its action on the item it was built for when chosen.</summary>
    public class ContextMenuItem<T> : ContextMenuItem
    {
        private readonly Action<T> _execute;

        public ContextMenuItem(string header, T item, Action<T> execute) : base(header)
        {
            Item = item;
            _execute = execute;
        }

        public T Item { get; }

        public override ICommand Command => _execute == null ? null : new DelegateCommand(() => _execute(Item));
    }
}
