using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    /// <summary>Makes cut list lines from the user's changes of a job's cut list.</summary>
    public static class CutListItemMapping
    {
        /// <summary>
        /// The cut list line a user's change stands for, made in the given finish and attached to
        /// its elevation (as the generator's merge attaches them).
        /// </summary>
        public static CutListItem FromModification(CutListModification modification, Finish finish, Elevation elevation)
        {
            return new CutListItem(modification)
            {
                Finish = finish,
                Elevation = elevation,
            };
        }
    }
}
