// Stand-in for devDept Eyeshot 2026's WPF views (devDept.Eyeshot.Control): only the members this tree
// calls. A plain control holding a DesignDocument; it draws nothing, and a render gives a blank bitmap.
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public enum displayType { Wireframe, Shaded, Rendered, Flat, HiddenLines }
}

namespace devDept.Graphics
{
    public enum backgroundStyleType { Solid, SingleColor, LinearGradient, CubicGradient, Image }
}

namespace devDept.Eyeshot.Control
{
    /// <summary>The view's background.</summary>
    public class BackgroundSettings
    {
        public backgroundStyleType StyleMode { get; set; }
        public Brush TopColor { get; set; }
        public Brush BottomColor { get; set; }
    }

    /// <summary>The camera looking at the model.</summary>
    public partial class Camera
    {
        public devDept.Geometry.Quaternion Rotation { get; set; } = new();
        public double ZoomFactor { get; set; } = 1;
        public projectionType ProjectionMode { get; set; } = projectionType.Orthographic;
        /// <summary>The point the camera looks at.</summary>
        public devDept.Geometry.Point3D Target { get; set; } = new();
    }

    /// <summary>A grid drawn in a viewport.</summary>
    public class Grid
    {
        public bool Visible { get; set; } = true;
    }

    /// <summary>A symbol marking the origin.</summary>
    public class OriginSymbol
    {
        public bool Visible { get; set; } = true;
    }

    /// <summary>One view onto the workspace's model; it renders nothing, so its bitmap is blank.</summary>
    public partial class Viewport
    {
        public BackgroundSettings Background { get; set; } = new();
        public displayType DisplayMode { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public System.Drawing.Size Size { get; set; } = new(1, 1);
        public System.Drawing.Point Location { get; set; }
        public Camera Camera { get; set; } = new();
        public List<Grid> Grids { get; } = new() { new Grid() };
        public List<OriginSymbol> OriginSymbols { get; } = new() { new OriginSymbol() };

        /// <summary>A blank (white) bitmap of the given size.</summary>
        public System.Drawing.Bitmap RenderToBitmap(System.Drawing.Size size)
        {
            var bitmap = new System.Drawing.Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.White);
            return bitmap;
        }

        public void ZoomFit() { }

        public double ActualWidth => Width;
        public double ActualHeight => Height;
        /// <summary>Whether the user may turn the view.</summary>
        public RotateSettings Rotate { get; } = new();

        /// <summary>Whether the user may zoom the view (the same settings as turning it).</summary>
        public RotateSettings Zoom { get; } = new();

        /// <summary>The size of a screen pixel in world units (the stand-in draws at scale 1 over the zoom).</summary>
        public double PixelSize => 1.0 / (Camera?.ZoomFactor is > 0 ? Camera.ZoomFactor : 1.0);
    }

    /// <summary>Base of the views: a WPF control holding a document (entities, blocks, layers, styles).</summary>
    public partial class Workspace : System.Windows.Controls.Control
    {
        private readonly Viewport _viewport = new();

        public DesignDocument Document { get; protected set; } = new();

        public EntityList Entities => Document.Entities;
        public BlockKeyedCollection Blocks => Document.Blocks;
        public LayerKeyedCollection Layers => Document.Layers;
        public LineTypeKeyedCollection LineTypes => Document.LineTypes;
        public HatchPatternKeyedCollection HatchPatterns => Document.HatchPatterns;
        public TextStyleKeyedCollection TextStyles => Document.TextStyles;

        public Camera Camera => _viewport.Camera;
        public Viewport ActiveViewport => _viewport;
        public List<Viewport> Viewports => new() { _viewport };
        public Viewport GetDefaultViewport() => _viewport;

        public rendererType Renderer { get; set; }

        public void ZoomFit() { }
        public void ZoomFit(int marginInPixels) { }
        public void Invalidate() { }

        /// <summary>Raised once the control has drawn its content (the stand-in never draws).</summary>
        public event EventHandler ContentRendered;
        public void SetView(viewType view, bool zoomFit = false) => Camera.Rotation = view;
        public void ResetOpenBlocks() { }
    }

    /// <summary>The 3D design view.</summary>
    public class Design : Workspace
    {
    }

    /// <summary>The 2D drawing (sheets) view.</summary>
    public partial class Drawing : Workspace
    {
    }
}
