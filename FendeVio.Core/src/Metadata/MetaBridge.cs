using System.Collections.Generic;
using devDept.Geometry;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// Two member ends meeting one member at the same place from opposite sides, bridged across it
    /// (the joints' configurations give the bridge parts, which replace their end plugs).
    /// </summary>
    public class MetaBridge
    {
        /// <summary>The bridged joints, the one before the meet member first.</summary>
        public List<MetaJoint> Joints { get; set; } = new List<MetaJoint>();

        /// <summary>The bridge parts of the bridged joints' configurations.</summary>
        public List<AssemblyPart> BridgeParts { get; set; } = new List<AssemblyPart>();

        /// <summary>The middle between the bridged joints; null without joints.</summary>
        public Point3D? CenterOfBridge { get; set; }
    }
}
