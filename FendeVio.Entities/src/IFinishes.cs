/*
 * Declares the COM-visible list of finishes used by an elevation model. Besides indexed access, it
 * gives ten named slots, Finish0 to Finish9, which match the legacy FinishN properties that
 * FinishesDeserializer reads. It also offers lookup by name, a flat string array, and setting the
 * colour of one finish column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Entities.Serialization;

namespace FendeVio.Entities
{
    /// <summary>
    /// List of finishes for IElevationModel
    /// </summary>
    [ComVisible(true)]
    [Guid("804D1F00-4548-4312-A607-FE4228AE8ECD")]
    public interface IFinishes
    {
        Finish this[int index] { get; set; }
        int Count { get; }

        [DispId(-4)]
        IEnumerator GetEnumerator();

        /// <summary>
        /// There are exactly ten slots, numbered 0 to 9, one for each finish column.
        /// </summary>
        string Finish0 { get; set; }
        string Finish1 { get; set; }
        string Finish2 { get; set; }
        string Finish3 { get; set; }
        string Finish4 { get; set; }
        string Finish5 { get; set; }
        string Finish6 { get; set; }
        string Finish7 { get; set; }
        string Finish8 { get; set; }
        string Finish9 { get; set; }

        string[] ToArray();
        int IndexOf(string finishName);
        string FirstValidFinish();
        /// <summary>
        /// Takes a column number and a colour name, matching the elevation's FinishColumn and
        /// FinishColor pair.
        /// </summary>
        void Set(int finishColumn, string finishColor);
    }
}
