/*
 * A COM-visible list of door frames, built empty or from any sequence of frames, that can be
 * searched by frame id.
 */
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("5DF06375-BCF3-4B93-8CD8-4E39933DBB97")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DoorFrames : List<DoorFrame>, IDoorFrames
    {
        public DoorFrames()
        { }

        public DoorFrames(IEnumerable<DoorFrame> doorFrames)
        {
            this.AddRange(doorFrames);
        }

        /// <summary>
        /// Linear scan that stops at the first frame with a matching Id; an empty list returns
        /// false.
        /// </summary>
        public bool ContainsId(int doorFrameId)
        {
            foreach (DoorFrame df in this)
            {
                if (df.Id == doorFrameId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Explicit implementation so COM callers of IDoorFrames get the list's own enumerator.
        /// </summary>
        IEnumerator IDoorFrames.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
