using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Type of a part when cut
    /// </summary>
    public enum PartHandling
    {
        /// <summary>
        /// Not measured, just amount of stock to order
        /// </summary>
        Counted,
        /// <summary>
        /// Have to be measured
        /// </summary>
        Measured,
        /// <summary>
        /// Optimized, only amount of stock
        /// </summary>
        Optimized,
        /// <summary>
        /// A generated misc part taken by length (stored in feet)
        /// </summary>
        Length,
        /// <summary>
        /// A generated misc part taken by count
        /// </summary>
        Count,
        /// <summary>
        /// An added hardware or misc part priced by the unit, prorated by length (the final parts list)
        /// </summary>
        ProrateLinearFt
    }



    /// <summary>
    /// Describes the list of JobCut's
    /// </summary>
    public interface IJobCutList
    {
        int Count { get; }
        void Add(JobCut cut);
        bool Remove(JobCut cut);
        void RemoveAt(int index);
        [DispId(-4)]
        IEnumerator GetEnumerator();
        JobCut this[int index] { get; set; }
        /// <summary>
        /// Returns a single cut by label; which one is returned when labels repeat depends on the
        /// implementation.
        /// </summary>
        JobCut FindOneByLabel(string label);
    }
}
