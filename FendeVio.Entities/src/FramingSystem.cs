/*
 * Holds one framing system's settings as plain properties (profiles, receptor and interruption
 * flags, caulk joints, stops, detail paths) plus a Components dictionary that groups ComponentPart
 * lists by component id. AddComponentPart fills that dictionary, GetReferencedPartIds reads the
 * distinct part ids out of it, and DeepCopy rebuilds it so a copy can change apart from its
 * source. SetPropertyValue and GetPropertyValue reach properties by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    public class FramingSystem : ISystem
    {
        /// <summary>
        /// Components is created here because AddComponentPart, GetReferencedPartIds and DeepCopy
        /// use it with no null check; the five flags below start true, and every other bool starts
        /// false.
        /// </summary>
        public FramingSystem()
        {
            Components = new ComponentDictionary();
            DoorJambsInterruptSillReceptor = true;
            WallJambsInterruptHead = true;
            WallJambsInterruptSill = true;
            AdjustWallJambs = true;
            AdjustVerticals = true;
        }

        #region Old columns from pre-v15. May need to remove some things in the future to decouple from VB6 code.
        public int Id { get; set; }
        public int OriginalFrameId { get; set; }
        public int JobId { get; set; }
        public string Description { get; set; }
        public string FrameType { get; set; }

        public double GlassThickness { get; set; }
        public string GlassPosition { get; set; }
        public string GlazingMethod { get; set; }

        public double Profile { get; set; }
        public double HeadProfile { get; set; }
        public double SillProfile { get; set; }
        public double LeftWallJambProfile { get; set; }
        public double RightWallJambProfile { get; set; }        
        public double VerticalProfile { get; set; }
        public double HorizontalProfile { get; set; }
        public double HorizontalProfile2 { get; set; }
        public double HorizontalProfile3 { get; set; }
        public double HorizontalProfile4 { get; set; }
        public bool HasHeadReceptor { get; set; }
        public double HeadReceptorProfile { get; set; }
        public bool HasSillReceptor { get; set; }
        public double SillReceptorProfile { get; set; }
        public bool WallJambsInterruptHead { get; set; }
        public bool WallJambsInterruptSill { get; set; }
        public bool WallJambsInterruptHeadReceptor { get; set; }
        public bool WallJambsInterruptSillReceptor { get; set; }
        public bool DoorJambsInterruptHeadReceptor { get; set; }
        public bool DoorJambsInterruptSillReceptor { get; set; }
        public bool AdjustVerticals { get; set; }
        public bool AdjustWallJambs { get; set; }
        public double VerticalAdjustment { get; set; }
        public double VerticalAddToDaylight { get; set; }
        public double HorizontalAddToDaylight { get; set; }
        public double LeftCaulkJoint { get; set; }
        public double RightCaulkJoint { get; set; }
        public double TopCaulkJoint { get; set; }
        public double BottomCaulkJoint { get; set; }
        public double LeftStopProfile { get; set; }
        public double RightStopProfile { get; set; }
        public double TopStopProfile { get; set; }
        public double BottomStopProfile { get; set; }
        public string Notes { get; set; }
        public string HeadDetailFilePath { get; set; }
        public string HeadDetailLabel { get; set; }
        public string SillDetailFilePath { get; set; }
        public string SillDetailLabel { get; set; }
        public string HorizontalDetailFilePath { get; set; }
        public string HorizontalDetailLabel { get; set; }
        public string VerticalDetailFilePath { get; set; }
        public string VerticalDetailLabel { get; set; }
        public string LeftWallJambDetailFilePath { get; set; }
        public string LeftWallJambDetailLabel { get; set; }
        public string RightWallJambDetailFilePath { get; set; }
        public string RightWallJambDetailLabel { get; set; }
        public string Horizontal2DetailFilePath { get; set; }
        public string Horizontal2DetailLabel { get; set; }
        public string SystemDetailFilePath { get; set; }
        public string SystemDetailLabel { get; set; }
        public string WebAddress { get; set; }
        public int UserId { get; set; }
        [ComVisible(false)]
        public DateTime LastModified { get; set; }
        public double Depth { get; set; }
        public bool Favorites { get; set; }
        public bool UseStopsOnAllLites { get; set; }

        // Obsolete properties are there for backwards compatibility. They were renamed or discontinued during the v15 upgrade.
        [Obsolete("From v14, never implemented in v15")] [JsonIgnore]
        public bool TrimByProfile { get { return false; } }

        [Obsolete("From v14, never implemented in v15")] [JsonIgnore]
        public double WJambTrim { get { return 0; } }

        /// <summary>
        /// Like the other fixed-value properties in this region, it has only a getter and
        /// JsonIgnore, so it returns one constant and is left out of JSON.
        /// </summary>
        [Obsolete("Always true")] [JsonIgnore]        
        public bool VerticalsInterruptHead { get { return true; } }

        [Obsolete("Always true")] [JsonIgnore]
        public bool VerticalsInterruptSill { get { return true; } }

        [Obsolete("Never implemented")] [JsonIgnore]
        public double AddSillDaylight { get { return 0; } }

        [Obsolete("Never implemented")] [JsonIgnore]
        public double AddJambDaylight { get { return 0; } }

        [Obsolete("Never implemented")] [JsonIgnore]
        public double AddHdDaylight { get { return 0; } }

        #endregion

        #region Old columns from pre-v15. Extra fields needed for backwards compatibility.
        // They should not be deleted while there are still VB6 customs and VB6 queries that reference them
        [Obsolete("Use only while VB6 queries might query by this property")] [JsonIgnore]
        public Int32 ElevationId { get; set; }

        [JsonIgnore]
        public string DetailsDirectory { get; set; }
        #endregion

        #region Fields that map to v15 database columns
        /// <summary>
        /// Keys are component ids and values are their part lists; the private setter leaves
        /// AddComponentPart or the dictionary's own methods as the way to add parts.
        /// </summary>
        public ComponentDictionary Components { get; private set; }

        [ComVisible(false)]
        public double? VerticalTrimAtSillReceptor { get; set; }
        #endregion

        #region Computed properties
        [JsonIgnore]
        public double VerticalAdjustmentAtHead
        {
            get
            {
                // AdjustVerticals starts true; when it is false the result is 0 whatever the other
                // inputs are.
                if (!AdjustVerticals) return 0;

                // If there IS a sill receptor - subtract its SillReceptorProfile and add in the trim amount required for the vertical at the sill
                if (HasSillReceptor)
                {
                    // The double? trim lifts the sum to double?: VerticalAdjustment 0.5,
                    // SillReceptorProfile 1.25 and trim 0.25 give -0.5; with trim null the sum is
                    // null and 0 is returned, not -0.75.
                    var adjustment = VerticalAdjustment - SillReceptorProfile + VerticalTrimAtSillReceptor;
                    return adjustment ?? 0;
                }
                else
                {
                    // Without a sill receptor, VerticalTrimAtSillReceptor is ignored and the
                    // stored adjustment passes through unchanged.
                    return VerticalAdjustment;
                }
            }
        }
        #endregion

        #region Methods

        [ComVisible(false)]
        public HashSet<int> GetReferencedPartIds()
        {
            // The HashSet drops duplicates: lists holding part ids 5, 7 and 7 give {5, 7}; an
            // empty Components gives an empty set.
            var parts = new HashSet<int>();
            foreach (var list in Components.Values)
            {
                foreach (var componentPart in list)
                {
                    parts.Add(componentPart.PartId);
                }
            }
            return parts;
        }

        /// <summary>
        /// Wraps the same distinct ids in an IntList; unlike GetReferencedPartIds, this method
        /// carries no ComVisible(false).
        /// </summary>
        public IntList GetReferencedPartIdsAsList()
        {
            return new IntList(GetReferencedPartIds());
        }

        public FramingSystem DeepCopy()
        {
            // MemberwiseClone is shallow, so copy.Components is still the source's dictionary
            // until the next line replaces it; without that, parts added to the copy would appear
            // in the original.
            var copy = (FramingSystem)MemberwiseClone();
            copy.Components = new ComponentDictionary();
            foreach (var c in Components)
            {
                var componentPartList = new ComponentPartList();

                foreach (var part in c.Value)
                {
                    // Each part is copied through its own DeepCopy and kept in source order under
                    // the same key.
                    var partCopy = part.DeepCopy();
                    componentPartList.Add(partCopy);
                }
                copy.Components.Add(c.Key, componentPartList);
            }

            return copy;
        }

        public void SetPropertyValue(string propertyName, object value)
        {
            // DBNull from a database column becomes null, so reference and nullable properties get
            // null and reflection passes 0 or false to plain value-type setters.
            if (value == DBNull.Value)
            {
                value = null;
            }
            // An unknown name makes GetProperty return null, and a get-only property such as
            // VerticalAdjustmentAtHead has no SetMethod; both end in NullReferenceException.
            GetType().GetProperty(propertyName).SetMethod.Invoke(this, new[] { value });
        }

        public object GetPropertyValue(string propertyName)
        {
            // Value-type results come back boxed; an unknown name throws NullReferenceException.
            return GetType().GetProperty(propertyName).GetValue(this);
        }

        public void AddComponentPart(ComponentPart componentPart)
        {
            // The first part for an id creates its list and later ones append in call order;
            // adding the same part twice stores it twice.
            var componentId = componentPart.ComponentId;
            if (!Components.ContainsKey(componentId))
            {
                Components.Add(componentId, new ComponentPartList());
            }
            Components[componentId].Add(componentPart);
        }

        #endregion
    }
}
