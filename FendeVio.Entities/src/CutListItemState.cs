using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    public enum CutListItemState
    {
        /// <summary>
        /// Records whether a cut line was produced automatically, edited, or entered by hand.
        /// </summary>
        Generated, Modified, Added, Deleted,
        // The state FendeVio.Controls' cut list views give a row being inserted.
        Insert
    }
}
