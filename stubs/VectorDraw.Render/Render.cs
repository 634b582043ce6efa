// Stand-in for VectorDraw's render library: only the members this tree calls. Nothing is drawn.
using System.Drawing;

namespace VectorDraw.Render
{
    /// <summary>A render target; here it only carries the values callers set and read.</summary>
    public class vdRender
    {
        public enum ColorDisplay
        {
            TrueColor = 0,
            BlackBackGround = 1,
            GrayScale = 2,
            BlackAndWhite = 3
        }

        /// <summary>The size of one pixel in drawing units.</summary>
        public double PixelSize { get; set; } = 1.0;

        /// <summary>A pen that overrides entity colours while set.</summary>
        public vdGdiPenStyle LockPenStyle { get; set; }

        public vdRenderGlobalProperties GlobalProperties { get; } = new vdRenderGlobalProperties();
    }

    /// <summary>A pen colour with alpha.</summary>
    public class vdGdiPenStyle
    {
        public vdGdiPenStyle(Color color, int alpha)
        {
            Color = color;
            Alpha = alpha;
        }

        public Color Color { get; }
        public int Alpha { get; }
    }

    /// <summary>Render settings shared by a document's views.</summary>
    public class vdRenderGlobalProperties
    {
        [System.Flags]
        public enum SelectionPreviewFlags
        {
            None = 0,
            Lines = 1,
            Fill = 2
        }

        public SelectionPreviewFlags SelectionPreview { get; set; }

        /// <summary>The pick aperture in pixels.</summary>
        public int PickSize { get; set; } = 5;
    }
}

namespace RenderFormats.RenderView
{
    /// <summary>Render output formats (the tree only imports these namespaces).</summary>
    public interface IRenderView
    {
    }
}

namespace RenderFormats.Profile
{
    public interface IProfileRender
    {
    }
}

namespace RenderFormats.XML
{
    public interface IXmlRender
    {
    }
}

namespace RenderFormats.WMF
{
    public interface IWmfRender
    {
    }
}

namespace RenderFormats.OBJ
{
    public interface IObjRender
    {
    }
}
