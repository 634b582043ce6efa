/*
 * Declares two COM-visible collections of door frames. One is a plain indexed list that can be
 * checked for a frame id. The other links frames to panel numbers so that several door choices
 * form one option.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("66B525CC-E01F-4629-9EE7-4C322A39DEC7")]
    public interface IDoorFrames
    {
        DoorFrame this[int index] { get; set; }
        int Count { get; }
        [DispId(-4)] IEnumerator GetEnumerator();
        /// <summary>
        /// Looks a frame up by its door frame id rather than by its position in the list.
        /// </summary>
        bool ContainsId(int doorFrameId);
    }

    /// <summary>
    /// Used to link multiple door into one choice.
    /// </summary>
    [ComVisible(true)]
    [Guid("9FC3C6A0-403C-476F-92F2-3AA0067F2C02")]
    public interface IDoorFrameDictionary
    {
        DoorFrames Items();
        /// <summary>
        /// The key is a panel number, not a list position.
        /// </summary>
        void Add(int panel, DoorFrame doorFrame);
        DoorFrame this[int index] { get; set; }
        int Count { get; }
        bool TryGetValue(int key, out DoorFrame value);
    }
}
