/*
 * Checks that the rake generator turns a rake command on an elevation into exactly one rake region
 * in the elevation metadata. That region carries the command's own id and its top-rake flag. The
 * static direction helper reads a two-point rake as Right or Left by which end is further along x,
 * and gives None for a single point.
 */
using System.Collections.Generic;
using devDept.Geometry;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Commands;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The engine side the rake tool tab rests on: rake regions keyed by their command, and the rake's direction.</summary>
public class RakeMetadataTests
{
    [Fact]
    public void A_rake_region_carries_its_commands_id_so_the_tool_tab_can_highlight_it()
    {
        var elevation = new Elevation { Id = "E1", OriginalHeight = 96 };
        var rake = new NewRakeCommand { StartX = 0, StartY = 80, EndX = 48, EndY = 96, IsTopRake = true };
        rake.Points.Add(System.Tuple.Create(0.0, 80.0));
        rake.Points.Add(System.Tuple.Create(48.0, 96.0));
        elevation.Commands.Add(rake);
        var metadata = new ElevationMetadata { ActualRoughOpeningWidth = 48 };

        // Region creation writes into the metadata object passed here, which is why the assertions
        // read metadata.Rakes and not a return value.
        new NewRakeGenerator(elevation, null!, metadata).CreateRakeRegions();

        var region = Assert.Single(metadata.Rakes);
        Assert.Equal(rake.Id, region.Id);
        Assert.True(region.IsTopRake);

        // Both cases rise from 80 to 96 and differ only in x order. Going from x 0 to 48 gives
        // Right, and going from 48 to 0 gives Left.
        Assert.Equal(Side.Right, NewRakeGenerator.GetRakeDirection(new List<Point3D> { new(0, 80), new(48, 96) }));
        Assert.Equal(Side.Left, NewRakeGenerator.GetRakeDirection(new List<Point3D> { new(48, 80), new(0, 96) }));
        Assert.Equal(Side.None, NewRakeGenerator.GetRakeDirection(new List<Point3D> { new(0, 80) }));
    }
}
