/*
 * Makes a Popup follow its window when that window moves or resizes. On attach it finds the window
 * holding the popup's placement target and listens to that window's move and resize events. Each
 * event nudges the popup's horizontal offset and restores it, which makes WPF recompute the
 * popup's screen position.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace FendeVio.UI.Common
{
    public class RepositionPopupBehavior : Behavior<Popup>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            var window = Window.GetWindow(AssociatedObject.PlacementTarget);
            // If the placement target is not yet inside a window, no events are hooked and the
            // popup will not follow.
            if (window == null)
            {
                return;
            }
            window.LocationChanged += OnLocationChanged;
            window.SizeChanged += OnSizeChanged;
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            var window = Window.GetWindow(AssociatedObject.PlacementTarget);
            if (window == null)
            {
                return;
            }
            window.LocationChanged -= OnLocationChanged;
            window.SizeChanged -= OnSizeChanged;
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            var hOffset = AssociatedObject.HorizontalOffset;
            // Changing the offset to a different value and back is what triggers the reposition;
            // assigning the same value alone would not.
            AssociatedObject.HorizontalOffset = hOffset + 1;
            AssociatedObject.HorizontalOffset = hOffset;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var hOffset = AssociatedObject.HorizontalOffset;
            AssociatedObject.HorizontalOffset = hOffset + 1;
            AssociatedObject.HorizontalOffset = hOffset;
        }
    }
}
