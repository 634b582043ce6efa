/*
 * Holds parts and re-keys them for quick lookup, either by part id through PartDictionary or by
 * part number through a Dictionary that is hidden from COM.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    public interface IPartList
    {
        Part this[int index] { get; set; }
        int Count { get; }
        [DispId(-4)]
        IEnumerator GetEnumerator();
        PartDictionary ToDictionary();
    }

    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IPartList))]
    public class PartList : List<Part>, IPartList
    {
        public PartList()
        {
        }

        public PartList(IEnumerable<Part> parts)
            : base(parts)
        {
        }

        public PartDictionary ToDictionary()
        {
            PartDictionary partDictionary = new PartDictionary();
            foreach (var part in this)
            {
                // The first part with a given id wins; later parts with the same id are dropped
                // silently instead of making Add throw.
                if (!partDictionary.ContainsKey(part.PartID))
                {
                    partDictionary.Add(part.PartID, part);
                }
            }
            return partDictionary;
        }

        /// <summary>
        /// Kept out of COM because it returns a generic Dictionary.
        /// </summary>
        [ComVisible(false)]
        public Dictionary<string, Part> ByPartNumber()
        {
            var result = new Dictionary<string, Part>();

            foreach (var part in this)
            {
                // The first part with a given part number is kept. Dictionary keys cannot be null,
                // so a part whose PartNumber is null makes this throw ArgumentNullException.
                if (!result.ContainsKey(part.PartNumber))
                {
                    result.Add(part.PartNumber, part);
                }
            }
            return result;
        }



        IEnumerator IPartList.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
