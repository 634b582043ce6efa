/*
 * Declares the list of splice commands. Commands are looked up by a double index, so half-step
 * offsets such as 31.5 are valid keys, and positions are read by that same index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("F2C00EA6-E908-4CBA-A3D2-D7446F1E3BCF")]
    public interface ISpliceCommandList
    {
        int Count { get; }
        SpliceCommand this[int index] { get; set; }
        void Add(SpliceCommand splice);
        /// <summary>
        /// Unlike Add, this replaces an existing entry instead of adding a second one.
        /// </summary>
        void AddOrReplace(SpliceCommand command);
        void RemoveAt(int index);
        /// <summary>
        /// Hide the Visual Basic 6 iterator for the collection
        /// </summary>
        [DispId(-4)]
        IEnumerator GetEnumerator();
        double GetPositionByIndex(double index);
        SpliceCommand GetCommandByIndex(double index);
    }
}
