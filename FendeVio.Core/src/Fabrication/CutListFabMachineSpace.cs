/*
 * Describes the cut-list machine space: feed along +X, front toward -Y, measured, not metric and
 * not mirrored. Orienting a cut-list item hands MachineSpaceOrienter the fixed table rotation and
 * the elevation face-naming function. The static members let callers get the same rotation,
 * orientation and face names without an instance. Face names come from whichever axis dominates a
 * direction.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Fabrication
{
    /// <summary>
    /// Machine space for the cut list: feed along +X, front facing -Y,
    /// oriented with a fixed table rotation.
    /// </summary>
    public sealed class CutListFabMachineSpace : IMachineSpace
    {
        public const string Id = "CutList";

        public string MachineId => Id;
        public string DisplayName => "Cut list";
        public bool IsMeasured => true;

        /// <summary>
        /// Physical cut-list feed direction is +X.
        /// </summary>
        public Vector3D FeedDirection => Vector3D.AxisX;
        /// <summary>
        /// A new vector is built on each read.
        /// </summary>
        public Vector3D FrontDirection => new Vector3D(0, -1, 0);
        public bool ToMetric => false;
        public bool IsMirrored => false;

        public Transformation CreateTableRotation()
        {
            return CreateFendeVioFabTableRotation();
        }

        public OrientedCutListFab Orient(CutListItem item, MachineSpaceOptions? options = null)
        {
            return OrientForElevationList(item);
        }

        public string ToFaceName(Vector3D direction)
        {
            return ToElevationListFaceName(direction);
        }

        public static Transformation CreateFendeVioFabTableRotation()
        {
            // A product of two -90° turns, one about Y and one about Z; rotations do not commute,
            // so swapping the factors gives a different table rotation.
            return Transformation.CreateRotation(-Math.PI / 2.0, Vector3D.AxisY)
                   * Transformation.CreateRotation(-Math.PI / 2.0, Vector3D.AxisZ);
        }

        public static OrientedCutListFab OrientForElevationList(CutListItem item)
        {
            return MachineSpaceOrienter.Orient(
                item,
                CreateFendeVioFabTableRotation(),
                ToElevationListFaceName);
        }

        public static string ToElevationListFaceName(Vector3D direction)
        {
            // A null or zero-length direction has no face and gives an empty name.
            if (direction == null || direction.Length <= 0) return string.Empty;

            double absX = Math.Abs(direction.X);
            double absY = Math.Abs(direction.Y);
            double absZ = Math.Abs(direction.Z);

            // Z wins ties with X and Y, e.g. (1, 0, 1) gives "BOTTOM"; positive Z maps to BOTTOM
            // and negative to TOP.
            if (absZ >= absX && absZ >= absY)
            {
                return direction.Z >= 0 ? "BOTTOM" : "TOP";
            }

            // Y wins ties with X, e.g. (1, -1, 0) gives "FRONT". A direction mostly along X, e.g.
            // (1, 0.2, 0), falls through to an empty name.
            if (absY >= absX)
            {
                return direction.Y >= 0 ? "BACK" : "FRONT";
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Part sizes and operations for an item after orientation; Operations starts as an empty
    /// array.
    /// </summary>
    public sealed class OrientedCutListFab
    {
        public double PartSizeX { get; init; }
        public double PartSizeY { get; init; }
        public double PartSizeZ { get; init; }
        public IReadOnlyList<OrientedFabOperation> Operations { get; init; } = Array.Empty<OrientedFabOperation>();
    }

    public sealed class OrientedFabOperation
    {
        public string Type { get; init; } = string.Empty;
        public double Width { get; init; }
        public double Height { get; init; }
        public double Depth { get; init; }
        public string Face { get; init; } = string.Empty;
        public double CenterX { get; init; }
        public double CenterY { get; init; }
        public double CenterZ { get; init; }
        public double DirectionX { get; init; }
        public double DirectionY { get; init; }
        public double DirectionZ { get; init; }
        public double BoundingBoxX { get; init; }
        public double BoundingBoxY { get; init; }
        public double BoundingBoxZ { get; init; }
        public string Tool { get; init; } = string.Empty;
        public double ToolDiameter { get; init; }
    }
}
