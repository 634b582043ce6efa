/*
 * Suggests parts for an auto-suggest box by matching the typed text against the start of each part
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Entities;

namespace FendeVio.Controls.FramingSystems
{
    public class PartNumberFilteringBehavior : UIFramework.Behaviors.FilteringBehavior
    {
        public override List<object> Filter(string text)
        {
            if (AutoSuggestBox.AutoSuggestionList != null)
            {
                // Upper-casing the input lets lowercase typing match upper-case part numbers.
                string upperText = text.ToUpper();
                // Entries that are not Parts are skipped, and at most the first eight matches are
                // returned, in list order.
                return AutoSuggestBox.AutoSuggestionList
                    .OfType<Part>()
                    .Where(s => s.PartNumber.StartsWith(upperText))
                    .Take(8)
                    .Cast<object>()
                    .ToList();
            }
            else
            {
                return new List<object>();
            }
        }
    }
}
