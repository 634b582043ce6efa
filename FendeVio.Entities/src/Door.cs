/*
 * Models a door: its dimensions, deducts, daylight additions, rail and stile profiles, detail
 * labels and file paths, plus a ComponentDictionary whose entries each hold a ComponentPartList. A
 * JobId of zero marks the door as a master. DeepCopy clones every scalar value and rebuilds the
 * dictionary and each component, so a copy, such as a master copied into a job, can be edited
 * without changing its source. GetReferencedPartIds walks every component list and gathers the
 * distinct part ids they use.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    public class Door : ISystem
    {
        public int Id { get; set; }
        public int ElevationId { get; set; }
        public int JobId { get; set; }
        public bool IsFavorite { get; set; }
        public string Description { get; set; }
        public string Hinge { get; set; }
        public string Swing { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }
        public int Panel { get; set; }
        public float WidthDeduct { get; set; }
        public float HeightDeduct { get; set; }
        public float BottomDoorGap { get; set; }
        public float HorizontalAddToDaylight { get; set; }
        public float VerticalAddToDaylight { get; set; }
        public float GlassStopProfile { get; set; }
        public float StileProfile { get; set; }
        public string StileDetailLabel { get; set; }
        public float TopRailProfile { get; set; }
        public string TopRailDetailLabel { get; set; }
        public float MidRailProfile { get; set; }
        public float MidRailCenterline { get; set; }
        public string MidRailDetailLabel { get; set; }
        public float BottomRailProfile { get; set; }
        public string BottomRailDetailLabel { get; set; }
        public string PivotType { get; set; }
        public string StileType { get; set; }
        public string ClosureType { get; set; }
        public string Notes { get; set; }
        public string TopRailDetailFilePath { get; set; }
        public string MidRailDetailFilePath { get; set; }
        public string BottomRailDetailFilePath { get; set; }
        public string StileDetailFilePath { get; set; }
        public string PairCenterDetailFilePath { get; set; }
        public string PairCenterDetailLabel { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Hidden from COM because a nullable DateTime is a generic type that COM interop cannot
        /// expose.
        /// </summary>
        [ComVisible(false)]
        public DateTime? LastModified { get; set; }
        
        public int OriginalDoorId { get; set; }
        public ComponentDictionary Components { get; set; }
        [JsonIgnore]
        public bool IsMaster { get { return this.JobId == 0; } }
        [JsonIgnore]
        public string DetailsDirectory { get; set; }

        public Door()
        {
            // Starts with an empty dictionary so DeepCopy and GetReferencedPartIds can enumerate
            // Components on a freshly built door.
            this.Components = new ComponentDictionary();
        }

        /// <summary>
        /// Returns a copy of the door with a separate Components collection.
        /// Use when cloning doors, such as copying a master to a job.
        /// </summary>
        public Door DeepCopy()
        {
            // MemberwiseClone copies every property value, including the Components reference,
            // which is replaced next.
            var copy = (Door)this.MemberwiseClone();

            //The ComponentDictionary must have a separate components collections
            copy.Components = new ComponentDictionary();
            foreach (var componentSet in this.Components)
            {
                var componentList = new ComponentPartList();
                foreach (var component in componentSet.Value)
                {
                    // Each component is deep-copied as well, so edits to a component on the copy
                    // don't reach the source's component objects.
                    componentList.Add(component.DeepCopy());
                }

                // Keys are reused as they stand, so the copy holds the same sets under the same
                // keys.
                copy.Components.Add(componentSet.Key, componentList);
            }

            return copy;
        }

        [ComVisible(false)]
        public HashSet<int> GetReferencedPartIds()
        {
            // The HashSet drops duplicates, so a part used several times or in several sets
            // appears once.
            var results = new HashSet<int>();

            foreach (var componentSet in this.Components.Values)
            {
                foreach (var component in componentSet)
                {
                    results.Add(component.PartId);
                }
            }

            return results;
        }
    }
}
