/*
 * Moves a WPF window so it sits inside the virtual screen and off any reserved screen strip.
 * ShiftWindowOntoScreen first clamps the window's position to the virtual screen bounds in
 * device-independent units. It then converts the window's bounds to device pixels using the
 * window's DPI transform. GetTaskBarLocationPerScreen supplies one strip for each screen whose
 * bounds differ from its working area. The window is nudged away from each strip in turn until it
 * no longer overlaps that strip or an iteration cap is reached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FendeVio.App
{
    public static class ShiftWindowOntoScreenHelper
    {
        public static void ShiftWindowOntoScreen(System.Windows.Window window)
        {
            // Top and left are clamped before right and bottom, so a window larger than the
            // virtual screen ends up pinned by the later checks, which can push Left or Top back
            // below the virtual origin.
            if (window.Top < System.Windows.SystemParameters.VirtualScreenTop)
            {
                window.Top = System.Windows.SystemParameters.VirtualScreenTop;
            }
            if (window.Left < System.Windows.SystemParameters.VirtualScreenLeft)
            {
                window.Left = System.Windows.SystemParameters.VirtualScreenLeft;
            }
            // Example: virtual left 0 and width 1920, with window Left 1800 and Width 400, gives
            // 2200 > 1920, so Left becomes 1920 + 0 - 400 = 1520.
            if (window.Left + window.Width > (System.Windows.SystemParameters.VirtualScreenLeft + System.Windows.SystemParameters.VirtualScreenWidth))
            {
                window.Left = System.Windows.SystemParameters.VirtualScreenWidth + System.Windows.SystemParameters.VirtualScreenLeft - window.Width;
            }
            if (window.Top + window.Height > (System.Windows.SystemParameters.VirtualScreenTop + System.Windows.SystemParameters.VirtualScreenHeight))
            {
                window.Top = System.Windows.SystemParameters.VirtualScreenHeight + System.Windows.SystemParameters.VirtualScreenTop - window.Height;
            }

            // When the window has no presentation source, the scale stays 1.0 and WPF units are
            // treated as pixels.
            double scaleX = 1.0, scaleY = 1.0;
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                // M11 and M22 are the horizontal and vertical DPI scale factors; at 1.5, a Left of
                // 100 maps to pixel 150.
                scaleX = source.CompositionTarget.TransformToDevice.M11;
                scaleY = source.CompositionTarget.TransformToDevice.M22;
            }
            // Screen rectangles from System.Windows.Forms are in device pixels, so the window
            // rectangle is built in pixels for the comparison.
            foreach (Rectangle screenBounds in GetTaskBarLocationPerScreen())
            {
                Rectangle windowBounds = new Rectangle((int)(window.Left * scaleX), (int)(window.Top * scaleY), (int)(window.Width * scaleX), (int)(window.Height * scaleY));
                // Caps the loop at 24 moves per strip, because protector hits 0 on the 25th pass
                // and breaks before moving again.
                int protector = 25;
                while (windowBounds.IntersectsWith(screenBounds))
                {
                    --protector;
                    if (protector == 0)
                    {
                        break;
                    }

                    Rectangle overlapBounds = Rectangle.Intersect(screenBounds, windowBounds);
                    // A horizontal move happens only when the overlap covers part of the window's
                    // width or the strip contains the whole window. Example: a 1920-wide bottom
                    // strip overlapping an 800-wide window has overlap width 800, so the window
                    // skips this and moves only vertically.
                    if (overlapBounds.Width < windowBounds.Width || screenBounds.Contains(windowBounds))
                    {
                        // A strip starting at its screen's left edge is taken to be on the left edge,
                        // so the window moves right; any other strip pushes it left.
                        if (screenBounds.Left == System.Windows.Forms.Screen.FromRectangle(screenBounds).Bounds.Left)
                        {
                            // The overlap is in pixels, so dividing by the scale converts it back
                            // to WPF units; a 60-pixel overlap at scale 1.5 moves the window 40
                            // units.
                            window.Left += overlapBounds.Width / scaleX;
                        }
                        else
                        {
                            window.Left -= overlapBounds.Width / scaleX;
                        }
                    }
                    // The same rule applies vertically: a strip at its screen's top edge pushes
                    // the window down, and any other strip pushes it up.
                    if (overlapBounds.Height < windowBounds.Height || screenBounds.Contains(windowBounds))
                    {
                        if (screenBounds.Top == System.Windows.Forms.Screen.FromRectangle(screenBounds).Bounds.Top)
                        {
                            window.Top += overlapBounds.Height / scaleY;
                        }
                        else
                        {
                            window.Top -= overlapBounds.Height / scaleY;
                        }
                    }

                    // Bounds are rebuilt in pixels after the move so the loop re-tests the overlap
                    // at the new position.
                    windowBounds = new Rectangle((int)(window.Left * scaleX), (int)(window.Top * scaleY), (int)(window.Width * scaleX), (int)(window.Height * scaleY));
                }
            }
        }

        /// <summary>
        /// Returns one rectangle in device pixels for each screen whose working area differs from
        /// its bounds, describing the area outside the working area.
        /// </summary>
        private static List<Rectangle> GetTaskBarLocationPerScreen()
        {
            List<Rectangle> enclosuresList = new List<Rectangle>();
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (!screen.Bounds.Equals(screen.WorkingArea))
                {
                    Rectangle screenLocation = new Rectangle();
                    // This is the gap between the screen's left edge and its working area's left
                    // edge; bounds left -1920 and working left -1872 give 48.
                    int widthDiff = Math.Abs(Math.Abs(screen.Bounds.Left) - Math.Abs(screen.WorkingArea.Left));
                    int heightDiff = Math.Abs(Math.Abs(screen.Bounds.Top) - Math.Abs(screen.WorkingArea.Top));
                    // Any width left after the left gap and the working width is a strip on the
                    // right; 1920 - 0 - 1872 gives 48.
                    int toTheRightDiff = screen.Bounds.Width - widthDiff - screen.WorkingArea.Width;
                    int toTheBottomDiff = screen.Bounds.Height - heightDiff - screen.WorkingArea.Height;

                    // Only the first matching side is recorded, checked in the order left, right,
                    // top, bottom, so a screen with strips on two sides yields one rectangle.
                    if (widthDiff > 0)
                    {
                        screenLocation.X = screen.Bounds.Left;
                        screenLocation.Y = screen.Bounds.Top;
                        screenLocation.Width = widthDiff;
                        screenLocation.Height = screen.Bounds.Height;
                    }
                    else if (toTheRightDiff > 0)
                    {
                        screenLocation.X = screen.WorkingArea.Right;
                        screenLocation.Y = screen.Bounds.Top;
                        screenLocation.Width = toTheRightDiff;
                        screenLocation.Height = screen.Bounds.Height;
                    }
                    else if (heightDiff > 0)
                    {
                        // Top and bottom strips span only the working area's width, not the full
                        // screen width.
                        screenLocation.X = screen.WorkingArea.Left;
                        screenLocation.Y = screen.Bounds.Top;
                        screenLocation.Width = screen.WorkingArea.Width;
                        screenLocation.Height = heightDiff;
                    }
                    else if (toTheBottomDiff > 0)
                    {
                        screenLocation.X = screen.WorkingArea.Left;
                        screenLocation.Y = screen.WorkingArea.Bottom;
                        screenLocation.Width = screen.WorkingArea.Width;
                        screenLocation.Height = toTheBottomDiff;
                    }

                    enclosuresList.Add(screenLocation);
                }
            }

            return enclosuresList;
        }
    }
}
