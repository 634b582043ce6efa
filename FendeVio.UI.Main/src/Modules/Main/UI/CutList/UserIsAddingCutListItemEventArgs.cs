/*
 * Event data carrying the Part that a user is adding to the cut list. The Part stays settable
 * after construction.
 */
namespace FendeVio.Modules.Main.UI.CutList
{
    public class UserIsAddingCutListItemEventArgs : System.EventArgs
    {
        public Models.Part Part { get; set; }

        public UserIsAddingCutListItemEventArgs(Models.Part part)
        {
            this.Part = part;
        }
    }
}
