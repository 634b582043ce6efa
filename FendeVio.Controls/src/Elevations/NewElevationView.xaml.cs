/*
 * Code-behind for the elevation entry form. Once the control has loaded, it moves keyboard focus
 * to the description box. Two focus-change handlers show a Telerik callout with help text beside
 * whichever text box gains focus, and close it again when focus leaves. Both handlers share the
 * showing flag, so focus events from either box open or close the same single callout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace FendeVio.Controls.Elevations
{
    /// <summary>
    /// Interaction logic for NewElevationView.xaml
    /// </summary>
    public partial class NewElevationView : UserControl
    {
        /// <summary>
        /// Set while a callout is open. Any focus event that is not a gain with the flag clear
        /// resets it and closes every callout.
        /// </summary>
        bool showing = false;

        public NewElevationView()
        {
            InitializeComponent();
            Loaded += NewElevationView_Loaded;
        }

        private void NewElevationView_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to ContextIdle so pending layout and rendering work runs before focus is
            // moved.
            Dispatcher.BeginInvoke(() =>
            {
                this.DescriptionTextBox.Focus();
            }, DispatcherPriority.ContextIdle);
        }

        private void TextBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A focus gain that arrives while the flag is still set takes the else branch, so it
            // closes callouts instead of showing one for this box.
            if ((bool)e.NewValue && !showing)
            {
                showing = true;
                this.ShowCallout(sender, "A longer description to help identify the elevation (eg. \"Main Entrance\")");
            }
            else
            {
                showing = false;
                CalloutPopupService.CloseAll();
            }
        }

        private void ShowCallout(object sender, string message)
        {
            var popupSettings = new CalloutPopupSettings
            {
                AutoClose = false,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Right,
                AutoCenter = true,
                ShowAnimationDuration = 0.2,
                CloseAnimationDuration = 0.15,
                ShowAnimationType = CalloutAnimation.FadeAndScale,
                CloseAnimationType = CalloutAnimation.FadeAndScale
            };

            // The sender must be a FrameworkElement, because this cast throws for anything else.
            var target = (FrameworkElement)sender;

            // The arrow sits on the left edge between 0.45 and 0.55 of the height, with its tip
            // just outside, which matches the Right placement. AutoClose is off, so only CloseAll
            // removes the callout.
            var callout = new RadCallout
            {
                Width = 200,
                Content = message,
                ArrowBasePoint1 = new Point(0, 0.45),
                ArrowBasePoint2 = new Point(0, 0.55),
                ArrowAnchorPoint = new Point(-0.05, 0.5),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                FontSize = 12
            };

            CalloutPopupService.Show(callout, target, popupSettings);
        }

        private void TextBox_IsKeyboardFocusedChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && !showing)
            {
                showing = true;
                this.ShowCallout(sender, "A short code to reference the elevation by in reports and shop drawings. (eg. \"SF01\")");
            }
            else
            {
                showing = false;
                CalloutPopupService.CloseAll();
            }
        }
    }
}
