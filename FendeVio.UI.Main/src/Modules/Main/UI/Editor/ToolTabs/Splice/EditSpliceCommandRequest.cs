/*
 * Carries a splice command into the add view when editing, so that view can start from the
 * existing command.
 */
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;

public class EditSpliceCommandRequest
{
    public EditSpliceCommandRequest(SpliceCommand spliceCommand)
    {
        // The command is held by reference, not copied.
        SpliceCommand = spliceCommand;
    }

    public SpliceCommand SpliceCommand { get; }
}
