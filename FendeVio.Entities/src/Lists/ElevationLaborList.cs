/*
 * Holds the labour records of a job's elevations, exposed to COM, and can look one up by elevation
 * id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace FendeVio.Entities.Lists
{
    /// <summary>
    /// List of FrameLabor's of the elevations
    /// </summary>
    [System.Runtime.InteropServices.Guid("0BF339CA-9681-445B-A01C-104D62260831")]
    public interface IElevationLaborList
    {
        int Count { get; }
        void Add(FrameLabor cut);
        bool Remove(FrameLabor cut);
        void RemoveAt(int index);
        [System.Runtime.InteropServices.DispId(-4)]
        IEnumerator GetEnumerator();
        FrameLabor this[int index] { get; set; }
        FrameLabor FindByElevationId(int elevationId);
    }

    /// <summary>
    /// List of Labor Elements on the server and/or desktop side
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("1AE1F336-088E-4656-96FA-E95B9CB5739E")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IElevationLaborList))]
    public class ElevationLaborList : List<FrameLabor>, IElevationLaborList
    {
        /// <summary>
        /// The explicit implementation hands COM callers the list's own enumerator as a non-generic
        /// IEnumerator.
        /// </summary>
        IEnumerator IElevationLaborList.GetEnumerator()
        {
            return GetEnumerator();
        }

        public FrameLabor FindByElevationId(int elevationId)
        {
            // Returns the first record for that elevation, or null when there is none. Any later
            // duplicates are ignored.
            return this.FirstOrDefault(el => el.ElevationId == elevationId);
        }


    }
}
