using System.Windows.Input;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// A button shown over the elevation drawing while a selection behaviour is active
    /// ("All", "Odd", "Even", "None", "Deselect"), running the behaviour's command.
    /// </summary>
    public class DrawingSelectionButton
    {
        public DrawingSelectionButton(string text, ICommand command)
        {
            Text = text;
            Command = command;
        }

        public string Text { get; }

        public ICommand Command { get; }
    }
}
