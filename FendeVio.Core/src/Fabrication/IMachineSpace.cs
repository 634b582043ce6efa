using devDept.Geometry;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Fabrication
{
    /// <summary>
    /// Contract name string for IMachineSpace; it must equal the interface's full type name, so
    /// renaming or moving the interface also requires changing this value.
    /// </summary>
    public static class MachineSpaceContract
    {
        public const string Name = "FendeVio.Core.Fabrication.IMachineSpace";
    }

    /// <summary>
    /// Machine coordinate-system contract.
    /// Contract Name: "FendeVio.Core.Fabrication.IMachineSpace"
    /// </summary>
    public interface IMachineSpace
    {
        /// <summary>Machine identity.</summary>
        string MachineId { get; }

        /// <summary>Display label.</summary>
        string DisplayName { get; }

        /// <summary>True when the machine coordinate frame has been measured.</summary>
        bool IsMeasured { get; }

        /// <summary>Native-to-machine table rotation.</summary>
        Transformation CreateTableRotation();

        /// <summary>Machine feed direction.</summary>
        Vector3D FeedDirection { get; }

        /// <summary>Machine front direction.</summary>
        Vector3D FrontDirection { get; }

        /// <summary>True when machine coordinates are metric.</summary>
        bool ToMetric { get; }

        /// <summary>True when the machine is mirrored.</summary>
        bool IsMirrored { get; }

        /// <summary>Transforms an item from native section space to machine space.</summary>
        OrientedCutListFab Orient(CutListItem item, MachineSpaceOptions? options = null);

        /// <summary>The machine face named by a direction, or null.</summary>
        string? ToFaceName(Vector3D direction);
    }
}
