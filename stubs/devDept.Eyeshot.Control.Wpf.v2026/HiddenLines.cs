// Stand-in for devDept Eyeshot 2026's WPF views (devDept.Eyeshot.Control): hidden-line settings and
// print work, renderer choice. Plain: no work is carried out, nothing prints.
using devDept;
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

        /// <summary>How closely texts are followed (smaller is finer).</summary>
        public double FontAccuracy { get; set; }
        public bool FillTexts { get; set; }
        public System.Drawing.Pen PenEdge { get; set; } = new(System.Drawing.Color.Black);
        public System.Drawing.Pen PenSilhouette { get; set; } = new(System.Drawing.Color.Black);
        public System.Drawing.Pen PenWire { get; set; } = new(System.Drawing.Color.Black);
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
        public bool PageSetup(bool allowLandscapeOrPortraitOptions, bool skipPrinterQuery, int printableAreaIndex, System.Drawing.Printing.PaperSize paperSize, bool landscape)
        {
            PageSettings = new System.Drawing.Printing.PageSettings { Landscape = landscape, PaperSize = paperSize };
            return true;
        }

        /// <summary>Runs a work unit at once and reports it done (the stand-in's units do nothing).</summary>
        public void StartWork(WorkUnit work)
        {
            try
            {
                work.DoWork();
            }
            catch (Exception ex)
            {
                WorkFailed?.Invoke(this, new WorkFailedEventArgs(work, ex));
                return;
            }
            WorkCompleted?.Invoke(this, new WorkCompletedEventArgs(work));
        }

        public event EventHandler<WorkCompletedEventArgs> WorkCompleted;
        public event EventHandler<WorkFailedEventArgs> WorkFailed;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        /// <summary>The block holding the model's entities, with the model's units.</summary>
        public Block RootBlock { get; } = new Block("RootBlock");

        /// <summary>What an error inside the view says.</summary>
        public class ErrorOccurredEventArgs : EventArgs
        {
            public ErrorOccurredEventArgs(string message, string stackTrace = null) { Message = message; StackTrace = stackTrace; }
            public string Message { get; }
            public string StackTrace { get; }
            public object ObjectNotCompiled { get; init; }
        }
    }
}

namespace devDept.Eyeshot.Control
{
    public enum mouseButtonsZPR { None, Left, Middle, Right }

    public class WorkCompletedEventArgs : EventArgs
    {
        public WorkCompletedEventArgs(WorkUnit workUnit) => WorkUnit = workUnit;
        public WorkUnit WorkUnit { get; }
    }

    public class WorkFailedEventArgs : EventArgs
    {
        public WorkFailedEventArgs(WorkUnit workUnit, Exception exception) { WorkUnit = workUnit; Exception = exception; }
        public WorkUnit WorkUnit { get; }
        public Exception Exception { get; }
    }
}

namespace devDept.Graphics
{
    /// <summary>The drawing context a renderer draws through (the stand-in draws nothing).</summary>
    public abstract class RenderContextBase
    {
        public virtual bool IsValid() => false;
        public virtual void SetState(depthStencilStateType state, bool value = false) { }
        public virtual void SetLineSize(float size, bool updateShader = false) { }
        public virtual void DrawLine(devDept.Geometry.Point2D p1, devDept.Geometry.Point2D p2) { }
        public virtual void SetLineSize(float size, bool updateShader, bool force) { }
        public virtual void DrawLineLoop(IList<devDept.Geometry.Point3D> points) { }
        public virtual void EnableXOR(bool enable) { }
        public virtual void SetColorWireframe(System.Drawing.Color color, bool updateShader = true) => CurrentWireColor = color;
        public System.Drawing.Color CurrentWireColor { get; protected set; } = System.Drawing.Color.Black;
        public virtual void SetLineStipple(int factor, ushort pattern, devDept.Eyeshot.Control.Camera camera) { }
        public virtual void EnableLineStipple(bool enable) { }
        public virtual void DrawLineStrip(IList<devDept.Geometry.Point3D> lineStrip) { }
    }
}
