using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.UI.Common.Extensions
{
    /// <summary>
    /// Keyboard commands of a grid where Tab (without modifiers) commits the cell being edited
    /// before the grid's own Tab commands run; other keys keep the grid's default commands.
    /// </summary>
    public class RadGridTabCommitsCellEditProvider : DefaultKeyboardCommandProvider
    {
        public RadGridTabCommitsCellEditProvider(GridViewDataControl grid)
            : base(grid)
        {
        }

        public override IEnumerable<ICommand> ProvideCommandsForKey(Key key)
        {
            var commands = base.ProvideCommandsForKey(key).ToList();
            if (key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None)
            {
                commands.Insert(0, RadGridViewCommands.CommitEdit);
            }
            return commands;
        }
    }
}
