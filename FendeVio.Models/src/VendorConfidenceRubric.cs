/*
 * Defines the vendor confidence rubric as static data: eleven criteria in three categories, each
 * with scored anchor texts, plus display names, letters and descriptions for categories. Lookups
 * go through CanonicalCriterionId, which trims an id, upper-cases its letter and checks it against
 * the ById dictionary. Find and Get build on that, and TryValidateValue uses Find before checking
 * the score range. All data is built during static initialisation in declaration order,
 * PercentBandOptions, then Criteria, then ById, and that order must be kept.
 */
using FendeVio.Models.Json;

namespace FendeVio.Models;

/// <summary>
/// The full vendor-quality criterion set: the A/B/C taxonomy, each criterion's anchors, and lookup
/// of a criterion by its id.
///
/// A criterion is named by its id, not by an ordinal into a list, so dropping or adding a criterion
/// cannot quietly re-point a score at a different one.
/// </summary>
public static class VendorConfidenceRubric
{
    public const string Version = "0.5";

    /// <summary>
    /// Inclusive bounds that TryValidateValue enforces; every anchor in Criteria lies within them,
    /// from 0 to 10.
    /// </summary>
    public const double MinScore = 0;
    public const double MaxScore = 10;

    /// <summary>
    /// Display name per category; any enum value not listed, such as one cast from an out-of-range
    /// int, throws ArgumentOutOfRangeException. Accuracy and Currency have names here although no
    /// criterion in Criteria uses them, so ActiveCategories leaves them out.
    /// </summary>
    public static string CategoryName(VendorConfidenceCategory category) => category switch
    {
        VendorConfidenceCategory.Relationship => "Vendor Engagement",
        VendorConfidenceCategory.Pricing => "Pricing",
        VendorConfidenceCategory.Completeness => "Catalog completeness",
        VendorConfidenceCategory.Accuracy => "Accuracy",
        VendorConfidenceCategory.Currency => "Currency",
        _ => throw new ArgumentOutOfRangeException(nameof(category)),
    };

    /// <summary>
    /// Derives the letter from the enum's numeric value counted from 'A', so a category whose value
    /// is 2 gives 'C'; the letter follows the enum's numbering, not the hand-written ids in
    /// Criteria.
    /// </summary>
    public static char CategoryLetter(VendorConfidenceCategory category) =>
        (char)('A' + (int)category);

    /// <summary>
    /// Only Relationship and Pricing have a description; every other category returns null, so
    /// callers must handle a missing text.
    /// </summary>
    public static string? CategoryDescription(VendorConfidenceCategory category) => category switch
    {
        VendorConfidenceCategory.Relationship =>
            "Vendor engagement is a very important indicator of catalog quality. An unengaged vendor "
            + "typically means the quality of a catalog will be subpar. If you want a better catalog, "
            + "talk to your sales rep about how better engagement with CALVOBEX reduce friction to ordering "
            + "material with them.",

        VendorConfidenceCategory.Pricing =>
            "Pricing is a critical part of a catalog for most users, allowing for quick turnaround on "
            + "estimates when it's provided. While you can still get material lists without pricing, "
            + "A catalog is much more useful when pricing is provided, and current.",
        _ => null,
    };

    /// <summary>
    /// Builds the common five-anchor scale at 0, 2.5, 5, 7.5 and 10, pairing each argument in order
    /// with its score; A1 uses six anchors at steps of 2 instead.
    /// </summary>
    private static IReadOnlyList<CriterionOption> FivePoint(string zero, string two5, string five, string seven5, string ten) =>
    [
        new(0,    zero),
        new(2.5,  two5),
        new(5,    five),
        new(7.5,  seven5),
        new(10,   ten),
    ];

    // ---- case-insensitive id lookup ---------------------------------------------------------

    /// <summary>
    /// Normalise a criterion id to the canonical single uppercase-letter-plus-digits form
    /// (<c>"a1"</c> → <c>"A1"</c>), or null when it is not a criterion of this rubric.
    /// </summary>
    public static string? CanonicalCriterionId(string? id)
    {
        // Null, empty or blank ids are rejected before any trimming or lookup.
        if (string.IsNullOrWhiteSpace(id)) return null;
        var trimmed = id.Trim();
        // An id needs a letter and at least one digit, so "A" alone is rejected.
        if (trimmed.Length < 2) return null;

        // Upper-casing only the letter is what makes lookup case-insensitive, since ById compares
        // ordinally: " c3 " trims to "c3" and becomes "C3".
        var letter = char.ToUpperInvariant(trimmed[0]);
        if (letter < 'A' || letter > 'Z') return null;

        // char.IsDigit also accepts non-ASCII decimal digits; such an id passes this loop but
        // fails the dictionary check below, so it still yields null.
        for (var i = 1; i < trimmed.Length; i++)
        {
            if (!char.IsDigit(trimmed[i])) return null;
        }

        // Joins the upper-cased letter to the digits as typed, so "c07" becomes "C07", which is
        // not a key and returns null; leading zeros do not match.
        var canonical = letter + trimmed[1..];
        return ById.ContainsKey(canonical) ? canonical : null;
    }

    /// <summary>
    /// Resolve a criterion id to its definition, ignoring case, or null when it is not a criterion
    /// of this rubric.
    /// </summary>
    public static CriterionDefinition? Find(string? id)
    {
        // Normalises first, then looks up; a null canonical id short-circuits, so TryGetValue
        // never receives null.
        var canonical = CanonicalCriterionId(id);
        return canonical is not null && ById.TryGetValue(canonical, out var definition)
            ? definition
            : null;
    }

    /// <summary>
    /// Resolve a criterion id, ignoring case. Throws <see cref="ArgumentException"/> for an id that
    /// is not a criterion of this rubric.
    /// </summary>
    public static CriterionDefinition Get(string id) =>
        Find(id) ?? throw new ArgumentException($"'{id}' is not a vendor quality criterion id.", nameof(id));

    /// <summary>
    /// Lazily filters Criteria and keeps its declared order; a category with no criteria yields an
    /// empty sequence.
    /// </summary>
    public static IEnumerable<CriterionDefinition> InCategory(VendorConfidenceCategory category) =>
        Criteria.Where(c => c.Category == category);

    /// <summary>Distinct categories that actually have criteria, in category order.</summary>
    public static IEnumerable<VendorConfidenceCategory> ActiveCategories() =>
        Criteria.Select(c => c.Category).Distinct().OrderBy(c => c);

    /// <summary>
    /// Validate a value against the criterion's value domain: a real number between 0 and 10.
    ///
    /// The anchored options are grading <i>guidance</i>, not a whitelist — a catalog can be near the
    /// top of one anchor's band and still not meet the next.
    /// </summary>
    public static bool TryValidateValue(string criterionId, double value, out string? error)
    {
        // Cleared first so that a successful call leaves error null.
        error = null;

        // The id check runs before the range check, so an unknown id with an out-of-range score
        // reports only the id error.
        if (Find(criterionId) is null)
        {
            error = $"'{criterionId}' is not a vendor quality criterion.";
            return false;
        }

        // Both bounds are inclusive: 0 and 10 pass, while -0.1 and 10.5 fail. Values between
        // anchors, such as 6.3, are accepted because the anchors are guidance, not a list of
        // allowed scores.
        if (value < MinScore || value > MaxScore)
        {
            error = $"Scores must be between {MinScore} and {MaxScore}.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Maps the share of parts meeting a criterion onto the five-point scale; for example, 72%
    /// falls in 70% – 94% and scores 7.5. B1, B2 and C1–C4 all share this one list. It must stay
    /// declared above Criteria, because static fields initialise in text order and Criteria would
    /// otherwise capture a null list.
    /// </summary>
    public static readonly IReadOnlyList<CriterionOption> PercentBandOptions =
    [
        new(0,    "Less than 10%"),
        new(2.5,  "10% – 39%"),
        new(5,    "40% – 69%"),
        new(7.5,  "70% – 94%"),
        new(10, "95% or more")
    ];

    // ---- the criterion set ------------------------------------------------------------------

    /// <summary>
    /// The criteria, in order.
    /// </summary>
    public static readonly IReadOnlyList<CriterionDefinition> Criteria =
    [
        new(
            "A1",
            VendorConfidenceCategory.Relationship,
            "Engagement level",
            "How actively the vendor works with CALVOBEX. Score the highest anchor whose conditions are fully met.",
            [
                new(0, "Vendor does not want to work with CALVOBEX"),
                new(2, "No active role and no specific contact"),
                new(4, "No active role, but provides a contact for CALVOBEX to communicate with"),
                new(6, "Vendor checks in on rare occasions to keep CALVOBEX up to date"),
                new(8, "Single contact and either meets at least quarterly, or the contact manages the public catalog in CALVOBEX directly without much feedback from CALVOBEX"),
                new(10, "All of: multiple contacts, regular scheduled meetings keeping information current, vendor sometimes updates the catalog in CALVOBEX directly, vendor tests the output of configured systems"),
            ]),

        new(
            "A2",
            VendorConfidenceCategory.Relationship,
            "Responsiveness to corrections",
            "Typical turnaround from CALVOBEX reporting a data issue to the vendor confirming or resolving it.",
            FivePoint(
                "No response, or no way to report issues",
                "Typically more than 30 days, or CALVOBEX has to chase repeatedly",
                "Typically within 2 weeks",
                "Typically within 1 week",
                "Typically within 2 business days, and the vendor confirms the resolution")),

        new(
            "A3",
            VendorConfidenceCategory.Relationship,
            "Advance notice of product changes",
            "When CALVOBEX learns of new, revised and discontinued products and price changes.",
            FivePoint(
                "CALVOBEX learns of changes only after users hit problems",
                "CALVOBEX learns of changes from public announcements or a new catalog",
                "Vendor notifies CALVOBEX of major changes after release",
                "Vendor notifies CALVOBEX at or just before release",
                "Vendor gives at least 30 days' notice of new, revised and discontinued products, and shares data for new products before release")),

        new(
            "B1",
            VendorConfidenceCategory.Pricing,
            "Coverage",
            "Share of quotable parts that have a list price. Framing System parts are weighed more heavily than door parts due to the complex nature and customization of doors. Some allowance is made for specialized parts marked quote-only, but too many quote-only parts will count against this score.",
            PercentBandOptions),

        new(
            "B2",
            VendorConfidenceCategory.Pricing,
            "Freshness",
            "Share of priced parts whose price was set or confirmed within the last 12 months.",
            PercentBandOptions),

        // ---- Catalog completeness -------------------------------------------------------------

        new(
            "C1",
            VendorConfidenceCategory.Completeness,
            "Part coverage",
            "High scores indicate few or no missing parts compared to the vendor's standard catalog of parts.",
            PercentBandOptions),

        new(
            "C2",
            VendorConfidenceCategory.Completeness,
            "Part completeness",
            "High scores indicate part information is accurate and includes thumbnails, weight, and/or other optional properties.",
            PercentBandOptions),

        new(
            "C3",
            VendorConfidenceCategory.Completeness,
            "Framing systems coverage",
            "High scores indicate few or no missing systems compared to the vendor's standard catalog.",
            PercentBandOptions),

        new(
            "C4",
            VendorConfidenceCategory.Completeness,
            "Framing systems completeness",
            "High scores indicate framing system information is accurate and includes most common components, and the vendor publicly provides materials such as instructions to verify accuracy.",
            PercentBandOptions),

        // ---- C5/C6: door & door-frame completeness ----------------------------------------------

        new(
            "C5",
            VendorConfidenceCategory.Completeness,
            "Door & door frame coverage",
            "High scores indicate few or no missing door and door frame configurations compared to the vendor's standard catalog.",
            FivePoint(
                "Little or no door and frame content in the catalog",
                "Only a few door series or packages; most options missing",
                "Several series present but many common options or packages absent",
                "Standard door packages and series are included with common options",
                "Nearly all door series are preconfigured with common options")),

        new(
            "C6",
            VendorConfidenceCategory.Completeness,
            "Door & door frame completeness",
            "Accuracy and depth of door and door-frame catalog data (parts, typical hardware options, gaps, profiles, glass bites, etc).",
            FivePoint(
                "Door content is missing, wrong, or unusable",
                "Major gaps in parts or options; configurations often incomplete",
                "Usable for common cases but many modifiers or details missing",
                "Standard door packages are accurate with proper parts, but may have some missing details such as gaps and glass bites",
                "Catalog includes most options/modifiers and vendor hardware; preconfigured systems have correct gaps, glass bites, etc. for their specified options")),
    ];

    /// <summary>
    /// Built from Criteria, so it must stay below it: static initialisers run top to bottom, and
    /// ToDictionary on a still-null list would fail type initialisation. A duplicate id in Criteria
    /// throws during this build and makes the whole class unusable. The ordinal comparer needs the
    /// uppercase form that CanonicalCriterionId produces.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, CriterionDefinition> ById =
        Criteria.ToDictionary(c => c.Id, StringComparer.Ordinal);
}
