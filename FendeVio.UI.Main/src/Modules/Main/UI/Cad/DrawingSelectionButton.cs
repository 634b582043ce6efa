using System.Windows.Input;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// A button shown over the elevation drawing while a selection behaviour is active
    /// ("All", "Odd", "Even", "None", "Deselect"), running the behaviour's command; the button
    /// last used stays checked.
    /// </summary>
    public class DrawingSelectionButton : BindableBase
    {
        private bool _isChecked;

        public DrawingSelectionButton(string name, ICommand command)
        {
            Name = name;
            Command = command;
        }

        public string Name { get; }

        public ICommand Command { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
    }
}
