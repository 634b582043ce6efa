/*
 * Moves keyboard focus to a newly added glazing option. A button click subscribes once to the
 * items control's container generator. When the next generated change is an Add, the container of
 * the last item is located, its content presenter's template is applied, and the element named
 * _PrimaryInput inside the item data template is focused.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ToastNotifications.Messages;
using FendeVio.Models.Assemblies;
using FendeVio.UI.Common.Utils;
using Control = System.Windows.Controls.Control;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Interaction logic for CapturedGlazingOptionsControl.xaml
    /// </summary>
    public partial class CapturedGlazingOptionsControl : UserControl
    {
        public CapturedGlazingOptionsControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The subscription is made per click rather than in the constructor, so only the
            // generator change that follows a click can move focus.
            GlazingOptionsItemsControl.ItemContainerGenerator.ItemsChanged += ContainersChanged;
        }

        private void ContainersChanged(object sender, ItemsChangedEventArgs e)
        {
            // The handler detaches itself first, so it runs once per click; a Remove or Reset
            // arriving first uses up the subscription without moving focus.
            GlazingOptionsItemsControl.ItemContainerGenerator.ItemsChanged -= ContainersChanged;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                FocusTheLastItem();
            }
        }

        private void FocusTheLastItem()
        {
            // This is reached only after an Add, so Items.Count is at least one and the index
            // points at the new last item.
            var lastItemContainer = (UIElement) GlazingOptionsItemsControl.ItemContainerGenerator.ContainerFromIndex(GlazingOptionsItemsControl.ItemContainerGenerator.Items.Count - 1);
            ContentPresenter? contentPresenter = lastItemContainer as ContentPresenter ?? VisualTreeUtils.FindVisualChild<ContentPresenter>(lastItemContainer);
            if (contentPresenter.ApplyTemplate()) // no-op if already applied
            {
                // Locate the control to focus using its name within the Data Template.
                var focusElement = (UIElement) contentPresenter.ContentTemplate.FindName("_PrimaryInput", contentPresenter);
                // A template without a _PrimaryInput element is treated as an authoring error and
                // throws.
                if (focusElement is null)
                    throw new Exception("The DateTemplate(s) for items of the ItemsControl should indicate the control to received focus with a name of '_PrimaryInput'. This is typically set on the first TextBox or similar input.");
                focusElement.Focus();
            }
        }
    }
}
