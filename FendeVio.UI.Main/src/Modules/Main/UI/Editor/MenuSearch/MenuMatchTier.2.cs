namespace FendeVio.Modules.Main.UI.Editor.MenuSearch
{
    /// <summary>
    /// Tiers of the menu-search match cascade. A higher value means a better match.
    /// </summary>
    public enum MenuMatchTier
    {
        /// <summary>No match.</summary>
        None = 0,

        /// <summary>Path-only hit.</summary>
        PathOnly = 1,

        /// <summary>Fuzzy hit on a sections/tags keyword.</summary>
        TagFuzzy = 2,

        /// <summary>Fuzzy hit on an item header.</summary>
        HeaderFuzzy = 3,

        /// <summary>Exact match on a sections/tags keyword.</summary>
        TagExact = 4,

        /// <summary>Prefix match on an item header.</summary>
        HeaderPrefix = 5,

        /// <summary>Exact match on an item header.</summary>
        HeaderExact = 6,
    }
}
