using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.UIFramework.Behaviors
{
    /// <summary>
    /// Decides which items of an <see cref="AutoSuggestBox"/>'s suggestion list match the typed text.
    /// The box sets itself as <see cref="AutoSuggestBox"/> when the behaviour is given to it.
    /// </summary>
    public class FilteringBehavior
    {
        public AutoSuggestBox AutoSuggestBox { get; set; }

        /// <summary>
        /// By default: the items whose text contains the typed text, ignoring case; an empty list when
        /// there is no suggestion list or no text.
        /// </summary>
        public virtual List<object> Filter(string text)
        {
            var items = AutoSuggestBox?.AutoSuggestionList;
            if (items == null || string.IsNullOrEmpty(text))
                return new List<object>();

            return items.Cast<object>()
                .Where(item => item != null && AutoSuggestBox.GetItemText(item).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList();
        }
    }
}
