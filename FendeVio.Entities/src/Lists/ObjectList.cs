/*
 * An untyped list of objects exposed to COM, for callers that cannot use generic collections. It
 * can be made empty or copied from a sequence.
 */
using System.Collections;
using System.Collections.Generic;

namespace FendeVio.Entities.Lists
{
    public interface IObjectList
    {
        object this[int index] { get; set; }
        int Count { get; }
        void Add(object value);
        void RemoveAt(int index);
        bool Remove(object value);
        [System.Runtime.InteropServices.DispId(-4)]
        IEnumerator GetEnumerator();
        void Clear();
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IObjectList))]
    public class ObjectList : List<object>, IObjectList
    {
        public ObjectList()
        {
        }

        /// <summary>
        /// Copies the references from the sequence, keeping their order.
        /// </summary>
        public ObjectList(IEnumerable<object> objects)
            : base(objects)
        {
        }

        /// <summary>
        /// COM clients enumerate through this non-generic enumerator.
        /// </summary>
        IEnumerator IObjectList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
