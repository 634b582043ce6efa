/*
 * Wraps a WPF cut-list view in a Windows Forms control that COM clients can create, register and
 * receive events from. The constructor builds the ElementHost. Initialize then pulls the view and
 * its view model from the Ninject kernel and binds them. OpenElevation, RefreshData and
 * RefreshCuts drive that view model, so Initialize has to run before any of them. The last
 * elevation id given to OpenElevation is kept so that RefreshData can reactivate the same
 * elevation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ninject;
using FendeVio.Controls.CutList;
using FendeVio.UI.Forms;
using DockStyle = System.Windows.Forms.DockStyle;

namespace FendeVio.UI.Controls.Editor
{
    /// <summary>
    /// ClassInterfaceType.None exposes no generated class interface, so COM clients reach the
    /// control only through the interfaces it implements. ComSourceInterfaces publishes the events
    /// interface as the control's connection point.
    /// </summary>
    [Guid(ClassId)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ElevationCutListViewHostEvents))]
    public class ElevationCutListViewHost : ComExposedControl, IElevationCutListViewHost
    {
        public const string ClassId = "653de783-6569-4e66-ad30-68a240abb7de";
        public const string InterfaceId = "b2ea2fa2-caa7-4737-89e9-2d570e1639cb";
        public const string EventsId = "688e2491-4a29-4ac0-9301-bff67a1a667c";
        
        IKernel kernel;
        private ElevationCutListView _view;
        private ElevationCutListViewModel _viewModel;
        int elevationId;

        /// <summary>
        /// Called when the assembly is registered for COM; the work is handed to ComRegistration.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        static void Register(System.Type t) => ComRegistration.RegisterControl(t);

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        static void Unregister(System.Type t) => ComRegistration.UnregisterControl(t);
        /// <summary>
        /// InitializeComponent runs first so that elementHost1 exists before anything else touches
        /// it. OnCreateControl is then called directly from the constructor.
        /// </summary>
        public ElevationCutListViewHost()
        {
            InitializeComponent();

            this.LostFocus += LostFocusHandlerForInterop;
            this.Leave += ElevationCutListViewHost_Leave;
            this.Enter += ElevationCutListViewHost_Enter;
            this.OnCreateControl();
        }

        private void ElevationCutListViewHost_Enter(object sender, EventArgs e)
        {
        }

        private void ElevationCutListViewHost_Leave(object sender, EventArgs e)
        {
        }

        public void Initialize(KernelProxy diProxy)
        {
            // dependency injection container
            kernel = diProxy.Kernel;

            _view = kernel.Get<ElevationCutListView>();
            elementHost1.Child = _view;
            // The view model becomes the view's DataContext, which is how the WPF bindings in the
            // view reach it.
            _viewModel = kernel.Get<ElevationCutListViewModel>();
            _view.DataContext = _viewModel;  
        }

        public void OpenElevation(int elevationId)
        {
            this.elevationId = elevationId;
            _viewModel.Activate(elevationId);
        }

        /// <summary>
        /// Reactivates with the stored id; until OpenElevation has been called, that id is still 0.
        /// </summary>
        public void RefreshData()
        {
            _viewModel.Activate(elevationId);
        }

        public void RefreshCuts()
        {
            _viewModel.RefreshCutList();
        }


        private void ElevationCutListViewHost_ControlAdded(object sender, ControlEventArgs e)
        {
            this.ControlAddedHandlerForInterop(sender, e);
        }

        /// <summary>
        /// Tells the hosted WPF view to drop focus, then raises this control's Leave event itself.
        /// </summary>
        public void LoseFocus()
        {
            ((ElevationCutListView)elementHost1.Child).LoseFocus();
            
            OnLeave(new EventArgs());
        }
        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(472, 397);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // ElevationCutListViewHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.ElevationCutListViewHost_ControlAdded);
            this.Controls.Add(this.elementHost1);
            this.Name = "ElevationCutListViewHost";
            this.Size = new System.Drawing.Size(472, 397);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;

        #endregion
    }
}
