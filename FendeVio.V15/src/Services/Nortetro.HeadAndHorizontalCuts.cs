/*
 * Builds cut-list entries for an elevation's horizontal members: heads, sub-heads and head covers,
 * door heads, intermediate horizontals, window horizontals and horizontal face caps. Each cutting
 * method walks panels 1 to NumberOfPanels. It reads the partial class's panel-indexed arrays
 * (g_pPanBeginX, g_pPanelWidth, g_pPanFinalY, pVertFinalY, pPanAngle, split tables and pass codes)
 * alongside the zero-based Metadata.Panels and Verticals lists, where verticals i-1 and i bound
 * panel i. Every cut is created through AddCutPart2 with a ref to current, and the caller then
 * fills in its label, left X, top Y, length and panel number. Split commands divide a run into
 * openings via CalculateWidthsOfSplitPanelOpenings, while sub-heads and face caps are divided into
 * pieces no longer than the longest stock length of their component.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Services
{
    public partial class Nortetro
    {
        /// <summary>
        /// Makes the head cut for each panel, or one piece per opening when a Split command reaches
        /// the head line. A window that reaches the head takes over the cut's span, and the panels
        /// it covers are then skipped. Labels are "hd"+panel, "ha"+panel for arch-top panels, and
        /// gain "s"+piece number when a split index is set.
        /// </summary>
        private void CutHeads(Elevation elevation)
        {
            var frame = elevation.Frame;
            var archtopCommands = new List<ElevationCommand>();
            AssemblyCut current = null;

            // Only archtop commands whose EndPanel lies inside the elevation are kept; later each
            // panel takes the first of these whose panel range covers it.
            foreach (ElevationCommand item in elevation.Commands)
                if (item.CommandName == "archtop" & item.EndPanel <= elevation.NumberOfPanels) archtopCommands.Add(item);

            var panels = elevation.Metadata.Panels;
            var members = elevation.Metadata.Verticals;

            // Panel i uses panels[i-1], with members[i-1] as its left vertical and members[i] as
            // its right one, so Verticals must hold one more entry than there are panels.
            for (int i = 1; i <= elevation.NumberOfPanels; i++)
            {
                var panel = panels[i - 1];
                var leftVertical = members[i - 1];
                var rightVertical = members[i];
                var iCutJump = 0;
                var windowHasSplit = false;
                var isSplit = false;
                var contiguousWindow = 0;
                var globalIndex = 0;
                var isDoorHead = false;
                var isWindowHead = false;
                double startX;

                // When the left vertical is mitered at the top or does not interrupt the head, the
                // head runs over it and starts one vertical profile further left; otherwise it
                // starts at the panel's own begin X.
                if (VerticalIsMiteredAtTop(elevation, i - 1) || !VerticalInterruptsHead(elevation, i - 1))
                {
                    startX = g_pPanBeginX[i] - leftVertical.Profile;
                }
                else
                {
                    startX = g_pPanBeginX[i];
                }

                double currentY = g_pPanFinalY[i];
                double endX = 0;

                // A non-subframe door whose height plus head profile reaches at least the panel's
                // final Y less the head receptor profile counts as a door head, and the head
                // cutting below is then skipped for this panel. A lower door of the "H Type(w/o
                // Transom Header)" style becomes a window head only if its component 89 list has
                // entries; any other lower style always does, which switches the part name to
                // "Door Frame Head".
                if (elevation.DoorFrames.ContainsKey(i))
                {
                    var doorFrame = elevation.DoorFrames[i];
                    if (!doorFrame.IsSubFrame)
                    {
                        if (doorFrame.Height + doorFrame.HeadProfile >= g_pPanFinalY[i] - frame.HeadReceptorProfile)
                        {
                            isDoorHead = true;
                            if (i != elevation.NumberOfPanels) startX = g_pPanBeginX[i + 1];
                        }
                        else if (doorFrame.Style != "H Type(w/o Transom Header)")
                        {
                            isWindowHead = true;
                        }
                        else if (doorFrame.Components.ContainsKey(89) && doorFrame.Components[89].Count > 0)
                        {
                            isWindowHead = true;
                        }
                    }
                }

                var hasArchTopSplit = false;
                var archtopIncludeJunction = true;

                // Alt2 is turned into an Int16 and then a bool, so any nonzero value keeps the
                // junction. When it is zero, the piece loop below makes no cut for this panel,
                // though it still steps the split positions.
                foreach (ElevationCommand arch in archtopCommands)
                    if (i >= arch.Panel & i <= arch.EndPanel)
                    {
                        hasArchTopSplit = true;
                        archtopIncludeJunction = Convert.ToBoolean(Convert.ToInt16(arch.Alt2));
                        break;
                    }

                // A split reaches the head when its EndY is at or above the panel top less the
                // last glass horizontal and head receptor profiles. For a falling slope the top is
                // taken at the panel's right end (TopLeftY + Slope × Width), and the profiles are
                // scaled by Hipo of the slope. Last() needs at least one glass horizontal per
                // panel, and when several splits match, the last one sets globalIndex.
                List<ElevationCommand> horzSplits = new List<ElevationCommand>();
                foreach (ElevationCommand item in elevation.Commands)
                    if (item.CommandName == "Split" && i >= item.Panel && i <= item.EndPanel)
                        if ((panel.Slope < 0 && item.EndY >= (panel.TopLeftY + panel.Slope * panel.Width) - (panel.GlassHorizontals.Last().Profile + frame.HeadReceptorProfile) * CalvobexMath.Hipo(panel.Slope))
                            ||
                            (panel.Slope >= 0 && item.EndY >= panel.TopLeftY - panel.GlassHorizontals.Last().Profile - frame.HeadReceptorProfile))
                        {
                            isSplit = true;
                            globalIndex = item.Index;
                            horzSplits.Add(item);
                        }

                MetaWindow currentWindow = null;
                double currWindowLeftX = 0;
                double currWindowRightX = 0;
                // A window whose top lies within head receptor plus head profile of the panel top,
                // unless sFinalCut[i] is "Att", makes the head span from the left edge of its
                // first panel to the right edge of its last panel. A later matching window
                // replaces an earlier one.
                foreach (var win in panel.Windows)
                {
                    if (win.TopY >= panel.TopLeftY - elevation.Frame.HeadReceptorProfile - elevation.Frame.HeadProfile && sFinalCut[i] != "Att")
                    {
                        currentWindow = win;
                        currWindowLeftX = panels[win.Panel - 1].X;
                        currWindowRightX = panels[win.EndPanel - 1].X + panels[win.EndPanel - 1].Width;
                        startX = currWindowLeftX;
                        endX = currWindowRightX;
                        // With wall jambs not interrupting the head, a window touching either end
                        // of the elevation is widened by that end vertical's profile so the head
                        // covers the jamb.
                        if (frame.WallJambsInterruptHead == false)
                        {
                            if (win.Panel == 1) startX -= members[0].Profile;
                            if (win.EndPanel == elevation.NumberOfPanels) endX += members[elevation.NumberOfPanels].Profile;
                        }
                        contiguousWindow = win.EndPanel;
                        // A Split inside the window's panel range whose EndY reaches this panel's
                        // final Y marks the head as split and supplies the split index used for
                        // the opening widths.
                        foreach (ElevationCommand item in elevation.Commands)
                            if (item.CommandName == "Split" & item.Panel >= win.Panel & item.EndPanel <= win.EndPanel & item.EndY >= g_pPanFinalY[i])
                                for (int j = win.Panel; j <= win.EndPanel; j++)
                                    if (i == j)
                                    {
                                        iCutJump = j;
                                        windowHasSplit = true;
                                        isSplit = true;
                                        globalIndex = item.Index;
                                    }
                    }
                }
                if (windowHasSplit && !(iCutJump == i)) isDoorHead = true;
                // A door head gets no head cut from this method.
                if (!isDoorHead)
                {
                    // Without a head-reaching window, the head ends at the panel's right edge,
                    // plus the right vertical's profile when that vertical is mitered or does not
                    // interrupt. Example: begin 10, width 40, profile 2 gives 52, or 50 when it
                    // interrupts.
                    if (contiguousWindow == 0)
                    {
                        if (VerticalInterruptsHead(elevation, i) == false || VerticalIsMiteredAtTop(elevation, i) == true)
                            endX = g_pPanBeginX[i] + g_pPanelWidth[i] + rightVertical.Profile;
                        else
                            endX = g_pPanBeginX[i] + g_pPanelWidth[i];
                    }

                    List<double> splitOpenings = null;
                    int numberOfSplitPanels = 0;
                    double panelOpeningWidth;
                    // iHorzSplNum gives the number of splits, so numberOfSplitPanels + 1 pieces
                    // are cut and splitOpenings must hold that many widths. They are spread over
                    // the window's width when a window spans the head, or over the panel width
                    // otherwise, with pHorzSplHt as the gap between pieces.
                    if (isSplit)
                    {
                        numberOfSplitPanels = iHorzSplNum[i, globalIndex];

                        if (contiguousWindow != 0)
                        {
                            splitOpenings = CalculateWidthsOfSplitPanelOpenings(currWindowRightX - currWindowLeftX, pHorzSplHt[i, globalIndex], numberOfSplitPanels, elevation.Settings.Precision);
                        }
                        else
                        {
                            splitOpenings = CalculateWidthsOfSplitPanelOpenings(g_pPanelWidth[i], pHorzSplHt[i, globalIndex], numberOfSplitPanels, elevation.Settings.Precision);
                        }

                        panelOpeningWidth = splitOpenings[0];

                        // On the first panel the first opening also covers a left jamb that the
                        // head runs over.
                        if (i == 1 && (!VerticalInterruptsHead(elevation, i - 1) || VerticalIsMiteredAtTop(elevation, i - 1)))
                        {
                            panelOpeningWidth += leftVertical.Profile;
                        }

                        endX = startX + panelOpeningWidth;
                    }
                    else
                    {
                        // An unsplit head is one piece spanning the whole start-to-end distance
                        // already worked out.
                        panelOpeningWidth = endX - startX;
                        numberOfSplitPanels = 0;
                    }

                    for (int k = 0; k <= numberOfSplitPanels; k++)
                    {
                        if (archtopIncludeJunction)
                        {
                            if (hasArchTopSplit)
                            {
                                AddCutPart2(ref current, elevation, "HorizArch", frame.HorizontalProfile);
                                current.Label = "ha" + i.ToString();
                            }
                            else
                            {
                                if (isWindowHead)
                                {
                                    AddCutPart2(ref current, elevation, "Door Frame Head", elevation.Frame.HeadProfile);
                                }
                                else
                                {
                                    AddCutPart2(ref current, elevation, "Head", elevation.Frame.HeadProfile);
                                }
                                current.Label = "hd" + i.ToString();
                            }

                            if (globalIndex > 0)
                                current.Label = (current.Label) + "s" + (k + 1).ToString();

                            current.Slope = pPanAngle[i];

                            // The first piece starts at the left vertical's final Y when the head
                            // runs over that vertical, otherwise at the panel's final Y. Later
                            // pieces start at currentY, which follows the slope. All are lowered
                            // by the head receptor profile scaled by Hipo of the slope.
                            if (k == 0)
                            {
                                if (VerticalIsMiteredAtTop(elevation, i - 1))
                                {
                                    current.MiterTopLeft = leftVertical.Profile;
                                    current.TopLeftY = pVertFinalY[i - 1] - CalvobexMath.Hipo(current.Slope) * frame.HeadReceptorProfile;
                                }
                                else if (!VerticalInterruptsHead(elevation, i - 1))
                                {
                                    current.TopLeftY = pVertFinalY[i - 1] - CalvobexMath.Hipo(current.Slope) * frame.HeadReceptorProfile;
                                }
                                else
                                {
                                    current.TopLeftY = g_pPanFinalY[i] - CalvobexMath.Hipo(current.Slope) * frame.HeadReceptorProfile;
                                }
                            }
                            else
                            {
                                current.TopLeftY = currentY - CalvobexMath.Hipo(current.Slope) * frame.HeadReceptorProfile;
                            }

                            // Only the last piece can carry the right miter, set from the right
                            // vertical's profile.
                            if (k == numberOfSplitPanels)
                            {
                                if (VerticalIsMiteredAtTop(elevation, i))
                                {
                                    current.MiterTopRight = rightVertical.Profile;
                                    endX += rightVertical.Profile;
                                }
                                else if (VerticalInterruptsHead(elevation, i))
                                {
                                    endX += rightVertical.Profile;
                                }
                            }

                            double panelSlope = pPanAngle[i];
                            double extraHeight = pHorzSplHt[i, globalIndex];

                            // Arch-top heads that include the junction sit one head receptor
                            // profile higher.
                            if (hasArchTopSplit && archtopIncludeJunction)
                                current.TopLeftY += frame.HeadReceptorProfile;

                            // The cut's horizontal length is worked out from the opening width,
                            // the part's profile and the slope rather than taken as the width.
                            current.LengthX = CalvobexMath.CalculateSlopedHorizontalCutLength(panelOpeningWidth, current.Profile, panelSlope);

                            current.LeftX = startX;
                            current.PanelNumber = i;
                            // currentY climbs by (opening + split gap) × slope, so the next piece
                            // starts on the sloped line. Example: opening 30, gap 2, slope 0.1
                            // adds 3.2.
                            currentY += (panelOpeningWidth + pHorzSplHt[i, globalIndex]) * panelSlope;
                        }
                        // The next piece starts one split gap past this piece's end. On the last
                        // panel, the final piece also covers a right jamb that the head runs over.
                        if ((globalIndex) > 0 & k < numberOfSplitPanels)
                        {
                            startX = endX + pHorzSplHt[i, globalIndex];
                            panelOpeningWidth = splitOpenings[k + 1];

                            if (i == elevation.NumberOfPanels && k == numberOfSplitPanels - 1 && (VerticalInterruptsHead(elevation, i) == false || VerticalIsMiteredAtTop(elevation, i) == true))
                            {
                                panelOpeningWidth += rightVertical.Profile;
                            }

                            endX = startX + panelOpeningWidth;
                        }

                    }

                    // After a head-reaching window, i is moved through the window's panels so they
                    // are not cut again. The move stops early at the last panel or where the next
                    // panel's top differs. Example: window on panels 2–4 with equal tops leaves i
                    // at 4, so the outer loop resumes at 5.
                    if (currentWindow != null)
                    {
                        for (int t = i; t <= currentWindow.EndPanel; t++)
                        {
                            i = t;

                            if (t >= elevation.NumberOfPanels) break;

                            var panel2 = panels[t];
                            startX = panel2.X;

                            if (panel2.TopLeftY != panel.TopLeftY) break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Ceiling then cast to int, so 2.1 gives 3 and an exact 3.0 stays 3.
        /// </summary>
        private int RoundUp(double lngNumber)
        {
            return (int)Math.Ceiling(lngNumber);
        }

        /// <summary>
        /// Cuts continuous sub-heads (or head covers when componentTypeId is 7) that run across
        /// panels until a break point, then splits each run into stock-length sections along the
        /// slope. pPaneLeftX and pPaneTopY carry a run's start from panel to panel and are reset
        /// only where a run is closed.
        /// </summary>
        private void CutSubHeads(short componentTypeId, Elevation oElevation, PartDictionary dJobParts)
        {
            int i;
            // Panel-indexed flags for arch-top panels; panel numbers must stay below 101.
            bool[] isSplit = new bool[101];
            double pPaneLeftX, pPaneRightX, pPaneTopY;
            AssemblyCut current = null;
            double h, curLength;
            int totalSubHeadSections, iSubHeadSection;
            double endX, curEndX, curCutLength;
            //get the framing system information
            var frame = oElevation.Frame;
            var isHeadReceptor = componentTypeId == 7 && frame.HasHeadReceptor && !frame.WallJambsInterruptHeadReceptor;
            //iterate through the commands grid looking for splits.
            foreach (ElevationCommand item in oElevation.Commands)
            {
                // For each arch top, sFinalPass marks its first and middle panels "Out" and its
                // last panel "Int". The later archtop branch reads the previous panel's mark
                // through sFinalPass[i - 1].
                if (item.CommandName == "archtop" & item.EndPanel <= oElevation.NumberOfPanels)
                {
                    sFinalPass[item.Panel] = "Out";
                    isSplit[item.Panel] = true;
                    for (i = item.Panel + 1; i <= item.EndPanel; i++)
                    {
                        isSplit[i] = true;
                        sFinalPass[i] = (i < item.EndPanel) ? "Out" : "Int";
                    }
                }
            }
            var members = oElevation.Metadata.Verticals;
            var panels = oElevation.Metadata.Panels;

            // When wall jambs interrupt the head receptor, or there is none, the first run starts
            // inside the left jamb at panel 1's final Y. Otherwise it starts at the jamb's outer X
            // and the jamb's final Y.
            if (frame.WallJambsInterruptHeadReceptor || !frame.HasHeadReceptor)
            {
                pPaneLeftX = members[0].X + members[0].Profile;
                pPaneTopY = g_pPanFinalY[1];
            }
            else
            {
                pPaneLeftX = members[0].X;
                pPaneTopY = pVertFinalY[0];
            }
            for (i = 1; i <= oElevation.NumberOfPanels; i++)
            {
                var panel = panels[i - 1];
                var nextPanel = i < oElevation.NumberOfPanels ? oElevation.Metadata.Panels[i] : null;
                var rightVertical = members[i];
                var leftVertical = members[i - 1];

                // A run is closed at panel i unless the right vertical has HeadLine "Eql" with
                // HeadInterrupt other than "All". It is also closed only on the last panel, on a
                // flat panel, or where the slope changes. Otherwise the start position is kept and
                // the next panel extends the same run.
                if (!(rightVertical.HeadLine == "Eql" && rightVertical.HeadInterrupt != "All") && (nextPanel == null ||
                                                                                              panel.Slope == 0 || panel.Slope != nextPanel.Slope))
                {
                    //don't cut anything if the window is closer to the head than the head receptor/subheadreceptor
                    if (iVertWindow[i] == 0 || (windowTopY[iVertWindow[i]] < pVertFinalY[i]))
                    {
                        // On a normal panel the run ends at the panel's right X. It is extended
                        // over the right vertical at the elevation end for a head-cover receptor,
                        // where the slope changes (reading pPanAngle[i + 1]), at the elevation end
                        // for a type 8 part without jamb interruption, or at an "Int" headline for
                        // type 8.
                        if (!isSplit[i])
                        {
                            pPaneRightX = panel.RightX;
                            if ((i == oElevation.NumberOfPanels && isHeadReceptor) || pPanAngle[i] != pPanAngle[i + 1] ||
                                (i == oElevation.NumberOfPanels &&
                                componentTypeId == 8 && !oElevation.Frame.WallJambsInterruptHeadReceptor) ||
                                (rightVertical.HeadLine == "Int" && componentTypeId == 8)
                                )
                            {
                                pPaneRightX += rightVertical.Profile;
                            }
                        }
                        else if (sFinalPass[i - 1] != "Lft" & sFinalPass[i - 1] != "Out")
                        {
                            pPaneRightX = g_pPanBeginX[i] - leftVertical.Profile;
                        }
                        else
                        {
                            pPaneRightX = 0;
                        }

                        if (pPaneRightX > 0)
                        {
                            if (frame.HasHeadReceptor || componentTypeId == 7)
                            {
                                var totalUnslidCutLength = pPaneRightX - pPaneLeftX;
                                h = frame.HeadReceptorProfile;
                                var panelSlope = pPanAngle[i];

                                // m2 is the horizontal offset of the receptor thickness along the
                                // slope, h / tan(π/2 − angle). Example: h 2, slope 0.5 gives m2 =
                                // 1, and a flat panel gives 0.
                                var yscr = Math.Atan(pPanAngle[i]);
                                double m2;
                                if (yscr != 0)
                                {
                                    var ang = (CalvobexMath.PI / 2) - yscr;
                                    m2 = Math.Abs(h / Math.Tan(ang));
                                }
                                else m2 = 0;

                                ComponentPartList subheadComponentParts = null;
                                oElevation.Frame.Components.TryGetValue(componentTypeId, out subheadComponentParts);
                                // The usable stock length is reduced by m2 because each section is
                                // cut m2 longer. The number of sections is the ceiling of the
                                // sloped length over that stock. Example: a 300 flat run with 144
                                // usable gives 3 sections of 144, 144 and 12.
                                var maxStockLength = GetLongestStockLengthInComponent(oElevation.Settings.AddToStockLength, subheadComponentParts, dJobParts) - m2;
                                var unslidSubheadLength = totalUnslidCutLength / Math.Cos(yscr);
                                totalSubHeadSections = RoundUp(unslidSubheadLength / maxStockLength);
                                curEndX = unslidSubheadLength - (totalSubHeadSections - 1) * maxStockLength;
                                var curTopY = pPaneTopY;
                                endX = pPaneLeftX;
                                //Cut subheads as multiple, narrower, parallel hypotenuses
                                for (iSubHeadSection = 1; iSubHeadSection <= totalSubHeadSections; iSubHeadSection++)
                                {
                                    if (componentTypeId == 7)
                                    {
                                        AddCutPart2(ref current, oElevation, "HeadCover", frame.HeadProfile + frame.HeadReceptorProfile);
                                        current.Label = iSubHeadSection > 1 ? "hc" + i + "#" + iSubHeadSection : "hc" + i;
                                    }
                                    else
                                    {
                                        AddCutPart2(ref current, oElevation, "SubHead", frame.HeadReceptorProfile);
                                        current.Label = iSubHeadSection > 1 ? "sh" + i + "#" + iSubHeadSection : "sh" + i;
                                    }

                                    current.Slope = panelSlope;
                                    if (iSubHeadSection == totalSubHeadSections)
                                        curCutLength = curEndX;
                                    else
                                        curCutLength = maxStockLength;

                                    curLength = Math.Cos(yscr) * curCutLength;

                                    current.LengthX = curCutLength + m2;
                                    current.TopLeftY = curTopY;
                                    current.LeftX = endX;
                                    endX += curLength;
                                    curTopY += Math.Tan(yscr) * curLength;

                                    current.PanelNumber = i;
                                }
                            }
                        }

                        // After a closed run, head covers restart after the right vertical at the
                        // next panel's top (the last panel keeps the old top). Other parts restart
                        // after the vertical at the next panel's final Y when sFinalCut is "All"
                        // or the pass is not "Out"; otherwise they restart at the panel's end with
                        // the vertical's final Y.
                        if (componentTypeId == 7)
                        {
                            pPaneLeftX = panel.RightX + rightVertical.Profile;
                            if (nextPanel != null)
                            {
                                pPaneTopY = nextPanel.TopLeftY;
                            }
                        }
                        else
                        {
                            if (sFinalCut[i] == "All" || sFinalPass[i] != "Out")
                            {
                                pPaneLeftX = panel.RightX + rightVertical.Profile;
                                pPaneTopY = g_pPanFinalY[i + 1];
                            }
                            else
                            {
                                pPaneLeftX = g_pPanBeginX[i] + g_pPanelWidth[i];
                                pPaneTopY = pVertFinalY[i];
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Head covers are cut only when the frame defines component 7, and they reuse the sub-head
        /// logic with that type.
        /// </summary>
        private void CutHeadCovers(Elevation oElevation, PartDictionary dJobParts)
        {
            if (oElevation.Frame.Components.ContainsKey(7))
            {
                CutSubHeads(7, oElevation, dJobParts);
            }
        }

        /// <summary>
        /// Makes one "DoorHead" cut per non-subframe door, labelled "dh" + panel. It spans a window
        /// whose bottom horizontal sits exactly at the door height, or the door's own panel when
        /// there is none.
        /// </summary>
        private void CutDoorHeads(Elevation oElevation)
        {

            int i;
            DoorFrame door = null;
            var frame = oElevation.Frame;
            AssemblyCut current = null;

            for (i = 1; i <= oElevation.NumberOfPanels; i++)
            {
                if (oElevation.DoorFrames.ContainsKey(i))
                {
                    door = oElevation.DoorFrames[i];
                    if (door.IsSubFrame) continue;
                    AddCutPart2(ref current, oElevation, "DoorHead", doorHeaderProfile[i]);
                    current.Label = "dh" + i.ToString();

                    var windowBelowDoor = oElevation.Metadata.Panels[i - 1].Windows.FirstOrDefault(w => w.BottomHorizontal.Y == door.Height);
                    if (windowBelowDoor != null)
                    {
                        current.LeftX = g_pPanBeginX[windowBelowDoor.Panel];
                        current.LengthX = g_pPanBeginX[windowBelowDoor.EndPanel] + g_pPanelWidth[windowBelowDoor.EndPanel] - g_pPanBeginX[windowBelowDoor.Panel];
                    }
                    else
                    {
                        current.LeftX = g_pPanBeginX[i];
                        current.LengthX = g_pPanelWidth[i];
                    }

                    // The head's top edge sits one header profile above the door opening height.
                    if (door.IsSubFrame) current.TopLeftY = doorOpeningHeight[i] + frame.HorizontalProfile;
                    else current.TopLeftY = doorOpeningHeight[i] + doorHeaderProfile[i];

                    current.PanelNumber = i;
                }
            }
        }

        /// <summary>
        /// Cuts each intermediate horizontal once, from the panel it names as its PanelNumber
        /// across to its EndPanel. A split horizontal is divided into Quantity + 1 pieces separated
        /// by the split width. Labels are h{panel}#{row}, with -{end} for multi-panel runs and
        /// s{piece} for splits.
        /// </summary>
        private void CutHorizontals(Elevation oElevation)
        {
            int numberOfSplitPanels, j;

            double panelOpeningWidth = 0;
            double c = 0;
            double quotientLength;
            double totalLength = 0;
            AssemblyCut current = null;
            var panels = oElevation.Metadata.Panels;

            for (int i = 1; i <= oElevation.NumberOfPanels; i++)
            {
                var panel = panels[i - 1];
                for (j = 1; j <= panel.Horizontals.Count; j++)
                {
                    var horizontal = panel.Horizontals[j - 1];
                    if (horizontal.PanelNumber == panel.Number)
                    {
                        quotientLength = horizontal.TopY;
                        numberOfSplitPanels = 0;

                        // An EndPanel of 0 means the horizontal covers only its own panel.
                        var stopPanIndex = horizontal.EndPanel == 0 ? horizontal.PanelNumber : horizontal.EndPanel;

                        var endPanel = panels[stopPanIndex - 1];
                        totalLength = endPanel.X + endPanel.Width - panel.X;
                        c = panel.X;

                        List<double> splitOpenings = null;

                        if (horizontal.HasSplit)
                        {
                            var split = horizontal.Split;
                            numberOfSplitPanels = split.Quantity;
                            // Alt1 is read with the invariant culture as the split gap and rounded
                            // down to the elevation's precision before the opening widths are
                            // worked out.
                            panelOpeningWidth = MathEx.RoundDownToPrecision(double.Parse(split.Alt1, CultureInfo.InvariantCulture), oElevation.Settings.Precision);

                            splitOpenings = CalculateWidthsOfSplitPanelOpenings(totalLength, panelOpeningWidth, numberOfSplitPanels, oElevation.Settings.Precision);
                        }
                        else
                        {
                            splitOpenings = new List<double>() { totalLength };
                        }

                        for (var l = 1; l <= numberOfSplitPanels + 1; l++)
                        {
                            var hc = horizontal.ComponentType;
                            // A horizontal without a component type is cut as type 3.
                            if (hc == 0) hc = 3;

                            AddCutPart2(ref current, oElevation, string.Empty, horizontal.Profile, hc);
                            if (horizontal.PanelNumber < horizontal.EndPanel)
                            {
                                current.Label = $"h{i}-{horizontal.EndPanel}#{j}";
                            }
                            else
                            {
                                current.Label = $"h{i}#{j}";
                            }
                            if (numberOfSplitPanels > 0)
                            {
                                current.Label += $"s{l}";
                            }

                            current.TopLeftY = quotientLength;
                            current.LengthX = splitOpenings[l - 1];
                            current.LeftX = c;
                            current.RowNumber = j;
                            current.PanelNumber = i;
                            // The next piece starts after this piece and the split gap. Example:
                            // start 10, piece 49, gap 2 puts the next piece at 61.
                            c = c + current.LengthX + panelOpeningWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether a split's vertical range overlaps a window that begins, or ends, at this
        /// panel. Windows for which the panel is strictly interior are skipped. Overlap means the
        /// split's start lies in [bottom top, top), its end lies in (bottom top, top], or the split
        /// covers the whole window. No windows gives false.
        /// </summary>
        private bool PanelIsStartOfWindowAndSplitFallsWithinIt(MetaPanel panel, ElevationCommand splitCommand)
        {
            if (panel.Windows != null && panel.Windows.Count > 0)
            {
                foreach (var win in panel.Windows)
                {
                    if ((win.Panel < panel.Number && win.EndPanel > panel.Number))
                        continue;

                    if ((splitCommand.Y >= win.BottomHorizontal.TopY && splitCommand.Y < win.TopHorizontal.Y) ||
                        (splitCommand.EndY <= win.TopHorizontal.Y && splitCommand.EndY > win.BottomHorizontal.TopY) ||
                        (splitCommand.Y <= win.BottomHorizontal.TopY && splitCommand.EndY >= win.TopHorizontal.Y))
                    {
                        return true;
                    }
                    
                }
            }
            return false;
        }

        /// <summary>
        /// Cuts one window horizontal across panels startPanelNumber to endPanelNumber, but only
        /// when both lie inside the elevation and pTopY is below the current panel's final Y.
        /// First() requires a matching "window" command for that panel range. Its Width, as an
        /// integer, picks the component type: 1→3, 2→104, 3→105, 4→106, anything else→3.
        /// </summary>
        private void CutWindowHorizontal(int currentPanelNumber, int startPanelNumber, int endPanelNumber, double pTopY, 
                                                    double profile, Elevation elevation, int iHorzWinLabNum)
        {
            var frame = elevation.Frame;
            AssemblyCut current = null;

            if (startPanelNumber <= elevation.NumberOfPanels && endPanelNumber <= elevation.NumberOfPanels && pTopY < g_pPanFinalY[currentPanelNumber])
            {
                var horizontalProfileToUse = Convert.ToInt32(elevation.Commands.First(c => c.CommandName == "window" && c.Panel == startPanelNumber && c.EndPanel == endPanelNumber).Width);
                int type;
                double horizProfile;
                if (horizontalProfileToUse == 1)
                {
                    type = 3;
                    horizProfile = frame.HorizontalProfile;
                }
                else if (horizontalProfileToUse == 2)
                {
                    type = 104;
                    horizProfile = frame.HorizontalProfile2;
                }
                else if (horizontalProfileToUse == 3)
                {
                    type = 105;
                    horizProfile = frame.HorizontalProfile3;
                }
                else if (horizontalProfileToUse == 4)
                {
                    type = 106;
                    horizProfile = frame.HorizontalProfile4;
                }
                else
                {
                    type = 3;
                    horizProfile = frame.HorizontalProfile;
                }
                if (horizProfile <= 0) horizProfile = frame.HorizontalProfile;

                AddCutPart2(ref current, elevation, string.Empty, profile, type);
                // The label number is the passed value plus one; being a value parameter, the
                // increment does not reach the caller.
                iHorzWinLabNum++;
                current.Label = "hw" + startPanelNumber + "/" + endPanelNumber + "#" + iHorzWinLabNum;
                current.LeftX = g_pPanBeginX[startPanelNumber];
                current.TopLeftY = pTopY;
                current.LengthX = g_pPanBeginX[endPanelNumber] + g_pPanelWidth[endPanelNumber] - g_pPanBeginX[startPanelNumber];
                current.PanelNumber = startPanelNumber;
            }
        }

        /// <summary>
        /// Builds face-cap runs for every Y level holding horizontals, but only when the frame
        /// defines component 11. Rows go bottom to top and horizontals within a row by panel
        /// number. Adjacent horizontals with the same cover profile merge into one run, and a gap
        /// or profile change starts a new lettered piece.
        /// </summary>
        private void CutHorizontalFaceCaps(Elevation elevation, PartDictionary dJobParts)
        {
            var frame = elevation.Frame;

            if (!frame.Components.ContainsKey(11)) return;

            var panels = elevation.Metadata.Panels;
            var allHorizontals = new List<MetaHorizontal>();

            foreach (var panel in panels)
            {
                allHorizontals.AddRange(panel.Horizontals);
            }
            var horizontalRows = new List<HorizontalRow>();

            // Rows are grouped by exact Y equality, so horizontals differing by any rounding fall
            // into separate rows.
            foreach (var group in allHorizontals.GroupBy(h => h.Y))
            {
                horizontalRows.Add(new HorizontalRow { Y = group.Key, Horizontals = group.ToList() });
            }

            horizontalRows.Sort((hr1, hr2) => hr1.Y.CompareTo(hr2.Y));

            for (int hRowIndex = 1; hRowIndex <= horizontalRows.Count; hRowIndex++)
            {
                var hRow = horizontalRows[hRowIndex - 1];
                var horizontals = hRow.Horizontals;

                // Sorting changes only the row's own list built by ToList, not the panels'
                // horizontal lists.
                horizontals.Sort((r2, r3) => r2.PanelNumber.CompareTo(r3.PanelNumber));

                int currentPieceLetter = 1;

                var h = horizontals[0];

                //1. Compute total edge-front width from panels in this run ******************************************
                var startPanel = panels[h.PanelNumber - 1];
                var startX = startPanel.X;
                var stopPanel = h.EndPanel > h.PanelNumber
                               ? panels[h.EndPanel - 1]
                               : startPanel;
                var stopX = stopPanel.X + stopPanel.Width;
                var stopPanelNumber = stopPanel.Number;
                //a horizontal cap might be needed for multiple horizontals at this Y level, but where 
                //panel sills etc are different. therefore, each time the level of the horiz changes we need to build
                //a new horiz cap
                var stopPanelCoverProfile = CalculateHorizontalCoverProfile(frame, h);
                var currentPanelCoverProfile = stopPanelCoverProfile;

                for (int i = 1; i < horizontals.Count; i++)
                {
                    h = horizontals[i];
                    // A horizontal starting at the panel that ended the previous run is skipped,
                    // so a horizontal met again from a panel it spans is not counted twice.
                    if (h.PanelNumber == stopPanelNumber) continue;

                        startPanel = panels[h.PanelNumber - 1];
                        stopPanel = h.EndPanel > h.PanelNumber
                                        ? panels[h.EndPanel - 1]
                                        : startPanel;

                        currentPanelCoverProfile = CalculateHorizontalCoverProfile(frame, h);

                        // A new piece is emitted when the next horizontal does not start at the
                        // panel right after the run end, or its cover profile differs. Example:
                        // panels 1, 2 and 4 with equal profiles give pieces 1–2 and 4.
                        if (stopPanelNumber != h.PanelNumber - 1 || currentPanelCoverProfile != stopPanelCoverProfile)
                        {
                            AddHorizontalCapCut(startX, hRow.Y, stopX - startX, currentPieceLetter, hRowIndex, stopPanelCoverProfile, elevation, dJobParts);
                            startX = startPanel.X;
                            stopX = stopPanel.X + stopPanel.Width;
                            currentPieceLetter++;
                        }
                        else
                        {
                            stopX = stopPanel.X + stopPanel.Width;
                        }

                        stopPanelNumber = stopPanel.Number;
                        stopPanelCoverProfile = currentPanelCoverProfile;
                }

                AddHorizontalCapCut(startX, hRow.Y, stopX - startX, currentPieceLetter, hRowIndex, stopPanelCoverProfile, elevation, dJobParts);
            }
        }

        /// <summary>
        /// Gives the height a face cap must cover. Standard panel sills use sill receptor plus
        /// sill, standard headers and transom headers use head receptor plus head, and any other
        /// horizontal uses its own profile.
        /// </summary>
        private static double CalculateHorizontalCoverProfile(FramingSystem frame, MetaHorizontal horizontal)
        {
            double coverProfile;
            if (horizontal.IsStandardPanelSill)
            {
                coverProfile = frame.SillReceptorProfile + frame.SillProfile;
            }
            else if (horizontal.IsStandardPanelHeader || horizontal.IsTransomHeader)
            {
                coverProfile = frame.HeadReceptorProfile + frame.HeadProfile;
            }
            else
            {
                coverProfile = horizontal.Profile; //A composite head or sill already accounts for its receptor profile in horizontal.profile
            }
            return coverProfile;
        }

        /// <summary>
        /// Splits a cap run into pieces no longer than the longest stock length of component 11,
        /// laid left to right, each with its top at yPosition plus the cap profile and panel number
        /// 0. Example: 300 with 144 stock gives 144, 144 and 12, labelled hc2#1, hc2#1-2, hc2#1-3
        /// for row 2, piece 1.
        /// </summary>
        private void AddHorizontalCapCut(double startX, double yPosition, double totalCapLength, int pieceNumber, int rowNumber, double capProfile, Elevation elevation, PartDictionary jobPartsByPartId)
        {
            int m = 1;
            bool c = false;
            double length;
            ComponentPartList faceCapParts = null;
            elevation.Frame.Components.TryGetValue(11, out faceCapParts);
            var stockLength = GetLongestStockLengthInComponent(elevation.Settings.AddToStockLength, faceCapParts, jobPartsByPartId);

            // The loop always emits at least one piece, so a zero-length run still yields one
            // zero-length cut.
            while (!c)
            {
                AssemblyCut current = null;
                if (totalCapLength > stockLength)
                {
                    length = stockLength;
                    totalCapLength -= stockLength;
                }
                else
                {
                    length = totalCapLength;
                    c = true;
                }

                AddCutPart2(ref current, elevation, "HorizCover", capProfile);
                if (m > 1)
                {
                    current.Label = "hc" + rowNumber + "#" + pieceNumber + "-" + m;
                }
                else
                {
                    current.Label = "hc" + rowNumber + "#" + pieceNumber;
                }

                current.LengthX = length;
                current.LeftX = startX;
                current.TopLeftY = yPosition + capProfile;
                current.PanelNumber = 0;

                m++;
                startX += length;
            }
        }
    }
}
