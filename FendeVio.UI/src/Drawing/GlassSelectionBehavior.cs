/*
 * Lets a VectorDraw drawing act as a picker for labelled components, with its behaviour set by the
 * tab the host reports through ActiveTabIndex. Attach stores the control and document and
 * subscribes to the control's MouseDown and the document's OnFigureMouseOver. Detach removes both
 * handlers, so Attach must run first. Hover highlighting is cancelled unless the glass tab is
 * active and the figure label starts with "g", "a" or "w". A left click picks the entity under the
 * cursor and raises ComponentSelected with its label when the label passes the active tab's
 * filter.
 */
using System;
using System.Windows.Forms;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using FendeVio.Services;

namespace FendeVio.UI.Drawing
{
    /// <summary>
    /// COM clients get no generated class interface; they use IGlassSelectionBehavior and receive
    /// events through IGlassSelectionBehaviorEvents.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("a818a405-7bbe-4c8d-bee0-94f3c6954c16")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IGlassSelectionBehavior))]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IGlassSelectionBehaviorEvents))]
    public class GlassSelectionBehavior : IGlassSelectionBehavior, ICadBehavior
    {
        private const int GLASS_TAB_INDEX = 17;

        private const int EXCLUDE_TAB_INDEX = 16;

        private const string ENTITY_LABEL_GLASS = "glass";

        public event ComponentSelectedEventHandler ComponentSelected;

        private vdDocument document { get; set; }

        private VectorDrawBaseControl control { get; set; }

        private Fract Fract { get; set; }

        private bool GlassHighlightIsActive
        {
            get { return ActiveTabIndex == GLASS_TAB_INDEX; }
        }

        public string Key
        {
            get { return "GlassSelectionBehavior"; }
        }

        /// <summary>
        /// Set by the host; only 16 and 17 let clicks raise ComponentSelected, and any other value
        /// ignores clicks.
        /// </summary>
        public int ActiveTabIndex { get; set; }

        public GlassSelectionBehavior()
        {
            Fract = new Fract();
        }

        private void HandleFigureMouseOver(object sender, vdFigure.FigureMouseEventArgs args)
        {
            switch (args.MouseAction)
            {
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.MouseMove:
                    args.Cancel = true;
                    break;
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.MouseOver:
                    var figure = args.Entity;

                    try
                    {
                        // For example, "glass1" on tab 17 keeps its hover, while "frame", or any
                        // label on tab 16, is cancelled. If reading the label throws, the
                        // exception is swallowed and Cancel stays unchanged.
                        if (!GlassHighlightIsActive || figure == null ||
                            (!figure.Label.StartsWith("g") && !figure.Label.StartsWith("a") && !figure.Label.StartsWith("w")))
                        {
                            args.Cancel = true;
                        }
                    }
                    catch
                    {
                    }

                    break;
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.MouseOut:
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.ToolTip:
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.MouseWheel:
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.Dispose:
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.ClickOnLink:
                case vdFigure.FigureMouseEventArgs.FigureMouseAction.OverLink:
                default:
                    break;
            }
        }

        private void HandleMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                vdFigure vdFigure = null;

                if (e.Button == MouseButtons.Left)
                {
                    // The cursor is converted to CCS coordinates, mapped back to pixels through
                    // World2PixelMatrix, and truncated to an integer point for picking within the
                    // render's pick size.
                    var point = document.CursorPosCCS(e.Location);
                    var location = document.World2PixelMatrix.Transform(point);
                    var point1 = new System.Drawing.Point((int)location.x, (int)location.y);

                    vdFigure = document.ActiveLayOut.GetEntityFromPoint(point1, document.ActiveLayOut.Render.GlobalProperties.PickSize, false);
                }

                if (vdFigure == null)
                {
                    return;
                }

                var itemName = vdFigure.Label;

                if (itemName == null)
                {
                    return;
                }

                if (ActiveTabIndex == EXCLUDE_TAB_INDEX)
                {
                    // The exclude tab reports any label not starting with "g", so "frame" is
                    // reported but "glass" is not.
                    if (!itemName.StartsWith("g"))
                    {
                        ComponentSelected(itemName);
                    }
                }

                else if (ActiveTabIndex == GLASS_TAB_INDEX)
                {
                    // The glass tab reports "g" labels except those starting with "gs", plus "w"
                    // and "arch glass" labels. So "glass2" passes and "gs1" does not, and an "a"
                    // label that highlights on hover is reported only if it starts with "arch
                    // glass".
                    if ((itemName.StartsWith("g") && !itemName.StartsWith("gs")) ||
                            (itemName.StartsWith("w") || itemName.StartsWith("arch glass")))
                    {
                        ComponentSelected(itemName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private VectorDraw.Geometry.gPoint GetBottomLeftCoordinateOfDisplay()
        {
            var control = (VectorDraw.Professional.Control.VectorDrawBaseControl)document.ActiveActionControl;
            var view = new VectorDraw.Geometry.Matrix(document.Pixel2ViewMatrix);

            var bounds = control.DisplayRectangle;
            // Pixel point 2 from the left and 5 above the bottom of the active control's display
            // rectangle, mapped into view coordinates.
            var pixelPoint = new VectorDraw.Geometry.gPoint(2, bounds.Bottom - 5);
            var viewPoint = new VectorDraw.Geometry.gPoint();

            view.TransformPt(pixelPoint, viewPoint);
            return viewPoint;
        }
        private void DrawCoordinatesInBottomLeftCorner(vdFigure.FigureMouseEventArgs args, VectorDraw.Geometry.gPoint cursorPosition)
        {
			var viewPoint = GetBottomLeftCoordinateOfDisplay();

            // Snaps to the nearest 1/64 with halves rounded away from zero: x = 1.2345 gives
            // 79.008, which rounds to 79, and 79/64 = 1.234375.
            var xRounded = (Math.Round(cursorPosition.x * 64.0, MidpointRounding.AwayFromZero)) / 64;
			var yRounded = (Math.Round(cursorPosition.y * 64.0, MidpointRounding.AwayFromZero)) / 64;
            
            // The text height is 15 times the render's pixel size, so about 15 pixels on screen.
            var text = new vdText(document, Fract.MakeFraction(xRounded, false, 64) + ", " + Fract.MakeFraction(yRounded, false, 64), viewPoint, args.ActionRender.PixelSize * 15);
            // White text when the model background brightness is 0.5 or less, black otherwise.
            args.ActionRender.LockPenStyle = document.Model.BkColorEx.GetBrightness() <= 0.5 ? new vdGdiPenStyle(System.Drawing.Color.White, 255) : new vdGdiPenStyle(System.Drawing.Color.Black, 255);
            
            text.Draw(args.ActionRender);
            
            // Unlocks the pen so later drawing on this render is not forced into the text colour.
            args.ActionRender.LockPenStyle = null;
        }

        public void Attach(VectorDrawBaseControl control, vdDocument doc)
        {
            this.control = control;
            document = doc;
            control.EnableAutoGripOn = false;

            control.MouseDown += HandleMouseDown;
            document.OnFigureMouseOver += HandleFigureMouseOver;
        }

        public void Detach()
        {
            document.OnFigureMouseOver -= HandleFigureMouseOver;
            control.MouseDown -= HandleMouseDown;
        }
    }
}
