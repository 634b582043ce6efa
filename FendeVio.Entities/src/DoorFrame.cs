/*
 * Models a door frame: its profiles, entrance, pivot and closure types, style, dimensions, transom
 * stop settings, detail labels and file paths, plus a ComponentDictionary of component part lists.
 * DeepCopy clones every value and rebuilds the dictionary and each component so the copy can be
 * edited apart from its source, and GetReferencedPartIds gathers the distinct part ids across all
 * component lists. Unlike Door, its LastModified is not nullable and it has no master flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("B4444497-E554-4425-B89F-FFD1CF6A9D7D")]
    public class DoorFrame : ISystem
    {
        public int Id { get; set; }
        public int OriginalId { get; set; }
        public int JobId { get; set; }
        public int ElevationId { get; set; }
        public float Profile { get; set; }
        public string EntranceType { get; set; }
        public string PivotType { get; set; }
        public string Closure { get; set; }
        public string Description { get; set; }
        public int Panel { get; set; }
        public string Hinge { get; set; }
        public string Swing { get; set; }
        public string Style { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool IsSubFrame { get; set; }
        public ComponentDictionary Components { get; set; }
        public float TransomHorizontalStopProfile { get; set; }
        public float TransomVerticalStopProfile { get; set; }
        public short StopPositions { get; set; }
        public float HeadProfile { get; set; }
        public float LeftJambProfile { get; set; }
        public float RightJambProfile { get; set; }
        public float TransomAddToVerticalDaylight { get; set; }
        public float TransomAddToHorizontalDaylight { get; set; }
        /// <summary>
        /// Superseded by SideliteFillerHandling, as its Obsolete message states; code still using
        /// it compiles with a warning.
        /// </summary>
        [Obsolete("Use SideliteFillerHandling as of 15.10.3")]
        public bool IncludeFillerForSidelitesOnly { get; set; }
        public SideliteFillerHandling SideliteFillerHandling { get; set; }
        public string HeadDetailLabel { get; set; }
        public string LeftJambDetailLabel { get; set; }
        public string RightJambDetailLabel { get; set; }
        public string ThresholdDetailLabel { get; set; }

        /// <summary>
        /// Not serialized, so after a JSON round trip it comes back as 0 and must be set again.
        /// </summary>
        [JsonIgnore]
        public double TransomHeaderProfile { get; set; }
        /// <summary>
        /// True only for an exact, case-sensitive match on this one Style string; any other style
        /// or spelling gives false.
        /// </summary>
        public bool HasTransomHeader { get { return this.Style == "Transom(w/ Transom Header)"; } }

        public string HeadDetailFilePath { get; set; }
        public string LeftJambDetailFilePath { get; set; }
        public string RightJambDetailFilePath { get; set; }
        public string ThresholdDetailFilePath { get; set; }
        public string Url { get; set; }
        public bool IsFavorite { get; set; }
        public string Notes { get; set; }

        public DateTime LastModified { get; set; }
        [JsonIgnore]
        public string DetailsDirectory { get; set; }

        public DoorFrame()
        {
            // Starts empty so the copy and part-id loops can enumerate Components on a new frame.
            this.Components = new ComponentDictionary();
        }

        public DoorFrame DeepCopy()
        {
            // The shallow clone shares the source's Components reference until the next line
            // replaces it.
            var copy = (DoorFrame)this.MemberwiseClone();

            //The ComponentDictionary must have a separate components collections
            copy.Components = new ComponentDictionary();
            foreach (var componentSet in this.Components)
            {
                var componentList = new ComponentPartList();

                foreach (var component in componentSet.Value)
                {
                    // Components are deep-copied so changes to the copy's components leave the
                    // source's unchanged.
                    componentList.Add(component.DeepCopy());
                }

                copy.Components.Add(componentSet.Key, componentList);
            }

            return copy;
        }

        [ComVisible(false)]
        public HashSet<int> GetReferencedPartIds()
        {
            var results = new HashSet<int>();

            foreach (var componentSet in this.Components.Values)
            {
                foreach (var component in componentSet)
                {
                    // Duplicates collapse in the HashSet, so each part id appears once however
                    // many components use it.
                    results.Add(component.PartId);
                }
            }

            return results;
        }
    }
}
