/*
 * Declares the COM-visible contract for a list of component part lists: indexed access, count, add
 * and remove, and an enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// ComponentList in IQueryable/IList format.
    /// </summary>
    public interface IComponentList
    {
        ComponentPartList this[int index] { get; set; }
        int Count { get; }
        void Add(ComponentPartList value);
        void RemoveAt(int index);
        bool Remove(ComponentPartList value);
        /// <summary>
        /// DispId -4 marks the enumerator that COM clients use for For Each loops.
        /// </summary>
        [DispId(-4)]
        IEnumerator GetEnumerator();
    }
}
