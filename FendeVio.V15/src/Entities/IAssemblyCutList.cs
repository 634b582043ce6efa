/*
 * COM-visible list of AssemblyCut items with add, remove by item or by index, indexed access and
 * lookup by label.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("FC5E476B-EC71-44B3-A0E3-E3E3FADE7DD4")]
    [ComVisible(true)]
    public interface IAssemblyCutList
    {
        int Count { get; }

        void Add(AssemblyCut cut);

        bool Remove(AssemblyCut cut);

        void RemoveAt(int index);

        /// <summary>
        /// DispId -4 is the standard COM enumerator id, so COM clients can iterate with For Each.
        /// </summary>
        [DispId(-4)]
        IEnumerator GetEnumerator();

        AssemblyCut this[int index] { get; set; }

        AssemblyCut FindOneByLabel(string label);
    }
}
