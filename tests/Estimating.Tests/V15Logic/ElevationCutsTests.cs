/*
 * Drives the cut engine through V15Root, which adds a job with a single two-panel elevation and
 * loads it back, and checks the lists built from it. The first test reads AssemblyCuts for visible
 * metal and glass members, JobCuts for part assignment, and GeneratedMiscParts for count and
 * length parts. The generator tests give a loaded job to ICutListGenerator or
 * IMiscPartListGenerator, compile, and compare the generated items with rows stored by hand
 * beforehand. The last test adds a raketop command and checks the frame area of the sloped
 * outline.
 */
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

            // Only visible cuts are considered. Metal members are told apart by which length is
            // set: LengthX for horizontal members, LengthY for vertical ones. Labels are sorted
            // ordinally, so "h1#1" and "hd1" compare by character code.
            var visible = elevation.AssemblyCuts.Where(c => c.Visibility == AssemblyCutVisibility.Visible).ToList();
            // 102 wide less three 2" verticals leaves two 48" panels; the horizontal sits at 40.
            Assert.Equal(new[] { "h1#1", "h2#1", "hd1", "hd2", "sl1", "sl2" },
                visible.Where(c => c.LengthX > 0 && c.Material == "metal").Select(c => c.Label).OrderBy(l => l, StringComparer.Ordinal));
            Assert.All(visible.Where(c => c.Material == "metal" && c.LengthX > 0), c => Assert.Equal(48, c.LengthX));
            Assert.Equal(new[] { "lj", "rj", "v1" }, visible.Where(c => c.LengthY > 0 && c.Material == "metal").Select(c => c.Label).OrderBy(l => l, StringComparer.Ordinal));
            Assert.All(visible.Where(c => c.Material == "metal" && c.LengthY > 0), c => Assert.Equal(84, c.LengthY));
            // Four lites: 48 + 0.5 wide; 38 + 0.5 below the horizontal and 40 + 0.5 above it.
            var glass = visible.Where(c => c.Material == "glass").ToList();
            Assert.Equal(4, glass.Count);
            Assert.All(glass, g => Assert.Equal(48.5, g.LengthX));
            Assert.Equal(new[] { 38.5, 38.5, 40.5, 40.5 }, glass.Select(g => g.LengthY).OrderBy(y => y));

            // Each metal cut takes its component's part.
            Assert.Equal(9, elevation.JobCuts.Count);
            // PartIds[3] is the part that the cut list test below shows as "SF-3".
            Assert.Equal(new[] { "h1#1", "h2#1" }, elevation.JobCuts.Where(c => c.PartID == root.PartIds[3]).Select(c => c.Label).OrderBy(l => l, StringComparer.Ordinal));

            // Misc parts: one "Per Head" per head cut; glazing vinyl around every lite, in feet.
            var perHead = elevation.GeneratedMiscParts.Single(m => m.PartId == root.PartIds[27]);
            Assert.Equal(PartHandling.Count, perHead.Handling);
            // 2 matches the two head cuts, hd1 and hd2.
            Assert.Equal(2, perHead.Quantity);
            var vinyl = elevation.GeneratedMiscParts.Single(m => m.PartId == root.PartIds[24]);
            Assert.Equal(PartHandling.Length, vinyl.Handling);
            // 97 and 77 are twice 48.5 and 38.5, so each lower lite adds its 174-inch perimeter
            // less 2, giving 172. Each upper lite adds 178 less 2, giving 176. That is 2*172 +
            // 2*176 = 696 inches, or 58 feet.
            Assert.Equal((2 * (97 - 1 + 77 - 1) + 2 * (97 - 1 + 81 - 1)) / 12.0, vinyl.Quantity, 3);
        }
    
        [Fact]
        public void CutListGathersTheElevationCutsAndTheHandAddedOnes()
        {
            // quantity: 2 counts the elevation twice, so each head item carries quantity 2.
            var jobId = root.AddJob(quantity: 2);
            var job = root.LoadJob(jobId);
            var elevation = job.Elevations.Single();
            // A stored hand-added cut whose PartNumber differs from the part's own number. Save =
            // true keeps it as a saved row.
            root.Get<FendeVio.Data.Services.MSAccess.ICutListItemService>().Insert(new CutListItem
            {
                JobId = jobId, ElevationId = elevation.Id, PartId = root.PartIds[3], PartNumber = "old number", Label = "N/A",
                AddedBy = "Cut List", Save = true, Quantity = 3, CutLengthNumber = 30, CutLengthString = "30", StockLength = 288,
            });

            var generator = root.Get<ICutListGenerator>();
            generator.Job = job;
            // CompileCutList runs after Job is set. It fills both GeneratedCutsListItems and
            // CompiledCutList.
            generator.CompileCutList();

            Assert.Equal(9, generator.GeneratedCutsListItems.Count);
            var heads = generator.GeneratedCutsListItems.Where(i => i.PartId == root.PartIds[1]).ToList();
            Assert.Equal(new[] { "hd1", "hd2" }, heads.Select(i => i.Label).OrderBy(l => l, StringComparer.Ordinal));
            Assert.All(heads, i =>
            {
                Assert.Equal(48, i.CutLengthNumber);
                Assert.Equal("48\"", i.FracCutLength);
                Assert.Equal(2, i.Quantity);
                Assert.Equal("SF-1", i.PartNumber);
                Assert.Equal(72, i.Cost);
                Assert.Equal("Front", i.ElevationName);
            });
            Assert.Equal(84, generator.GeneratedCutsListItems.Single(i => i.Label == "v1").CutLengthNumber);

            // The hand-added cut joins the compiled list with the part and elevation of today.
            Assert.Equal(10, generator.CompiledCutList.Count);
            var added = generator.CompiledCutList.Single(i => i.Label == "N/A");
            Assert.Equal(CutListItemState.Added, added.State);
            Assert.Equal("SF-3", added.PartNumber);
            Assert.Equal("Front", added.ElevationName);
            Assert.Equal("30\"", added.FracCutLength);
        }

        [Fact]
        public void MiscPartListJoinsGeneratedAndManualParts()
        {
            var jobId = root.AddJob();
            var job = root.LoadJob(jobId);
            root.Get<FendeVio.Data.Services.MSAccess.IMiscJobPartService>().InsertOrReplace(new MiscPart
            {
                JobId = jobId, PartId = root.PartIds[27], PartNumber = "MX-27", Description = "anchors", PartType = "Misc",
                Quantity = 10, AddedBy = "Manual", Save = true, FinishName = "Clear", PackageQuantity = 50,
            });

            var generator = root.Get<IMiscPartListGenerator>();
            generator.Job = job;
            generator.CompileMiscPartList();

            // Only the vinyl and per-head parts computed from the cuts are generated. The manual
            // row stays in AddedMiscParts even though it has the same PartId as the per-head part.
            Assert.Equal(new[] { root.PartIds[24], root.PartIds[27] }.OrderBy(i => i), generator.GeneratedMiscParts.Select(m => m.PartId).OrderBy(i => i));
            var manual = Assert.Single(generator.AddedMiscParts);
            Assert.Equal(10, manual.Quantity);
            // The three are the two generated parts plus the manual one. The shared PartId does
            // not merge them.
            Assert.Equal(3, generator.CompiledMiscParts.Count);
        }

        [Fact]
        public void FrameAreaOfARakedElevationIsTheAreaOfItsOutline()
        {
            var jobId = root.AddJob();
            var elevationId = root.Get<FendeVio.Data.Services.MSAccess.IElevationService>().FindByJobId(jobId).Single().Id;
            // raketop spans panels 1 to 2 and runs from Y 84 at its start to EndY 96 at its end,
            // which slopes the top of the elevation.
            root.Get<FendeVio.Data.Services.MSAccess.IElevationCommandService>().Insert(new ElevationCommand { ElevationId = elevationId, CommandName = "raketop", Panel = 1, EndPanel = 2, Y = 84, EndY = 96 }, jobId);

            // The outline is a trapezoid: 102 * (84 + 96) / 2 = 9180 square inches, and 9180 / 144
            // = 63.75.
            var elevation = root.LoadJob(jobId).Elevations.Single();

            // 102 wide, 84 high at the left jamb and 96 at the right: 9180 sq in, 64 sq ft rounded.
            Assert.Equal(64, elevation.FrameArea);
        }
    }
}
