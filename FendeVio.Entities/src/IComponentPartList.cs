/*
 * Declares the COM-facing list of component parts, with indexed access, count, add and an
 * enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// ComponentPartList in IQueryable/IList format.
    /// </summary>
    public interface IComponentPartList
    {
        ComponentPart this[int index] { get; set; }
        int Count { get; }
        /// <summary>
        /// DispId -4 marks the enumerator COM clients use for For Each loops.
        /// </summary>
        [DispId(-4)]
        IEnumerator GetEnumerator();
        void Add(ComponentPart componentPart);
    }
}
