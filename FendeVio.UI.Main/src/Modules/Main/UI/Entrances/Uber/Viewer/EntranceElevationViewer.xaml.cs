/*
 * Hosts an Eyeshot design control that shows a single entrance elevation, with the drawing inputs
 * exposed as dependency properties. Every input except DrawingSettings re-renders through
 * OnGeometryChanged. DrawingSettings first reapplies layers and background and then re-renders.
 * Redraw always updates the empty-state visibility, but rebuilds entities only after the
 * scene-initialization handler has set _sceneReady. That handler then applies settings and redraws
 * once, so values bound before the scene existed still appear. Entity creation is delegated to
 * EntranceGeometryRenderer, and the viewer clears, refills, regenerates and zoom-fits the control;
 * becoming visible triggers a deferred refit.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FendeVio.Core.Drawing;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Models;
using FendeVio.Modules.Main.Services.Drawings;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Core;

namespace FendeVio.Modules.Main.UI.Entrances.Uber.Viewer
{
    /// <summary>
    /// Standalone Eyeshot elevation/detail viewer for entrance Uber elevations.
    /// </summary>
    public partial class EntranceElevationViewer : UserControl
    {
        /// <summary>
        /// Setting this, including to null, re-renders; a null or empty geometry leaves no entities
        /// and shows the empty state.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register(nameof(Geometry), typeof(EntranceElevationGeometry),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>The parts to call out in the highlight color.</summary>
        public static readonly DependencyProperty HighlightedPartsProperty =
            DependencyProperty.Register(nameof(HighlightedParts), typeof(IReadOnlyList<EntrancePartKind>),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// Uses its own callback because layers and background must be reapplied before the redraw,
        /// not just the entities.
        /// </summary>
        public static readonly DependencyProperty DrawingSettingsProperty =
            DependencyProperty.Register(nameof(DrawingSettings), typeof(RoamingDrawingSettings),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnDrawingSettingsChanged));

        public static readonly DependencyProperty IsMetricProperty =
            DependencyProperty.Register(nameof(IsMetric), typeof(bool),
                typeof(EntranceElevationViewer), new PropertyMetadata(false, OnGeometryChanged));

        // Source objects passed through to the renderer.
        public static readonly DependencyProperty EntranceProperty =
            DependencyProperty.Register(nameof(Entrance), typeof(Entrance),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// DoorFrame and DoorLeaf, like Entrance, are only forwarded to the renderer; the viewer
        /// itself never reads them.
        /// </summary>
        public static readonly DependencyProperty DoorFrameProperty =
            DependencyProperty.Register(nameof(DoorFrame), typeof(DoorFrame),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        public static readonly DependencyProperty DoorLeafProperty =
            DependencyProperty.Register(nameof(DoorLeaf), typeof(DoorLeaf),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// Defaults to door handing (ANSI); the value is passed to the description label builder and changing it
        /// re-renders.
        /// </summary>
        public static readonly DependencyProperty HandingConventionProperty =
            DependencyProperty.Register(nameof(HandingConvention), typeof(HandingConvention),
                typeof(EntranceElevationViewer), new PropertyMetadata(HandingConvention.DoorHanding, OnGeometryChanged));

        public static readonly DependencyProperty EntranceDescriptionProperty =
            DependencyProperty.Register(nameof(EntranceDescription), typeof(string),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// Forwarded to the renderer as its mark argument for the description label.
        /// </summary>
        public static readonly DependencyProperty DoorMarkProperty =
            DependencyProperty.Register(nameof(DoorMark), typeof(string),
                typeof(EntranceElevationViewer), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// An output, not an input, so it has no change callback; it defaults to Visible so the
        /// empty state shows until the first redraw finds real geometry.
        /// </summary>
        public static readonly DependencyProperty IsEmptyStateVisibleProperty =
            DependencyProperty.Register(nameof(IsEmptyStateVisible), typeof(Visibility),
                typeof(EntranceElevationViewer), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// One renderer is reused for every redraw, together with the dimension and label builders
        /// it holds.
        /// </summary>
        private readonly EntranceGeometryRenderer _renderer = new EntranceGeometryRenderer();
        /// <summary>
        /// Stays false until the scene-initialization handler runs; until then Redraw only updates
        /// the empty-state flag and touches no entities.
        /// </summary>
        private bool _sceneReady;

        public EntranceElevationViewer()
        {
            InitializeComponent();
            // The renderer setting is assigned before CreateControl so the control is created with
            // it.
            this.EyeshotControl.Renderer = RendererSettings.Configured;
            this.EyeshotControl.CreateControl();
            // Registers line types and hatch patterns through the shared helper; this runs before
            // the SOLID replacement below so the replacement is the pattern that is kept.
            DrawingHelpers.SetLineTypes(this.EyeshotControl.LineTypes, this.EyeshotControl.HatchPatterns);
            // Replace the SOLID hatch pattern with a single solid pattern line.
            devDept.Eyeshot.HatchPatternLine solidLine = new devDept.Eyeshot.HatchPatternLine(
                0, devDept.Geometry.Point2D.Origin, 0.0, 0.0, System.Array.Empty<double>());
            // The single pattern line has zero angle, origin base point, zero offsets and no dash
            // lengths, so it draws as one continuous line.
            this.EyeshotControl.HatchPatterns.AddOrReplace(new devDept.Eyeshot.HatchPattern(
                "SOLID", new[] { solidLine }, null));

            // Right-button drag pans.
            this.EyeshotControl.Pan.MouseButton =
                new devDept.Eyeshot.Control.MouseButton
                {
                    Button = devDept.Eyeshot.Control.mouseButtonsZPR.Right
                };

            // Eyeshot errors are passed on to the shared reporter rather than handled here.
            this.EyeshotControl.ErrorOccurred += EyeshotControl_ErrorOccurred;
            // Showing a previously hidden control (for example on a tab switch) needs a refit,
            // because a zoom-fit done while hidden has no usable size.
            this.EyeshotControl.IsVisibleChanged += EyeshotControl_IsVisibleChanged;
        }

        public EntranceElevationGeometry Geometry
        {
            get => (EntranceElevationGeometry)GetValue(GeometryProperty);
            set => SetValue(GeometryProperty, value);
        }

        /// <summary>Parts called out in this view; a part absent here renders in its layer color.</summary>
        public IReadOnlyList<EntrancePartKind> HighlightedParts
        {
            get => (IReadOnlyList<EntrancePartKind>)GetValue(HighlightedPartsProperty);
            set => SetValue(HighlightedPartsProperty, value);
        }

        public RoamingDrawingSettings DrawingSettings
        {
            get => (RoamingDrawingSettings)GetValue(DrawingSettingsProperty);
            set => SetValue(DrawingSettingsProperty, value);
        }

        /// <summary>
        /// Whether dimensions are given in metric units. Changing it re-renders.
        /// </summary>
        public bool IsMetric
        {
            get => (bool)GetValue(IsMetricProperty);
            set => SetValue(IsMetricProperty, value);
        }

        public Entrance? Entrance
        {
            get => (Entrance?)GetValue(EntranceProperty);
            set => SetValue(EntranceProperty, value);
        }

        public DoorFrame? DoorFrame
        {
            get => (DoorFrame?)GetValue(DoorFrameProperty);
            set => SetValue(DoorFrameProperty, value);
        }

        public DoorLeaf? DoorLeaf
        {
            get => (DoorLeaf?)GetValue(DoorLeafProperty);
            set => SetValue(DoorLeafProperty, value);
        }

        public HandingConvention HandingConvention
        {
            get => (HandingConvention)GetValue(HandingConventionProperty);
            set => SetValue(HandingConventionProperty, value);
        }

        public string? EntranceDescription
        {
            get => (string?)GetValue(EntranceDescriptionProperty);
            set => SetValue(EntranceDescriptionProperty, value);
        }

        public string? DoorMark
        {
            get => (string?)GetValue(DoorMarkProperty);
            set => SetValue(DoorMarkProperty, value);
        }

        public Visibility IsEmptyStateVisible
        {
            get => (Visibility)GetValue(IsEmptyStateVisibleProperty);
            // The setter is private because only Redraw sets this value; bind to it one-way.
            private set => SetValue(IsEmptyStateVisibleProperty, value);
        }

        /// <summary>
        /// Shared change callback for every input that affects only the entities, not layers or
        /// background.
        /// </summary>
        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EntranceElevationViewer)d).Redraw();
        }

        /// <summary>
        /// Settings go first so that the layers exist with their new colors before the renderer
        /// assigns entities to them by layer name.
        /// </summary>
        private static void OnDrawingSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EntranceElevationViewer viewer = (EntranceElevationViewer)d;
            viewer.ApplyDrawingSettings();
            viewer.Redraw();
        }

        /// <summary>Layers + background from settings.</summary>
        private void ApplyDrawingSettings()
        {
            // With no settings, the previous layers and background stay as they are.
            RoamingDrawingSettings? s = this.DrawingSettings;
            if (s == null)
            {
                return;
            }
            // Adds the layers that the renderer's WBP_* layer names refer to.
            DrawingHelpers.AddLayers(this.EyeshotControl.Layers, s, false, ColorDisplay.TrueColor, false);
            devDept.Eyeshot.Control.Viewport? vp = this.EyeshotControl.ActiveViewport;
            // Without an active viewport the layers are still applied but the background is left
            // unchanged.
            if (vp == null)
            {
                return;
            }
            System.Drawing.Color bg = s.DrawingBackgroundColor;
            vp.Background.StyleMode = devDept.Graphics.backgroundStyleType.Solid;
            // Converts the System.Drawing color to a WPF brush channel by channel, so alpha is
            // preserved.
            vp.Background.TopColor = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(bg.A, bg.R, bg.G, bg.B));
        }

        private void Redraw()
        {
            EntranceElevationGeometry? geometry = this.Geometry;
            // Computed before the readiness check so the empty-state overlay is correct even
            // before the scene exists.
            this.IsEmptyStateVisible = geometry == null || geometry.IsEmpty ? Visibility.Visible : Visibility.Collapsed;

            if (!_sceneReady)
            {
                return;
            }

            // Cleared unconditionally so that switching to null or empty geometry removes the
            // previous drawing.
            this.EyeshotControl.Entities.Clear();
            if (geometry != null && !geometry.IsEmpty)
            {
                IList<devDept.Eyeshot.Entities.Entity> entities = _renderer.Render(
                    geometry, this.HighlightedParts, this.IsMetric, this.DrawingSettings,
                    this.Entrance, this.DoorFrame, this.DoorLeaf, this.HandingConvention, this.DoorMark);
                foreach (devDept.Eyeshot.Entities.Entity entity in entities)
                {
                    this.EyeshotControl.Entities.Add(entity);
                }
            }
            // Regen builds the display data for the newly added entities; it is called even when
            // the list is empty.
            this.EyeshotControl.Entities.Regen();

            // ZoomFit is skipped on an empty scene because there are no bounds to fit.
            if (this.EyeshotControl.Entities.Count > 0)
            {
                this.EyeshotControl.ZoomFit();
            }
            this.EyeshotControl.Invalidate();
        }

        private void EyeshotControl_InitializeScene(object? sender, System.EventArgs e)
        {
            // The sender is assumed to be the design control and to have an active viewport.
            devDept.Eyeshot.Control.Design eyeshot = (devDept.Eyeshot.Control.Design)sender!;
            // An orthographic front view keeps elevation widths and heights at true proportion on
            // screen.
            eyeshot.ActiveViewport!.Camera.ProjectionMode = devDept.Eyeshot.projectionType.Orthographic;
            eyeshot.SetView(devDept.Eyeshot.viewType.Front);
            // No rotate in the elevation view — an accidental orbit would lose the authored view.
            eyeshot.ActiveViewport.Rotate.Enabled = false;

            // Set before the Redraw call below, otherwise Redraw would return early and the first
            // render would be lost.
            this._sceneReady = true;
            // Applies settings that may have been bound before the scene was ready, when their
            // callback could not yet affect the viewport.
            this.ApplyDrawingSettings();
            this.Redraw();
        }

        private void EyeshotControl_IsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming hidden needs no work.
            if (!this.EyeshotControl.IsVisible)
            {
                return;
            }
            // Refit once the now-visible control has been laid out.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Background priority queues this after pending layout, so ZoomFit sees the final
                // viewport size.
                if (this.EyeshotControl.Entities.Count > 0)
                {
                    this.EyeshotControl.ZoomFit();
                }
                this.EyeshotControl.Invalidate();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void EyeshotControl_ErrorOccurred(object? sender, devDept.Eyeshot.Control.Workspace.ErrorOccurredEventArgs args)
        {
            // The tag string identifies which viewer raised the error in the report.
            EyeshotErrorReporter.Report("EntranceElevationViewer", args);
        }
    }
}
