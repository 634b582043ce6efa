/*
 * Ranks Part items for the autocomplete search. Each part is scored 5, 4, 3 or 2 by the first rule
 * it meets, and parts scoring 0 are dropped. The rest are ordered by score descending, then by
 * part number. Null or empty text falls back to the base behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Input;

using FendeVio.Models;

namespace FendeVio.UI.Common.Controls;

public class PartFilteringBehavior : FilteringBehavior
{
    public override IEnumerable<object> FindMatchingItems(
        string searchText,
        IList items,
        IEnumerable<object> escapedItems,
        string textSearchPath,
        TextSearchMode textSearchMode)
    {
        // Whitespace-only text is not caught here and goes through the scoring below.
        if (searchText == null || searchText.Length == 0)
            return base.FindMatchingItems(searchText, items, escapedItems, textSearchPath, textSearchMode);

        // The uppercased, stripped text is used for the part-number rules, while the price and
        // description rules use the raw text.
        var strippedSearchText = Part.InvalidPartNumberRe.Replace(searchText.ToUpper(), string.Empty);
        var results = new List<SearchResult>();
        foreach (var part in items.OfType<Part>())
        {
            var score = 0;
            // Both branches apply the same four rules in the same order.
            if (textSearchMode == TextSearchMode.Contains)
            {
                // The rules are: 5 for an exact part number, 4 when a price entry's number equals
                // the raw text, 3 when a non-obsolete part number contains the text, and 2 when a
                // non-obsolete description contains it. For example, "abc" on a non-obsolete part
                // "XABCY" scores 3.
                if (part.PartNumber.Equals(strippedSearchText, StringComparison.CurrentCultureIgnoreCase))
                    score = 5;
                else if (part.Prices.Any(pf => pf.PartNumber != null && pf.PartNumber.Equals(searchText, StringComparison.CurrentCultureIgnoreCase)))
                    score = 4;
                else if (!part.IsObsolete && part.PartNumber.IndexOf(strippedSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    score = 3;
                else if (!part.IsObsolete && part.Description.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    score = 2;
            }
            else
            {
                if (part.PartNumber.Equals(strippedSearchText, StringComparison.CurrentCultureIgnoreCase))
                    score = 5;
                else if (part.Prices.Any(pf => pf.PartNumber != null && pf.PartNumber.Equals(searchText, StringComparison.CurrentCultureIgnoreCase)))
                    score = 4;
                else if (!part.IsObsolete && part.PartNumber.IndexOf(strippedSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    score = 3;
                else if (!part.IsObsolete && part.Description.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    score = 2;
            }

            if (score > 0)
                results.Add(new SearchResult(score, part));
        }

        // For example, (3,"B1"), (5,"Z") and (3,"A2") are ordered Z, A2, B1.
        results.Sort((r1, r2) =>
        {
            var c = r2.Score.CompareTo(r1.Score);
            if (c != 0)
                return c;
            return r1.Part.PartNumber.CompareTo(r2.Part.PartNumber);
        });

        return results.Select(r => r.Part);
    }

    private record SearchResult(int Score, Part Part);
}
