/*
 * Puts a view resolved from the Ninject kernel inside an ElementHost that fills the control, and
 * passes calls between the COM client and that view. Initialize must run first: until it does,
 * _view is null, and SetItems or GetItems throw a NullReferenceException. The view's own change
 * event is raised again as the argument-free SelectedItemsChanged, so COM clients get one event
 * whatever the view reports.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ninject;
using FendeVio.Controls.ToolTabs;
using FendeVio.UI.Forms;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// COM-creatable host for the quick panel selector (a WPF view of FendeVio.Controls in an
	/// ElementHost). Initialize before SetItems or GetItems.
	/// </summary>
	[Guid(ClassId)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(QuickPanelSelectorHostEvents))]
	public class QuickPanelSelectorHost : ComExposedControl, IQuickPanelSelectorHost
	{
		public const string ClassId = "7E1D5B20-3C4A-4F7B-9A61-2D8E0C5F4B19";
		public const string InterfaceId = "4891D685-566A-40C9-9C5B-2023689B4275";
		public const string EventsId = "8C5F7C37-B38E-4F3E-9CEA-26203AAF2988";

		public delegate void SelectedItemsChangedHandler();

		public event SelectedItemsChangedHandler SelectedItemsChanged;

		private QuickPanelSelector _view;

		public QuickPanelSelectorHost()
		{
			InitializeComponent();
			InitializeForInterop();
		}

		public void Initialize(KernelProxy kernelProxy)
		{
			_view = kernelProxy.Kernel.Get<QuickPanelSelector>();
			elementHost1.Child = _view;
			// The sender and event arguments are dropped because the COM event delegate takes
			// none.
			_view.SelectedItemsChanged += (sender, e) => SelectedItemsChanged?.Invoke();
		}

		public void SetItems(QuickPanelSelectorItems items)
		{
			_view.SetItems(items);
		}

		public QuickPanelSelectorItems GetItems()
		{
			return _view.GetItems();
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Integration.ElementHost elementHost1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.SuspendLayout();
			this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Child = null;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.elementHost1);
			this.Name = "QuickPanelSelectorHost";
			this.Size = new System.Drawing.Size(240, 320);
			this.ResumeLayout(false);
		}
	}
}
