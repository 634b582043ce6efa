/*
 * Converts a cut-list part's fabrication features into machine coordinates. Orient combines the
 * table rotation with the part's own fabrication transform and rotates the part's bounding box. It
 * then translates so the box's minimum corner sits at the origin. Every feature's center and
 * direction pass through the same combined transform, and the features are sorted by descending X,
 * then ascending Y and Z. ApplyLeftToRightFeed can then mirror Y on an already oriented result.
 * Each feature's face name comes from the caller's toFaceName callback applied to its normalized
 * direction.
 */
using DD = devDept.Geometry;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Fabrication;

/// <summary>
/// Machine-space orientation for cut-list fabrications.
/// </summary>
public static class MachineSpaceOrienter
{
    /// <summary>
    /// Orient one <see cref="CutListItem"/> by <c>machineTableRotation * partOrientation</c>,
    /// shifted to [0..partSize] on every axis.
    /// </summary>
    public static OrientedCutListFab Orient(
        CutListItem item,
        DD.Transformation machineTableRotation,
        Func<DD.Vector3D, string> toFaceName)
    {
        // Part, its detail and its transform may each be null; the possibly-null value is passed
        // straight to GetTransformation.
        DD.Transformation partOrientation =
            FabricationTransformHelper.GetTransformation(item.Part?.EngineeringDetail?.FabricationTransform);
        // The right operand is applied first, so the part's own orientation comes before the table
        // rotation.
        DD.Transformation machineSpaceRotation = machineTableRotation * partOrientation;

        // Orient both bbox corners, re-sort (a negative table rotation maps a corner to
        // -dim, not 0), then shift to [0..partSize].
        if (item.BoxMin == null || item.BoxMax == null)
        {
            throw new InvalidOperationException("CutListItem's BoxMin and BoxMax are null");
        }

        DD.Point3D mPart = machineSpaceRotation * item.BoxMin;
        DD.Point3D xPart = machineSpaceRotation * item.BoxMax;
        // Example: box (0,0,0)–(600,18,300) turned +90° about Z maps the corners to (0,0,0) and
        // (−18,600,300). Re-sorted this gives min (−18,0,0) and max (0,600,300), so the sizes are
        // 18, 600, 300 and the shift is +18 on X.
        DD.Point3D boxMin = new DD.Point3D(
            Math.Min(mPart.X, xPart.X),
            Math.Min(mPart.Y, xPart.Y),
            Math.Min(mPart.Z, xPart.Z));
        DD.Point3D boxMax = new DD.Point3D(
            Math.Max(mPart.X, xPart.X),
            Math.Max(mPart.Y, xPart.Y),
            Math.Max(mPart.Z, xPart.Z));

        // Sizes are the rotated extents, so X, Y and Z may be swapped relative to the part's own
        // length, width and thickness.
        double partSizeX = Math.Abs(boxMax.X - boxMin.X);
        double partSizeY = Math.Abs(boxMax.Y - boxMin.Y);
        double partSizeZ = Math.Abs(boxMax.Z - boxMin.Z);

        // Remove the bounding box origin so parts lie between [0..partSize].
        DD.Transformation removeBoundingBoxOrigin = DD.Transformation.CreateTranslation(-boxMin.X, -boxMin.Y, -boxMin.Z);
        // Apply the part rotation first and then remove the bounding box origin —
        // this line produces the final position.
        DD.Transformation toMachineSpace = removeBoundingBoxOrigin * machineSpaceRotation;

        // Features share the box's [0..size] frame because they use toMachineSpace; null
        // Fabrications gives an empty list. The order is largest CenterX first, with ties broken
        // by ascending CenterY, then CenterZ.
        IReadOnlyList<OrientedFabOperation> oriented = item.Fabrications == null
            ? Array.Empty<OrientedFabOperation>()
            : item.Fabrications.Select(fab => ToOperation(
                    fab, toMachineSpace, partSizeX, partSizeY, partSizeZ, toFaceName))
                .OrderByDescending(op => op.CenterX)
                .ThenBy(op => op.CenterY)
                .ThenBy(op => op.CenterZ)
                .ToList();

        return new OrientedCutListFab
        {
            PartSizeX = partSizeX,
            PartSizeY = partSizeY,
            PartSizeZ = partSizeZ,
            Operations = oriented,
        };
    }

    /// <summary>
    /// Flips Y on every oriented operation (<c>L = partSizeY − P</c>) so that Y
    /// measures from the opposite face of the part.
    /// </summary>
    public static OrientedCutListFab ApplyLeftToRightFeed(OrientedCutListFab oriented)
    {
        // Flip Y on every oriented feature, rebuilt as a new record.
        double partSizeY = oriented.PartSizeY;
        // Only CenterY changes: with PartSizeY 600, a feature at CenterY 32 moves to 568.
        // Direction and Face are copied unchanged, and the list keeps its previous order without
        // being re-sorted.
        List<OrientedFabOperation> flipped = oriented.Operations
            .Select(op => new OrientedFabOperation
            {
                Type = op.Type,
                Width = op.Width,
                Height = op.Height,
                Depth = op.Depth,
                CenterX = op.CenterX,
                CenterY = partSizeY - op.CenterY,
                CenterZ = op.CenterZ,
                DirectionX = op.DirectionX,
                DirectionY = op.DirectionY,
                DirectionZ = op.DirectionZ,
                Face = op.Face,
                BoundingBoxX = op.BoundingBoxX,
                BoundingBoxY = op.BoundingBoxY,
                BoundingBoxZ = op.BoundingBoxZ,
                Tool = op.Tool,
                ToolDiameter = op.ToolDiameter,
            })
            .ToList();

        return new OrientedCutListFab
        {
            PartSizeX = oriented.PartSizeX,
            PartSizeY = oriented.PartSizeY,
            PartSizeZ = oriented.PartSizeZ,
            Operations = flipped,
        };
    }

    /// <summary>Canonical operation-type string: trimmed and uppercased (<c>"row"</c> → <c>"ROW"</c>).</summary>
    public static string NormalizeType(string fabType)
        => fabType?.Trim().ToUpperInvariant() ?? string.Empty;

    /// <summary>
    /// Builds one operation from a feature. The center and direction go through the combined
    /// transform. Depth and the tool fields are copied as they are, and the part sizes are repeated
    /// on every operation as its bounding box.
    /// </summary>
    private static OrientedFabOperation ToOperation(
        FabricationData fabrication,
        DD.Transformation fabricationOrientation,
        double partSizeX,
        double partSizeY,
        double partSizeZ,
        Func<DD.Vector3D, string> toFaceName)
    {
        double width = Math.Abs(fabrication.BoxSize.X);
        double height = Math.Abs(fabrication.BoxSize.Y);
        // When neither box dimension is positive the tool diameter stands in for both; e.g.
        // BoxSize (0,0) with ToolDiameter 8 gives an 8×8 footprint.
        if (width <= 0 && height <= 0)
        {
            width = fabrication.ToolDiameter;
            height = fabrication.ToolDiameter;
        }

        DD.Point3D center = fabricationOrientation * fabrication.Center;
        DD.Vector3D direction = fabricationOrientation * fabrication.Direction;
        // The direction is normalized after transforming, so toFaceName and the Direction fields
        // always see a unit-length vector.
        direction.Normalize();

        return new OrientedFabOperation
        {
            Type = NormalizeType(fabrication.FabType),
            Width = width,
            Height = height,
            Depth = fabrication.Depth,
            CenterX = center.X,
            CenterY = center.Y,
            CenterZ = center.Z,
            DirectionX = direction.X,
            DirectionY = direction.Y,
            DirectionZ = direction.Z,
            Face = toFaceName(direction),
            BoundingBoxX = partSizeX,
            BoundingBoxY = partSizeY,
            BoundingBoxZ = partSizeZ,
            Tool = fabrication.ToolName ?? string.Empty,
            ToolDiameter = fabrication.ToolDiameter,
        };
    }
}
