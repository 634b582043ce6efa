// Stand-in for devDept Eyeshot 2026's WPF views (devDept.Eyeshot.Control): hidden-line settings and
// print work, renderer choice. Plain: no work is carried out, nothing prints.
using devDept.Eyeshot;

namespace devDept.Eyeshot.Control
{
    public enum rendererType { Native, OpenGL, DirectX, BigEngineOpenGL }

    /// <summary>Hidden-line settings for a view of a workspace or a document, with its pens.</summary>
    public class HiddenLinesViewSettingsEx : HiddenLinesViewSettings
    {
        public HiddenLinesViewSettingsEx(Workspace workspace, hiddenLinesViewType type)
        {
            Workspace = workspace; Type = type;
        }

        public HiddenLinesViewSettingsEx(viewType view, DesignDocument document)
        {
            View = view; Document = document;
        }

        public Workspace Workspace { get; }
        public DesignDocument Document { get; }
        public hiddenLinesViewType Type { get; }
        public viewType View { get; }
    }

    /// <summary>A job a workspace runs in the background.</summary>
    public abstract class WorkUnit
    {
    }

    /// <summary>A hidden-line view laid on paper for a print preview.</summary>
    public class HiddenLinesViewOnPaperPreview : WorkUnit
    {
        public HiddenLinesViewOnPaperPreview(HiddenLinesViewSettings settings, System.Drawing.Size previewSize, double orthographicScale)
        {
            HdlViewSettings = settings; PreviewSize = previewSize; OrthographicScale = orthographicScale;
        }

        public HiddenLinesViewSettings HdlViewSettings { get; }
        public System.Drawing.Size PreviewSize { get; }
        public double OrthographicScale { get; }
    }

    public partial class Workspace
    {
        public System.Drawing.Printing.PageSettings PageSettings { get; private set; }

        /// <summary>Keeps the page settings (the stand-in shows no dialog).</summary>
        public void PageSetup(bool dialog, bool landscape, int margins, System.Drawing.Printing.PaperSize paperSize, bool inches)
            => PageSettings = new System.Drawing.Printing.PageSettings { Landscape = landscape, PaperSize = paperSize };

        /// <summary>Runs a work unit; the stand-in has no engine, so nothing happens.</summary>
        public void StartWork(WorkUnit work) { }
    }
}

namespace devDept.Graphics
{
    /// <summary>The drawing context a renderer draws through (the stand-in draws nothing).</summary>
    public abstract class RenderContextBase
    {
    }
}
