namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Horizontal;

/// <summary>Values the drawing behaviours hand to the Eyeshot entities.</summary>
public static class EyeshotConstants
{
    /// <summary>The chordal error a highlight region is regenerated with (as the other highlight behaviours pass).</summary>
    public const double REGION_ENGINE_TOLERANCE = 0.01;
}
