/*
 * Options accepted when orienting an item into a machine space.
 */
using devDept.Geometry;
using FendeVio.Core.Processing;

namespace FendeVio.Core.Fabrication
{
    public sealed class MachineSpaceOptions
    {
        public bool LeftToRightFeed { get; init; }
    }
}
