using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Estimating.Tests.Core;
using FendeVio.Core.Entrances;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Entrances.Uber.Viewer;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The entrance viewer's drawing of an entrance's geometry (the viewer control itself is WPF):
/// glass filled with the settings' pattern behind the members, each part on its layer, the
/// called-out parts in the highlight colour, the plan swing arc dashed.
/// </summary>
public class EntranceViewerTests
{
    private static EntranceElevationGeometry Geometry()
    {
        var entrance = CoreJobBuilder.Entrance();
        return new EntranceElevationGeometryBuilder().Build(
            new EntranceGeometryInput(entrance.DoorFrame, entrance.DoorLeaf1, EntranceEditorMode.Entrance, includePlanView: true));
    }

    [Fact]
    public void Parts_are_drawn_glass_first_on_their_layers_with_the_called_out_parts_highlighted()
    {
        var geometry = Geometry();
        var settings = new RoamingDrawingSettings { GlassPattern = FillPatterns.CrossHatch, HighlightColor = Color.FromArgb(112, Color.Red) };

        var entities = new EntranceGeometryRenderer().Render(geometry, new[] { EntrancePartKind.FrameLeftJamb }, settings: settings);

        var lites = geometry.Parts.Count(p => p.Kind == EntrancePartKind.LeafLite);
        Assert.True(lites > 0);
        var drawn = entities.Take(geometry.Parts.Count + lites).ToList();
        // Each lite: its fill, then its outline, before every member.
        for (var i = 0; i < lites; i++)
        {
            var fill = Assert.IsType<Hatch>(drawn[2 * i]);
            Assert.Equal(("CrossHatchPattern", "WBP_Glass"), (fill.PatternName, fill.LayerName));
            Assert.Equal("WBP_Glass", drawn[2 * i + 1].LayerName);
        }
        var outlines = drawn.Skip(2 * lites).ToList();
        Assert.All(outlines, e => Assert.IsType<LinearPath>(e));
        Assert.DoesNotContain(outlines, e => e.LayerName == "WBP_Glass");

        // Only the called-out jamb takes the highlight colour (made opaque); the other members follow their layer.
        var highlighted = Assert.Single(outlines, e => e.ColorMethod == colorMethodType.byEntity);
        Assert.Equal(("WBP_Frame", Color.FromArgb(255, Color.Red).ToArgb()), (highlighted.LayerName, highlighted.Color.ToArgb()));
        Assert.Equal(geometry.Parts.Count(p => p.Kind is EntrancePartKind.FrameLeftJamb or EntrancePartKind.FrameRightJamb or EntrancePartKind.FrameHeader
            or EntrancePartKind.LeafHingeStile or EntrancePartKind.LeafLockStile), outlines.Count(e => e.LayerName == "WBP_Frame"));
        // Swing indicators draw last among the parts; the plan swing arcs are dashed on the plan layer.
        var swings = geometry.Parts.Count(p => p.Kind == EntrancePartKind.SwingIndicator);
        Assert.True(swings > 0);
        Assert.All(outlines.TakeLast(swings), e => Assert.Equal("WBP_DoorSwing", e.LayerName));
        var arcs = outlines.Where(e => e.LineTypeName == "LongDash").ToList();
        Assert.Equal(geometry.Parts.Count(p => p.Kind == EntrancePartKind.PlanSwingArc), arcs.Count);
        Assert.NotEmpty(arcs);
        Assert.All(arcs, e => Assert.Equal("WBP_PlanView", e.LayerName));
    }

    [Fact]
    public void An_outline_glass_pattern_draws_no_fill_and_without_settings_glass_is_solid()
    {
        var geometry = Geometry();

        var outlineOnly = new EntranceGeometryRenderer().Render(geometry, settings: new RoamingDrawingSettings { GlassPattern = FillPatterns.Outline });
        var noSettings = new EntranceGeometryRenderer().Render(geometry);

        Assert.Empty(outlineOnly.OfType<Hatch>());
        Assert.All(noSettings.OfType<Hatch>(), h => Assert.Equal("SOLID", h.PatternName));
        Assert.Equal(geometry.Parts.Count(p => p.Kind == EntrancePartKind.LeafLite), noSettings.OfType<Hatch>().Count());
    }
}
