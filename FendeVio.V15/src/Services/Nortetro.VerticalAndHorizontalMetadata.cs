/*
 * Builds the per-panel and per-vertical layout data stored on Elevation.Metadata from the
 * elevation's command list and its FramingSystem settings. Rake and cascade commands set panel and
 * vertical head heights and slopes, and miter commands set vertical miter flags. DefineVerticals
 * then reads those heights and slopes to pick sill and head line codes and interrupt codes for
 * every vertical. DefineWindows builds each window's bottom and top horizontals and registers them
 * on the panels. AddHoriz rejects positions inside a window that does not start on its panel, so
 * horizontals placed by DefineHorizontals depend on windows already being registered. Panels[k]
 * holds panel number k+1, and Verticals[k] is the vertical between Panels[k-1] and Panels[k], so
 * the outer verticals are at indexes 0 and NumberOfPanels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Services
{
    /// <summary>
    /// Calculates elevations using the Nortetro algorithm.
    /// </summary>
    public partial class Nortetro
    {
        /// <summary>
        /// For each "raketop" command whose start panel exists, computes one slope as rise over
        /// run, from the left edge of the start panel's left vertical to the far edge of the end
        /// panel's right vertical, and passes the start Y and slope to CalculateRakeMetadata. For
        /// example, Y 100, EndY 120, start X 0, end X 48 and end profile 2 give 20 / 50 = 0.4.
        /// </summary>
        void DefineRakeMetadata(Elevation elevation)
        {
            foreach (var command in elevation.Commands)
            {
                if (command.CommandName == "raketop" &&
                    command.Panel <= elevation.NumberOfPanels)
                {
                    // Clamping keeps Verticals[EndPanel] within range, and it writes the clamped
                    // value back into the command itself, so later readers of the command list see
                    // the shortened span.
                    if (command.EndPanel > elevation.NumberOfPanels)
                        command.EndPanel = elevation.NumberOfPanels;

                    // Index Panel-1 is the vertical on the left of the start panel and index
                    // EndPanel is the vertical on the right of the end panel, so the run includes
                    // the end vertical's profile width.
                    var metaStart = elevation.Metadata.Verticals[command.Panel - 1];
                    var metaEnd = elevation.Metadata.Verticals[command.EndPanel];

                    // Get the slope of the panel.
                    double dSlope = (command.EndY - command.Y) / ((metaEnd.X + metaEnd.Profile) - metaStart.X);

                    CalculateRakeMetadata(command.Panel, command.EndPanel, command.Y, dSlope, elevation);
                }
            }
        }

        /// <summary>
        /// Adjust the heights of the verticals/panels to meet cascades.
        /// </summary>
        /// <param name="oElevation">The elevation whose cascades to identify.</param>
        void DefineHeadCascads(Elevation oElevation)
        {
            var frame = oElevation.Frame;
            ElevationMetadata oData = oElevation.Metadata;

            foreach (var command in oElevation.Commands)
            {
                if (command.CommandName == "cascade" & command.EndPanel <= oElevation.NumberOfPanels)
                {
                    // create the cascades
                    int lPanel = command.Panel;
                    int lEndPanel = command.EndPanel;
                    var dY = command.Y;
                    var dEndY = command.EndY;
                    double dSlope;

                    // A single-panel cascade changes no panel heights, but the loop further down
                    // still flattens its two bounding verticals.
                    if (lPanel == lEndPanel)
                        dSlope = 0;
                    else
                    {
                        var start = oElevation.Metadata.Panels[lPanel - 1];//common heigth for start panel
                        start.Slope = 0;
                        start.TopLeftY = dY;

                        var end = oElevation.Metadata.Panels[lEndPanel - 1];
                        ;//common heigth for end panel
                        end.Slope = 0;
                        end.TopLeftY = dEndY;

                        // This value is a height step per panel, not a geometric slope. It is used
                        // only to interpolate the middle panels and is never stored.
                        dSlope = (dEndY - dY) / (lEndPanel - lPanel);
                        for (int i = lPanel + 1; i <= lEndPanel - 1; i++)
                        {
                            var middlePannel = oData.Panels[i - 1];
                            middlePannel.Slope = 0;
                            middlePannel.TopLeftY = dY + dSlope * (i - lPanel);
                        }
                    }

                    // Runs from the vertical left of the first panel to the vertical right of the
                    // last panel, inclusive, so EndPanel - Panel + 2 verticals are flattened. A
                    // zero slope sends DefineVerticals down the branch that derives head lines
                    // from the neighbouring panels.
                    for (int i = lPanel - 1; i <= lEndPanel; i++)
                    {
                        oData.Verticals[i].Slope = 0;
                    }
                }
                else if (command.CommandName == "miter" & command.Panel >= 0 & command.Panel <= oElevation.NumberOfPanels)
                {
                    // miter specification
                    var v = oData.Verticals[command.Panel];
                    // double.Parse throws on text that is not a number, and any nonzero value (not
                    // only 1) turns the flag on.
                    v.BottomIsMitered = double.Parse(command.Alt1) != 0;
                    v.TopIsMitered = double.Parse(command.Alt2) != 0;
                }
            }
        }

        public void DefineVerticals(Elevation elevation)
        {
            ElevationMetadata data = elevation.Metadata;
            // verticals[k] sits between panels[k-1] and panels[k]. Index 0 and index
            // NumberOfPanels are the outer verticals, which have a panel on one side only.
            var verticals = data.Verticals;
            var panels = data.Panels;

            // Both strings are assigned by the if/else chains below before any use, so they need
            // no initial value.
            string SillInterruptValue;
            string HeadInterruptValue;

            //initialize door vertical flags
            foreach (var i in elevation.DoorFrames.Keys)
            {
                var curr = verticals[i - 1]; // element to the LEFT of the door opening
                var next = verticals[i]; // element to the RIGHT of the door opening
                curr.IsDoorJamb = true;
                next.IsDoorJamb = true;
            }

            #region assign sill values

            // The receptor flag is consulted only when WallJambsInterruptSill is true. When that
            // flag is false the wall value is "Att" whatever the receptor setting is.
            var frame = elevation.Frame;

            // Use the sill interrupt value to determine how vertical joints are handled at the sill.
            if (!frame.WallJambsInterruptSill)
                SillInterruptValue = "Att";
            else if (frame.WallJambsInterruptSillReceptor)
                SillInterruptValue = "All";
            else
                SillInterruptValue = "Cut";

            //inspect each vertical element's line and interrupt properties
            for (int i = 1; i < elevation.NumberOfPanels; i++)
            {
                // Only the interior verticals, 1 through NumberOfPanels-1, are handled here; the
                // two outer verticals are set after the loop.
                var vertical = verticals[i];
                var panel_left = panels[i - 1];
                var panel_right = panels[i];

                // The vertical takes the lower of the two panel sill heights. The line is "Int"
                // when the left panel is lower, "Out" when the right is lower, and "Eql" when they
                // are equal. For example, left 0 and right 12 give "Int" with Y 0.
                var left_y = panel_left.Y;
                var right_y = panel_right.Y;

                //define vertical line and height positions
                if (left_y < right_y)
                {
                    vertical.SillLine = "Int";
                    vertical.Y = left_y;
                }
                else if (left_y > right_y)
                {
                    vertical.SillLine = "Out";
                    vertical.Y = right_y;
                }
                else //left_Y = right_Y
                {
                    vertical.SillLine = "Eql";
                    vertical.Y = right_y;
                }

                //define vertical interrupt values
                if (vertical.IsDoorJamb)
                {
                    //intrerrupt receptors and use the bottom caulk joint as necessary
                    vertical.SillInterrupt = "All";

                    // In every door-jamb case the Y chosen above is replaced. A door on both sides
                    // keeps the sill-based Y but has no caulk joint. A door on one side drops Y to
                    // either the frame's bottom caulk joint or 0, depending on the bulkhead on the
                    // other side and the door-receptor flag. The final else also covers a jamb
                    // whose two panels both lack door frames.
                    if (panel_left.HasDoorFrame && panel_right.HasDoorFrame)
                    {
                        vertical.BottomCaulkJoint = 0;
                        vertical.SillLine = "Lft";
                    }
                    else if (panel_left.HasDoorFrame && !panel_right.HasDoorFrame)
                    {
                        vertical.SillLine = "Lft";
                        if (!panel_right.HasBulkhead && !frame.DoorJambsInterruptSillReceptor)
                        {
                            vertical.BottomCaulkJoint = frame.BottomCaulkJoint;
                            vertical.Y = frame.BottomCaulkJoint;
                        }
                        else
                        {
                            vertical.BottomCaulkJoint = 0;
                            vertical.Y = 0;
                        }
                    }
                    else
                    {
                        vertical.SillLine = "Rht";
                        if (!panel_left.HasBulkhead && !frame.DoorJambsInterruptSillReceptor)
                        {
                            vertical.BottomCaulkJoint = frame.BottomCaulkJoint;
                            vertical.Y = frame.BottomCaulkJoint;
                        }
                        else
                        {
                            vertical.BottomCaulkJoint = 0;
                            vertical.Y = 0;
                        }
                    }
                }
                else
                {
                    // Interior verticals that are not jambs are always "Cut"; the frame-derived
                    // wall value is applied only to the two outer verticals.
                    vertical.SillInterrupt = "Cut";
                }
            }

            //left and right end verticals set by nature
            var leftMost = verticals[0];
            // Index NumberOfPanels is the right-hand outer vertical, so Verticals must hold at
            // least NumberOfPanels + 1 entries.
            var rightMost = verticals[elevation.NumberOfPanels];

            leftMost.SillLine = "Lft";
            rightMost.SillLine = "Rht";

            leftMost.Y = panels[0].Y;
            rightMost.Y = panels[elevation.NumberOfPanels - 1].Y;

            // An outer vertical that is a door jamb gets "All", and its sill line flips to the
            // inner side: "Rht" for the leftmost and "Lft" for the rightmost.
            if (leftMost.IsDoorJamb)
            {
                leftMost.SillInterrupt = "All";
                leftMost.SillLine = "Rht";
            }
            else
                leftMost.SillInterrupt = SillInterruptValue;

            if (rightMost.IsDoorJamb)
            {
                rightMost.SillInterrupt = "All";
                rightMost.SillLine = "Lft";
            }
            else
                rightMost.SillInterrupt = SillInterruptValue;

            #endregion

            #region assign head values

            // Use the head interrupt value to determine how vertical joints are handled at the head.
            if (!frame.WallJambsInterruptHead)
                HeadInterruptValue = "Att";
            else if (frame.WallJambsInterruptHeadReceptor)
                HeadInterruptValue = "All";
            else
                HeadInterruptValue = "Cut";

            // The door value ignores the wall flags and depends only on
            // DoorJambsInterruptHeadReceptor.
            string doorHeadInterruptValue;

            // Use the head interrupt of door jambs to determine how they are handled at the head.
            if (frame.DoorJambsInterruptHeadReceptor)
                doorHeadInterruptValue = "All";
            else
                doorHeadInterruptValue = "Cut";

            // Covers every vertical including both ends. Beyond each end a new MetaPanel is used
            // as the missing neighbour, so the comparisons there run against its default values.
            for (int i = 0; i <= elevation.NumberOfPanels; i++)
            {
                MetaPanel previousPanel;
                MetaPanel currentPanel;

                if (i == 0)
                {
                    previousPanel = new MetaPanel();
                    currentPanel = panels[i];
                }
                else if (i == elevation.NumberOfPanels)
                {
                    previousPanel = panels[i - 1];
                    currentPanel = new MetaPanel();
                }
                else
                {
                    previousPanel = panels[i - 1];
                    currentPanel = panels[i];
                }

                var vertical = verticals[i];
                vertical.HeadLine = "Eql";

                // This is the head height at the right edge of the left-hand panel: TopLeftY plus
                // slope times width. For example, 100 + 0.1 × 40 = 104.
                var projectedTopY = previousPanel.TopLeftY + previousPanel.Slope * previousPanel.Width;

                // Verticals whose slope is already nonzero skip this step, keep their TopLeftY and
                // slope, and end with "Eql". A flat vertical takes the higher of the two meeting
                // heights. For example, 104 against 100 gives "Int", TopLeftY 104 and the left
                // panel's slope 0.1.
                if (vertical.Slope == 0)
                {
                    if (projectedTopY == currentPanel.TopLeftY)
                    {
                        vertical.HeadLine = "Eql";
                        vertical.TopLeftY = projectedTopY;
                    }
                    else if (projectedTopY > currentPanel.TopLeftY)
                    {
                        vertical.HeadLine = "Int";
                        vertical.TopLeftY = projectedTopY;
                        vertical.Slope = previousPanel.Slope;
                    }
                    else if (projectedTopY < currentPanel.TopLeftY)
                    {
                        vertical.HeadLine = "Out";
                        vertical.TopLeftY = currentPanel.TopLeftY;
                        vertical.Slope = currentPanel.Slope;
                    }
                }

                // Rounding is applied only when the vertical is still flat, because the branches
                // above can copy a nonzero slope onto it.
                if (vertical.Slope == 0)
                    vertical.TopLeftY = Round16th(elevation, vertical.TopLeftY);

                // Door jambs at the ends use "All" only when the wall value is "All" and otherwise
                // use the door value. Interior jambs always use the door value. Non-jamb ends use
                // the wall value, and all other verticals are "Cut".
                if (vertical.IsDoorJamb)
                {
                    if (i == 0 | i == elevation.NumberOfPanels)
                    {
                        if (HeadInterruptValue == "All")
                            vertical.HeadInterrupt = HeadInterruptValue;
                        else
                            vertical.HeadInterrupt = doorHeadInterruptValue;
                    }
                    else
                        vertical.HeadInterrupt = doorHeadInterruptValue;

                }
                else if (i == 0 | i == elevation.NumberOfPanels)
                {
                    vertical.HeadInterrupt = HeadInterruptValue;
                }
                else
                {
                    vertical.HeadInterrupt = "Cut";
                }
            }

            // These two assignments run after the loop, so any line computed for the outer
            // verticals is overwritten while their TopLeftY and slope stay.
            verticals[0].HeadLine = "Lft";
            verticals[elevation.NumberOfPanels].HeadLine = "Rht";

            // Final pass that downgrades mitered ends of "All" interrupts to "Cut". At the sill,
            // only door jambs at the two ends keep "All". Because the outer head lines are now
            // "Lft" and "Rht", the head rule can match interior verticals only.
            for (int i = 0; i <= elevation.NumberOfPanels; i++)
            {
                var vertical = verticals[i];

                if (vertical.SillInterrupt == "All" && vertical.SillLine != "Eql" && vertical.BottomIsMitered)
                {
                    if (!vertical.IsDoorJamb | (i != 0 && i != elevation.NumberOfPanels))
                    {
                        vertical.SillInterrupt = "Cut";
                    }
                }

                if (vertical.HeadInterrupt == "All" && vertical.HeadLine == "Eql" && vertical.TopIsMitered)
                {
                    vertical.HeadInterrupt = "Cut";
                }
            }
            ;
            #endregion
        }


        /// <summary>
        /// For each "window" command in range, builds a MetaWindow and raises its bottom and lowers
        /// its top to fit the panels. It then picks a door header, a standard sill or a horizontal
        /// for the bottom, and a transom header, a standard head or a horizontal for the top. Next
        /// it registers the window on its panels, reusing any horizontal already at the same Y, and
        /// marks the interior verticals. At the end it sorts each panel's windows and may cut
        /// door-jamb head interrupts.
        /// </summary>
        private void DefineWindows(Elevation elevation)
        {
            
            var frame = elevation.Frame;
            var allPanels = elevation.Metadata.Panels;
            foreach (var command in elevation.Commands)
            {
                if (command.CommandName == "window" && command.EndPanel <= elevation.NumberOfPanels)
                {
                    var window = new MetaWindow()
                    {
                        Panel = command.Panel,
                        EndPanel = command.EndPanel,
                        Y = command.Y,
                        TopY = command.EndY
                    };

                    // This rejects empty or inverted windows before any adjustment. A window that
                    // the adjustment later makes empty is caught by the Y comparison further down.
                    if (window.Y >= window.TopY)
                        continue;
                    if (window.EndPanel < window.Panel)
                        continue;

                    var currentPanel = allPanels[window.Panel - 1];
                    

                    // The bottom is raised before choosing its type, so the exact door-height test
                    // sees the raised value. For example, Y 80 over a non-subframe door of height
                    // 84 becomes 84 and then counts as starting right above the door.
                    AdjustWindowYIfTooLow(window, allPanels, frame);

                    // Declare DoorFrame to pass into ApplyDoorFrame methods.
                    DoorFrame doorFrame = null;

                    // Check for frame head or transom header at the bottom of the window.
                    if (WindowStartsRightAboveADoor(window, allPanels, out doorFrame))
                    {
                        // Otherwise, a Width that converts to anything other than 1–4 makes
                        // CreateStandardHorizontal throw for the whole call.
                        ApplyDoorFrameHeaderToWindowSill(doorFrame, window);
                    }
                    else if (WindowHasNoGlassUnderIt(window, allPanels, frame))
                    {
                        ApplyStandardSillToWindowSill(frame, window);
                    }
                    else
                    {
                        // If the window starts above panelled glass we start it with a sill.
                        window.BottomHorizontal = CreateStandardHorizontal(window.Y, frame, Convert.ToInt32(command.Width));
                    }

                    // doorFrame is non-null only when the door-header branch matched, so bottoms
                    // from the other two branches get a null DoorFrame.
                    window.BottomHorizontal.DoorFrame = doorFrame;
                    doorFrame = null; // dereference it again before passing it back in

                    // Check top of window to see if we should render a frame transom or standard head.
                    AdjustWindowTopYIfTooHigh(window, allPanels, frame);

                    // The transom test requires TopY to equal exactly the panel's TopLeftY minus
                    // the head receptor and head profiles, which is the cap just applied. A window
                    // clamped to the top of a transom-style door panel therefore qualifies.
                    if (WindowHeaderIsADoorFrameTransomComponent(window, allPanels, frame, out doorFrame))
                    {
                        ApplyDoorFrameTransomHeaderToWindowHeader(doorFrame, window);
                    }
                    else if (WindowHasNoGlassAboveIt(window, allPanels, frame))
                    {
                        ApplyStandardHeadToWindowHeader(frame, window);
                    }
                    else
                    {
                        // If the window ends above panelled glass we end it with a head.
                        window.TopHorizontal = CreateStandardHorizontal(window.TopY, frame, Convert.ToInt32(command.Width));
                    }

                    // Here doorFrame is non-null only after a transom-header match.
                    window.TopHorizontal.DoorFrame = doorFrame;

                    // add window to panels
                    if (window.BottomHorizontal.Y < window.TopHorizontal.Y)
                    {
                        window.TopHorizontal.PanelNumber = window.BottomHorizontal.PanelNumber = window.Panel;
                        window.TopHorizontal.EndPanel = window.BottomHorizontal.EndPanel = window.EndPanel;

                        MetaHorizontal previouslyDefinedBottom = null;
                        MetaHorizontal previouslyDefinedTop = null;

                        // Scans panels left to right and keeps the first horizontal found at
                        // exactly the same Y (double equality), so a horizontal already placed by
                        // an earlier window is shared rather than duplicated.
                        for (int i = window.Panel; i <= window.EndPanel; i++) // For Each Panel On Which To Draw Window
                        {
                            var currPanel = elevation.Metadata.Panels[i-1];
                            currPanel.Windows.Add(window);

                            if (previouslyDefinedBottom == null)
                                previouslyDefinedBottom = currPanel.GlassHorizontals.FirstOrDefault(h => h.Y == window.BottomHorizontal.Y);

                            if (previouslyDefinedTop == null)
                                previouslyDefinedTop = currPanel.GlassHorizontals.FirstOrDefault(h => h.Y == window.TopHorizontal.Y);
                        }

                        // When a match exists, the horizontal built above is discarded and the
                        // existing instance is widened to the window's span. Otherwise the new one
                        // is added to every panel in the span.
                        if (previouslyDefinedBottom != null)
                        {
                            window.BottomHorizontal = previouslyDefinedBottom;
                            ExtendHorizontal(previouslyDefinedBottom, allPanels, window.Panel, window.EndPanel);
                        }
                        else
                            AddHorizontalToPanels(window.BottomHorizontal, allPanels, window.Panel, window.EndPanel);

                        if (previouslyDefinedTop != null)
                        {
                            window.TopHorizontal = previouslyDefinedTop;
                            ExtendHorizontal(previouslyDefinedTop, allPanels, window.Panel, window.EndPanel);
                        }
                        else
                            AddHorizontalToPanels(window.TopHorizontal, allPanels, window.Panel, window.EndPanel);

                        // define window verticals by setting appropriate V.Window = Window
                        for (int j = window.Panel; j <= window.EndPanel - 1; j++)
                        {

                            // Only the verticals between the window's panels are marked. For
                            // example, Panel 2 and EndPanel 4 mark Verticals[2] and Verticals[3],
                            // leaving the bounding verticals untouched.
                            elevation.Metadata.Verticals[j].Window = window;
                        }
                    }
                }
            }

            foreach (var panel in elevation.Metadata.Panels)
            {
                // Ascending by bottom Y, so Last() below is the window with the greatest bottom Y.
                panel.Windows.Sort((w1, w2) => w1.Y.CompareTo(w2.Y));
            }

            if (frame.HasHeadReceptor && frame.DoorJambsInterruptHeadReceptor)
            {
                // optimize frame rendering take out split lines on door frames if the header receptor is not overlapping the head of the door
                for (var i = 1; i < elevation.Metadata.Verticals.Count - 1; i++) 
                {
                    // Verticals[i] for i from 1 to Count-2 are interior. Panels[i] is the panel on
                    // the jamb's right (panel number i+1), and its last window's head is compared
                    // against the head receptor line.
                    var vertical = elevation.Metadata.Verticals[i];
                    if (vertical.IsDoorJamb)
                    {
                        var panel = elevation.Metadata.Panels[i];
                        if (panel.Windows.Count == 0)
                            continue;

                        var lastWindowLastHeadY = panel.Windows.Last().TopHorizontal.Y;

                        if (lastWindowLastHeadY == panel.TopLeftY - frame.HeadReceptorProfile)
                        {
                            vertical.HeadInterrupt = "Cut";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same horizontal instance is added to each panel in the 1-based inclusive range, so
        /// later changes to it are seen from every panel.
        /// </summary>
        void AddHorizontalToPanels(MetaHorizontal horizontal, List<MetaPanel> panels, int panel, int endPanel)
        {
            for (int i = panel; i <= endPanel; i++)
            {
                panels[i - 1].GlassHorizontals.Add(horizontal);
            }
        }

        /// <summary>
        /// Widens an existing horizontal to cover startPanel..endPanel, adding it only to the newly
        /// covered panels. For example, a span of 3–4 extended to 2–5 sets X to panels[1].X, adds
        /// it to panels 2 and 5, and becomes 2–5. Only a left extension moves X.
        /// </summary>
        private void ExtendHorizontal(MetaHorizontal h, List<MetaPanel> panels, int startPanel, int endPanel)
        {
            if (h.PanelNumber > startPanel)
            {
                h.X = panels[startPanel - 1].X;

                for (int i = startPanel; i < h.PanelNumber; i++)
                {
                    panels[i - 1].GlassHorizontals.Add(h);
                }

                h.PanelNumber = startPanel;
            }

            if (h.EndPanel < endPanel)
            {
                for (int i = h.EndPanel + 1; i <= endPanel; i++)
                {
                    panels[i - 1].GlassHorizontals.Add(h);
                }

                h.EndPanel = endPanel;
            }
        }

        void ApplyStandardHeadToWindowHeader(FramingSystem frame, MetaWindow window)
        {
            var top = new MetaHorizontal
            {
                ComponentType = 1,
                Profile = frame.HeadProfile,
                Y = window.TopY
            };

            window.TopHorizontal = top;
        }

        /// <summary>
        /// Returns false when any panel in the span has room above the window top. Because the top
        /// was already capped per panel, true means TopY equals every panel's cap. The flag is set
        /// only on true and never cleared here.
        /// </summary>
        private bool WindowHasNoGlassAboveIt(MetaWindow window, List<MetaPanel> panels, FramingSystem frame)
        {
            for (var i = window.Panel; i <= window.EndPanel; i++)
            {
                var currentPanel = panels[i - 1];
                if (window.TopY < currentPanel.TopLeftY - frame.HeadReceptorProfile - frame.HeadProfile)
                {
                    return false;
                }
            }

            window.HasNoGlassAboveIt = true;
            return true;
        }

        /// <summary>
        /// Returns the first non-subframe door frame in the span whose style string matches exactly
        /// and whose panel's head cap equals TopY.
        /// </summary>
        bool WindowHeaderIsADoorFrameTransomComponent(MetaWindow window, List<MetaPanel> panels, FramingSystem frame, out DoorFrame doorFrameUnderWindow)
        {
            for (int i = window.Panel; i <= window.EndPanel; i++)
            {
                var currentPanel = panels[i - 1];
                if (currentPanel.HasDoorFrame && !currentPanel.DoorFrame.IsSubFrame)
                {
                    if (window.TopY == currentPanel.TopLeftY - frame.HeadReceptorProfile - frame.HeadProfile)
                    {
                        if (currentPanel.DoorFrame.Style == "Transom(w/ Transom Header)")
                        {
                            doorFrameUnderWindow = currentPanel.DoorFrame;
                            return true;
                        }
                    }
                }
            }

            doorFrameUnderWindow = null;
            return false;
        }

        /// <summary>
        /// Lowers TopY to the smallest cap across the span. For example, TopLeftY 120, receptor 1.5
        /// and head 2 give a cap of 116.5.
        /// </summary>
        void AdjustWindowTopYIfTooHigh(MetaWindow window, List<MetaPanel> panels, FramingSystem frame)
        {
            for (var i = window.Panel; i <= window.EndPanel; i++)
            {
                var currentPanel = panels[i - 1];
                var maxTopY = currentPanel.TopLeftY - frame.HeadReceptorProfile - frame.HeadProfile;
                if (maxTopY < window.TopY)
                {
                    window.TopY = maxTopY;
                }
            }
        }

        /// <summary>
        /// Maps horizontal types 1–4 to component and profile pairs and throws on any other type.
        /// DefineHorizontals uses the same mapping inline but falls back to type 1 instead of
        /// throwing.
        /// </summary>
        private MetaHorizontal CreateStandardHorizontal(double yPosition, FramingSystem frame, int horizontalType)
        {
            int componentType;
            double horizontalProfile;

            if (horizontalType == 1)
            {
                componentType = 3;
                horizontalProfile = frame.HorizontalProfile;
            }
            else if (horizontalType == 2)
            {
                componentType = 104;
                horizontalProfile = frame.HorizontalProfile2;
            }
            else if (horizontalType == 3)
            {
                componentType = 105;
                horizontalProfile = frame.HorizontalProfile3;
            }
            else if (horizontalType == 4)
            {
                componentType = 106;
                horizontalProfile = frame.HorizontalProfile4;
            }
            else
            {
                throw new Exception("Invalid component ID assigned to horizontal.");
            }

            return new MetaHorizontal
            {
                ComponentType = componentType,
                Profile = horizontalProfile,
                Y = yPosition
            };
        }

        private void ApplyStandardSillToWindowSill(FramingSystem frame, MetaWindow window)
        {
            var bottom = new MetaHorizontal
            {
                ComponentType = 2,
                Profile = frame.SillProfile,
                Y = window.Y
            };

            window.BottomHorizontal = bottom;
        }

        /// <summary>
        /// True when the window bottom is at or below every panel's Y plus sill receptor profile.
        /// For panels without doors the earlier raise guarantees at least that height, so true
        /// there means the two are exactly equal.
        /// </summary>
        bool WindowHasNoGlassUnderIt(MetaWindow window, List<MetaPanel> panels, FramingSystem frame)
        {
            for (var i = window.Panel; i <= window.EndPanel; i++)
            {
                var currentPanel = panels[i - 1];
                if (window.Y > currentPanel.Y + frame.SillReceptorProfile)
                {
                    return false;
                }
            }

            return true;
        }

        void ApplyDoorFrameTransomHeaderToWindowHeader(DoorFrame doorFrame, MetaWindow window)
        {
            var top = new MetaHorizontal
            {
                ComponentType = 89,
                Profile = doorFrame.TransomHeaderProfile,
                Y = window.TopY,
                DoorFrame = doorFrame
            };
            window.TopHorizontal = top;
        }

        /// <summary>
        /// Places the bottom at the door height rather than at the window's Y, and also links the
        /// window to the door frame.
        /// </summary>
        void ApplyDoorFrameHeaderToWindowSill(DoorFrame doorFrame, MetaWindow window)
        {
            var bottom = new MetaHorizontal
            {
                ComponentType = 87,
                Profile = doorFrame.HeadProfile,
                Y = doorFrame.Height,
                DoorFrame = doorFrame
            };
            window.BottomHorizontal = bottom;
            window.DoorFrame = doorFrame;
        }

        /// <summary>
        /// Returns the first non-subframe door frame in the span whose height exactly equals the
        /// window's Y.
        /// </summary>
        bool WindowStartsRightAboveADoor(MetaWindow window, List<MetaPanel> panels, out DoorFrame doorFrame)
        {
            for (int i = window.Panel; i <= window.EndPanel; i++)
            {
                var currentPanel = panels[i - 1];
                if (!currentPanel.HasDoorFrame || currentPanel.DoorFrame.IsSubFrame)
                    continue;

                if (window.Y != currentPanel.DoorFrame.Height)
                    continue;

                doorFrame = currentPanel.DoorFrame;
                return true;
            }

            doorFrame = null;
            return false;
        }

        /// <summary>
        /// Raises Y to the highest minimum across the span. A subframe door needs its height plus
        /// head profile, a full door frame needs its height, and a panel without a door needs its
        /// sill Y plus the sill receptor profile. For example, panel Y 0, receptor 1.5 and window Y
        /// 1 give 1.5.
        /// </summary>
        void AdjustWindowYIfTooLow(MetaWindow window, List<MetaPanel> panels, FramingSystem frame)
        {
            for (var i = window.Panel; i <= window.EndPanel; i++)
            {
                var currentPanel = panels[i - 1];
                if (currentPanel.HasDoorFrame)
                {
                    if (currentPanel.DoorFrame.IsSubFrame)
                    {
                        window.Y = Math.Max(window.Y, currentPanel.DoorFrame.Height + currentPanel.DoorFrame.HeadProfile);
                    }
                    else
                    {
                        window.Y = Math.Max(window.Y, currentPanel.DoorFrame.Height);
                    }
                }
                // Check the window's Y position to see if it's too low.
                else if (window.Y < currentPanel.Y + frame.SillReceptorProfile)
                {
                    window.Y = currentPanel.Y + frame.SillReceptorProfile;
                }
            }
        }

        /// <summary>
        /// Places glass horizontals from commands whose names contain "horiz". A "horizht" command
        /// puts one horizontal at EndY. Any other such command divides the usable height into equal
        /// bays, using the count from the latest "horizeq" command. Commands marked Panel -1 apply
        /// to every panel; the others apply to their listed panels.
        /// </summary>
        private void DefineHorizontals(Elevation elevation)
        {
            var precision = elevation.Settings.Precision;
            var frame = elevation.Frame;

            int lPanel = 0;

            if (elevation.Commands.Count == 0)
                return;

            // Sorting a copy leaves elevation.Commands in its own order, while horizontal commands
            // are processed in ascending EndY.
            var commandsClone = elevation.Commands.ToList();
            commandsClone.Sort((ec1, ec2) => ec1.EndY.CompareTo(ec2.EndY));

            var horizontalCommands = new List<ElevationCommand>();
            for (var i = 0; i <= commandsClone.Count - 1; i++)
            {
                var command = commandsClone[i];
                // The match ignores case and catches any name containing that text, and every name
                // other than "horizht" is treated as equal division.
                if (command.CommandName.ToLower().Contains("horiz"))
                {
                    horizontalCommands.Add(command);
                }
            }

            var splitCommands = new List<ElevationCommand>();
            foreach (var command in elevation.Commands)
            {
                if (command.CommandName == "Split")
                {
                    splitCommands.Add(command);
                }
            }

            //First read the bulkhead info
            double dBulkheadHeight = 0;
            // bulkhead parameters are globalized to the first panel
            foreach (var command in elevation.Commands)
            {
                // Only the first bulkhead marked Panel -1 is used; bulkheads given for individual
                // panels are not read.
                if (command.CommandName == "bulkhead" & command.Panel == -1)
                {
                    dBulkheadHeight = command.Y;
                    break;
                }
            }

            foreach (var command in horizontalCommands)
            {

                // lPanel is declared outside the loop, so a "horizeq" count carries over to later
                // commands, and commands seen before any "horizeq" use 0.
                if (command.CommandName == "horizeq")
                    lPanel = command.Quantity;

                // fix the horizontal type. 3: Component_Horizontal, 104: Component_Horizontal2, 105: Component_Horizontal3, 106: Component_Horizontal4.
                var horizType = Convert.ToInt32(command.Width);
                int componentType;
                double horizProfile;
                if (horizType == 1)
                {
                    componentType = 3;
                    horizProfile = frame.HorizontalProfile;
                }
                else if (horizType == 2)
                {
                    componentType = 104;
                    horizProfile = frame.HorizontalProfile2;
                }
                else if (horizType == 3)
                {
                    componentType = 105;
                    horizProfile = frame.HorizontalProfile3;
                }
                else if (horizType == 4)
                {
                    componentType = 106;
                    horizProfile = frame.HorizontalProfile4;
                }
                else
                {
                    componentType = 3;
                    horizProfile = frame.HorizontalProfile;
                }

                // Negative profiles are treated as zero width.
                if (horizProfile < 0)
                {
                    horizProfile = 0;
                }

                // This is the bay height. For example, height 120, caulk joints 0.25 each, no
                // bulkhead, sill 2, sill receptor 1, head 2, head receptor 1, profile 2 and lPanel
                // 2 give 120 − 0.5 − 6 − 4 = 109.5, then 36.5 per bay before rounding.
                double lHorizontal = (MathEx.RoundDownToPrecision(elevation.OriginalHeight, precision)
                    - frame.BottomCaulkJoint - frame.TopCaulkJoint - dBulkheadHeight
                    - frame.SillProfile - frame.SillReceptorProfile - frame.HeadProfile - frame.HeadReceptorProfile
                    - horizProfile * lPanel);

                lHorizontal = lHorizontal / (lPanel + 1);
                lHorizontal = Round16th(elevation, lHorizontal);

                if (command.Panel == -1)//if globalized, add horizontal in every panel of the frame
                {
                    foreach (var panel in elevation.Metadata.Panels)
                    {
                        if (command.CommandName == "horizht")
                        {
                            // Global "horizht" positions are rounded down to the settings
                            // precision, whereas per-panel ones below go through Round16th.
                            AddHoriz(panel, MathEx.RoundDownToPrecision(command.EndY, elevation.Settings.Precision), horizProfile, componentType, splitCommands, frame);
                        }
                        else
                        {
                            //compute start of first horizontal from bulkhead
                            double lStart = dBulkheadHeight + frame.SillProfile + frame.SillReceptorProfile + frame.BottomCaulkJoint - horizProfile;

                            //add horiz at regular locations
                            for (int i = 1; i <= lPanel; i++)
                            {
                                // With the numbers above, lStart = 2 + 1 + 0.25 − 2 = 1.25, giving
                                // horizontals at 39.75 and 78.25.
                                AddHoriz(panel, lStart + i * (lHorizontal + horizProfile), horizProfile, componentType, splitCommands, frame);
                            }
                        }
                    }
                }
                else  // if individually defined
                {
                    foreach (int i in command.Panels)
                    {
                        // Panel numbers beyond the elevation are skipped rather than failing.
                        if (i > elevation.NumberOfPanels)
                            continue;

                        var panel = elevation.Metadata.Panels[i - 1];

                        if (command.CommandName == "horizht")
                        {
                            AddHoriz(panel, Round16th(elevation, command.EndY), horizProfile, componentType, splitCommands, frame);
                        }
                        else
                        {
                            // Unlike the global case, this starting point omits the bulkhead
                            // height and the bottom caulk joint.
                            double lStart = frame.SillProfile + frame.SillReceptorProfile - horizProfile;

                            //add horiz at regular locations
                            for (int k = 1; k <= lPanel; k++)
                            {
                                AddHoriz(panel, lStart + k * (lHorizontal + horizProfile), horizProfile, componentType, splitCommands, frame);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects positions whose top reaches the head limit, whose bottom is at or below the
        /// sill, that lie below the door height or at or below a full door frame, or that duplicate
        /// an existing Y. Otherwise it adds a horizontal spanning either the window containing it
        /// or this panel alone, with any matching split command attached.
        /// </summary>
        private void AddHoriz(MetaPanel panel, double horizontalBottomY, double horizontalProfile, int componentType, List<ElevationCommand> splitCommands, FramingSystem frame)
        {
            double panelBest_Y;
            if (panel.Slope >= 0)
            {
                panelBest_Y = panel.TopLeftY;
            }
            else
            {
                // For downward slopes the limit is the right-edge head height (TopLeftY + Width ×
                // Slope) lowered by the head and receptor profiles scaled through
                // CalvobexMath.Hipo.
                panelBest_Y = panel.TopLeftY - (frame.HeadProfile + frame.HeadReceptorProfile) * CalvobexMath.Hipo(panel.Slope) + panel.Width * panel.Slope;
            }
            var panelBest_Bottom = panel.Y + frame.SillProfile + frame.SillReceptorProfile;

            if (horizontalBottomY + horizontalProfile >= panelBest_Y
                || horizontalBottomY <= panelBest_Bottom
                || horizontalBottomY < panel.DoorHeight)
            {
                return;
            }

            if (panel.HasDoorFrame && !panel.DoorFrame.IsSubFrame && horizontalBottomY <= panel.DoorHeight)
            {
                return;
            }

            if (panel.GlassHorizontals.Any(h => horizontalBottomY == h.Y))
            {
                return;
            }

            var horizontal = new MetaHorizontal { Y = horizontalBottomY };
            // The window must strictly contain the position; a horizontal exactly at a window's
            // bottom or top does not match.
            var window = panel.Windows.FirstOrDefault(w => w.Y < horizontal.Y && w.TopY > horizontal.Y);
            ElevationCommand splitCommand;

            if (window != null)
            {
                // Only the window's first panel keeps the horizontal. It goes into that panel's
                // list alone, though its PanelNumber and EndPanel span the whole window.
                if (window.Panel != panel.Number)
                    return;

                horizontal.PanelNumber = window.Panel;
                horizontal.EndPanel = window.EndPanel;

                // Inside a window the split must lie within the window's panels and contain the
                // bottom Y. Outside a window it must cover this panel and contain the whole
                // thickness.
                splitCommand = splitCommands.FirstOrDefault(
                    sc => sc.Panel >= window.Panel && sc.EndPanel <= window.EndPanel
                    && horizontalBottomY > sc.Y && horizontalBottomY < sc.EndY);
            }
            else
            {
                // Split load corresponding to the horz thickness.
                splitCommand = splitCommands.FirstOrDefault(
                    sc => (panel.Number >= sc.Panel && panel.Number <= sc.EndPanel)
                    && (horizontalBottomY > sc.Y && horizontalBottomY + horizontalProfile < sc.EndY));

                horizontal.PanelNumber = panel.Number;
                horizontal.EndPanel = panel.Number;
            }

            if (splitCommand != null)
                horizontal.Split = splitCommand;

            horizontal.Profile = horizontalProfile;
            horizontal.ComponentType = componentType;
            panel.GlassHorizontals.Add(horizontal);
        }

        private void DefineHorizGlass(Elevation elevation)
        {
            // Glass can only go in unimpeded space delineated in all sides by framing, whether materialized or not.
            // As such, here we tie off verticals to wherever glass intercepts framing. There are two types of framing - sills and heads. 
            // For sills specifically, glass tends to run down to whatever is below it, whether that is an invisible split, door sill, or another set of glass.
            var frame = elevation.Frame;

            foreach (var panel in elevation.Metadata.Panels)
            {
                // Horizontal .Ys above a panel define where there is glass. Horizontal .Ys below a panel define where there is some kind of sill frame.
                EnsurePanelHasASillOrDoorHeader(panel, frame);
                EnsurePanelHasAHead(panel, frame);

                // The sort runs after the Ensure calls so that added sill and head pieces fall
                // into Y order. List.Sort is unstable, so entries with equal Y may swap.
                panel.GlassHorizontals.Sort(
                    (h1, h2) => h1.Y.CompareTo(h2.Y));

                //Finish adding panel numbers to them.
                foreach (var horizontal in panel.GlassHorizontals)
                {
                    // A PanelNumber of 0 marks a horizontal not yet assigned. Those from windows
                    // and AddHoriz already carry numbers and stay as they are.
                    if (horizontal.PanelNumber == 0)
                    {
                        horizontal.PanelNumber = panel.Number;
                    }
                }
            }
        }
    }
}
