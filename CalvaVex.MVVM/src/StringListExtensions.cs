/*
 * Wraps each string of a sequence in a StringDisplayItem lazily, creating the items as the
 * sequence is enumerated.
 */
using CalvaVex.MVVM.Common;
using System.Collections.Generic;
using System.Linq;

namespace CalvaVex.MVVM
{
    public static class StringListExtensions
    {
        public static IEnumerable<StringDisplayItem> ToStringDisplayItems(this IEnumerable<string> list)
        {
            return list.Select(s => new StringDisplayItem(s));
        }
    }
}
