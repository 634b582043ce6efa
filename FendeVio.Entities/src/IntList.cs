/*
 * A list of integers exposed to COM through IIntList, built empty or from any integer sequence,
 * with an explicit enumerator for COM callers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IIntList))]
    public class IntList : List<int>, IIntList
    {
        public IntList() { }
        public IntList(IEnumerable<int> list) : base(list) { }

        IEnumerator IIntList.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
