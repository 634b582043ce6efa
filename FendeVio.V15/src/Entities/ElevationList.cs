/*
 * A COM-visible list of elevations with lookups by id and sort index, sorting by sort index,
 * conversion to a dictionary keyed by id, and collection of the ids of dirty elevations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("662C5A65-FF2F-457C-9E8A-236A5C3C111B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ElevationList : List<Elevation>, IElevationList
    {
        public ElevationList()
        {

        }

        public ElevationList(IEnumerable<Elevation> elevations) : base(elevations)
        {

        }

        System.Collections.IEnumerator IElevationList.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds each elevation under its Id; two elevations sharing an Id make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public ElevationDictionary ToDictionary()
        {
            var o = new ElevationDictionary();
            foreach (var e in this)
            {
                o.Add(e.Id, e);
            }
            return o;
        }

        /// <summary>
        /// Returns the first match in list order, or null when no elevation has that id.
        /// </summary>
        public Elevation FindById(int id)
        {
            return this.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>
        /// List.Sort is not stable, so elevations with equal SortIndex may swap places.
        /// </summary>
        public void SortBySortIndex()
        {
            Sort((e1, e2) => e1.SortIndex.CompareTo(e2.SortIndex));
        }
        
        /// <summary>
        /// Returns the first elevation in list order with that SortIndex, or null if none has it.
        /// </summary>
        public Elevation GetBySortIndex(int index)
        {
            return this.FirstOrDefault(e => e.SortIndex == index);
        }



        /// <summary>
        /// Ids come out in the list's current order; an empty list is returned when nothing is
        /// dirty.
        /// </summary>
        public IntList GetDirtyElevations()
        {
            return new IntList(FindAll(e => e.IsDirty).Select(e => e.Id));
        }
    }
}
