/*
 * A COM-visible list of assembly cuts with a lookup by label and an untyped enumerator for COM
 * callers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{

    [ComVisible(true)]
    [Guid("729AC863-56C1-4281-9EEC-E9430E19A8F9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AssemblyCutList : List<AssemblyCut>, IAssemblyCutList
    {
        /// <summary>
        /// Returns the first cut whose label matches exactly, or null when none does.
        /// </summary>
        public AssemblyCut FindOneByLabel(string label)
        {
            return Find(c => c.Label == label);
        }

        /// <summary>
        /// Explicit interface member, so COM callers get a non-generic enumerator over the same
        /// items.
        /// </summary>
        System.Collections.IEnumerator IAssemblyCutList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
