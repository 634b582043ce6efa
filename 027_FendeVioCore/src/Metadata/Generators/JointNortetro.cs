using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Assemblies;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Finds the joints of the framed elevation and the bridges between them: each end of a
    /// horizontal run against the vertical (or edge) beside it, each end of a vertical back-member
    /// run against the horizontal, receptor or opening edge it stands on or runs up to, and pairs
    /// of ends meeting one member from opposite sides (bridges). Each joint takes the first joint
    /// configuration of the framing system whose join and meet selections fit its two members.
    /// </summary>
    public class JointNortetro
    {
        private const double Tolerance = 0.01;

        private readonly Elevation _elevation;
        private readonly FramingSystem _framingSystem;
        private readonly ElevationMetadata _metadata;
        /// <summary>The depth of the member each joint meets, to find the end on its other side.</summary>
        private readonly Dictionary<MetaJoint, double> _meetDepths = new Dictionary<MetaJoint, double>();

        public JointNortetro(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _framingSystem = framingSystem;
            _metadata = metadata;
        }

        internal void DefineJoints()
        {
            _metadata.Joints = new List<MetaJoint>();
            _metadata.Bridges = new List<MetaBridge>();

            // A punch opening has no storefront members to join.
            if (_framingSystem == null || _elevation.IsPunchOpening)
                return;

            var horizontals = _metadata.Panels.Where(p => p.Horizontals != null).SelectMany(p => p.Horizontals)
                .Where(h => !h.IsExcluded && !h.IsRaked && h.Assembly != null).ToList();

            AddHorizontalEndJoints(horizontals);
            AddVerticalEndJoints(horizontals);
            DefineBridges();

            foreach (var joint in _metadata.Joints)
                joint.JointAssembly = FindConfiguration(joint);
        }

        /// <summary>Both ends of every horizontal run (the members sharing a group id).</summary>
        private void AddHorizontalEndJoints(List<MetaHorizontal> horizontals)
        {
            foreach (var group in horizontals.GroupBy(h => h.HorizontalGroupId))
            {
                var first = group.OrderBy(h => h.X).First();
                var last = group.OrderBy(h => h.X + h.Length).Last();
                var profile = first.Profile;

                var leftVertical = VerticalOrNull(() => first.GetLeftVertical(_metadata));
                var rightVertical = VerticalOrNull(() => last.GetRightVertical(_metadata));

                AddHorizontalEnd(first, first.X, profile, Side.Left, leftVertical, -1);
                AddHorizontalEnd(first, last.X + last.Length, profile, Side.Right, rightVertical, 1);
            }
        }

        private void AddHorizontalEnd(MetaHorizontal horizontal, double x, double profile, Side side, MetaVertical meet, int direction)
        {
            var bottom = new Point3D(x, horizontal.Y);
            var top = new Point3D(x, horizontal.Y + profile);
            var joint = new MetaJoint
            {
                JointType = meet == null ? JointType.Edge : JointType.MemberToMember,
                JoinAssemblyId = horizontal.Assembly.Id,
                MeetEndAssemblyId = meet?.Assembly?.Id,
                Side = side,
                CenterOfJoint = new Point3D(x, horizontal.Y + profile / 2),
                EdgePath = new LinearPath(bottom, top),
                SplineVector = new Vector3D(direction, 0, 0)
            };
            _metadata.Joints.Add(joint);
            _meetDepths[joint] = meet == null ? 0 : ProfileOf(meet);
            _joinTypes[joint] = horizontal.Assembly.Type;
            _meetTypes[joint] = meet?.Assembly?.Type;
        }

        /// <summary>
        /// Both ends of every back-member run. An end on the sill or head horizontal is a joint
        /// only when the framing system includes vertical joints at sill and head; an end on a
        /// receptor is a receptor joint; an end with nothing under or over it is at the opening edge.
        /// </summary>
        private void AddVerticalEndJoints(List<MetaHorizontal> horizontals)
        {
            foreach (var vertical in _metadata.Verticals.Where(v => !v.IsExcluded && !v.IsNotInDrawing && v.Assembly is AssemblyBaseWithProfile))
            {
                var profile = ProfileOf(vertical);
                var centerX = vertical.X + profile / 2;
                var runs = vertical.BackMemberRuns.OrderBy(r => r.Item1).ToList();

                for (int i = 0; i < runs.Count; i++)
                {
                    AddVerticalEnd(vertical, profile, centerX, runs[i].Item1, Side.Bottom, horizontals, isFrameEnd: i == 0);
                    AddVerticalEnd(vertical, profile, centerX, runs[i].Item2, Side.Top, horizontals, isFrameEnd: i == runs.Count - 1);
                }
            }
        }

        private void AddVerticalEnd(MetaVertical vertical, double profile, double centerX, double y, Side side,
            List<MetaHorizontal> horizontals, bool isFrameEnd)
        {
            var isBottom = side == Side.Bottom;

            // The horizontal the end stands on (its top at y) or runs up to (its bottom at y).
            var meetHorizontal = horizontals.FirstOrDefault(h =>
                h.X - Tolerance <= centerX && centerX <= h.X + h.Length + Tolerance &&
                Math.Abs((isBottom ? h.Y + h.Profile : h.Y) - y) <= Tolerance);

            JointType jointType;
            AssemblyBase meetAssembly = null;
            double meetDepth = 0;

            var receptor = isBottom ? _metadata.SillReceptor : _metadata.HeadReceptor;
            if (meetHorizontal != null)
            {
                var isSillOrHead = meetHorizontal.Assembly.Type == AssemblyType.Sill || meetHorizontal.Assembly.Type == AssemblyType.Head;
                if (isSillOrHead && !_framingSystem.IncludeVerticalJointsAtSillAndHead)
                    return;

                jointType = JointType.MemberToMember;
                meetAssembly = meetHorizontal.Assembly;
                meetDepth = meetHorizontal.Profile;
            }
            else if (isFrameEnd && receptor?.Assembly != null &&
                     receptor.ReceptorRuns.Any(r => !r.IsExcluded && r.X - Tolerance <= centerX && centerX <= r.RightX + Tolerance))
            {
                jointType = JointType.Receptor;
                meetAssembly = receptor.Assembly;
            }
            else if (isFrameEnd)
            {
                jointType = JointType.Edge;
            }
            else
            {
                // A run that ends on nothing known (a merge or a cut-out) has no joint.
                return;
            }

            var joint = new MetaJoint
            {
                JointType = jointType,
                JoinAssemblyId = vertical.Assembly.Id,
                MeetEndAssemblyId = meetAssembly?.Id,
                Side = side,
                CenterOfJoint = new Point3D(centerX, y),
                EdgePath = new LinearPath(new Point3D(vertical.X, y), new Point3D(vertical.X + profile, y)),
                SplineVector = new Vector3D(0, isBottom ? -1 : 1, 0)
            };
            _metadata.Joints.Add(joint);
            _meetDepths[joint] = meetDepth;
            _joinTypes[joint] = vertical.Assembly.Type;
            _meetTypes[joint] = meetAssembly?.Type;
        }

        /// <summary>
        /// Two member-to-member ends meeting the same member from opposite sides, the one straight
        /// across the meet member from the other, are bridged.
        /// </summary>
        private void DefineBridges()
        {
            var candidates = _metadata.Joints.Where(j => j.JointType == JointType.MemberToMember && j.MeetEndAssemblyId != null).ToList();

            foreach (var joint in candidates)
            {
                if (joint.IsBridged || joint.SplineVector.X + joint.SplineVector.Y < 0)
                    continue;

                var depth = _meetDepths[joint];
                var across = new Point3D(joint.CenterOfJoint.X + joint.SplineVector.X * depth, joint.CenterOfJoint.Y + joint.SplineVector.Y * depth);

                var other = candidates.FirstOrDefault(o => o != joint && !o.IsBridged &&
                    o.MeetEndAssemblyId == joint.MeetEndAssemblyId &&
                    o.SplineVector.X == -joint.SplineVector.X && o.SplineVector.Y == -joint.SplineVector.Y &&
                    o.CenterOfJoint.DistanceTo(across) <= Tolerance);

                if (other == null)
                    continue;

                joint.IsBridged = true;
                other.IsBridged = true;
                _metadata.Bridges.Add(new MetaBridge
                {
                    Joints = new List<MetaJoint> { joint, other },
                    CenterOfBridge = new Point3D((joint.CenterOfJoint.X + other.CenterOfJoint.X) / 2, (joint.CenterOfJoint.Y + other.CenterOfJoint.Y) / 2)
                });
            }
        }

        /// <summary>
        /// The first joint configuration whose join selections fit the joining member and whose
        /// meet selections fit the member met (by assembly id or by a generic selection such as
        /// "All Vertical"), or the opening edge ("Top Edge", "All Opening Edges").
        /// </summary>
        private JointConfiguration FindConfiguration(MetaJoint joint)
        {
            var joinType = _joinTypes[joint];
            var meetType = _meetTypes[joint];
            var edgeSelection = EdgeSelection(joint);

            return _framingSystem.JointAssemblies?.FirstOrDefault(c =>
                c.JointAssemblySelections.Any(s => s == joint.JoinAssemblyId || AssemblyJoints.MatchesJointSelection(joinType, s)) &&
                c.MeetAssemblySelections.Any(s => meetType != null
                    ? s == joint.MeetEndAssemblyId || AssemblyJoints.MatchesJointSelection(meetType.Value, s)
                    : edgeSelection != null && (s == edgeSelection || s == "All Opening Edges" || s == "Any")));
        }

        /// <summary>The edge selection token of an end at the opening edge; null for other joints.</summary>
        private static string EdgeSelection(MetaJoint joint)
        {
            if (joint.JointType != JointType.Edge)
                return null;

            return joint.Side switch
            {
                Side.Left => "Left Edge",
                Side.Right => "Right Edge",
                Side.Top => "Top Edge",
                Side.Bottom => "Bottom Edge",
                _ => null
            };
        }

        private readonly Dictionary<MetaJoint, AssemblyType> _joinTypes = new Dictionary<MetaJoint, AssemblyType>();
        private readonly Dictionary<MetaJoint, AssemblyType?> _meetTypes = new Dictionary<MetaJoint, AssemblyType?>();

        private static double ProfileOf(MetaVertical vertical) =>
            vertical.Assembly is AssemblyBaseWithProfile withProfile ? withProfile.Profile : 0;

        private static MetaVertical VerticalOrNull(Func<MetaVertical> find)
        {
            var vertical = find();
            return vertical != null && !vertical.IsExcluded && vertical.Assembly != null ? vertical : null;
        }
    }
}
