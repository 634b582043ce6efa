/*
 * Hosts a WPF menu tree in a Windows Forms control exposed to COM and relays its clicks outward.
 * Initialize resolves the view and view model from the Ninject kernel and binds them. It also
 * subscribes to the view model's MenuItemClicked, which this control re-raises as its own
 * MenuItemClicked with the item key. DisableMenuItems and EnableMenuItems map group names onto the
 * view model's IsJobOpen, IsVendorOpen and IsStandardElevationOpen flags, and both need Initialize
 * to have run first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ninject;
using FendeVio.Controls.Menu;
using FendeVio.UI.Forms;
using DockStyle = System.Windows.Forms.DockStyle;

namespace FendeVio.UI.Controls.Editor
{
    [Guid(ClassId)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(MenuTreeViewHostEvents))]

    public class MenuTreeViewHost : ComExposedControl, IMenuTreeViewHost
    {
        public const string ClassId = "9146FC79-5066-4ADC-A36C-FEB8CC9EF82F";
        public const string InterfaceId = "CC11A736-6EA5-4584-B609-0AF7091781EC";
        public const string EventsId = "0BD37DDF-F70A-42B5-A4EA-0B06B9A5AC4D";

        /// <summary>
        /// Signature of the event that COM clients receive; key is the string the view model passes
        /// with the click.
        /// </summary>
        public delegate void MenuItemClickedHandler(string key);
        
        private MenuTreeView _view;
        private MenuTreeViewModel _viewModel;
        IKernel kernel;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        static void Register(System.Type t) => ComRegistration.RegisterControl(t);

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        static void Unregister(System.Type t) => ComRegistration.UnregisterControl(t);

        public event MenuItemClickedHandler MenuItemClicked;

        public MenuTreeViewHost()
        {
            InitializeComponent();

            this.LostFocus += LostFocusHandlerForInterop;
            this.OnCreateControl();
        }

        public void Initialize(KernelProxy kernelProxy)
        {
            // dependency injection container
            kernel = kernelProxy.Kernel;
            
            _view = kernel.Get<MenuTreeView>();
            elementHost1.Child = _view;
            _viewModel = kernel.Get<MenuTreeViewModel>();
            _view.DataContext = _viewModel;
            // Subscribed after binding; this handler is what forwards clicks to MenuItemClicked.
            _viewModel.MenuItemClicked += _viewModel_MenuItemClicked;
        }

        /// <summary>
        /// The null-conditional call means a click with no subscribers is dropped.
        /// </summary>
        private void _viewModel_MenuItemClicked(string obj)
        {
            MenuItemClicked?.Invoke(obj);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "All" clears all three flags, "Jobs" clears the
        /// job and standard elevation flags, and "StandardElevation" clears only its own. Any other
        /// string, including "Vendors", changes nothing.
        /// </summary>
        public void DisableMenuItems(string itemGroup)
        {
            if (itemGroup == "All")
            {
                _viewModel.IsJobOpen = false;
                _viewModel.IsVendorOpen = false;
                _viewModel.IsStandardElevationOpen = false;
            }
            else if (itemGroup == "Jobs")
            {
                _viewModel.IsJobOpen = false;
                _viewModel.IsStandardElevationOpen = false;
            }
            else if(itemGroup == "StandardElevation")
            {
                _viewModel.IsStandardElevationOpen = false;
            }

        }

        /// <summary>
        /// Each recognised group sets only its own flag. After DisableMenuItems("All"), it takes
        /// three calls, "Vendors", "Jobs" and "StandardElevation", to turn all three back on. "All"
        /// and unknown strings do nothing.
        /// </summary>
        public void EnableMenuItems(string itemGroup)
        {
            if (itemGroup == "Vendors")
            {
                _viewModel.IsVendorOpen = true;
            }
            else if (itemGroup == "Jobs")
            {
                _viewModel.IsJobOpen = true;
            }
            else if(itemGroup == "StandardElevation")
            {
                _viewModel.IsStandardElevationOpen = true;
            }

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
            // MenuTreeViewHost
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
