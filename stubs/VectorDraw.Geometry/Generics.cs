// Stand-in for VectorDraw's generic containers: only the members this tree calls.
using System.Collections.Generic;

namespace VectorDraw.Generics
{
    /// <summary>A growable list.</summary>
    public class vdArray<T> : List<T>
    {
        public vdArray()
        {
        }

        public vdArray(int capacity) : base(capacity)
        {
        }

        public void AddItem(T item) => Add(item);
    }
}
