/*
 * Ranks Part items against the typed search text for the auto-complete box. Each part takes the
 * score of the first rule it meets. The rules, in order, are: its part number equals the cleaned
 * text (5), a price entry's part number equals the raw text (4), its number contains the cleaned
 * text (3), or its description contains the raw text (2). The last two rules skip obsolete parts.
 * Parts scoring zero are dropped, and the rest come back highest score first, with ties in
 * part-number order. Null or empty text falls back to the Telerik base filtering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Controls;

public class PartFilteringBehavior : FilteringBehavior
{
    public override IEnumerable<object> FindMatchingItems(
        string? searchText, IList items, IEnumerable<object>? escapedItems, string? textSearchPath, TextSearchMode textSearchMode)
    {
        if (searchText is null || searchText.Length == 0)
        {
            return base.FindMatchingItems(searchText, items, escapedItems, textSearchPath, textSearchMode);
        }

        // The cleaned text is upper-cased and then stripped of Part.InvalidPartNumberRe matches.
        // The part-number checks use this cleaned text, while the price and description checks use
        // the raw searchText.
        var validSearchText = Part.InvalidPartNumberRe.Replace(searchText.ToUpper(), String.Empty);

        List<SearchResult> results = new List<SearchResult>();

        // Items that are not Part are ignored.
        foreach (Part part in items.OfType<Part>())
        {
            const int Score_Match           = 5;

            const int Score_Exact_Alt       = 4;
            const int Score_Contains        = 3;
            const int Score_Description     = 2;

            int score = 0;

            // Both branches apply the same rules, so textSearchMode does not change the result,
            // and textSearchPath is used only in the empty-text fallback.
            if (textSearchMode == TextSearchMode.Contains)
            {
                if (part.PartNumber.Equals(validSearchText, StringComparison.CurrentCultureIgnoreCase))
                {
                    score = Score_Match;
                }
                else if (part.Prices.Any(pf => pf.PartNumber is not null && pf.PartNumber.Equals(searchText, StringComparison.CurrentCultureIgnoreCase)))
                {
                    score = Score_Exact_Alt;
                }
                else if (!part.IsObsolete && part.PartNumber.IndexOf(validSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    score = Score_Contains;
                }
                else if (!part.IsObsolete && part.Description.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    score = Score_Description;
                }
            }
            else
            {
                if (part.PartNumber.Equals(validSearchText, StringComparison.CurrentCultureIgnoreCase))
                {
                    score = Score_Match;
                }
                else if (part.Prices.Any(pf => pf.PartNumber is not null && pf.PartNumber.Equals(searchText, StringComparison.CurrentCultureIgnoreCase)))
                {
                    score = Score_Exact_Alt;
                }
                else if (!part.IsObsolete && part.PartNumber.IndexOf(validSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    score = Score_Contains;
                }
                else if (!part.IsObsolete && part.Description.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    score = Score_Description;
                }
            }

            if (score > 0)
            {
                results.Add(new SearchResult(score, part));
            }
        }

        // Example: "B-2" scoring 3, "C-1" scoring 5 and "A-9" scoring 3 sort to C-1, A-9, B-2. The
        // tie-break uses culture-sensitive string comparison.
        results.Sort((r1, r2) =>
        {
            int compare = r2.Score.CompareTo(r1.Score);
            return compare != 0 ? compare : r1.Part.PartNumber.CompareTo(r2.Part.PartNumber);
        });

        return results.Select(r => (object)r.Part);
    }

    private record SearchResult(int Score, Part Part);
}
