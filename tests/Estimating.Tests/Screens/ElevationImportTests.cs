using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.UI.Common.UI;
using Prism.Events;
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

    [Fact]
    public async System.Threading.Tasks.Task Import_replaces_the_elevation_of_the_same_mark_keeping_its_id_and_adds_the_new_ones()
    {
        var job = JobWithSystem();
        job.Elevations.Add(new Elevation { Id = "old", Code = "A1", FrameId = "fs1", OriginalWidth = 60, OriginalHeight = 60 });
        var cache = new JobDataCache(job);
        var events = new EventAggregator();
        var added = new List<string>();
        var changed = new List<Elevation>();
        events.GetEvent<ElevationAddedEvent>().Subscribe(added.Add);
        events.GetEvent<ElevationDetailsChangedEvent>().Subscribe(changed.Add);
        var selections = new List<FramingSystemSelection> { new("fs1", "Storefront 451", "", VendorObjectCopySource.LocalFolder, job.FramingSystems[0]) };
        var b2 = Item(new ShapeOpening());
        b2.Mark = "B2";
        var items = new List<ElevationImportItem> { Item(new ShapeOpening()), b2 };
        var importer = new ShapeExchangeImporter(null!, new UpdatesPanelTests.Logger());

        // Without overwrite an existing mark stops the import before anything changes.
        var refused = await importer.ImportElevationsAsync(job, cache, events, items, selections);
        Assert.False(refused.IsSuccess);
        Assert.Contains("A1", refused.ErrorMessage);
        Assert.Single(job.Elevations);

        var result = await importer.ImportElevationsAsync(job, cache, events, items, selections, overwriteExisting: true);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(new[] { "A1", "B2" }, job.Elevations.Select(e => e.Code));
        var replaced = job.Elevations[0];
        Assert.Equal("old", replaced.Id);
        Assert.Equal(120, replaced.OriginalWidth);
        Assert.Same(replaced, cache.Elevations["old"].Model);
        Assert.Equal(new[] { replaced }, changed);
        Assert.Equal(new[] { job.Elevations[1].Id }, added);
        Assert.Equal(new[] { "old", job.Elevations[1].Id }, result.ImportedElevationIds);
    }
}
