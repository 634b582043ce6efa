/*
 * Holds the elevation models of a job, exposed to COM. It can find one by id and reorder them by
 * their SortIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Entities.Lists
{
    /// <summary>
    /// List of ElevationModel's sitting in a Job
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("2616C373-7BCB-45E2-9C55-9E97D1204879")]
    public interface IElevationModelList
    {
        ElevationModel this[int index] { get; set; }
        void Add(ElevationModel elevation);
        int Count { get; }
        void RemoveAt(int index);
        [System.Runtime.InteropServices.DispId(-4)]
        IEnumerator GetEnumerator();
        ElevationModel FindById(int id);
        /// <summary>
        /// Sorts the elevations by their SortIndex property.
        /// </summary>
        void SortBySortIndex();
    }

    /// <summary>
    /// List of ElevationModel's sitting in a Job
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("D95B99DF-4839-4473-8AA6-BC4EDF09460C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class ElevationModelList : List<ElevationModel>, IElevationModelList
    {
        public ElevationModelList() 
        {
        }

        /// <summary>
        /// Copies the references from the given sequence into the new list, in their existing
        /// order.
        /// </summary>
        public ElevationModelList(IEnumerable<ElevationModel> elevations):base(elevations)
        {

        }

        IEnumerator IElevationModelList.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ElevationModel FindById(int id)
        {
            // Returns the first elevation with a matching id, or null when none matches.
            return this.FirstOrDefault(e => e.Id == id);
        }

        public void SortBySortIndex()
        {
            // Sorts in place in ascending order, so SortIndex values 3, 1, 2 become 1, 2, 3.
            // List.Sort is not stable, so elevations with equal SortIndex values may swap places.
            this.Sort((e1, e2) => e1.SortIndex.CompareTo(e2.SortIndex));
        }
    }
}
