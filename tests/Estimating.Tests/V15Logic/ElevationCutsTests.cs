using System;
using System.Linq;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Processing;
using Xunit;

namespace Estimating.Tests.V15Logic
{
    /// <summary>The cut engine and the lists built from it, on the two-panel elevation with a horizontal.</summary>
    public class ElevationCutsTests : IDisposable
    {
        readonly V15Root root = new V15Root();

        public void Dispose() => root.Dispose();

        [Fact]
        public void NortetroCutsTheMembersOfTwoPanelsWithAHorizontal()
        {
            var job = root.LoadJob(root.AddJob());
            var elevation = job.Elevations.Single();

            var visible = elevation.AssemblyCuts.Where(c => c.Visibility == AssemblyCutVisibility.Visible).ToList();
            // 96 wide less three 2" verticals leaves two 45" panels; the horizontal sits at 40.
            Assert.Equal(new[] { "h1#1", "h2#1", "hd1", "hd2", "sl1", "sl2" },
                visible.Where(c => c.LengthX > 0 && c.Material == "metal").Select(c => c.Label).OrderBy(l => l, StringComparer.Ordinal));
            Assert.All(visible.Where(c => c.Material == "metal" && c.LengthX > 0), c => Assert.Equal(45, c.LengthX));
            Assert.Equal(new[] { "lj", "rj", "v1" }, visible.Where(c => c.LengthY > 0 && c.Material == "metal").Select(c => c.Label).OrderBy(l => l, StringComparer.Ordinal));
            Assert.All(visible.Where(c => c.Material == "metal" && c.LengthY > 0), c => Assert.Equal(84, c.LengthY));
            // Four lites: 45 + 0.5 wide; 38 + 0.5 below the horizontal and 40 + 0.5 above it.
            var glass = visible.Where(c => c.Material == "glass").ToList();
            Assert.Equal(4, glass.Count);
            Assert.All(glass, g => Assert.Equal(45.5, g.LengthX));
            Assert.Equal(new[] { 38.5, 38.5, 40.5, 40.5 }, glass.Select(g => g.LengthY).OrderBy(y => y));

            // Each metal cut takes its component's part.
            Assert.Equal(9, elevation.JobCuts.Count);
            Assert.Equal(new[] { "h1#1", "h2#1" }, elevation.JobCuts.Where(c => c.PartID == root.PartIds[3]).Select(c => c.Label).OrderBy(l => l, StringComparer.Ordinal));

            // Misc parts: one "Per Head" per head cut; glazing vinyl around every lite, in feet.
            var perHead = elevation.GeneratedMiscParts.Single(m => m.PartId == root.PartIds[27]);
            Assert.Equal(PartHandling.Count, perHead.Handling);
            Assert.Equal(2, perHead.Quantity);
            var vinyl = elevation.GeneratedMiscParts.Single(m => m.PartId == root.PartIds[24]);
            Assert.Equal(PartHandling.Length, vinyl.Handling);
            Assert.Equal((2 * (91 - 1 + 77 - 1) + 2 * (91 - 1 + 81 - 1)) / 12.0, vinyl.Quantity, 3);
        }
    }
}
