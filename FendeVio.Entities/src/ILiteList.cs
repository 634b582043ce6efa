/*
 * Declares the COM-facing list of lites, with add, bulk add, clear, remove, indexed access and
 * lookup by lite id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Lite in IQueryable/IList format.
    /// </summary>
    public interface ILiteList
    {
        int Count { get; }
        void Add(Lite lite);
        void AddRange(LiteList lites);
        void Clear();
        bool Remove(Lite lite);
        Lite this[int index] { get; set; }

        [DispId(-4)]
        IEnumerator GetEnumerator();

        /// <summary>
        /// Finds a lite by its id, not by its position in the list.
        /// </summary>
        Lite FindById(int id);
    }
}
