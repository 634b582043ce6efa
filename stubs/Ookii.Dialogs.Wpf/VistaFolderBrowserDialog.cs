// Stand-in for Ookii.Dialogs.Wpf: only the members this tree calls. No dialog is shown: ShowDialog
// answers false (cancelled), so callers keep their current folder.
namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }
        public string Description { get; set; }
        public bool UseDescriptionForTitle { get; set; }
        public bool ShowNewFolderButton { get; set; } = true;

        public bool? ShowDialog() => false;
        public bool? ShowDialog(System.Windows.Window owner) => false;
    }
}
