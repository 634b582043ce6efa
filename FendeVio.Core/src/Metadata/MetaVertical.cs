/*
 * Describes one vertical member of an elevation: its number, x position, region, assembly and the
 * back member, pressure plate and face cover fragments cut for it. ApplyAdapter merges vertical
 * spans into AdaptorRuns so that overlapping spans become a single run. Neighbouring panels are
 * found by number: vertical n sits between panel n on its left and panel n+1 on its right. That is
 * why it counts as first in an entrance when its number is StartPanel − 1. MetaVerticalFragment
 * pairs a region with its top and bottom points.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata
{
    public class MetaVertical : MetaColumn
    {
        public string ParentCommandId { get; set; }
        public List<MullionRun> BackMemberRuns { get; set; } = new List<MullionRun>();
        public List<MullionRun> AdaptorRuns { get; set; } = new List<MullionRun>();

        public VerticalFragmentsList BackMemberFragments { get; internal set; } = new VerticalFragmentsList();
        public VerticalFragmentsList PressurePlateFragments { get; set; } = new VerticalFragmentsList();
        public VerticalFragmentsList FaceCoverFragments { get; internal set; } = new VerticalFragmentsList();


        public bool IsFullyMerged { get; set; }

        public bool IsFixed { get; set; }
        public bool IsNotInDrawing { get; set; }   

        public bool IsDoorJamb { get; set; }

        /// <summary>
        /// False when there is no entrance, because comparing with null gives false.
        /// </summary>
        public bool IsEndOfEntrance => Entrance?.Command.EndPanel == this.VerticalNumber;

        /// <summary>
        /// Y represents the top of the vertical which will always be the top of the window.no good to override as it will break this going forward
        /// </summary>
        public double Y { get; set; }

        [Obsolete("Not used much would be better to refactor this out and instead use TopLeftY.")]
        public double Height { get; set; }
        public Region Region { get; set; }
        public AssemblyBase Assembly { get; set; }
        public bool IsExcluded { get; set; }
        public bool IsAlternated { get; set; }
        public int VerticalNumber { get; set; }
        public double TopReceptorTrim { get; set; }
        public double BottomReceptorTrim { get; set; }
        public List<MetaOperableWindow> Windows { get; set; }
        public GlazingOption GlazingOption { get; set; }

        /// <summary>
        /// X is the left edge: with a profile of 4, setting CenterX to 50 stores X = 48. Both
        /// directions throw whenever Profile does.
        /// </summary>
        public double CenterX { get => X + Profile / 2;set { X = value - Profile / 2; } }
        public double Profile
        {
            get
            {
                if (Assembly is AssemblyBaseWithProfile abp)
                {
                    return abp.Profile;
                }

                // Also reached when Assembly is null, since the type test fails for null.
                throw new Exception("Unknown assembly type");
            }
        }

        /// <summary>
        /// Json.NET finds this method by name and omits Profile when it returns false, so for other
        /// assembly types serialization does not call the getter.
        /// </summary>
        public bool ShouldSerializeProfile()
        {
            return (Assembly is FramingSystemComponent || Assembly is DoorFrameComponent);
        }

        public override bool IsFirstInEntrance => Entrance?.Command.StartPanel - 1 == VerticalNumber;

        internal void ApplyAdapter(Point3D p1, Point3D p2)
        {
            // Picks the runs the span touches: either endpoint lies inside a run, or the span
            // covers a run entirely. This assumes p1.Y ≤ p2.Y. With runs (0,10) and (20,30), the
            // span 5–25 picks both; the span 12–18 picks neither and becomes a new run.
            var runs = AdaptorRuns.Where(a => (p1.Y >= a.Item1 && p1.Y <= a.Item2) || (p2.Y >= a.Item1 && p2.Y <= a.Item2) || (p1.Y <= a.Item1 && p2.Y >= a.Item2)).ToList();

            if (runs.Count == 0)
            {
                var run = new MullionRun(p1.Y, p2.Y);
                AdaptorRuns.Add(run);
                return;
            }

            var min = runs.Min(a => a.Item1);
            var max = runs.Max(a => a.Item2);

            // The span can reach past the merged runs. For example, the span 5–25 over runs (0,10)
            // and (20,30) replaces both with (0,30).
            min = Math.Min(min, p1.Y);
            max = Math.Max(max, p2.Y);

            var newRun = new MullionRun(min, max);

            foreach (var run in runs)
            {
                AdaptorRuns.Remove(run);
            }

            AdaptorRuns.Add(newRun);

        }


        /// <summary>
        /// Returns null when no panel carries this vertical's number.
        /// </summary>
        public MetaPanel GetLeftPanel(ElevationMetadata metadata)
        {
            return metadata.Panels.FirstOrDefault(p => p.Number == this.VerticalNumber);
        }
        public MetaPanel GetRightPanel(ElevationMetadata metadata)
        {
            return metadata.Panels.FirstOrDefault(p => p.Number == this.VerticalNumber + 1);
        }
    }

    public class MetaVerticalFragment
    {
        /// <summary>
        /// Top and bottom points are taken once here; assigning a new Region later does not refresh
        /// them.
        /// </summary>
        public MetaVerticalFragment(Region region)
        {
            var (top, bottom) = region.GetTopBottomPoints();
            TopPoints = top;
            BottomPoints = bottom;
            Region = region;
        }

        public List<Point3D> BottomPoints { get; set; } = new List<Point3D>();
        public List<Point3D> TopPoints { get; set; } = new List<Point3D>();
        public Region Region { get; set; }
    }
}
