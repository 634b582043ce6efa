using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Elevations;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>Shape-exchange openings turned into elevations, the way the bulk import creates them.</summary>
public class ElevationImportTests
{
    private static Job JobWithSystem()
    {
        var system = new FramingSystem { Id = "fs1", Description = "Storefront 451", Profile = 2 };
        system.Assemblies.Add(new HorizontalAssembly { Id = "h1", Type = AssemblyType.HorizontalMullion, Order = 0 });
        var job = new Job { Id = "j1" };
        job.FramingSystems.Add(system);
        return job;
    }

    private static ElevationImportItem Item(ShapeOpening opening) => new()
    {
        Mark = "A1", Quantity = 2, Width = 120, Height = 100, NumberOfPanels = 1,
        FramingSystemId = "fs1", ElevationType = ElevationTypesEnum.Standard, ShapeExchangeObject = opening,
        FinishId = "f1", LaborRulesetId = "lr1",
    };

    [Fact]
    public void Grid_lines_become_horizontals_centred_on_them_and_fixed_widths_for_the_odd_panels()
    {
        var opening = new ShapeOpening
        {
            Url = "https://example.invalid/openings/1",
            Grids = new[]
            {
                new ShapeGrid { Name = "horizontals", Offsets = new double[] { 0, 48, 100 } },
                new ShapeGrid { Name = "verticals", Offsets = new double[] { 0, 40, 80, 140 } },
            },
        };

        var elevation = new ShapeExchangeImporter(null!, null!).CreateElevationsFromImportItems(JobWithSystem(), new List<ElevationImportItem> { Item(opening) }).Single();

        Assert.Equal("A1", elevation.Code);
        Assert.Equal((120, 100, 2), (elevation.OriginalWidth, elevation.OriginalHeight, elevation.Quantity));
        Assert.Equal("fs1", elevation.FrameId);
        Assert.Equal("f1", elevation.FinishId);
        Assert.Equal("lr1", elevation.Labor.RulesetId);
        Assert.Equal(opening.Url, elevation.ReferenceUri);
        Assert.True(elevation.IsDirty);

        var horizontal = Assert.Single(elevation.Commands.OfType<HorizontalCommand>());
        Assert.Equal(47, horizontal.Y);
        Assert.Equal("h1", horizontal.AssemblyId);

        // Panels 40-2-1 = 37, 40-1-1 = 38 and 60-1-2 = 57 wide: three widths, the first group stays flexible.
        Assert.Equal(3, elevation.NumberOfPanels);
        var fixedWidths = elevation.Commands.OfType<FixedWidthCommand>().Select(c => (c.Width ?? 0, c.Panels.Single())).ToList();
        Assert.Equal(new List<(double, int)> { (38, 2), (57, 3) }, fixedWidths);
    }

    [Fact]
    public void Equal_panels_get_no_fixed_width_and_boundary_grid_lines_no_horizontal()
    {
        var opening = new ShapeOpening
        {
            Grids = new[]
            {
                new ShapeGrid { Name = "horizontals", Offsets = new double[] { 0, 100 } },
                new ShapeGrid { Name = "verticals", Offsets = new double[] { 0, 40, 80 } },
            },
        };

        var elevation = new ShapeExchangeImporter(null!, null!).CreateElevationsFromImportItems(JobWithSystem(), new List<ElevationImportItem> { Item(opening) }).Single();

        Assert.Equal(2, elevation.NumberOfPanels);
        Assert.Empty(elevation.Commands.OfType<HorizontalCommand>());
        Assert.Empty(elevation.Commands.OfType<FixedWidthCommand>());
    }
}
