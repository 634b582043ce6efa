namespace FendeVio.Modules.Main.UI.Finishes
{
    /// <summary>
    /// Text shown when unsaved edits are pending: the message and the label
    /// of the save choice.
    /// </summary>
    public record UnsavedEditPrompt(string Message, string SaveLabel);
}
