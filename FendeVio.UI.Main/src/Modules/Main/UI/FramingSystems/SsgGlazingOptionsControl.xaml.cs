/*
 * Moves keyboard focus into a newly added glazing option. A button click arms a one-shot handler
 * on the items control's container generator. When the next container change is an addition, the
 * last item's template is searched for an element named _PrimaryInput, which is then focused.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
	// Interaction logic for SsgGlazingOptionsControl.xaml
	public partial class SsgGlazingOptionsControl : UserControl
	{
		public SsgGlazingOptionsControl()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			//Request focus to the last item added to the ItemsControl

			GlazingOptionsItemsControl.ItemContainerGenerator.ItemsChanged += ContainersChanged;
		}

		void ContainersChanged(object sender, ItemsChangedEventArgs e)
		{
			// Removed first so the handler fires only once per click, even when the change is not
			// an addition.
			GlazingOptionsItemsControl.ItemContainerGenerator.ItemsChanged -= ContainersChanged;

			if (e.Action != NotifyCollectionChangedAction.Add)
				return;

			FocusTheLastItem();
		}

		void FocusTheLastItem()
		{
			UIElement container = (UIElement)GlazingOptionsItemsControl.ItemContainerGenerator.ContainerFromIndex(GlazingOptionsItemsControl.ItemContainerGenerator.Items.Count - 1)!;

			ContentPresenter? contentPresenter = (container as ContentPresenter) ?? VisualTreeUtils.FindVisualChild<ContentPresenter>(container);

			if (contentPresenter!.ApplyTemplate())
			{
				// The name is looked up in the template instance applied to this presenter; a
				// template without _PrimaryInput throws instead of silently leaving focus
				// unchanged.
				UIElement? inputControl = (UIElement?)contentPresenter.ContentTemplate.FindName(
					"_PrimaryInput", contentPresenter);

				if (inputControl == null)
				{
					throw new Exception("The DateTemplate(s) for items of the ItemsControl should indicate the control to received focus with a name of '_PrimaryInput'. This is typically set on the first TextBox or similar input.");
				}

				inputControl.Focus();
			}
		}
	}
}
