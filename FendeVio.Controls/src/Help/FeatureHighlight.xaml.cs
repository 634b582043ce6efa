/*
 * Draws a callout over a grid host that points at one control. A full-size overlay rectangle and a
 * slightly enlarged rectangle around the target are set, and a message box is placed just to the
 * right of that target. The control spans every row and column of the host and adds itself to the
 * host's children.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Help
{
    /// <summary>
    /// Interaction logic for FeatureHighlight.xaml
    /// </summary>
    public partial class FeatureHighlight : UserControl
    {
        private FrameworkElement highlightTarget;

        public FeatureHighlight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after layout has run, because the sizes come from ActualWidth and ActualHeight,
        /// which stay 0 until then. The target must be a visual descendant of overlayHost.
        /// </summary>
        public void InitializeHighlightForControl(FrameworkElement highlightTarget, Grid overlayHost)
        {
            this.highlightTarget = highlightTarget;

            OverlayGeometry.Rect = new Rect(0, 0, overlayHost.ActualWidth, overlayHost.ActualHeight);

            Point targetLocation = GetPosition(this.highlightTarget, overlayHost);

            // Grows the highlight by 2 px on each side. A target at (100,50) sized 80x20 gives the
            // rectangle (98,48) sized 84x24.
            targetLocation.Offset(-2d, -2d);

            HighlightAreaGeometry.Rect = new Rect(targetLocation, new Size(highlightTarget.ActualWidth + 4d, highlightTarget.ActualHeight + 4d));

            // Spanning all rows and columns lets the overlay cover the whole host rather than only
            // cell 0,0.
            if (overlayHost.ColumnDefinitions.Count > 0)
            {
                Grid.SetColumnSpan(this, overlayHost.ColumnDefinitions.Count);
            }

            if (overlayHost.RowDefinitions.Count > 0)
            {
                Grid.SetRowSpan(this, overlayHost.RowDefinitions.Count);
            }

            overlayHost.Children.Add(this);

            // Leaves a 4 px gap after the padded highlight. In the example, X = 98 + 80 + 4 + 4 =
            // 186, which is 4 px past the highlight's right edge at 182, and Y = 48.
            TheMessageBox.RenderTransform = new TranslateTransform(
                targetLocation.X + highlightTarget.ActualWidth + 4d + 4d,
                targetLocation.Y
                );

            (TheMessageBox.Child as TextBlock).Text = "This is the new quick search box that will search any column for a match.";
        }

        /// <summary>
        /// Returns the element's top-left corner in the host's coordinates. WPF's
        /// TransformToAncestor throws when host is not an ancestor of element.
        /// </summary>
        private Point GetPosition(Visual element, Visual host)
        {
            return element.TransformToAncestor(host).Transform(new Point(0, 0));
        }
    }
}
