using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using System.Drawing;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.ShopDrawings;

/// <summary>
/// Derived Eyeshot drawing surface for 2D work: applies the configured
/// <see cref="RendererSettings"/> renderer at construction.
/// </summary>
public class CalvobexDrawings : Drawing
{
    string _loadedFontName;

    public CalvobexDrawings()
    {
        Renderer = RendererSettings.Configured;
    }

    public HiddenLinesViewSettings GetHiddenLinesViewSettings()
    {
        //Establish the display mode
        Pen pen = new Pen(Color.Black, 0.5f);

        // Change the current camera zoom factor & position to 100%.
        Viewport viewport = GetDefaultViewport();

        // Zoom is reset to 100% on the default viewport before the settings object is built.
        viewport.Camera.ZoomFactor = 1f;

        // Declared as the base settings type but always returns the extended type, which
        // MyHiddenLinesViewOnPaper requires.
        return new HiddenLinesViewSettingsEx(this, devDept.Eyeshot.hiddenLinesViewType.HiddenLinesRemoved);
    }

    public Viewport ActiveViewport => GetDefaultViewport();

    /// <summary>
    /// Apply the roaming drawing-settings default CAD font to this view's text
    /// styles. Regens only when the font actually changes.
    /// </summary>
    public void ApplyDefaultFont(RoamingDrawingSettings settings)
    {
        var outcome = DrawingFontLoader.Apply(TextStyles, settings?.DefaultFontName, _loadedFontName);

        // Keep the font now loaded so the next call can tell whether it changed.
        _loadedFontName = outcome.LoadedFontName;

        if (outcome.Changed)
        {
            // Exceptions from regen or redraw are ignored and never reach the caller.
            try { Entities.Regen(); Invalidate(); } catch { }
        }
    }
}
