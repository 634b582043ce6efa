/*
 * Builds the closed outlines a jamb fills in a wall. RegionsFor chooses an outline for each
 * back-member run, or for the whole jamb when no run yields one. Rectangle draws every built
 * outline at the jamb's X, so all of them share one width rule.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Metadata;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

/// <summary>
/// Flat wall-opening outlines around a door jamb. Each back-member run gives
/// one region. Without runs, the jamb's whole length is used. The width is the
/// assembly's profile, or the door frame's default profile when that is missing.
/// </summary>
internal static class DoorJambProfileOutline
{
    public static IReadOnlyList<Region> RegionsFor(MetaVertical vertical)
    {
        var regions = new List<Region>();
        foreach (var run in vertical.BackMemberRuns)
        {
            if (run.Region != null)
            {
                regions.Add(run.Region);
                continue;
            }

            // A run without a stored region is drawn from Item1 to Item2. A null result, from no
            // positive width or an empty span, drops that run.
            var region = Rectangle(vertical, run.Item1, run.Item2);
            if (region != null)
                regions.Add(region);
        }

        if (regions.Count > 0)
            return regions;

        // Taking the larger of TopY and Y means a TopY at or below Y gives an empty span.
        // Rectangle then returns null and the vertical's stored Region is used instead.
        var top = vertical.TopY > vertical.Y ? vertical.TopY : vertical.Y;
        if (Rectangle(vertical, vertical.Y, top) is { } wholeLengthRegion)
            return new[] { wholeLengthRegion };

        return vertical.Region is null ? System.Array.Empty<Region>() : new[] { vertical.Region };
    }

    private static Region? Rectangle(MetaVertical vertical, double bottom, double top)
    {
        var profile = vertical.Assembly is AssemblyBaseWithProfile profiled
            ? profiled.Profile
            : 0.0;
        if (profile <= 0)
            profile = vertical.Entrance?.DoorFrame.DefaultProfile ?? 0.0;
        if (profile <= 0 || top <= bottom)
            return null;

        // For X=10, profile 4, bottom 0 and top 200, the corners run (10,0), (14,0), (14,200),
        // (10,200), then back to a copy of the start to close the path.
        var start = new devDept.Geometry.Point3D(vertical.X, bottom);
        var path = new devDept.Eyeshot.Entities.LinearPath(new[]
        {
            start,
            new devDept.Geometry.Point3D(vertical.X + profile, bottom),
            new devDept.Geometry.Point3D(vertical.X + profile, top),
            new devDept.Geometry.Point3D(vertical.X, top),
            (devDept.Geometry.Point3D)start.Clone()
        });
        return new Region(path);
    }
}
