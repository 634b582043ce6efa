/*
 * Hosts one WPF tool tab in a Windows Forms control exposed to COM, choosing the view by a string
 * key and rebuilding its view model as the app's state changes. Initialize stores the kernel and
 * key, resolves the app service and event aggregator, hosts the matching view and then calls
 * CreateAndHostView. That method swaps in a fresh view model, or none while there is no catalog
 * connection. It also moves the ButtonClicked subscription across and restores the active state
 * the host had before. A published "VendorOpened" event repeats the rebuild, while Activate and
 * Deactivate pass the host's IsActive state on to whichever view model is current.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ninject;
using FendeVio.Controls.ToolTabs;
using FendeVio.Services;
using FendeVio.UI.Forms;
using DockStyle = System.Windows.Forms.DockStyle;

namespace FendeVio.UI.Controls.Editor
{
    [Guid(ClassId)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ToolTabViewHostEvents))]
    public class ToolTabViewHost : ComExposedControl, IToolTabViewHost
    {
        public const string ClassId = "516792D2-A29A-489C-8D26-1D107C2028E8";
        public const string InterfaceId = "6C64DB4A-7CD4-4193-8E84-AE4652AB3DAE";
        public const string EventsId = "DBCA6BB8-FA1E-4472-BB7A-10F427884BFB";

        public delegate void ButtonClickedHandler(string name);

        public delegate void MenuItemClickedHandler(string key);
        
        private IKernel kernel;
        /// <summary>
        /// Typed as a plain FrameworkElement so any tool tab view can be hosted; it is set once and
        /// reused across view model rebuilds.
        /// </summary>
        private System.Windows.FrameworkElement _view;
        private IToolTab _viewModel;
        private IAppService appService;
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Only nameof(EntrancesToolTabView) is accepted, both when choosing the view and when
        /// choosing the view model.
        /// </summary>
        private string toolTabKey;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        static void Register(System.Type t) => ComRegistration.RegisterControl(t);

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        static void Unregister(System.Type t) => ComRegistration.UnregisterControl(t);

        public event ButtonClickedHandler ButtonClicked;

        /// <summary>
        /// Tracks activation of the host itself, whether or not a view model exists, so the state
        /// survives a rebuild.
        /// </summary>
        public bool IsActive { get; private set; }

        public ToolTabViewHost()
        {
            InitializeComponent();

            this.LostFocus += LostFocusHandlerForInterop;
            this.OnCreateControl();
        }

        public void Initialize(KernelProxy kernelProxy, string toolTabKey)
        {
            // dependency injection container
            kernel = kernelProxy.Kernel;

            this.toolTabKey = toolTabKey;

            appService = kernel.Get<IAppService>();
            eventAggregator = kernel.Get<IEventAggregator>();
            eventAggregator.EventPublished += AppEventHandler;
            
            if (this.toolTabKey == nameof(EntrancesToolTabView))
            {
                // The null check keeps the view already created when Initialize is called again.
                if (_view == null)
                    _view = kernel.Get<EntrancesToolTabView>();
                elementHost1.Child = _view;
            }
            else
            {
                throw new ArgumentException($"The key '{toolTabKey}' is not a valid tool tab key.", nameof(toolTabKey));
            }

            CreateAndHostView();
        }
        
        private void CreateAndHostView()
        {
            // Guards against running before Initialize has set the kernel.
            if (kernel == null)
                throw new InvalidOperationException("You must call 'Initialize' before creating the child tool tab view.");


            // Captured before Deactivate, which clears IsActive, so the state can be restored
            // after the swap.
            bool wasActive = IsActive;

            // Deactivate current instance
            this.Deactivate();
            if (_viewModel != null)
            {
                // Unhooked so the outgoing view model no longer forwards clicks through this host.
                _viewModel.ButtonClicked -= ViewModel_ButtonClickedHandler;
                if (this.IsActive)
                {
                    _viewModel.Deactivate();
                }
            }
            
            // Without a catalog connection no view model is made. The view's DataContext then
            // becomes null, and Activate and Deactivate skip the view model call.
            if (appService.CatalogConnection == null)
            {
                _viewModel = null;
            }
            else
            {
                if (toolTabKey == nameof(EntrancesToolTabView))
                {
                    _viewModel = kernel.Get<EntrancesToolTabViewModel>();
                }
                else
                {
                    throw new ArgumentException($"The key '{toolTabKey}' is not a valid tool tab key.", nameof(toolTabKey));
                }

            }

            if (_viewModel != null)
            {
                _viewModel.ButtonClicked += ViewModel_ButtonClickedHandler;
            }


            // ReActivate
            if (wasActive)
                this.Activate();

            // Example: the host is active with view model A when VendorOpened arrives. Deactivate
            // calls A.Deactivate, A is unhooked, and B is resolved and hooked. Activate then calls
            // B.Activate, and only after that is B set as the DataContext.
            _view.DataContext = _viewModel;
        }
        
        /// <summary>
        /// Any exception thrown by a ButtonClicked subscriber is swallowed here, so it never
        /// reaches the view model that raised the click.
        /// </summary>
        private void ViewModel_ButtonClickedHandler(object sender, string e)
        {
            try
            {
                ButtonClicked?.Invoke(e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every other event name is ignored.
        /// </summary>
        private void AppEventHandler(string eventName, object data)
        {
            if (eventName == "VendorOpened")
            {
                CreateAndHostView();
            }
            
        }
        
        #region Public Members

        /// <summary>
        /// A second call while already active returns without activating the view model again.
        /// </summary>
        public void Activate()
        {
            if (IsActive)
                return;

            IsActive = true;
            if (_viewModel != null)
                _viewModel.Activate();
        }

        /// <summary>
        /// Mirrors Activate: a call while already inactive returns without touching the view model.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActive)
                return;

            IsActive = false;
            if (_viewModel != null)
                _viewModel.Deactivate();
        }

        #endregion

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
            // Detaching from the aggregator stops later VendorOpened events from rebuilding a
            // disposed control.
            if (disposing && eventAggregator != null)
            {
                eventAggregator.EventPublished -= AppEventHandler;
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
            // ToolTabViewHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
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
