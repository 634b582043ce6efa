// Stand-in for Ookii.Dialogs.Wpf: only the members this tree calls.
namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// A folder picker with no window behind it: ShowDialog reports that no folder was chosen, the
    /// same answer as a user pressing Cancel, and SelectedPath keeps what the caller set.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            return false;
        }
    }
}
