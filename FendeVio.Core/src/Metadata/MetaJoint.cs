using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    /// <summary>What a member end meets at a joint.</summary>
    public enum JointType
    {
        /// <summary>A member end meets another framing member (a horizontal a vertical, a vertical run a horizontal).</summary>
        MemberToMember,
        /// <summary>A jamb at the frame's edge ends at the opening's top or bottom edge.</summary>
        Edge,
        /// <summary>A receptor run ends.</summary>
        Receptor
    }

    /// <summary>
    /// One joint: the end of a member (the joint assembly) against the member or edge it meets
    /// (the meet assembly), with the joint configuration of the framing system that applies to it.
    /// Coordinates are inches from the bottom left of the rough opening, as the rest of the metadata.
    /// </summary>
    public class MetaJoint
    {
        public JointType JointType { get; set; }

        /// <summary>The member whose end makes the joint.</summary>
        public string JoinAssemblyId { get; set; }
        /// <summary>The member that end meets; null at an opening edge.</summary>
        public string MeetEndAssemblyId { get; set; }

        /// <summary>The framing system's joint configuration for this pair of members; null when none applies.</summary>
        public JointConfiguration JointAssembly { get; set; }

        /// <summary>Which end of the joining member this is (Left, Right, Top or Bottom).</summary>
        public Side Side { get; set; }

        /// <summary>The middle of the joint line.</summary>
        public Point3D CenterOfJoint { get; set; }

        /// <summary>The line where the member end meets the other member, across the end's profile.</summary>
        public LinearPath EdgePath { get; set; }

        /// <summary>Points from the joint across the meet member (out of the joining member's end).</summary>
        public Vector3D SplineVector { get; set; }

        /// <summary>Whether the joint is one end of a bridge across its meet member.</summary>
        public bool IsBridged { get; set; }
    }
}
