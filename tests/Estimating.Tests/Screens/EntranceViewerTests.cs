using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Estimating.Tests.Core;
using FendeVio.Core.Entrances;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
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

    [Fact]
    public void A_transom_frame_is_drawn_at_the_profiles_of_its_stored_jambs_header_and_transom_header()
    {
        // The members as the entrance's components panel files them (LeftDoorJamb, ..., TransomHeader).
        var frame = CoreJobBuilder.Entrance().DoorFrame;
        frame.FrameType = DoorFrameType.FrameWithTransomHeader;
        frame.Assemblies.Add((DoorFrameAssembly)AssemblyFactory.Create(AssemblyType.TransomHeader));
        foreach (var (type, profile) in new[] { (AssemblyType.LeftDoorJamb, 2.0), (AssemblyType.RightDoorJamb, 2.25), (AssemblyType.DoorHeader, 4.5), (AssemblyType.TransomHeader, 3.0) })
            frame.Assemblies.Single(a => a.Type == type).Profile = profile;

        var parts = new EntranceElevationGeometryBuilder().Build(new EntranceGeometryInput(frame, null, EntranceEditorMode.Frame)).Parts;
        EntrancePart Part(EntrancePartKind kind) => Assert.Single(parts, p => p.Kind == kind);

        Assert.Equal((2.0, 2.25), (Part(EntrancePartKind.FrameLeftJamb).Width, Part(EntrancePartKind.FrameRightJamb).Width));
        Assert.Equal((4.5, 3.0), (Part(EntrancePartKind.FrameHeader).Height, Part(EntrancePartKind.TransomHeader).Height));
        // The jambs run past the header and the 12" transom to the top of the transom header.
        Assert.Equal(84 + 4.5 + 12 + 3, Part(EntrancePartKind.FrameLeftJamb).Height);
        Assert.Equal(12, Part(EntrancePartKind.TransomLite).Height);
    }

    [Fact]
    public void A_removable_mullion_widens_a_pair_by_its_profile_so_the_leaves_keep_their_width()
    {
        var entrance = CoreJobBuilder.Entrance();
        var (frame, leaf) = (entrance.DoorFrame, entrance.DoorLeaf1);
        (frame.Width, leaf.OpeningWidth, frame.Hand, leaf.Hand) = (72, 72, Hand.Pair, Hand.Pair);
        double[] LeafWidths() => new EntranceElevationGeometryBuilder().Build(new EntranceGeometryInput(frame, leaf, EntranceEditorMode.Entrance))
            .Parts.Where(p => p.Kind == EntrancePartKind.LeafOutline).Select(p => p.Width).ToArray();
        Assert.Equal(new[] { 36.0, 36.0 }, LeafWidths());

        // Turned on at 2" as the frame panel does it: the mullion made, the change in its width passed on.
        var before = RemovableMullionOpening.WidthContribution(frame);
        frame.HasRemovableMullion = true;
        var mullion = (DoorFrameAssembly)AssemblyFactory.Create(AssemblyType.RemovableMullion);
        mullion.Profile = 2;
        frame.Assemblies.Add(mullion);
        RemovableMullionOpening.ApplyDelta(frame, leaf, RemovableMullionOpening.WidthContribution(frame) - before);

        Assert.Equal((74.0, 74.0), (frame.Width, leaf.OpeningWidth));
        Assert.Equal(new[] { 36.0, 36.0 }, LeafWidths());
    }
}
