/*
 * Hosts an Eyeshot Design control inside a WPF user control. It configures the renderer,
 * right-button panning and error reporting, and refits the view whenever the control becomes
 * visible.
 */
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// Interaction logic for DetailViewer.xaml
    /// </summary>
    public partial class DetailViewer : UserControl
    {
        public DetailViewer()
        {
            InitializeComponent();
            EyeshotControl.Renderer = RendererSettings.Configured;
            EyeshotControl.CreateControl();

            EyeshotControl.Pan.MouseButton = new MouseButton
            {
                Button = mouseButtonsZPR.Right
            };

            EyeshotControl.ErrorOccurred += EyeshotControl_ErrorOccurred;
            EyeshotControl.IsVisibleChanged += EyeshotControl_IsVisibleChanged;
        }

        /// <summary>
        /// Hiding does nothing. On showing, the fit is queued at Background priority so it runs
        /// after pending layout and render work. ZoomFit runs only when there are entities, but the
        /// control is invalidated either way.
        /// </summary>
        private void EyeshotControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!EyeshotControl.IsVisible)
            {
                return;
            }
            Dispatcher.BeginInvoke(() =>
            {
                if (EyeshotControl.Entities.Count > 0)
                {
                    EyeshotControl.ZoomFit();
                }
                EyeshotControl.Invalidate();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void EyeshotControl_ErrorOccurred(object sender, Workspace.ErrorOccurredEventArgs args)
        {
            EyeshotErrorReporter.Report("DetailViewer", args);
        }

        /// <summary>
        /// Switches to a perspective camera and isometric view and turns rotation off, then zooms
        /// to fit only if entities are already present.
        /// </summary>
        private void EyeshotControl_InitializeScene(object sender, EventArgs e)
        {
            var designControl = (Design)sender;

            designControl.ActiveViewport.Camera.ProjectionMode = projectionType.Perspective;
            designControl.SetView(viewType.Iso);
            designControl.ActiveViewport.Rotate.Enabled = false;

            if (designControl.Entities.Count > 0)
                designControl.ZoomFit();
        }
    }
}
