using FendeVio.UI.Common.UI;
using Xunit;
using GridColumnLayout = FendeVio.UI.Common.UI.GridLayoutService.GridColumnLayout;
using GridLayout = FendeVio.UI.Common.UI.GridLayoutService.GridLayout;

namespace Estimating.Tests.UiCommon;

/// <summary>
/// A grid's saved layout gets the catalog's latest column move folded in once, as
/// GridLayoutService does when it loads the layout file, and a layout saved now is stamped current.
/// (The JSON reading and writing around it cannot run here: Json.NET reflects over
/// GridColumnLayout's constructor that takes a Telerik GridViewColumn, a WPF type.)
/// </summary>
public class GridLayoutTests
{
    private static GridColumnLayout Column(string name, int displayIndex, bool isVisible = true, double width = 100)
        => new() { Name = name, DisplayIndex = displayIndex, IsVisible = isVisible, Width = width };

    [Fact]
    public void OldSavedLayoutGetsTheCatalogMoveOnceAndIsStamped()
    {
        // Saved before update versions existed: Handing sits last.
        var layout = new GridLayout
        {
            Columns = { Column("Mark", 0, width: 80.5), Column("Description", 1), Column("Width", 2, isVisible: false), Column("Handing", 3) }
        };
        var catalog = new GridLayoutUpdateCatalog();

        Assert.True(GridLayoutUpdateApplier.ApplyPending(layout, catalog, "EntrancesListView"));

        Assert.Equal(new[] { "Mark", "Description", "Handing", "Width" }, layout.Columns.Select(c => c.Name));
        Assert.Equal(new[] { 0, 1, 2, 3 }, layout.Columns.Select(c => c.DisplayIndex));
        Assert.Equal(80.5, layout.Columns[0].Width);
        Assert.False(layout.Columns.Single(c => c.Name == "Width").IsVisible);
        Assert.Equal(1, layout.AppliedUpdateVersion);

        // The next load leaves the order alone.
        Assert.False(GridLayoutUpdateApplier.ApplyPending(layout, catalog, "EntrancesListView"));

        // A grid with no catalog entry is never touched; a layout saved now is stamped current.
        Assert.False(GridLayoutUpdateApplier.ApplyPending(new GridLayout { Columns = { Column("Handing", 0) } }, catalog, "JobsListView"));
        var fresh = new GridLayout();
        GridLayoutUpdateApplier.StampCurrent(fresh, catalog, "PartsPickerView");
        Assert.Equal(1, fresh.AppliedUpdateVersion);
    }

    [Fact]
    public void MoveAddsAMissingColumnAndKeepsEveryColumnWhenTheAnchorIsGone()
    {
        var move = new GridLayoutUpdate { GridKey = "PartsPickerView", UpdateVersion = 1, ColumnUniqueName = "Thumbnail", AfterUniqueName = "IsPinned" };

        // A column new since the save is added, visible and with no fixed width, right after its anchor.
        var withAnchor = new GridLayout { Columns = { Column("PartNumber", 1), Column("IsPinned", 0) } };
        GridLayoutUpdateApplier.Apply(withAnchor, move);
        Assert.Equal(new[] { "IsPinned", "Thumbnail", "PartNumber" }, withAnchor.Columns.Select(c => c.Name));
        Assert.True(withAnchor.Columns[1].IsVisible);
        Assert.Equal(0, withAnchor.Columns[1].Width);
        Assert.Equal(2, withAnchor.Columns[2].DisplayIndex);

        // Without the anchor nothing moves and nothing is lost; the stamp still advances so the
        // move is not retried on every load.
        var noAnchor = new GridLayout { Columns = { Column("Thumbnail", 1), Column("PartNumber", 0) } };
        Assert.True(GridLayoutUpdateApplier.ApplyPending(noAnchor, new GridLayoutUpdateCatalog(), "PartsPickerView"));
        Assert.Equal(new[] { "Thumbnail", "PartNumber" }, noAnchor.Columns.Select(c => c.Name));
        Assert.Equal(1, noAnchor.AppliedUpdateVersion);

        // A hand-edited file with no column list does not throw.
        var noColumns = new GridLayout { Columns = null };
        GridLayoutUpdateApplier.Apply(noColumns, move);
        Assert.Empty(noColumns.Columns);
    }
}
