namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// Represents the update catalog that stores <see cref="GridLayoutUpdate"/> instances.
    /// </summary>
    public interface IGridLayoutUpdateCatalog
    {
        /// <summary>
        /// Returns the latest update for the provided grid key.
        /// </summary>
        /// <param name="gridKey"></param>
        GridLayoutUpdate GetLatestFor(string gridKey);

        /// <summary>
        /// Returns the latest version for the provided grid key.
        /// </summary>
        /// <param name="gridKey"></param>
        int? GetLatestVersionFor(string gridKey);
    }
}
