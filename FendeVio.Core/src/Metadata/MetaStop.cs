using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using Point = devDept.Geometry.Point2D;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// The stops around one opening; any side may be absent.
    /// </summary>
    public class MetaStop
    {
        public ContinuousType ContinuousType { get; set; }

        /// <summary>
        /// Check these before using a side's points, since an absent stop leaves its fragment
        /// unset.
        /// </summary>
        public bool HasLeft => LeftStop != null;
        public bool HasTop => TopStop != null;
        public bool HasRight => RightStop != null;
        public bool HasBottom => BottomStop != null;

        public bool IsExcluded { get; set; }

        //this needs to be nullable because the xml say one can eb there and then one might not. in that case the end points are just taken from the receptor.
        public AssemblyBaseWithProfile LeftStop { get; set; }
        public AssemblyBaseWithProfile TopStop { get; set; }
        public AssemblyBaseWithProfile RightStop { get; set; }
        public AssemblyBaseWithProfile BottomStop { get; set; }

        public MetaVerticalFragment LeftStopPoints { get; set; }
        public MetaVerticalFragment RightStopPoints { get; set; }
        public MetaHorizontalFragment BottomStopPoints { get; set; }
        public List<MetaHorizontalFragment> TopStopFragments { get; set; } = new List<MetaHorizontalFragment>();

        /// <summary>The stop adapter a StopAdapterCommand puts on this lite; null when none.</summary>
        public StopAdapterOption StopAdapterOption { get; set; }
    }
}
