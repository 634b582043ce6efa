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
    /// horizontal piece against the vertical beside it or the opening edge, each end of a vertical
    /// back-member run on or against a horizontal, a receptor or the opening edge, and pairs of
    /// ends meeting one member straight across from each other (bridges). Each joint takes the
    /// first joint configuration of the framing system whose join and meet selections fit it.
    /// </summary>
    public class JointGenerator
    {
        private const double Tolerance = 0.01;

        private readonly Elevation _elevation;
        private readonly FramingSystem _framingSystem;
        private readonly ElevationMetadata _metadata;
        /// <summary>The depth of the member each joint meets, to find the end on its other side.</summary>
        private readonly Dictionary<MetaJoint, double> _meetDepths = new Dictionary<MetaJoint, double>();

        public JointGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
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

            var horizontals = _metadata.Panels.Where(p => p.Horizontals != null).SelectMany(p => p.Horizontals).Distinct()
                .Where(h => !h.IsExcluded && !h.IsRaked && h.Assembly != null).ToList();
            // Each member's pieces as the passes cut them, before splicing (a splice is no joint).
            var fragments = horizontals.SelectMany(h => (h.BackMemberFragmentsUnspliced.Any() ? h.BackMemberFragmentsUnspliced : h.BackMemberFragments)
                .Where(f => f.LeftPoints?.Count > 0 && f.RightPoints?.Count > 0).Select(f => (horizontal: h, fragment: f))).ToList();
            var verticals = _metadata.Verticals.Where(v => !v.IsExcluded && !v.IsNotInDrawing && v.Assembly is AssemblyBaseWithProfile).ToList();

            var points = fragments.SelectMany(f => f.fragment.LeftPoints.Concat(f.fragment.RightPoints))
                .Concat(verticals.SelectMany(v => v.BackMemberRuns).SelectMany(r => r.BottomPoints.Concat(r.TopPoints))).ToList();
            if (points.Count == 0)
                return;
            _frameMinX = points.Min(p => p.X);
            _frameMaxX = points.Max(p => p.X);
            _frameMinY = points.Min(p => p.Y);
            _frameMaxY = points.Max(p => p.Y);

            foreach (var (horizontal, fragment) in fragments)
            {
                AddHorizontalEnd(horizontal, fragment.LeftPoints, Side.Left, verticals);
                AddHorizontalEnd(horizontal, fragment.RightPoints, Side.Right, verticals);
            }

            foreach (var vertical in verticals)
            {
                foreach (var run in vertical.BackMemberRuns.Where(r => r.BottomPoints?.Count > 0 && r.TopPoints?.Count > 0))
                {
                    AddVerticalEnd(vertical, run.BottomPoints, Side.Bottom, fragments);
                    AddVerticalEnd(vertical, run.TopPoints, Side.Top, fragments);
                }
            }

            foreach (var joint in _metadata.Joints)
                joint.JointAssembly = FindConfiguration(joint);

            DefineBridges();
        }

        private double _frameMinX, _frameMaxX, _frameMinY, _frameMaxY;

        /// <summary>
        /// One end of a horizontal piece: against the vertical beside it, or at the opening's left
        /// or right edge. An end against nothing known (a cut-out) makes no joint.
        /// </summary>
        private void AddHorizontalEnd(MetaHorizontal horizontal, List<Point3D> endPoints, Side side, List<MetaVertical> verticals)
        {
            var x = endPoints.Average(p => p.X);
            var middleY = endPoints.Average(p => p.Y);
            var isLeft = side == Side.Left;

            var meet = verticals.FirstOrDefault(v =>
                Math.Abs((isLeft ? v.X + ProfileOf(v) : v.X) - x) <= Tolerance &&
                v.BackMemberRuns.Any(r => r.Item1 - Tolerance <= middleY && middleY <= r.Item2 + Tolerance));

            JointType jointType;
            if (meet != null)
                jointType = JointType.MemberToMember;
            else if (Math.Abs(x - (isLeft ? _frameMinX : _frameMaxX)) <= Tolerance)
                jointType = JointType.Edge;
            else
                return;

            AddJoint(jointType, horizontal.Assembly, meet?.Assembly, meet == null ? 0 : ProfileOf(meet), side, endPoints,
                new Vector3D(isLeft ? -1 : 1, 0, 0));
        }

        /// <summary>
        /// One end of a back-member run: on the horizontal under it or against the one over it (on
        /// the sill or head only when the framing system includes vertical joints at sill and
        /// head), on a receptor, or at the opening's bottom or top edge.
        /// </summary>
        private void AddVerticalEnd(MetaVertical vertical, List<Point3D> endPoints, Side side,
            List<(MetaHorizontal horizontal, MetaHorizontalFragment fragment)> fragments)
        {
            var isBottom = side == Side.Bottom;
            var y = endPoints.Average(p => p.Y);
            var centerX = endPoints.Average(p => p.X);

            // The piece the end stands on (its top at y) or runs up to (its bottom at y).
            var meet = fragments.FirstOrDefault(f =>
            {
                var piecePoints = f.fragment.LeftPoints.Concat(f.fragment.RightPoints).ToList();
                return piecePoints.Min(p => p.X) - Tolerance <= centerX && centerX <= piecePoints.Max(p => p.X) + Tolerance &&
                       Math.Abs((isBottom ? piecePoints.Max(p => p.Y) : piecePoints.Min(p => p.Y)) - y) <= Tolerance;
            }).horizontal;

            var isFrameEnd = Math.Abs(y - (isBottom ? _frameMinY : _frameMaxY)) <= Tolerance;
            var receptor = isBottom ? _metadata.SillReceptor : _metadata.HeadReceptor;

            if (meet != null)
            {
                var isSillOrHead = meet.Assembly.Type == AssemblyType.Sill || meet.Assembly.Type == AssemblyType.Head;
                if (isSillOrHead && !_framingSystem.IncludeVerticalJointsAtSillAndHead)
                    return;

                AddJoint(JointType.MemberToMember, vertical.Assembly, meet.Assembly, meet.Profile, side, endPoints, new Vector3D(0, isBottom ? -1 : 1, 0));
            }
            else if (receptor?.Assembly != null &&
                     receptor.ReceptorRuns.Any(r => !r.IsExcluded && r.X - Tolerance <= centerX && centerX <= r.RightX + Tolerance))
            {
                AddJoint(JointType.Receptor, vertical.Assembly, receptor.Assembly, receptor.Profile, side, endPoints, new Vector3D(0, isBottom ? -1 : 1, 0));
            }
            else if (isFrameEnd)
            {
                AddJoint(JointType.Edge, vertical.Assembly, null, 0, side, endPoints, new Vector3D(0, isBottom ? -1 : 1, 0));
            }
        }

        private void AddJoint(JointType jointType, AssemblyBase joinAssembly, AssemblyBase meetAssembly, double meetDepth, Side side,
            List<Point3D> endPoints, Vector3D splineVector)
        {
            var joint = new MetaJoint
            {
                JointType = jointType,
                JoinAssemblyId = joinAssembly.Id,
                MeetEndAssemblyId = meetAssembly?.Id,
                Side = side,
                CenterOfJoint = new Point3D(endPoints.Average(p => p.X), endPoints.Average(p => p.Y)),
                EdgePath = new LinearPath(endPoints.Select(p => new Point3D(p.X, p.Y)).ToList()),
                SplineVector = splineVector
            };
            _metadata.Joints.Add(joint);
            _meetDepths[joint] = meetDepth;
            _joinTypes[joint] = joinAssembly.Type;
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
                    // A configuration both joints share gives its bridge parts once.
                    BridgeParts = new[] { joint.JointAssembly, other.JointAssembly }.Where(c => c != null).Distinct()
                        .SelectMany(c => c.BridgeParts ?? new List<AssemblyPart>()).ToList(),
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
                c.JointAssemblySelections?.Any(s => s == joint.JoinAssemblyId || AssemblyJoints.MatchesJointSelection(joinType, s)) == true &&
                c.MeetAssemblySelections?.Any(s => meetType != null
                    ? s == joint.MeetEndAssemblyId || AssemblyJoints.MatchesJointSelection(meetType.Value, s)
                    : edgeSelection != null && (s == edgeSelection || s == "All Opening Edges" || s == "Any")) == true);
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
    }
}
