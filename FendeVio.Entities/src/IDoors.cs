/*
 * Declares a collection of doors with an id check, and a dictionary of doors keyed by panel number
 * that can return its doors as a list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    public interface IDoors
    {
        Door this[int index] { get; set; }
        int Count { get; }

        [DispId(-4)]
        IEnumerator GetEnumerator();

        bool ContainsId(int doorId);
    }

    public interface IDoorDictionary
    {
        Doors Items();
        /// <summary>
        /// The key is the panel number.
        /// </summary>
        void Add(int panel, Door Door);
        bool ContainsKey(int panel);
        int Count { get; }
    }
}
