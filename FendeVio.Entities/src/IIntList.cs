/*
 * Declares a COM-facing list of integers, with indexed access, add, remove by value or position,
 * and an enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Collection of integers
    /// </summary>
    public interface IIntList
    {
        int this[int index] { get; set; }
        int Count { get; }
        void Add(int value);
        void RemoveAt(int index);
        bool Remove(int value);
        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
