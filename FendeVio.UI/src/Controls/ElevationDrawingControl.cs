/*
 * Hosts a VectorDraw scrollable drawing view with a toolbar as a COM control and renders an
 * elevation into it. Setting Elevation or DrawingSettings clears the model and redraws. With a
 * job, settings and a positive panel count, width and height, it draws through
 * ElevationDrawingService and zooms to extents; otherwise it shows a text prompt. Pan, zoom and
 * measure clicks act on the document directly, and other toolbar items are forwarded by name
 * through ToolStripItemClicked. Window messages and child handlers become Enter, Leave and
 * validation events for the host, and Load prepares the document before attaching the selection
 * behavior.
 */
using System;
using System.Linq;
using System.Drawing;
using Newtonsoft.Json;
using FendeVio.UI.Drawing;
using System.Diagnostics;
using vdScrollableControl;
using VectorDraw.Geometry;
using FendeVio.Services.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;

namespace FendeVio.UI.Controls
{
    [System.Runtime.InteropServices.Guid("2597B00B-619D-4A00-9377-7988CDC27971")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ElevationDrawingControlEvents))]
    public partial class ElevationDrawingControl : UserControl, IElevationDrawingControl
    {
        #region class members
        /// <summary>
        /// Click and DblClick pass no arguments to their handlers, while the toolbar delegate
        /// carries the name of the clicked item.
        /// </summary>
        public delegate void ClickEventHandler();
        public delegate void DblClickEventHandler();
        public delegate void ToolStripItemClickedEventHandler(string itemName);

        /// <summary>
        /// These are the identifiers for the COM class, interface and event interface, and ClassId
        /// matches the Guid attribute on the class.
        /// </summary>
        public const string ClassId = "2597B00B-619D-4A00-9377-7988CDC27971";
        public const string InterfaceId = "1E6CEA47-DC5F-4DA2-A798-074F7E77FA92";
        public const string EventsId = "94E382F9-AF11-48FF-B848-D3DF256C53D8";

        // COM component registration.
        //-------------------------
        // Registers the control as safe for scripting.
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction()]
        static void Register(Type t)
        {
            FendeVio.UI.ComRegistration.RegisterControl(t);
        }

        // Un-registers the control.
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction()]
        static void Unregister(Type t)
        {
            UI.ComRegistration.UnregisterControl(t);
        }


        /// <summary>
        /// This Click hides Control.Click. The constructor subscribes to base.Click and relays each
        /// click through this event, so COM handlers get a call with no arguments.
        /// </summary>
        public event ClickEventHandler Click;
        public event DblClickEventHandler DblClick;
        public event ToolStripItemClickedEventHandler ToolStripItemClicked;

        private void ElevationDrawingControl_Click(object sender, EventArgs e)
        {
            // The event is null when no handler is attached, and calling it then would throw, so
            // the check comes first.
            if(Click != null)
            {
                Click();
            }
        }

        private void ElevationDrawingControl_DblClick(object sender, EventArgs e)
        {
            if(DblClick != null)
            {
                DblClick();
            }
        }

        #endregion


        #region COM Visible Properties
        /// <summary>
        /// Visible and Enabled are redeclared only to pass straight through to the base properties.
        /// </summary>
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }
        
        /// <summary>
        /// Colors cross the COM boundary as OLE color integers and are converted to and from Color
        /// on every get and set.
        /// </summary>
        public int ForegroundColor
        {
            get
            {
                return ActiveXControlHelpers.GetOleColorFromColor(ForeColor);
            }
            set
            {
                ForeColor = ActiveXControlHelpers.GetColorFromOleColor(value);
            }
        }

        public int BackgroundColor
        {
            get
            {
                return ActiveXControlHelpers.GetOleColorFromColor(BackColor);
            }
            set
            {
                BackColor = ActiveXControlHelpers.GetColorFromOleColor(value);
            }
        }

        /// <summary>
        /// The getter always reports null and the setter always clears the base image, showing a
        /// notice first when a non-null image is passed.
        /// </summary>
        public override Image BackgroundImage
        {
            get
            {
                return null;
            }
            set
            {
                if(value != null)
                {
                    MessageBox.Show("Setting the background image of an Interop UserControl is not supported, please use a PictureBox instead.", "Information");
                }
                base.BackgroundImage = null;
            }
        }
        #endregion


        private void ElevationDrawingControl_LostFocus(object sender, EventArgs e)
        {
            ActiveXControlHelpers.HandleFocus(this);
        }

        #region class variables
        /// <summary>
        /// Both fields must be set, and the elevation must have a job, before RefreshDrawing draws
        /// anything.
        /// </summary>
        private FendeVio.Entities.Elevation _elevation = null;
        private DrawingSettings _drawingSettings = null;

        /// <summary>
        /// Load fills this list through AddBehavior, and GetBehavior searches it by key.
        /// </summary>
        public List<ICadBehavior> Behaviors { get; set; } = new List<ICadBehavior>();
        #endregion

        #region constructors
        public ElevationDrawingControl()
        {
            // This builds the toolbar and drawing container that the Load handler and every later
            // method read.
            InitializeComponent();

            DoubleClick += ElevationDrawingControl_DblClick;
            base.Click += ElevationDrawingControl_Click;

            LostFocus += ElevationDrawingControl_LostFocus;

            // Each child added later gets ValidationHandler wired to it, so leaving the whole
            // control can raise validation.
            ControlAdded += ElevationDrawingControl_ControlAdded;

            Load += ElevationDrawingControl_Load;

            OnCreateControl();
        }

        #endregion

        #region events
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            const int WM_DESTROY = 0x0002;
            const int WM_SETFOCUS = 0x0007;
            const int WM_PARENTNOTIFY = 0x0210;
            const int WM_LBUTTONDOWN = 0x0201;
            const int WM_RBUTTONDOWN = 0x0204;

            // Focus arriving on this window raises Enter. A left or right button press reported
            // from a child raises Enter only when focus is not already inside the control, so
            // clicking into an unfocused child still counts as entering. WM_DESTROY disposes the
            // control unless disposal is done or underway.
            if(m.Msg == WM_SETFOCUS)
                OnEnter(EventArgs.Empty);
            else if(m.Msg == WM_PARENTNOTIFY && (m.WParam.ToInt32() == WM_LBUTTONDOWN || m.WParam.ToInt32() == WM_RBUTTONDOWN) && ContainsFocus == false)
                OnEnter(EventArgs.Empty);
            else if(m.Msg == WM_DESTROY && !IsDisposed && !Disposing)
                this.Dispose();
            
            // Every message, including the ones handled above, still reaches the base window
            // procedure.
            base.WndProc(ref m);
        }

        void ElevationDrawingControl_ControlAdded(object sender, ControlEventArgs e)
        {
            ActiveXControlHelpers.WireUpHandlers(e.Control, ValidationHandler);
        }

        internal void ValidationHandler(object sender, EventArgs e)
        {
            // Focus moving between children of this control is not a leave, so nothing is raised.
            if(ContainsFocus)
                return;
            OnLeave(e);
            // With CausesValidation off, only Leave is raised. A cancelled Validating sends focus
            // back to the active child and skips Validated.
            if(CausesValidation)
            {
                var args = new CancelEventArgs();
                OnValidating(args);
                if(args.Cancel && ActiveControl != null)
                    ActiveControl.Focus();
                else
                    OnValidated(e);
            }
        }


        private void ElevationDrawingControl_Load(object sender, EventArgs e)
        {
            // The document must exist before defaults, render flags and behaviors are applied,
            // because AddBehavior reads it through Document.
            vdScrollableContainer.BaseControl.EnsureDocument();

            var doc = vdScrollableContainer.BaseControl.ActiveDocument;
            doc.EnsureDefaults();
            doc.GlobalRenderProperties.SelectionPreview = VectorDraw.Render.vdRenderGlobalProperties.SelectionPreviewFlags.Lines;
            doc.ShowUCSAxis = false;
            AddDefaultBehaviors();
        }

        private void AddDefaultBehaviors()
        {
            var selectionBehavior = new GlassSelectionBehavior();
            AddBehavior(selectionBehavior);
        }

        private void AddBehavior(GlassSelectionBehavior b)
        {
            b.Attach(this.vdScrollableContainer.BaseControl, this.Document);
            this.Behaviors.Add(b);
        }

        #endregion

        #region methods
        public FendeVio.Entities.Elevation Elevation
        {
            get { return _elevation; }
            set
            {
                // Assigning the same reference again skips the redraw. Any other value, including
                // null, clears and redraws.
                if(_elevation == value)
                    return;
                _elevation = value;
                RefreshDrawing();
            }
        }

        public DrawingSettings DrawingSettings
        {
            get
            {
                return _drawingSettings;
            }
            set
            {
                // The same rule as Elevation applies here: only a change of reference triggers
                // RefreshDrawing.
                if(_drawingSettings == value)
                {
                    return;
                }

                _drawingSettings = value;
                this.RefreshDrawing();
            }
        }

        /// <summary>
        /// This always returns the container's current active document and never a cached copy.
        /// </summary>
        public vdDocument Document
        {
            get
            {
                return vdScrollableContainer.BaseControl.ActiveDocument;
            }
        }

        private void RefreshDrawing()
        {
            vdDocument doc = vdScrollableContainer.BaseControl.ActiveDocument;

            // The model is cleared on every refresh, so with no elevation, job or settings the
            // view ends empty.
            doc.Model.Entities.RemoveAll();
            
            // This also runs when DrawingSettings is null, and in that case the background is left
            // as it is.
            SetBackgroundColor();

            if(this.Elevation?.Job != null && this.DrawingSettings != null)
            {
                var drawingService = new ElevationDrawingService();
                // Layers and dimension styles are set up on the document before either the
                // elevation or the prompt is added.
                drawingService.CreateLayers(doc);
                drawingService.SetDimensionStyles(doc, DrawingSettings);

                // All three values must be positive to draw. For example, 3 panels with a height
                // of 0 shows the prompt text instead.
                if(Elevation.NumberOfPanels > 0 && Elevation.OriginalWidth > 0 && Elevation.OriginalHeight > 0)
                {
                    drawingService.DrawElevation(Elevation, vdScrollableContainer.BaseControl.ActiveDocument, DrawingSettings);
                    doc.ZoomExtents();
                }
                else
                {
                    // The prompt goes on the layer with this name, so its visibility follows that
                    // layer's On flag in UpdateLayerVisibilities.
                    doc.ActiveLayer = doc.Layers.FindName("LayerElevName");
                    vdMText txt = new vdMText(doc);
                    // In MText, \P is a paragraph break, so the prompt shows as three lines.
                    txt.TextString = "New Elevation: Enter the number of panels,\\Pwidth, and height values below.\\PUse the tab key to move to the next field.";
                    txt.InsertionPoint = new gPoint(0, 0);
                    txt.VerJustify = VdConstVerJust.VerTop;
                    txt.HorJustify = VdConstHorJust.HorLeft;

                    doc.Model.Entities.Add(txt);

                    var ext = txt.BoundingBox;
                    // The window runs from just below and left of the text's bottom-left corner
                    // out to three times its width and five times its height, leaving margin
                    // around the prompt. For a 40 by 6 text box the window is (-5,-11) to (120,30).
                    doc.ZoomWindow(new gPoint(-5, -ext.Height - 5), new gPoint(ext.Width * 3, ext.Height * 5));
                    doc.Invalidate();
                }
            }
            else
            {
                doc.Invalidate();
            }
        }

        private void SetBackgroundColor()
        {
            // Codes 0 to 3 select black, white, gray (95,96,98) and blue (0,18,251). Any other
            // code, or null settings, leaves the model background unchanged.
            if(DrawingSettings != null)
            {
                vdLayout model = vdScrollableContainer.BaseControl.ActiveDocument.Model;

                if(DrawingSettings.BackgroundColor == 0)
                {
                    model.BkColorEx = Color.FromArgb(0, 0, 0);
                }
                else if(DrawingSettings.BackgroundColor == 1)
                {
                    model.BkColorEx = Color.FromArgb(255, 255, 255);
                }
                else if(DrawingSettings.BackgroundColor == 2)
                {
                    model.BkColorEx = Color.FromArgb(95, 96, 98);
                }
                else if(DrawingSettings.BackgroundColor == 3)
                {
                    model.BkColorEx = Color.FromArgb(0, 18, 251);
                }
            }
        }

        public object GetBehavior(string behaviorKey)
        {
            // This returns the first behavior whose Key matches exactly, or null when none does,
            // with the result typed as object.
            return this.Behaviors.FirstOrDefault(b => b.Key == behaviorKey);
        }

        public void UpdateLayerVisibilities(FendeVio.Entities.IntList UserRequestLayers, FendeVio.Entities.IntList AllowedLayers, FendeVio.Entities.IntList ForcedOnLayers)
        {
            SetBackgroundColor();
            
            vdDocument doc = vdScrollableContainer.BaseControl.ActiveDocument;
            vdLayers layers = doc.Layers;

            // List index i drives layer i+1, so each list needs at least Count-1 entries. A layer
            // is on when it is both requested and allowed, or when it is forced on. For example,
            // with UserRequest[2]=1, Allowed[2]=0 and ForcedOn[2]=1, layer 3 is on.
            for(int i = 0; i < layers.Count - 1; i++) // the first layer is left as it is
            {
                layers[i + 1].On = ((UserRequestLayers[i] != 0 && AllowedLayers[i] != 0) || ForcedOnLayers[i] != 0);
            }

            // A single redraw follows once every layer flag is set.
            doc.Redraw(false);            
        }
        #endregion methods

        #region buttonEvents

        private void drawingToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Branches match on the item's Name string, so renaming an item in the designer
            // changes which branch handles it.
            var itemName = e.ClickedItem.Name;
            
            if (itemName == "panButton")
            {
                // Pan and measure are posted with BeginInvoke, so they start only after this click
                // handler has returned.
                this.BeginInvoke(() =>
                {
                    Document.CommandAction.Pan();
                });
            }
            else if (itemName == "zoomToFitButton")
            {
                Document.CommandAction.Zoom("e", null, null); // general zoom extents helper
                Document.Invalidate();
            }
            else if (itemName == "zoomAreaButton")
            {
                Document.CommandAction.Zoom("w", null, null); // general zoom window helper
                Document.Invalidate();
            }
            else if (itemName == "zoomInButton")
            {

                Document.ZoomScale(0.66);
                Document.Invalidate();
            }
            else if (itemName == "zoomOutButton")
            {
                Document.ZoomScale(1.33);
                Document.Invalidate();
            }
            else if (itemName == "measureButton")
            {
                this.BeginInvoke(() =>
                {
                    // A cancelled point pick gives null and nothing is shown. Otherwise the
                    // distance from that point to a second pick is shown as plain text.
                    var pt = (gPoint)Document.Model.ActionUtility.getUserPoint();
                    double? result = pt != null ? Document.Model.ActionUtility.getUserDist(pt) as double? : null;
                    if(result != null) MessageBox.Show(result.ToString());
                });
            }
            else if (e.ClickedItem.GetType().Name == "ToolStripSplitButton")
            { /* do nothing, marker */ }
            else
            {
                // Items not handled above, such as Redraw, Previous, Next, Print, Exit and Help,
                // are forwarded under their control names. The split button's own click is dropped
                // by the type check just above, and Help also runs its own Click handler.
                ToolStripItemClicked?.Invoke(itemName);
            }
        }

        private void createNewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Drop-down entries don't raise the strip's ItemClicked, so each one forwards its own
            // fixed name, which differs from its control name.
            ToolStripItemClicked?.Invoke("newElevationButton");
        }

        private void deleteCurrentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripItemClicked?.Invoke("deleteElevationButton");
        }

        private void copyCurrentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripItemClicked?.Invoke("copyElevationButton");
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // This opens the quick start guide through the shell's default handler for the
            // address.
            Process.Start("https://docs.example/elevations");
        }
        #endregion Button Events
    }
}
