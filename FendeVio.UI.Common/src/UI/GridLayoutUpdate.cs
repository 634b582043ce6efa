namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// A single recorded change to a grid's layout defaults.
    /// </summary>
    /// <remarks>
    /// Authored compiled-in inside GridLayoutUpdateCatalog.COMPILED_UPDATES.
    /// UpdateVersion must increase monotonically for each GridKey and never be
    /// reused or edited. Semantics of a move are "place ColumnUniqueName
    /// immediately after AfterUniqueName".
    /// </remarks>
    public class GridLayoutUpdate
    {
        /// <summary>The logical grid name the service is initialized with, e.g. "EntrancesListView"/"DoorLeavesPickerView"/"DoorFramesPickerView". Not a file path.</summary>
        public string GridKey { get; set; }
        /// <summary>
        /// Compared against the layout's AppliedUpdateVersion; only the highest version per GridKey
        /// is ever applied.
        /// </summary>
        public int    UpdateVersion    { get; set; }

        /// <summary>The column to move, referenced by its unique name (e.g. "Handing").</summary>
        public string ColumnUniqueName { get; set; }

        /// <summary>Place ColumnUniqueName directly after this column.</summary>
        public string AfterUniqueName { get; set; }

        /// <summary>
        /// Why the default changed. Not used by the move logic; it documents
        /// the change for later review.
        /// </summary>
        public string Reason { get; set; }
    }
}
