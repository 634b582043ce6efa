using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using Point = devDept.Geometry.Point3D;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// One receptor run; X to RightX is its horizontal span at height Y.
    /// </summary>
    public class ReceptorRun
    {
        public double X { get; set; }
        public double RightX { get; set; }
        public double Y { get; set; }

        public List<Point> Points { get; set; } = new List<Point>();
        public ReceptorType ReceptorType { get; set; }

        public double BackMemberGap { get; set; }

        /// <summary>
        /// Both spliced and unspliced fragment lists are kept, so the cut pieces and the whole
        /// lengths can each be read.
        /// </summary>
        public HorizontalFragmentsList ReceptorFragments { get; set; } = new HorizontalFragmentsList();
        public HorizontalFragmentsList ReceptorFragmentsUnspliced { get; set; } = new HorizontalFragmentsList();

        public bool IsExcluded { get; set; }

        /// <summary>
        /// Whether the run's left or right end takes an end dam (the receptor assembly's
        /// AddLengthForEndDams is added to the run's length there).
        /// </summary>
        public bool NeedsEndDamLeft { get; set; }
        public bool NeedsEndDamRight { get; set; }
    }
}
