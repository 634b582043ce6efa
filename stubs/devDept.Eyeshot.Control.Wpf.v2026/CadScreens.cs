// Stand-in for devDept Eyeshot 2026's WPF views (devDept.Eyeshot.Control, devDept.Graphics): the members
// the CAD detail and shop-drawing screens call. Plain: the view has no render context, so nothing is
// drawn; screen and world coordinates are the same plane (no camera projection).
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Control
{
    public partial class Workspace : IDisposable
    {
        /// <summary>Entities drawn on top of the model for the moment (selection marks, previews).</summary>
        public TempEntityList TempEntities { get; set; } = new();

        /// <summary>The drawing context; the stand-in has none, so callers skip their drawing.</summary>
        public devDept.Graphics.RenderContextBase RenderContext { get; protected set; }

        public virtual void Dispose() { }

        /// <summary>Draws the overlay of the scene (the stand-in draws nothing).</summary>
        protected virtual void DrawOverlay(DrawSceneParams data) { }

        public void ZoomWindow(System.Drawing.Point min, System.Drawing.Point max) { }

        protected void DrawTextOutlined(int x, int y, string text, System.Drawing.Font textFont, System.Drawing.Color textColor, System.Drawing.Color outlineColor, float outlineThickness, System.Drawing.ContentAlignment textAlign) { }

        protected void DrawText(int x, int y, string text, System.Drawing.Font textFont, System.Drawing.Color textColor, System.Drawing.ContentAlignment textAlign) { }

        /// <summary>The screen point of a world point (the stand-in maps them one to one).</summary>
        public Point3D WorldToScreen(Point3D point) => new(point.X, point.Y, 0);

        public Point2D WorldToScreen(double x, double y, double z) => new(x, y);

        /// <summary>The world point on the plane under a screen point (one to one in the stand-in).</summary>
        public bool ScreenToPlane(System.Drawing.Point mousePos, Plane plane, out Point3D point)
        {
            point = plane.PointAt(mousePos.X, mousePos.Y);
            return true;
        }

        public System.Windows.Point GetMousePosition(System.Windows.Input.MouseEventArgs e) => e.GetPosition(this);

        public void PaintBackBuffer() { }

        public void SwapBuffers() { }
    }
}

namespace devDept.Graphics
{
    /// <summary>Converts between WPF and drawing coordinates.</summary>
    public static class RenderContextUtility
    {
        public static System.Drawing.Point ConvertPoint(System.Windows.Point point) => new((int)point.X, (int)point.Y);
    }
}

namespace devDept.Eyeshot.Control
{
    /// <summary>Which mouse button drives a view action.</summary>
    public partial class MouseButton
    {
        public mouseButtonsZPR Button { get; set; }
    }

    /// <summary>A view action (pan, rotate, zoom) and the button that drives it.</summary>
    public class RotateSettings
    {
        public bool Enabled { get; set; } = true;
        public MouseButton MouseButton { get; set; } = new();
    }

    /// <summary>How selected entities show.</summary>
    public class SelectionSettings
    {
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Yellow;
    }

    /// <summary>How a display mode draws edges.</summary>
    public class DisplayModeSettings
    {
        public float EdgeThickness { get; set; } = 1;
        public bool ShowEdges { get; set; } = true;
    }

    public partial class Workspace
    {
        /// <summary>Whether a work unit is running (the stand-in runs them at once).</summary>
        public bool IsBusy { get; protected set; }

        /// <summary>Empties the model.</summary>
        public void Clear()
        {
            Document.Entities.Clear();
            Document.Blocks.Clear();
            TempEntities.Clear();
        }

        /// <summary>Sets the control up for drawing (nothing to set up in the stand-in).</summary>
        public void CreateControl() { }

        public RotateSettings Pan { get; } = new();
        public RotateSettings Rotate => ActiveViewport.Rotate;
        public SelectionSettings Selection { get; } = new();
        public DisplayModeSettings Shaded { get; } = new();
        public DisplayModeSettings Flat { get; } = new();
        public System.Drawing.Color DefaultColor { get; set; } = System.Drawing.Color.Black;
        public int MinimumFramerate { get; set; }
        public actionType ActionMode { get; set; }

        /// <summary>The block new entities go into: the model's root block.</summary>
        public Block CurrentBlock => RootBlock;

        /// <summary>The control's size in pixels.</summary>
        public System.Drawing.Size Size => new((int)Math.Max(1, ActualWidth), (int)Math.Max(1, ActualHeight));
    }
}

namespace devDept.Eyeshot
{
    public static class ReadFileAsyncExtensions
    {
        /// <summary>Puts what was read into the view's document.</summary>
        public static void OpenTo(this ReadFileAsync reader, devDept.Eyeshot.Control.Workspace workspace, object layerName = null, bool purge = false)
            => reader.OpenTo(workspace.Document);
    }
}

namespace devDept.Eyeshot.Control
{
    /// <summary>A hidden-line view of a model laid on a sheet (the stand-in computes no lines).</summary>
    public partial class HiddenLinesViewOnPaper : WorkUnit
    {
        public HiddenLinesViewOnPaper(HiddenLinesViewSettingsEx viewSettings, double orthographicScale)
        {
            ViewSettings = viewSettings; OrthographicScale = orthographicScale;
        }

        public HiddenLinesViewSettingsEx ViewSettings { get; }
        public double OrthographicScale { get; }

        /// <summary>Called when the work is done; puts the lines on the sheet (none in the stand-in).</summary>
        public virtual void WorkCompleted(object sender) { }
    }
}

namespace devDept.Eyeshot.Control
{
    /// <summary>A button of a view's toolbar.</summary>
    public partial class ToolBarButton
    {
        public object ToolTip { get; set; }
        public string ToolTipText { get; set; }
    }

    public class PanToolBarButton : ToolBarButton { }

    /// <summary>A toolbar drawn over the view.</summary>
    public partial class ToolBar
    {
        public List<ToolBarButton> Buttons { get; set; } = new() { new PanToolBarButton() };
    }

    public partial class Drawing
    {
        /// <summary>The drawing's sheets, in page order.</summary>
        public List<Sheet> Sheets { get; } = new();

        /// <summary>The sheet shown and edited.</summary>
        public Sheet ActiveSheet { get; set; }

        public System.Windows.Media.Brush PaperColor { get; set; }

        public List<ToolBar> ToolBars { get; } = new() { new ToolBar() };

        public System.Drawing.Printing.PrinterSettings PrinterSettings { get; private set; }

        public void SetPrinterSettings(System.Drawing.Printing.PrinterSettings settings, bool updatePageSettings) => PrinterSettings = settings;

        /// <summary>Keeps the current camera so a later <see cref="RestoreView"/> returns to it.</summary>
        public void SaveView(out Camera camera) => camera = new Camera { Rotation = Camera.Rotation, ZoomFactor = Camera.ZoomFactor, ProjectionMode = Camera.ProjectionMode };

        public void RestoreView(Camera camera)
        {
            Camera.Rotation = camera.Rotation; Camera.ZoomFactor = camera.ZoomFactor; Camera.ProjectionMode = camera.ProjectionMode;
        }
    }

    public partial class HiddenLinesViewOnPaper
    {
        public linearUnitsType Units { get; set; } = linearUnitsType.Millimeters;
        public lineWeightPrintingUnitsType LineWeightUnits { get; set; }
        public HiddenLinesViewSettings HdlViewSettings => ViewSettings;

        /// <summary>Where on the page the view prints.</summary>
        public System.Drawing.RectangleF PrintRect { get; set; }

        /// <summary>Prints the computed lines on the page (the stand-in has none, so the page stays blank).</summary>
        public void Print(System.Drawing.Printing.PrintPageEventArgs e) { }
    }
}
