using System.Drawing;
using devDept.Eyeshot;
using FendeVio.Models;
using FendeVio.Modules.Main.Services.Drawings;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// The layers an elevation drawing gets from the roaming drawing settings, and how printing turns
/// them black. (The drawing itself, DrawingService, needs GDI+ fonts, which do not load here.)
/// </summary>
public class ElevationDrawingLayerTests
{
    private static LayerKeyedCollection Layers(RoamingDrawingSettings settings, bool exportInvisible = false)
    {
        var doc = new DesignDocument();
        DrawingHelpers.SetLineTypes(doc.LineTypes, doc.HatchPatterns);
        DrawingHelpers.AddLayers(doc.Layers, settings, exportInvisibleLayers: exportInvisible);
        return doc.Layers;
    }

    [Fact]
    public void LayersTakeTheSettingsColoursVisibilityAndLineTypes()
    {
        var settings = new RoamingDrawingSettings { FrameColor = Color.White, CaulkVisible = false };
        var layers = Layers(settings);

        Assert.Equal(Color.White.ToArgb(), layers["WBP_Frame"].Color.ToArgb());
        Assert.False(layers["WBP_Caulk"].Visible);
        Assert.False(layers["WBP_Caulk"].Exportable);
        Assert.True(Layers(settings, exportInvisible: true)["WBP_Caulk"].Exportable);
        // Door swings are drawn with the long dash the settings name, and that line type exists.
        Assert.Equal("LongDash", layers["WBP_DoorSwing"].LineTypeName);
    }

    [Fact]
    public void PrintingTurnsWhiteLayersBlackOnShopDrawingsAndEveryLayerBlackWhenDetailing()
    {
        var settings = new RoamingDrawingSettings { FrameColor = Color.White, DimensionsLabelColor = Color.Red };

        var screen = Layers(settings);
        DrawingHelpers.ColorLayersBlack(screen, ColorDisplay.TrueColor, isShopDrawing: false);
        Assert.Equal(Color.White.ToArgb(), screen["WBP_Frame"].Color.ToArgb());
        Assert.All(screen, l => Assert.Equal(0.15f, l.LineWeight));

        var shop = Layers(settings);
        DrawingHelpers.ColorLayersBlack(shop, ColorDisplay.TrueColor, isShopDrawing: true);
        Assert.Equal(Color.Black.ToArgb(), shop["WBP_Frame"].Color.ToArgb());
        Assert.Equal(Color.Red.ToArgb(), shop["WBP_Dimensions"].Color.ToArgb());

        var detailing = Layers(settings);
        DrawingHelpers.ColorLayersBlack(detailing, ColorDisplay.BlackAndWhite, isShopDrawing: false);
        Assert.All(detailing, l => Assert.Equal(Color.Black.ToArgb(), l.Color.ToArgb()));
    }
}
