using System.Collections.Generic;
using System.Linq;

namespace FendeVio.UI.Common.Extensions
{
    public static class ShuffleListExtension
    {       
        /// <summary>
        /// The use of the generic method should provide the flexibility of allowing you to
        /// randomize and return a list of objects.
        /// </summary>
        public static List<T> Shuffle<T>(this System.Random rng, List<T> array)
        {
            // The input list is copied, so the caller's list is never reordered; each call returns
            // a new list.
            T[] elements = array.ToArray();
            // Note i > 1 to avoid a useless swap when i == 1
            for (int i = elements.Count(); i > 1; i--)
            {
                // Pick a random element to swap.
                int j = rng.Next(i); // 0 <= j <= i-1
                                     // Swap.
                T tmp = elements[j];
                // Fisher-Yates swap: position i-1 takes a random element from the unshuffled
                // prefix, e.g. with 3 items j is drawn from 0..2, then 0..1.
                elements[j] = elements[i - 1];
                elements[i - 1] = tmp;
            }
            return elements.ToList<T>();
        }
    }
}
