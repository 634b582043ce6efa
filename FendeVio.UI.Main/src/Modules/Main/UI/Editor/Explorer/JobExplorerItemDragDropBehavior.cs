/*
 * Lets the user reorder elevation rows in a TreeListView by dragging one onto another, and passes
 * the reorder to a drop handler taken from the list's DataContext. Attach subscribes to mouse and
 * drag events. A preview mouse-down records the press point and the row under it, a mouse-move
 * starts a WPF drag once the pointer passes the system drag distance, and a borderless topmost
 * window showing the row's mark follows the cursor during the drag. DragOver moves a named drop
 * cue to the upper or lower edge of the hovered row, and Drop calls MoveBefore or MoveAfter using
 * the same half-row rule.
 */
using ValvoTec.Controls;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    /// <summary>
    /// An instance can be attached to one TreeListView at a time. The fields below carry a single
    /// press-drag-drop cycle, which EndDragOperation or a plain click resets.
    /// </summary>
    public class JobExplorerItemDragDropBehavior : ITreeListViewDragDropBehavior
    {
        /// <summary>
        /// Sequential layout makes the two 32-bit fields marshal in the order user32 uses for a
        /// POINT, X then Y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        /// <summary>
        /// Fills the point with the cursor position in physical screen pixels, which is why
        /// MoveWindowToCursorPlusOffset rescales it by the window DPI.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(ref Win32Point lpPoint);

        [DllImport("user32.dll")]
        static extern IntPtr MonitorFromPoint([In] Win32Point pt, [In] MONITOR dwFlags);

        [DllImport("shcore.dll")]
        static extern Int32 GetDpiForMonitor([In] IntPtr hmonitor, [In] MONITOR_DPI_TYPE dpiType, [Out] out uint dpiX, [Out] out uint dpiY);

        /// <summary>
        /// Returns the window's DPI, where 96 is the unscaled value.
        /// </summary>
        [DllImport("user32.dll")]
        static extern uint GetDpiForWindow(IntPtr hwnd);

        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] MONITOR dwFlags);
        
        /// <summary>
        /// Stays null when the DataContext does not implement the interface; drops are then refused
        /// apart from hiding the cue.
        /// </summary>
        private IJobExplorerDropHandler _dropHandler;
        /// <summary>
        /// Set by Attach and cleared by Detach; a non-null value marks the behavior as attached.
        /// </summary>
        public TreeListView TreeListView { get; private set; }
        /// <summary>
        /// Press position relative to the window root, compared in OnMouseMove with the current
        /// position taken the same way.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Set once the drag threshold is crossed, so further mouse moves don't start a second
        /// DoDragDrop.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Row that was pressed, kept only when its DataContext is an ExplorerElevationListItem;
        /// while null, a mouse move cannot start a drag.
        /// </summary>
        private TreeListViewItem _draggedItem;
        /// <summary>
        /// Floating window that follows the cursor; created in CreateDragWindow and closed in
        /// CloseDragWindow.
        /// </summary>
        private Window _dragWindow;
        /// <summary>
        /// True from window creation in StartDrag until EndDragOperation; OnGiveFeedback moves the
        /// window only while it is set.
        /// </summary>
        private bool _dragOperationActive;
        /// <summary>
        /// Cached result of the named-element search, filled on the first successful lookup.
        /// </summary>
        private FrameworkElement _dragCue;

        public void Attach(TreeListView tlv)
        {
            // A second Attach without a Detach throws, so the handlers are never subscribed twice.
            if (this.TreeListView != null)
                throw new InvalidOperationException("Behavior is already attached to an object.");

            this.TreeListView = tlv;

            // Picks up a DataContext that is already set; OnTreeListviewDataContextChanged keeps
            // it current afterwards.
            var handler = tlv.DataContext as IJobExplorerDropHandler;
            if (handler != null) {
                _dropHandler = handler;
            }

            // Attach event handlers
            tlv.MouseLeftButtonDown += OnMouseLeftButtonDown;
            tlv.MouseMove += OnMouseMove;
            tlv.MouseLeftButtonUp += OnMouseLeftButtonUp;
            // Tunneling preview event, so the press is recorded even when an inner element handles
            // the bubbling MouseLeftButtonDown.
            tlv.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            tlv.GiveFeedback += OnGiveFeedback;
            tlv.QueryContinueDrag += OnQueryContinueDrag;
            tlv.Drop += OnDrop;
            tlv.DragOver += OnDragOver;
            tlv.DragLeave += OnDragLeave;
            tlv.DataContextChanged += OnTreeListviewDataContextChanged;
        }

        private void OnTreeListviewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tlv = (TreeListView)sender;
            // Unlike Attach, this overwrites the handler with null when the new context is not a
            // drop handler, which disables drops.
            _dropHandler = tlv.DataContext as IJobExplorerDropHandler;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // No elevation row was pressed, so there is nothing to drag.
            if (_draggedItem == null) return;
            if (!_isDragging) // Only initiate drag if we're not already dragging
            {
                Point currentPosition = e.GetPosition(null);
                Vector diff = _dragStartPoint - currentPosition;

                // Either axis alone passing its system minimum is enough; e.g. with a minimum of
                // 4, a move of 5 right and 0 down starts the drag.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    _isDragging = true;
                    // StartDrag blocks inside DoDragDrop until the drag ends, so this handler
                    // returns only after the whole drag.
                    StartDrag();
                }
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The release can arrive while the drag window is still up. Otherwise it was a plain
            // click, and the pressed row is cleared so that a later move cannot start a drag.
            if (_dragOperationActive)
            {
                // Force cleanup if drag is still active
                EndDragOperation();
            }
            else
            {
                // Reset state for single click operations
                _isDragging = false;
                _draggedItem = null;
            }
        }


        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Measured relative to the root so that OnMouseMove's distance check uses the same
            // frame.
            _dragStartPoint = e.GetPosition(null);
            _isDragging = false;
            _draggedItem = null; // Reset for new drag operation

            var originalSource = e.OriginalSource as DependencyObject;
            // Climbs up from the clicked element; a click outside any row leaves _draggedItem
            // null.
            var tlvItem = FindVisualParent<TreeListViewItem>(originalSource);

            if (tlvItem != null && tlvItem.DataContext is ExplorerElevationListItem)
            {
                _draggedItem = tlvItem;
            }
        }
        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // This event fires during drag operations to provide feedback to the user
            // Use it to continuously update the drag window position
            if (_dragWindow != null && _dragWindow.IsVisible && _dragOperationActive)
            {
                // A failure is only written to the debug output; the drag carries on and the next
                // feedback event tries again.
                try
                {
                    MoveWindowToCursorPlusOffset(_dragWindow); ;
                }
                catch (Exception ex)
                {
                    // Log debug info if needed
                    System.Diagnostics.Debug.WriteLine($"GiveFeedback error: {ex.Message}");
                }
            }
        }

        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Check if the left mouse button was released
            switch (e.Action)
            {
                // EndDragOperation also runs in StartDrag's finally; the second call finds
                // _dragWindow null and skips closing.
                case DragAction.Drop:
                    // The left mouse button was released, so end the drag
                    EndDragOperation();
                    break;

                case DragAction.Cancel:
                    // Clean up our drag operation
                    EndDragOperation();
                    break;
            }
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            // Leaving the list hides the cue so that it doesn't stay at the last hovered row.
            var tlv = sender as TreeListView;
            if (tlv != null)
            {
                var dropCue = GetDropCue(tlv);
                if (dropCue != null)
                {
                    dropCue.Visibility = Visibility.Hidden;
                }
            }

        }

        public void Detach()
        {
            var tlv = this.TreeListView;
            // Throws if the behavior was never attached or is already detached.
            if (tlv == null)
                throw new InvalidOperationException("Behavior is not attached to an object");

            // Detach event handlers
            tlv.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            tlv.MouseMove -= OnMouseMove;
            tlv.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            tlv.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            tlv.GiveFeedback -= OnGiveFeedback;
            tlv.QueryContinueDrag -= OnQueryContinueDrag;
            tlv.Drop -= OnDrop;
            tlv.DragOver -= OnDragOver;
            tlv.DragLeave -= OnDragLeave;
            tlv.DataContextChanged -= OnTreeListviewDataContextChanged;

            // Clearing the property lets Attach be called again.
            this.TreeListView = null;
        }

        private void StartDrag()
        {
            // Guards against a row that was cleared or has no binding between the press and the
            // threshold.
            if (_draggedItem?.DataContext == null) return;

            var elevationItem = _draggedItem.DataContext as ExplorerElevationListItem;
            if (elevationItem == null) return;

            // The finally runs after DoDragDrop returns or throws, so the drag window is closed
            // and the state reset in every case, including an exception while the window is being
            // built.
            try
            {
                var dragData = new DataObject();
                // Three formats carry the row, its DataContext and the elevation; OnDragOver and
                // OnDrop read only the ExplorerElevationListItem format.
                dragData.SetData("TreeListViewItem", _draggedItem);
                dragData.SetData("DataContext", _draggedItem.DataContext);
                dragData.SetData("ExplorerElevationListItem", elevationItem);

                // The window is created before the flag is set and before DoDragDrop, so the first
                // GiveFeedback already has a visible window to move.
                CreateDragWindow(elevationItem);
                _dragOperationActive = true;

                // Start the drag operation
                System.Windows.DragDrop.DoDragDrop(_draggedItem, dragData, DragDropEffects.Move);
            }
            catch
            {
                // Handle any errors gracefully
            }
            finally
            {
                // Always clean up
                EndDragOperation();
            }
        }

        private void CreateDragWindow(ExplorerElevationListItem elevationItem)
        {
            var dragVisual = CreateDragVisual(elevationItem);

            // WPF requires WindowStyle.None for AllowsTransparency; with the transparent
            // background only the bordered label shows. SizeToContent fits the window to the
            // label, and Topmost keeps it above other windows during the drag.
            _dragWindow = new Window
            {
                Content = dragVisual,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                Topmost = true,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = Application.Current.MainWindow
            };

            // Position the window initially
            _dragWindow.Show();
            // Called after Show because the window handle that GetDpiForWindow needs exists only
            // once the window has been shown.
            MoveWindowToCursorPlusOffset(_dragWindow); ;
        }

        private void EndDragOperation()
        {
            // The flags are reset first so OnGiveFeedback stops moving the window before it
            // closes; the cue is also hidden in case the drag ended over the list.
            _dragOperationActive = false;
            _isDragging = false;
            _draggedItem = null;
            CloseDragWindow();

            if (this.TreeListView != null)
            {
                var dropCue = GetDropCue(this.TreeListView);
                if (dropCue != null)
                {
                    dropCue.Visibility = Visibility.Hidden;
                }
            }

        }

        private Point MoveWindowToCursorPlusOffset(Window window)
        {
            Win32Point w32Mouse = new Win32Point();
            // If the cursor position can't be read, the window stays where it is and (0, 0) is
            // returned.
            if (!GetCursorPos(ref w32Mouse))
                return new Point(0, 0);


            uint dpi = GetDpiForWindow(new System.Windows.Interop.WindowInteropHelper(window).Handle);
            // GetCursorPos gives physical pixels, while Window.Left and Top use device-independent
            // units of 1/96 inch, so each coordinate is scaled by 96/dpi; e.g. at 144 DPI a cursor
            // at (300, 150) becomes (200, 100), and the window lands at (210, 110).
            var fpX = (w32Mouse.X * 96.0 / dpi);
            var fpY = (w32Mouse.Y * 96.0 / dpi);

            // The offset places the label beside the pointer rather than under it.
            window.Left = fpX + 10;
            window.Top = fpY + 10;

            // Returns the cursor position in device-independent units, without the offset.
            return new Point(fpX, fpY);
        }

        private void CloseDragWindow()
        {
            if (_dragWindow != null)
            {
                // Nulled after closing, so a later call, such as the second EndDragOperation after
                // a drop, does nothing.
                _dragWindow.Close();
                _dragWindow = null;
            }
        }

        /// <summary>
        /// Builds a bordered label showing the elevation's Mark; it is the drag window's only
        /// content.
        /// </summary>
        private UIElement CreateDragVisual(ExplorerElevationListItem elevationItem)
        {
            // Create a simple border with the mark text
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(208, 224, 240)), // Light blue background
                BorderBrush = Brushes.DodgerBlue, // Blue border
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8, 4, 8, 4)
            };

            var label = new Label
            {
                Content = elevationItem.Mark,
                FontWeight = FontWeights.Normal,
                Foreground = Brushes.Black,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            border.Child = label;
            return border;
        }

        /// <summary>
        /// Walks up from the child's parent, never testing the child itself, and returns the
        /// nearest ancestor of type T, or null at the top of the tree.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            if (child == null)
                return null;

            // If this is not a visual or visual3d we can only help get the logical parent
            if (!(child is Visual) && !(child is Visual3D))
            {
                child = LogicalTreeHelper.GetParent(child);
                if (child == null)
                    return null;
            }

            // Get parent. If there is none, return null
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
                return null;

            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                // Recursion depth equals the number of ancestors between the starting element and
                // the match.
                return FindVisualParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that checks the parent itself first and returns the first
        /// element of type T whose Name equals name, or null.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent, string name)
            where T : FrameworkElement
        {
            if (parent == null)
                return null;

            T frameworkElement = parent as T;
            if (frameworkElement != null && frameworkElement.Name == name)
            {
                return frameworkElement;
            }

            int numYChildren = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numYChildren; i++)
            {
                T result = FindVisualChild<T>(System.Windows.Media.VisualTreeHelper.GetChild(parent, i), name);

                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Handle the drag over event to provide visual feedback
            var tlv = sender as TreeListView;
            if (tlv != null)
            {
                // Get the item under the cursor
                var cursorPosition = e.GetPosition(tlv);
                var targetItem = GetTreeListViewItemAtPosition(tlv, cursorPosition);

                if (targetItem != null && targetItem.DataContext is ExplorerElevationListItem)
                {
                    // Calculate if we're in the top or bottom half of the target item
                    var itemRect = targetItem.TransformToAncestor(tlv).TransformBounds(new Rect(0, 0, targetItem.ActualWidth, targetItem.ActualHeight));
                    // Example: for a row spanning y 40 to 60 with the cursor at 45, cursorY is 5,
                    // which is under half of 20, so the cue goes to 34. At 55, cursorY is 15 and
                    // the cue goes to 54, 6 above the row's bottom. HandleElevationDrop uses the
                    // same half-row split.
                    double cursorY = cursorPosition.Y - itemRect.Top;
                    double itemHeight = itemRect.Height;

                    if (cursorY < itemHeight / 2)
                    {
                        // Target is the top half of the item, so we're inserting before
                        PositionDragFeedback(tlv, itemRect.Top - 6, targetItem.ActualWidth); // 6px above item top

                    }
                    else
                    {
                        // Target is bottom half of the item, so we're inserting after
                        PositionDragFeedback(tlv, itemRect.Bottom - 6, targetItem.ActualWidth); // 6px above item bottom
                    }
                }
                else
                {
                    // No item hovered -- hide the cue or reset its position
                    PositionDragFeedback(tlv, -1, 100);  // -1 means hide
                }
            }


            // Check if we're dragging an elevation
            if (e.Data.GetDataPresent("ExplorerElevationListItem"))
            {
                var draggedData = e.Data.GetData("ExplorerElevationListItem");
                // Move is allowed only for payloads that carry an elevation item; any other data
                // gets None. Both paths mark the event handled.
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        // Helper method to get the TreeListViewItem at a specific position
        private TreeListViewItem GetTreeListViewItemAtPosition(TreeListView tlv, Point position)
        {
            // InputHitTest usually returns an element inside the row, so the walk up finds the
            // containing row; the result is null when nothing is hit.
            var hitElement = tlv.InputHitTest(position) as DependencyObject;
            if (hitElement != null)
            {
                return hitElement as TreeListViewItem ?? FindVisualParent<TreeListViewItem>(hitElement);
            }
            return null;
        }

        private FrameworkElement GetDropCue(TreeListView tlv)
        {
            // Try to find the DragBetweenItemsFeedback template part
            if (_dragCue == null)
            {
                // Searches the list's visual tree for the element named DragBetweenItemsFeedback;
                // on a miss it returns null, and the next call searches again.
                _dragCue = FindVisualChild<FrameworkElement>(tlv, "DragBetweenItemsFeedback");
                return _dragCue;
            }
            return _dragCue;
        }

        private void PositionDragFeedback(TreeListView tlv, double yPosition, double width)
        {
            // Try to find the DragBetweenItemsFeedback template part
            var dropCue = GetDropCue(tlv);

            if (dropCue != null)
            {
                // Negative positions hide the cue; callers pass -1 when no row is hovered.
                if (yPosition < 0) // -1 = hide
                {
                    dropCue.Visibility = Visibility.Hidden;
                }
                else
                {
                    // The cue's width follows the hovered row.
                    dropCue.Width = width;
                    // An existing TranslateTransform is reused; any other RenderTransform is
                    // replaced by a new TranslateTransform.
                    var translate = dropCue.RenderTransform as TranslateTransform;
                    if (translate != null)
                    {
                        translate.Y = yPosition;
                    }
                    else
                    {
                        dropCue.RenderTransform = translate = new TranslateTransform(0, yPosition);
                    }

                    translate.Y = yPosition;
                    dropCue.Visibility = Visibility.Visible;
                }
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var tlv = sender as TreeListView;
            if (tlv == null) return;

            // The cue is hidden whatever the outcome of the drop.
            var dropCue = GetDropCue(tlv);
            if (dropCue != null)
            {
                dropCue.Visibility = Visibility.Hidden;
            }

            // Check if we have a valid elevation item being dragged
            if (e.Data.GetDataPresent("ExplorerElevationListItem") && _dropHandler != null)
            {
                // The as cast returns null for a payload of another type stored under the same
                // format name, which ends the drop.
                var draggedElevation = e.Data.GetData("ExplorerElevationListItem") as ExplorerElevationListItem;
                if (draggedElevation == null) return;

                // Get the drop position
                var dropPosition = e.GetPosition(tlv);
                var targetItem = GetTreeListViewItemAtPosition(tlv, dropPosition);
                // Dropping on a row that isn't an elevation, or on empty space, leaves
                // targetElevation null, and the drop is refused.
                var targetElevation = targetItem?.DataContext as ExplorerElevationListItem;

                if (targetElevation != null)
                {
                    // Determine whether to insert before or after the target item
                    HandleElevationDrop(draggedElevation, targetElevation, targetItem, dropPosition, tlv);

                    // Move tells the drag source that the data was moved; the drop handler does
                    // the reordering itself.
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            // The event is marked handled on every path past the sender check.
            e.Handled = true;
        }

        /// <summary>
        /// Chooses the insertion side from the drop point; the drop handler performs the actual
        /// reorder.
        /// </summary>
        private void HandleElevationDrop(ExplorerElevationListItem draggedElevation, ExplorerElevationListItem targetElevation, TreeListViewItem targetItem, Point cursorPosition, TreeListView tlv)
        {
            if (_dropHandler == null) return;

            // Calculate position to determine insertion before/after
            var itemRect = targetItem.TransformToAncestor(tlv).TransformBounds(new Rect(0, 0, targetItem.ActualWidth, targetItem.ActualHeight));
            double cursorY = cursorPosition.Y - itemRect.Top;
            double itemHeight = itemRect.Height;

            // If cursor is in the bottom half of the item, insert after; otherwise, insert before
            if (cursorY >= itemHeight / 2)
            {
                // A cursor exactly on the midpoint counts as the lower half; e.g. with a row
                // height of 20, a cursorY of 10 calls MoveAfter.
                _dropHandler.MoveAfter(draggedElevation, targetElevation);
            }
            else
            {
                _dropHandler.MoveBefore(draggedElevation, targetElevation);
            }
        }
    }
}
