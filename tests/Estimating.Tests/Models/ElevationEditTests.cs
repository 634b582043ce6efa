/*
 * Exercises mirroring, panel insert and panel remove on a four-panel, 100-wide elevation. Each
 * operation rewrites the panel, vertical and position numbers held in the elevation's commands.
 * Insert and remove each expose a block reason. When a block reason is set, Apply throws
 * InvalidOperationException and leaves the panel count and commands as they were.
 */
using FendeVio.Models;
using FendeVio.Models.Commands;
using Xunit;

namespace Estimating.Tests.Models;

public class ElevationEditTests
{
    private static Elevation FourPanels() => new() { NumberOfPanels = 4, OriginalWidth = 100 };

    [Fact]
    public void MirrorRenumbersPanelsVerticalsAndPositions()
    {
        var elevation = FourPanels();
        elevation.CaulkJoints.Left = 0.25;
        elevation.Commands.Add(new GlassCommand(1, 1, "g1", true, false));
        elevation.Commands.Add(new EntranceCommand { StartPanel = 1, EndPanel = 2 });
        elevation.Commands.Add(new SpliceCommand
        {
            Type = SpliceType.Horizontal,
            Selection = new List<int> { 1 },
            RelativeLocations = new[]
            {
                new RelativeLocation(RelativeLocationTarget.Panel, 1, 0.25),
                new RelativeLocation(RelativeLocationTarget.Vertical, 1, 0.5)
            }
        });

        // With four panels, panel p maps to 5 - p and the numbers for verticals and the splice
        // selection map to 4 - v. So panel 1 becomes 4, panels 1-2 become 3-4, and vertical 1
        // becomes 3.
        ElevationMirror.Apply(elevation);

        Assert.Equal(4, ((GlassCommand)elevation.Commands[0]).ColumnIndex);
        var entrance = (EntranceCommand)elevation.Commands[1];
        Assert.Equal((3, 4), (entrance.StartPanel, entrance.EndPanel));
        var splice = (SpliceCommand)elevation.Commands[2];
        Assert.Equal(new[] { 3 }, splice.Selection);
        // A position along a panel is flipped as well: 0.25 across panel 1 becomes 1 - 0.25 = 0.75
        // across panel 4, while the vertical keeps its 0.5.
        Assert.Equal(new RelativeLocation(RelativeLocationTarget.Panel, 4, 0.75), splice.RelativeLocations[0]);
        Assert.Equal(new RelativeLocation(RelativeLocationTarget.Vertical, 3, 0.5), splice.RelativeLocations[1]);
        // The left caulk joint moves to the right side and the left is cleared.
        Assert.Equal(0.25, elevation.CaulkJoints.Right);
        Assert.Null(elevation.CaulkJoints.Left);
    }

    [Fact]
    public void InsertShiftsCommandsAndIsBlockedInsideAMerge()
    {
        var elevation = FourPanels();
        elevation.Commands.Add(new GlassCommand(1, 3, "g1", true, false));
        Assert.Null(ElevationPanelInsert.GetBlockReason(elevation, 2));

        // Inserting at 2 shifts the glass on column 3 to column 4.
        ElevationPanelInsert.Apply(elevation, 2);

        Assert.Equal(5, elevation.NumberOfPanels);
        Assert.Equal(4, ((GlassCommand)elevation.Commands[0]).ColumnIndex);

        elevation.Commands.Add(new MergeCommand { FromPanel = 2, ToPanel = 4 });
        // A merge over panels 2 to 4 blocks an insert at 3, and the failed Apply changes neither
        // the panel count nor the glass column.
        Assert.NotNull(ElevationPanelInsert.GetBlockReason(elevation, 3));
        Assert.Throws<InvalidOperationException>(() => ElevationPanelInsert.Apply(elevation, 3));
        Assert.Equal(5, elevation.NumberOfPanels);
        Assert.Equal(4, ((GlassCommand)elevation.Commands[0]).ColumnIndex);
    }

    [Fact]
    public void InsertKeepsAHorizontalOnEveryPanelAndCountsTheNewPanel()
    {
        var elevation = FourPanels();
        elevation.Commands.Add(new GlassCommand(1, 3, "g1", true, false));
        // No panel list: the horizontal runs across every panel, the new one included.
        elevation.Commands.Add(new HorizontalCommand { Y = 30 });

        ElevationPanelInsert.Apply(elevation, 2);

        Assert.Equal(5, elevation.NumberOfPanels);
        Assert.Equal(4, ((GlassCommand)elevation.Commands[0]).ColumnIndex);
        // The panel list stays null after the insert, so the horizontal still covers all five
        // panels.
        Assert.Null(((HorizontalCommand)elevation.Commands[1]).Panels);
    }

    [Fact]
    public void RemoveDropsThePanelsCommandsAndIsBlockedWithoutAFlexiblePanel()
    {
        var elevation = FourPanels();
        elevation.Commands.Add(new GlassCommand(1, 2, "on removed panel", true, false));
        elevation.Commands.Add(new GlassCommand(1, 4, "g4", true, false));

        // GetStakeLines lists what removing panel 2 will do, and the glass on that panel is one of
        // those lines.
        Assert.Contains("Remove glass / stop adapter on this panel", ElevationPanelRemove.GetStakeLines(elevation, 2));
        // Apply drops the glass on panel 2 and renumbers the glass on panel 4 to 3.
        ElevationPanelRemove.Apply(elevation, 2);

        Assert.Equal(3, elevation.NumberOfPanels);
        Assert.Equal(3, ((GlassCommand)elevation.Commands.Single()).ColumnIndex);

        var pinned = new Elevation { NumberOfPanels = 2, OriginalWidth = 60 };
        // Panel 2 has a fixed width, so panel 1 is the only flexible panel and removing it is
        // blocked.
        pinned.Commands.Add(new FixedWidthCommand { Width = 30, Panels = new[] { 2 } });
        Assert.StartsWith("Cannot remove the last flexible panel", ElevationPanelRemove.GetBlockReason(pinned, 1));
        Assert.Throws<InvalidOperationException>(() => ElevationPanelRemove.Apply(pinned, 1));
        Assert.Equal(2, pinned.NumberOfPanels);
    }
}
