namespace FendeVio.Modules.Main.UI.Editor.MenuSearch;

/// <summary>
/// Match-tier ladder (smallest → highest). Tiers 2–6 require a real lexical signal; tier 1 alone
/// is suppressed at the service layer when the query is multi-token (every token must lexically hit
/// some indexed haystack). This way "ashcan garbage trashcan" surfaces nothing rather than seating
/// somewhere forever because every folder path happens to contain "Standard".
/// </summary>
public enum MenuMatchTier
{
	/// <summary>
	/// Tiers are compared by numeric value, so the order of these values is the ranking.
	/// </summary>
	None = 0,
	/// <summary>
	/// Matches only on the folder path; for multi-token queries it is dropped, as described above.
	/// </summary>
	PathOnly = 1,
	TagFuzzy = 2,
	HeaderFuzzy = 3,
	TagExact = 4,
	HeaderPrefix = 5,
	HeaderExact = 6,
}
