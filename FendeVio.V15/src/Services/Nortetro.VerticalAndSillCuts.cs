/*
 * Turns an elevation's verticals, subframe doors, sills, sub-sills and sill covers into
 * AssemblyCut pieces. Each piece is created by AddCutPart2 and then sized through its Label,
 * LeftX, TopLeftY, LengthX/LengthY, miters and PanelNumber. Panels are numbered from 1 and stored
 * at Panels[p - 1]. Vertical n sits between Panels[n - 1] on its left and Panels[n] on its right,
 * and verticals 0 and NumberOfPanels are the wall jambs. The methods read per-vertical and
 * per-panel arrays held by the class, such as pVertFinalY, sStartPass, panelBottomY, g_pPanBeginX
 * and doorOpeningHeight, so these must hold values for the current elevation before any cut method
 * runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using FendeVio.UIFramework;
using FendeVio.Utilities;
using FendeVio.Entities;
using FendeVio.Data.Services.MSAccess;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ninject;

using ADODB;

using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using OnlineQuotes_CALVOBEX;

namespace FendeVio.Services
{
    public partial class Nortetro : INortetroService
    {

        /// <summary>
        /// For each vertical, finds a bottom Y and a top Y and emits pieces from the bottom upward.
        /// A piece ends at the component's longest stock length, at a splice, or below a window
        /// that crosses the vertical. Each piece then gets its top and bottom miters and its
        /// framing adjustments. k counts the pieces kept for the current vertical.
        /// </summary>
        private void CutVerticals(Elevation oElevation, FendeVio.Entities.PartDictionary dJobParts)
        {

            int i, k;
            FramingSystem eFrSys;
            //Declare local variables
            double pMaxLen, pVerFirstY, pVerSecondY, pVerEndY, pMaitTopAdjX, pHdRcpProf;
            VerticalList verticals = oElevation.Metadata.Verticals; eFrSys = oElevation.Frame;
            // The loop is inclusive because NumberOfPanels panels are bounded by NumberOfPanels +
            // 1 verticals.
            for (i = 0; i <= oElevation.NumberOfPanels; i++)
            {
                var vertical = verticals[i];
                var pVerBeginY = vertical.Y;
                if (!vertical.IsDoorJamb)
                {
                    // A wall jamb starts on top of the sill and/or sill receptor only when the
                    // frame says it does not run through them. Example: with Y 0, a sill depth of
                    // 1.5, a receptor depth of 0.5 and neither interrupted, the jamb begins at
                    // 2.0.
                    if (i == 0 || i == oElevation.NumberOfPanels)
                    {
                        if (!eFrSys.WallJambsInterruptSill) { pVerBeginY += oElevation.Frame.SillProfile; }
                        if (!eFrSys.WallJambsInterruptSillReceptor) { pVerBeginY += oElevation.Frame.SillReceptorProfile; }

                    }
                    else
                    {

                        // Intermediate verticals always stand on the sill receptor, whatever the
                        // wall-jamb flags say.
                        pVerBeginY += oElevation.Frame.SillReceptorProfile;
                    }
                }
                else
                {
                    // Door jambs never add the sill depth, and add the receptor depth only when
                    // they stop on it instead of running through it.
                    if (!eFrSys.DoorJambsInterruptSillReceptor) { pVerBeginY += oElevation.Frame.SillReceptorProfile; }
                }
                pHdRcpProf = eFrSys.HeadReceptorProfile;

                //if the vertical is in an arch then turn off the head receptor adjustment
                foreach (var arch in oElevation.Metadata.Arches)
                {
                    // StartPanel - 1 is the left vertical of the arch's first panel and EndPanel
                    // is the right vertical of its last panel. Every vertical bounding or inside
                    // the arch therefore loses the head receptor deduction.
                    if (i >= arch.StartPanel - 1 && i <= arch.EndPanel)
                    {
                        pHdRcpProf = 0;
                        break;
                    }
                }

                // The top deduction is measured along the slope via CalvobexMath.Hipo: zero when the
                // jamb runs into the head receptor, the receptor depth when it stops under the
                // head, and receptor plus head depth otherwise.
                if (i == 0 || i == oElevation.NumberOfPanels)
                {
                    if (eFrSys.WallJambsInterruptHeadReceptor)
                    {
                        pMaitTopAdjX = 0;
                    }
                    else if (eFrSys.WallJambsInterruptHead)
                    {
                        pMaitTopAdjX = pHdRcpProf * CalvobexMath.Hipo(vertical.Slope);
                    }
                    else
                    {
                        pMaitTopAdjX = (pHdRcpProf + oElevation.Frame.HeadProfile) * CalvobexMath.Hipo(vertical.Slope);
                    }
                }
                else
                {
                    // Intermediate verticals always take the slope-scaled receptor deduction,
                    // independent of the wall-jamb head flags.
                    pMaitTopAdjX = pHdRcpProf * CalvobexMath.Hipo(vertical.Slope);
                }

                // if the current vertical is next to an opening (i.e., a vertical that is a door jamb)
                if (verticalIsNextToAnEntrance[i] && !IsAWallJamb(oElevation, i))
                {
                    if (eFrSys.DoorJambsInterruptHeadReceptor)
                    {
                        pMaitTopAdjX = 0;
                    }
                    else
                    {
                        pMaitTopAdjX = pHdRcpProf;
                    }
                }

                // Example: with a final top of 100, a receptor depth of 1 and a flat slope, the
                // deduction is 1 × Hipo(0), and the vertical is cut up to that amount below 100.
                pVerEndY = pVertFinalY[i] - pMaitTopAdjX;


                // Supplies the label, part type, component id and component parts. These decide
                // the piece names and the stock length limit.
                var vertComp = ResolveVerticalComponentAssignment(oElevation, i);

                // A result of 0 is read below as no stock limit, so the piece then runs straight
                // to the top or to the next break.
                pMaxLen = GetLongestStockLengthInComponent(oElevation.Settings.AddToStockLength, vertComp.ComponentParts, dJobParts);
                // The start is rounded down to the elevation's precision before comparisons.
                // Window horizontal Ys are later matched to it by exact equality.
                pVerFirstY = MathEx.RoundDownToPrecision(pVerBeginY, oElevation.Settings.Precision);
                k = 1;

                // Each pass emits at most one piece. pVerFirstY is always moved to the top of that
                // piece, or above a window, before the next pass.
                while (pVerFirstY < pVerEndY)
                {
                    // Stops when what is left up to the final top fits inside the head receptor.
                    // Example: top 100, receptor 1, start 99.5 gives 0.5 ≤ 1, so no sliver is cut.
                    if (pVertFinalY[i] - pVerFirstY <= pHdRcpProf)
                    {
                        break;
                    }
                    var assemblyCut = default(AssemblyCut);
                    AddCutPart2(ref assemblyCut, oElevation, "Vertical", vertical.Profile, 0);
                    assemblyCut.Label = vertComp.Label;
                    assemblyCut.PartType = vertComp.ComponentName;
                    // Component id 0 is set only when an "altvert" command supplied the parts.
                    assemblyCut.IsAlternate = vertComp.ComponentId == 0;
                    // A piece never exceeds the longest stock length of the component when one is
                    // known, and never runs past the computed top of the vertical.
                    pVerSecondY = pMaxLen > 0 ? Math.Min(pVerFirstY + pMaxLen, pVerEndY) : pVerEndY;
                    double pSplice;
                    // GetNextSplice returns the lowest splice strictly between the two Ys, or the
                    // upper Y when there is none. So a splice always shortens the piece to end
                    // there.
                    pSplice = GetNextSplice(oElevation.Splices, pVerFirstY, pVerSecondY);
                    if (pSplice != 0) { pVerSecondY = pSplice; }

                    // For wall jambs only the first piece counts as the bottom piece. Intermediate
                    // verticals recompute this flag below from the actual start.
                    var pEndAdjFlg = k == 1;
                    double pVerticalAdjustment;
                    double pBottomVerticalAdjustment;
                    // Wall jambs are not broken by windows. Only intermediate verticals check the
                    // windows of the panel to their left.
                    if ((i == 0) | (i == oElevation.NumberOfPanels))
                    {
                        assemblyCut.LengthY = pVerSecondY - pVerFirstY;
                        assemblyCut.TopLeftY = pVerSecondY;
                        pVerFirstY = assemblyCut.TopLeftY;
                    }
                    else
                    {
                        MetaWindow pWin = null;
                        var panel = oElevation.Metadata.Panels[i - 1];
                        var found = false;
                        var windows = panel.Windows.ToList();
                        // Sorting by Y lets the walk meet windows from bottom to top, so the
                        // lowest window inside the piece's span is the one that ends it.
                        windows.Sort(delegate (MetaWindow w1, MetaWindow w2) { return w1.Y.CompareTo(w2.Y); });
                        foreach (var window in windows)
                        {
                            // Windows of zero height are ignored. So is a window whose EndPanel is
                            // this vertical, because the vertical bounds that window instead of
                            // crossing it.
                            if (window.BottomHorizontal.TopY == window.TopHorizontal.TopY) continue;
                            if (window.EndPanel == i) continue;

                            // A piece that would start at a window's bottom horizontal, or on top
                            // of it, would lie inside the opening. The start jumps above the
                            // window's top horizontal, the cut just added is removed from
                            // AssemblyCuts, and the loop restarts without advancing k.
                            if (window.BottomHorizontal.Y == pVerFirstY || window.BottomHorizontal.Y + window.BottomHorizontal.Profile == pVerFirstY)
                            {
                                pVerFirstY = window.TopHorizontal.Y + window.TopHorizontal.Profile;
                                oElevation.AssemblyCuts.RemoveAt(oElevation.AssemblyCuts.Count - 1);
                                found = true;
                                break;
                            }
                            // A window bottom inside the span pulls the piece's top down to it.
                            // The window is remembered so the next piece starts above its top
                            // horizontal. Once the top has been lowered, windows higher up fail
                            // the upper bound.
                            if (window.BottomHorizontal.Y > pVerFirstY && window.BottomHorizontal.Y < pVerSecondY)
                            {
                                pVerSecondY = window.BottomHorizontal.Y;
                                pWin = window;
                            }
                        }
                        // The restart keeps the same k, so the next real piece keeps the numbering
                        // without a gap.
                        if (found) continue;

                        assemblyCut.LengthY = pVerSecondY - pVerFirstY;
                        assemblyCut.TopLeftY = pVerSecondY;

                        // An intermediate piece counts as the bottom piece when it starts no
                        // higher than one receptor depth above the vertical's Y. Example: Y 0 and
                        // receptor 0.5 make a start of 0.5 qualify.
                        pEndAdjFlg = pVerFirstY <= vertical.Y + eFrSys.SillReceptorProfile;
                        if (pWin != null)
                        {
                            pVerFirstY = pWin.TopHorizontal.Y + pWin.TopHorizontal.Profile;
                        }
                        else
                        {
                            pVerFirstY = pVerSecondY;
                        }
                    }


                    // True only for the piece that reaches the vertical's computed top.
                    var ptJoint2 = pVerSecondY >= pVerEndY;
                    assemblyCut.LeftX = vertical.X; assemblyCut.PanelNumber = i;

                    if (ptJoint2)
                    {
                        // Only the top piece carries the slope. This also lets a sloped piece of
                        // zero length survive the removal check below.
                        assemblyCut.Slope = vertical.Slope;
                    }

                    // The bottom miter is applied only to the first piece and only when the start
                    // pass is not "Eql". A door-side wall jamb is excluded. "Lft" and "Out" miter
                    // the left corner, every other pass the right. A start cut of "Att" lengthens
                    // the piece by the sill depth.
                    if (VerticalIsMiteredAtTheSill(oElevation, i) && sStartPass[i] != "Eql" && k == 1 && (
                      (!verticalIsNextToAnEntrance[i]) || (i != 0 && i != oElevation.NumberOfPanels)))
                    {

                        if (sStartPass[i] == "Lft" || sStartPass[i] == "Out")
                            assemblyCut.MiterBottomLeft = oElevation.Frame.SillProfile;
                        else
                            assemblyCut.MiterBottomRight = oElevation.Frame.SillProfile;

                        if (sStartCut[i] == "Att")
                        {
                            assemblyCut.LengthY += oElevation.Frame.SillProfile;
                        }
                    }
                    // The top miter mirrors the bottom one on the top piece, scaled by
                    // Hipo(slope). A final cut of "Att" raises both the top and the length by the
                    // same sloped head depth.
                    if (VerticalIsMiteredAtTop(oElevation, i) && sFinalPass[i] != "Eql" && ptJoint2)
                    {
                        if (sFinalPass[i] == "Lft" || sFinalPass[i] == "Out")
                            assemblyCut.MiterTopLeft = oElevation.Frame.HeadProfile * CalvobexMath.Hipo(vertical.Slope);
                        else
                            assemblyCut.MiterTopRight = oElevation.Frame.HeadProfile * CalvobexMath.Hipo(vertical.Slope);

                        if (sFinalCut[i] == "Att")
                        {
                            assemblyCut.TopLeftY += oElevation.Frame.HeadProfile * CalvobexMath.Hipo(vertical.Slope);
                            assemblyCut.LengthY += oElevation.Frame.HeadProfile * CalvobexMath.Hipo(vertical.Slope);
                        }
                    }


                    // The head adjustment applies only when the frame has a head receptor.
                    pVerticalAdjustment = (eFrSys.HasHeadReceptor) ? eFrSys.VerticalAdjustmentAtHead : 0;

                    // The bottom adjustment is the receptor depth less the trim at the receptor.
                    // GetValueOrDefault turns a null result into 0.
                    pBottomVerticalAdjustment = (eFrSys.HasSillReceptor) ?
                        (eFrSys.SillReceptorProfile - eFrSys.VerticalTrimAtSillReceptor).GetValueOrDefault()
                      : 0;


                    // Plain verticals use the shared adjustment. The flags inside
                    // AdjustVerticalAtTopAndBottom are the frame's wall-jamb flags, whichever kind
                    // of vertical is passed.
                    if (assemblyCut.PartType == "Vertical" && eFrSys.AdjustVerticals)
                    {
                        AdjustVerticalAtTopAndBottom(oElevation, vertical, assemblyCut, ptJoint2, pEndAdjFlg, pVerticalAdjustment,
                          pBottomVerticalAdjustment);
                    }

                    // Door jambs, "DoorJambL" or "DoorJambR", use the door-jamb flags. The top is
                    // extended only on the top piece and the bottom only on the bottom piece, each
                    // when the jamb stops at that receptor.
                    if (assemblyCut.PartType.StartsWith("DoorJ") && eFrSys.AdjustVerticals)
                    {
                        if (ptJoint2 && !eFrSys.DoorJambsInterruptHeadReceptor)
                        {
                            assemblyCut.TopLeftY += pVerticalAdjustment;
                            assemblyCut.LengthY += pVerticalAdjustment;
                        }
                        if (pEndAdjFlg && !eFrSys.DoorJambsInterruptSillReceptor)
                        {
                            assemblyCut.LengthY += pBottomVerticalAdjustment;
                        }
                    }

                    // Wall jambs are adjusted only when the frame's AdjustWallJambs is set,
                    // whatever AdjustVerticals says.
                    if (assemblyCut.PartType == "WJamb Left" || assemblyCut.PartType == "WJamb Right")
                    {
                        if (eFrSys.AdjustWallJambs)
                        {
                            AdjustVerticalAtTopAndBottom(oElevation, vertical, assemblyCut, ptJoint2, pEndAdjFlg, pVerticalAdjustment,
                                pBottomVerticalAdjustment);
                        }
                    }


                    // The first piece of such a jamb is stretched down to 0 by making its length
                    // equal its top Y. The vertical's Y and BottomCaulkJoint are also set to 0 in
                    // the shared metadata, so any later reader sees the jamb starting at 0.
                    if (VerticalIsADoorJambThatShouldNotSitOnSubsill(i, oElevation) && k == 1)
                    {
                        vertical.BottomCaulkJoint = 0;
                        vertical.Y = 0;
                        assemblyCut.LengthY = assemblyCut.TopLeftY;
                    }

                    // Pieces after the first get "/2", "/3" and so on, while the first keeps the
                    // plain label.
                    if (k > 1) assemblyCut.Label += "/" + k.ToString();
                    // A flat piece with no positive length is dropped without advancing k. The
                    // start has already moved, so the next pass continues above it.
                    if (assemblyCut.LengthY <= 0 && assemblyCut.Slope == 0)
                    {
                        oElevation.AssemblyCuts.RemoveAt(oElevation.AssemblyCuts.Count - 1);
                        continue;
                    }
                    k++;
                }
            }
        }



        /// <summary>
        /// Same test as VerticalIsAJamb: only the two outer verticals are wall jambs.
        /// </summary>
        private static bool IsAWallJamb(Elevation oElevation, int verticalNumber)
        {
            return (verticalNumber == 0 || verticalNumber == oElevation.NumberOfPanels);
        }

        /// <summary>
        /// The top is extended only on a top piece when wall jambs cut the head but stop on the
        /// head receptor. The bottom is extended only on a bottom piece when wall jambs cut the
        /// sill but stop on the sill receptor, and no door subframe next to the vertical runs
        /// through the receptor.
        /// </summary>
        private static void AdjustVerticalAtTopAndBottom(Elevation elevation, MetaVertical vertical, AssemblyCut assemblyCut, bool cutIsAtTop, bool cutIsAtBottom, double topAdjustment,
            double bottomAdjustment)
        {
            if (cutIsAtTop)
            {
                if (elevation.Frame.WallJambsInterruptHead && !elevation.Frame.WallJambsInterruptHeadReceptor)
                {
                    assemblyCut.TopLeftY += topAdjustment;
                    assemblyCut.LengthY += topAdjustment;
                }
            }
            if (cutIsAtBottom)
            {
                if (!VerticalIsAttachedToADoorSubframeThatRunsThroughTheReceptor(elevation, vertical))
                {
                    if (elevation.Frame.WallJambsInterruptSill && !elevation.Frame.WallJambsInterruptSillReceptor)
                    {
                        assemblyCut.LengthY += bottomAdjustment;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false at once unless door jambs run through the sill receptor. The vertical's
        /// index is found by IndexOf. The right-panel check is skipped for the last vertical and
        /// the left-panel check for the first, so the panel lookups stay in range.
        /// </summary>
        private static bool VerticalIsAttachedToADoorSubframeThatRunsThroughTheReceptor(Elevation elevation, MetaVertical vertical)
        {
            if (!elevation.Frame.DoorJambsInterruptSillReceptor) return false;
            var verticalNumber = elevation.Metadata.Verticals.IndexOf(vertical);
            if (verticalNumber != elevation.NumberOfPanels && PanelToTheRightHasADoorSubframe(elevation, verticalNumber))
                return true;
            if (verticalNumber != 0 && PanelToTheLeftHasADoorSubframe(elevation, verticalNumber))
                return true;
            return false;
        }

        private static bool PanelToTheRightHasADoorSubframe(Elevation elevation, int verticalNumber)
        {
            var panel = elevation.Metadata.Panels[verticalNumber];
            return panel.HasDoorFrame && panel.DoorFrame.IsSubFrame;
        }

        private static bool PanelToTheLeftHasADoorSubframe(Elevation elevation, int verticalNumber)
        {
            var panel = elevation.Metadata.Panels[verticalNumber - 1];
            return panel.HasDoorFrame && panel.DoorFrame.IsSubFrame;
        }

        /// <summary>
        /// Defaults to "v" plus the number, part "Vertical", component 4. Wall jambs become
        /// "lj"/"WJamb Left"/5 and "rj"/"WJamb Right"/6. Beside a non-subframe door the label
        /// becomes "dj" plus the number. If DoorFrames has a key equal to this vertical, the door
        /// is in the panel to its left, so this is "DoorJambR"/84, and otherwise "DoorJambL"/81.
        /// Example: vertical 3 with a door in panel 3 gives "dj3", "DoorJambR", 84.
        /// </summary>
        private VerticalCutComponent ResolveVerticalComponentAssignment(Elevation elevation, int verticalNumber)
        {
            string label;
            string assemblyPart;
            int componentId;
            DoorFrame doorFrame = null;

            label = "v" + verticalNumber.ToString();
            assemblyPart = "Vertical";
            componentId = 4;

            if (verticalNumber == 0)
            {
                label = "lj";
                assemblyPart = "WJamb Left";
                componentId = 5;
            }
            else if (verticalNumber == elevation.NumberOfPanels)
            {
                label = "rj";
                assemblyPart = "WJamb Right";
                componentId = 6;
            }

            if (verticalIsNextToAnEntrance[verticalNumber])
            {
                doorFrame = GetDoorFrameNextToVertical(elevation, verticalNumber);
                if (!doorFrame.IsSubFrame)
                {
                    label = "dj" + verticalNumber.ToString();
                    if (elevation.DoorFrames.ContainsKey(verticalNumber))
                    {
                        assemblyPart = "DoorJambR";
                        componentId = 84;
                    }
                    else
                    {
                        assemblyPart = "DoorJambL";
                        componentId = 81;
                    }
                }
                else
                {
                    // A subframe door keeps the ordinary label and component id, and the parts
                    // come from the frame instead of the door.
                    doorFrame = null;
                }
            }


            ComponentPartList componentParts;
            // An "altvert" command on this vertical overrides every other source and sets
            // component id 0. That id later marks the cut as an alternate.
            var alternateComponent = elevation.Commands.FirstOrDefault(c => c.CommandName == "altvert" && c.Panel == verticalNumber);

            if (alternateComponent != null)
            {
                componentId = 0;
                componentParts = alternateComponent.ComponentParts;
            }
            else if (doorFrame != null)
            {
                // If the door or frame has no entry for the component id, componentParts is left
                // at its default of null.
                doorFrame.Components.TryGetValue(componentId, out componentParts);
            }
            else
            {
                elevation.Frame.Components.TryGetValue(componentId, out componentParts);
            }

            return new VerticalCutComponent(label, assemblyPart, doorFrame, componentId, componentParts);
        }


        /// <summary>
        /// Prefers the door in the panel to the right, key n + 1, over the one in the panel to the
        /// left, key n. The second lookup runs without a ContainsKey check.
        /// </summary>
        private static DoorFrame GetDoorFrameNextToVertical(Elevation elevation, int verticalNumber)
        {
            DoorFrame doorFrame;
            var doorFrameKey = verticalNumber + 1;
            if (elevation.DoorFrames.ContainsKey(doorFrameKey))
            {
                doorFrame = elevation.DoorFrames[doorFrameKey];
            }
            else
            {
                doorFrame = elevation.DoorFrames[verticalNumber];
            }
            return doorFrame;
        }

        /// <summary>
        /// A door jamb in a wall-jamb position never sits on the sub-sill. An intermediate one does
        /// not when either neighbouring panel has a bulkhead, or when both neighbours have door
        /// frames.
        /// </summary>
        private bool VerticalIsADoorJambThatShouldNotSitOnSubsill(int verticalNumber, Elevation elevation)
        {
            if (!elevation.Metadata.Verticals[verticalNumber].IsDoorJamb) return false;
            if (verticalNumber == 0) return true;
            if (verticalNumber == elevation.NumberOfPanels) return true;
            var panels = elevation.Metadata.Panels;
            var previousPanel = panels[verticalNumber - 1];
            var nextPanel = panels[verticalNumber];
            if (previousPanel.HasBulkhead || nextPanel.HasBulkhead || (previousPanel.HasDoorFrame && nextPanel.HasDoorFrame)) return true;
            return false;
        }



        /// <summary>
        /// For each subframe door, emits a head and two jambs in that order. The jamb widths are
        /// rounded by Round16th. The head spans the panel width less both jambs, at the door
        /// opening height. Example: panel start 10, width 40 and 2-wide jambs give a head at X 12
        /// of length 36 and a right jamb at X 48. Both jambs run from 0 up to the opening height.
        /// </summary>
        private void CutSubFrames(Elevation elevation)
        {
            double leftJambLength, rightJambLength;
            AssemblyCut assemblyCut = null;

            foreach (var door in elevation.DoorFrames.Values)
            {
                if (!door.IsSubFrame) continue;
                leftJambLength = Round16th(elevation, door.LeftJambProfile);
                rightJambLength = Round16th(elevation, door.RightJambProfile);

                // Head
                AddCutPart2(ref assemblyCut, elevation, "DoorHead", door.HeadProfile, 0);
                assemblyCut.Label = "dh" + door.Panel.ToString();
                assemblyCut.LeftX = g_pPanBeginX[door.Panel] + leftJambLength;
                assemblyCut.LengthX = g_pPanelWidth[door.Panel] - leftJambLength - rightJambLength;
                // total width of subframe - jambs
                assemblyCut.TopLeftY = doorOpeningHeight[door.Panel];
                assemblyCut.PanelNumber = door.Panel;

                // Left jamb
                AddCutPart2(ref assemblyCut, elevation, "DoorJambL", leftJambLength, 0);
                assemblyCut.Label = "djL" + door.Panel.ToString();
                assemblyCut.LengthY = doorOpeningHeight[door.Panel];
                assemblyCut.TopLeftY = doorOpeningHeight[door.Panel];
                assemblyCut.LeftX = g_pPanBeginX[door.Panel];
                // The left jamb is numbered with the panel to the door's left, the right jamb with
                // the door's own panel.
                assemblyCut.PanelNumber = door.Panel - 1;

                // Right jamb
                AddCutPart2(ref assemblyCut, elevation, "DoorJambR", rightJambLength, 0);
                assemblyCut.Label = "djR" + door.Panel.ToString();
                assemblyCut.LengthY = doorOpeningHeight[door.Panel];
                assemblyCut.TopLeftY = doorOpeningHeight[door.Panel];
                assemblyCut.LeftX = g_pPanBeginX[door.Panel] + g_pPanelWidth[door.Panel] - rightJambLength;
                assemblyCut.PanelNumber = door.Panel;
            }
        }


        /// <summary>
        /// Only splices strictly between the two Ys count, and the lowest one wins. Example:
        /// splices at 50, 80 and 120 with a range of 40 to 100 give 50, and no splice inside gives
        /// 100.
        /// </summary>
        private double GetNextSplice(List<SpliceCommand> splices, double startY, double endY)
        {
            var nextSplice = endY;
            foreach (var splice in splices)
            {
                var location = splice.Position;
                if (location > startY && location < endY)
                {
                    nextSplice = Math.Min(location, nextSplice);
                }
            }
            return nextSplice;
        }

        /// <summary>
        /// Walks panels 1..NumberOfPanels and skips door panels. A sill may span several panels
        /// when a low window crosses them, and may be split into pieces by a "Split" command. The
        /// outer index can be advanced past panels that a spanning window already covered.
        /// </summary>
        private void CutSills(Elevation elevation)
        {
            int i;
            FramingSystem eFrSys;
            AssemblyCut assemblyCut = null;
            int iSplIndex = 0;
            VerticalList verticals = elevation.Metadata.Verticals;
            PanelList panels = elevation.Metadata.Panels;

            eFrSys = elevation.Frame;
            for (int panelIdx = 1; panelIdx <= elevation.NumberOfPanels; panelIdx++)
            {
                var firstPanelNumber = 0;
                var lastPanelNumber = 0;
                double endX = 0; double startX = 0;
                var spliced = false; MetaWindow pWin = null;
                var panel = panels[panelIdx - 1];
                if (!panel.HasDoorFrame)
                {
                    firstPanelNumber = panelIdx;
                    lastPanelNumber = panelIdx;
                    foreach (var window in panel.Windows)
                    {
                        // A window whose bottom horizontal sits within the sill-plus-receptor
                        // height of the panel widens the sill to the window's first..last panels.
                        // When several windows qualify, the last one in the list wins.
                        if (window.BottomHorizontal.Y <= panel.Y + eFrSys.SillProfile + eFrSys.SillReceptorProfile)
                        {
                            firstPanelNumber = window.Panel;
                            lastPanelNumber = window.EndPanel;
                            pWin = window;
                        }
                    }
                    var firstPanel = panels[firstPanelNumber - 1];
                    var lastPanel = panels[lastPanelNumber - 1];
                    // The sill runs between the left vertical of its first panel and the right
                    // vertical of its last panel.
                    var rightVertical = verticals[lastPanelNumber];
                    var leftVertical = verticals[firstPanelNumber - 1];
                    // With a low window, a sill is cut only when the window's bottom horizontal
                    // has ComponentType 2.
                    if (pWin == null || pWin.BottomHorizontal.ComponentType == 2)
                    {
                        foreach (ElevationCommand command in elevation.Commands)
                        {
                            // Only a "Split" command covering the whole sill span, and placed no
                            // higher than the sill top, splits the sill. Its Index picks the row
                            // of the split tables.
                            if (command.CommandName == "Split" && command.Panel <= firstPanelNumber && command.EndPanel >= lastPanelNumber)
                            {
                                if (command.Y <= panelBottomY[panelIdx] + eFrSys.SillReceptorProfile + eFrSys.SillProfile)
                                {
                                    spliced = true;
                                    iSplIndex = command.Index;
                                    break;
                                }
                            }
                        }
                        // The sill begins under a left vertical that does not interrupt it, and
                        // otherwise at the panel edge.
                        if (!VerticalInterruptsSill(elevation, firstPanelNumber - 1))
                        {
                            startX = leftVertical.X;
                        }
                        else
                        {
                            startX = panel.X;
                        }
                        List<double> pPartLenAry = null;
                        var p_Splices = 0;
                        if (spliced == true)
                        {
                            p_Splices = iHorzSplNum[panelIdx, iSplIndex];
                            var rtVRtDist = lastPanel.X + lastPanel.Width;
                            // The opening widths come from the span's full width, the gap recorded
                            // for this split and the number of splits. The first width sizes the
                            // first piece.
                            pPartLenAry = CalculateWidthsOfSplitPanelOpenings(rtVRtDist - firstPanel.X, pHorzSplHt[panelIdx, iSplIndex],
                                p_Splices, elevation.Settings.Precision);
                            var pOpenLen = pPartLenAry[0];

                            // Adjust first panel width if the left vertical does not interrupt the sill or is mitered
                            if (!VerticalInterruptsSill(elevation, firstPanelNumber - 1) || VerticalIsMiteredAtTheSill(elevation, firstPanelNumber - 1))
                            {
                                // When the left vertical does not cut through the sill, or meets
                                // it in a miter, the first piece is lengthened by
                                // verticals[panelIdx - 1].Profile.
                                pOpenLen += verticals[panelIdx - 1].Profile;
                            }
                            endX = startX + pOpenLen;
                        }
                        else
                        {
                            p_Splices = 0;
                            endX = lastPanel.X + lastPanel.Width;
                        }

                        // A qualifying low window sets the sill's bottom at its Y. Otherwise the
                        // sill sits on the first panel's bottom plus the receptor depth.
                        double pBottom = pWin != null ? pWin.Y : (panelBottomY[firstPanelNumber] + elevation.Frame.SillReceptorProfile);
                        // Emits p_Splices + 1 pieces, so an unsplit sill is a single piece.
                        for (i = 0; i <= p_Splices; i++)
                        {
                            AddCutPart2(ref assemblyCut, elevation, "Sill", elevation.Frame.SillProfile, 0);
                            assemblyCut.Label = "sl" + Convert.ToString(panelIdx);
                            // Pieces get an "s1", "s2"... suffix only when a split was found.
                            if (iSplIndex > 0) assemblyCut.Label = assemblyCut.Label + ("s" + Convert.ToString(i + 1));


                            // Only the last piece reaches the right vertical. It extends under the
                            // vertical when mitered, also setting the miter, or when the vertical
                            // does not interrupt the sill.
                            if (i == p_Splices)
                            {
                                if (VerticalIsMiteredAtTheSill(elevation, lastPanelNumber))
                                {
                                    assemblyCut.MiterBottomRight = rightVertical.Profile;
                                    endX += rightVertical.Profile;
                                }
                                else if (!VerticalInterruptsSill(elevation, lastPanelNumber))
                                {
                                    endX += rightVertical.Profile;
                                }
                            }

                            // Only the first piece can be mitered on the left. The start moves
                            // left by the vertical's depth so the miter runs under it.
                            if (i == 0)
                            {
                                if (VerticalIsMiteredAtTheSill(elevation, firstPanelNumber - 1))
                                {
                                    assemblyCut.MiterBottomLeft = leftVertical.Profile;
                                    startX -= leftVertical.Profile;
                                }
                            }

                            assemblyCut.TopLeftY = pBottom + elevation.Frame.SillProfile;
                            assemblyCut.LeftX = startX;
                            assemblyCut.LengthX = endX - startX;
                            assemblyCut.PanelNumber = panelIdx;
                            // The next piece starts after the split gap and takes the next opening
                            // width. Example: a first piece ending at 60 with a gap of 1 and a
                            // next width of 30 gives 61 to 91.
                            if (iSplIndex > 0 && i < p_Splices)
                            {
                                startX = endX + pHorzSplHt[panelIdx, iSplIndex];
                                endX = startX + pPartLenAry[i + 1];
                            }
                        }

                        // Even though we assume that lastPanel is the last panel visited in the panel loop,
                        // we have to increment the panel manually to accommodate changes in sill height.
                        if (pWin != null)
                        {
                            // A panel whose bottom plus receptor lies below the window's Y is not
                            // covered by this sill. panelIdx is left one short of it, so the outer
                            // loop's increment visits that panel next. Panels that pass are
                            // consumed.
                            for (var j1 = panelIdx + 1; j1 <= pWin.EndPanel; j1++)
                            {
                                if (pWin.Y > panelBottomY[j1] + eFrSys.SillReceptorProfile)
                                {
                                    panelIdx = j1 - 1;
                                    break;
                                }

                                panelIdx = j1;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns at once when the frame has neither a sill receptor nor a component 9 entry.
        /// </summary>
        private void CutSubSills2(Elevation elevation, PartDictionary jobParts)
        {
            var framingSystem = elevation.Frame;
            bool cutSillCoverArray = framingSystem.Components.ContainsKey(9);
            if (!framingSystem.HasSillReceptor && !cutSillCoverArray)
            {
                return;
            }

            bool wallJamsInterruptSillReceptor = framingSystem.WallJambsInterruptSillReceptor;

            PanelList panels = elevation.Metadata.Panels;
            for (int panelIdx = 0; panelIdx < panels.Count - 1; panelIdx++)
            {
                var panel = panels[panelIdx];

                double nextPanelBottomY = panels[panelIdx + 1].Y;
                double currentPanelBottomY = panel.Y;
            }
        }

        //    // Cut any sill covers or sill subframes
        //    // Parameter the Elevation piece by piece
        //    // from left wall jamb to right wall jamb.
        //    // Check all panels from the light side to
        //    // the right side... if no vert then do nothing.
        //    // If a vert then if the sill should be cut
        //    // if so then do it and check for a subsill and
        //    // do that if needed.
        //    // Note: Start at 1 because we want the end of sills
        //    //       but not the start of sills on wall jambs
        private void CutSubSills(Elevation oElevation, FendeVio.Entities.PartDictionary dJobParts)
        {
            // Cuts a "SubSill" run of receptor depth and a "SillCover" run of sill-plus-receptor
            // height. Each run ends at a vertical that cuts through the sill, and each is split
            // into pieces no longer than the longest stock of component 10 or component 9. The
            // run's start is reset only after such a vertical, so a vertical that does not cut the
            // sill is run over by one long run.
            bool blnSillCovr;
            double pPartEnd = 0;
            FramingSystem eFrSys; // framing system for current elevation
            FendeVio.Entities.AssemblyCut oAll = null;
            int i; //panel counter index; counter
            double pPartStart = 0, pXStart = 0, pSubSillEnd;
            double pYBegin; // panel height variables
            double pMaxLen, pPcLen; // max part length, length of current subsill peice
            eFrSys = oElevation.Frame;
            PanelList panels = oElevation.Metadata.Panels;
            VerticalList verticals = oElevation.Metadata.Verticals;

            //Exit if no components defined for subsill AND sillsubframe

            MetaVertical vertical = verticals[0];

            blnSillCovr = eFrSys.Components.ContainsKey(9);
            if (!eFrSys.HasSillReceptor && !blnSillCovr)
            {
                return;
            }
            // The first run begins on the first panel's bottom at the left jamb's X, or at its
            // right face when the jamb runs through the receptor. The cover always starts at that
            // right face.
            pYBegin = panelBottomY[1];
            pXStart = vertical.X;
            if (eFrSys.WallJambsInterruptSillReceptor)
            {
                pXStart = vertical.X + vertical.Profile;
            }
            if (blnSillCovr)
            {
                pPartStart = vertical.X + vertical.Profile;
            }
            for (i = 1; i <= oElevation.NumberOfPanels; i++)
            {
                MetaPanel panel = panels[i - 1];
                vertical = verticals[i];
                // Vertical i ends a run when its start cut is "All" or its start pass is not
                // "Eql". It must also have no window, or a window whose bottom lies above the
                // vertical's start. The | operators evaluate both sides.
                if ((sStartCut[i] == "All" | sStartPass[i] != "Eql") && (iVertWindow[i] == 0 | windowBottomY[iVertWindow[i]] > pVertStartY[i]))
                {
                    // The cover always ends at the panel's right edge. The sub-sill may extend
                    // under the vertical: at the last vertical when wall jambs stop on the
                    // receptor, and elsewhere when the next panel's bottom, less its caulk joint,
                    // is higher, or equal with no door frame that runs through the receptor.
                    pPartEnd = pSubSillEnd = panel.X + panel.Width;
                    if (i == oElevation.NumberOfPanels)
                    {
                        if (!eFrSys.WallJambsInterruptSillReceptor)
                        {
                            pSubSillEnd += vertical.Profile;
                        }
                    }
                    else
                    {
                        MetaPanel nextPanel = panels[i];
                        if (nextPanel.Y - nextPanel.BottomCaulkJoint > panel.Y - panel.BottomCaulkJoint)
                        {
                            pSubSillEnd += vertical.Profile;
                        }
                        else if (!(nextPanel.Y - nextPanel.BottomCaulkJoint < panel.Y - panel.BottomCaulkJoint))
                        {
                            if (nextPanel.HasDoorFrame)
                            {
                                if (!eFrSys.DoorJambsInterruptSillReceptor)
                                {
                                    pSubSillEnd += vertical.Profile;
                                }
                            }
                            else
                            {
                                pSubSillEnd += vertical.Profile;
                            }
                        }
                    }
                    // A start pass of "Lft" emits nothing for this run, but the start is still
                    // moved past the vertical below.
                    if (sStartPass[i] != "Lft")
                    {
                        if (eFrSys.HasSillReceptor)
                        {
                            bool fInit = false;
                            double totalLength = pSubSillEnd - pXStart;
                            int j = 1;
                            pPcLen = 0;
                            FendeVio.Entities.ComponentPartList sillCover = null;
                            oElevation.Frame.Components.TryGetValue(10, out sillCover);
                            // The sub-sill length limit comes from component 10.
                            pMaxLen = GetLongestStockLengthInComponent(oElevation.Settings.AddToStockLength, sillCover, dJobParts);
                            while (!fInit)
                            {
                                // Example: a run of 300 with a limit of 120 gives pieces of 120,
                                // 120 and 60. A limit of 0 gives one piece of the full run, and
                                // one piece is emitted even when the run length is zero or less.
                                if (totalLength > pMaxLen && pMaxLen != 0)
                                {
                                    pPcLen = pMaxLen;
                                    totalLength -= pMaxLen;
                                }
                                else
                                {
                                    pPcLen = totalLength;
                                    fInit = true;
                                }

                                AddCutPart2(ref oAll, oElevation, "SubSill", oElevation.Frame.SillReceptorProfile, 0);
                                // The first piece is labelled "ss" plus the vertical number, and
                                // later ones add "#2", "#3" and so on.
                                if (j > 1)
                                {
                                    oAll.Label = "ss" + System.Convert.ToString(i) + "#" + Convert.ToString((j));
                                }
                                else
                                {
                                    oAll.Label = "ss" + System.Convert.ToString(i);
                                }

                                // The top of the sub-sill is one receptor depth above the run's
                                // bottom.
                                oAll.TopLeftY = pYBegin + oElevation.Frame.SillReceptorProfile;
                                oAll.LeftX = pXStart;
                                oAll.LengthX = pPcLen;
                                oAll.PanelNumber = i;
                                j++;
                                pXStart = pXStart + pPcLen;
                            }
                        }
                        if (blnSillCovr)
                        {
                            bool fInit = false;
                            // The cover run spans from pPartStart to the panel's right edge. Its
                            // length limit comes from component 9, and it is split the same way as
                            // the sub-sill.
                            double pPartLength = pPartEnd - pPartStart;
                            pXStart = pPartStart;
                            int j = 1;
                            FendeVio.Entities.ComponentPartList sillReceptorCover = null;
                            oElevation.Frame.Components.TryGetValue(9, out sillReceptorCover);
                            pMaxLen = GetLongestStockLengthInComponent(oElevation.Settings.AddToStockLength, sillReceptorCover, dJobParts);

                            while (!fInit)
                            {
                                if (pPartLength > pMaxLen && pMaxLen != 0)
                                {
                                    pPcLen = pMaxLen;
                                    pPartLength -= pMaxLen;
                                }
                                else
                                {
                                    pPcLen = pPartLength;
                                    fInit = true;
                                }

                                double heightCombinedSillAndReceptor = oElevation.Frame.SillProfile + oElevation.Frame.SillReceptorProfile;
                                AddCutPart2(ref oAll, oElevation, "SillCover", heightCombinedSillAndReceptor, 0);
                                if (j > 1)
                                {
                                    oAll.Label = "sc" + System.Convert.ToString(i) + "#" + Convert.ToString((j));
                                }
                                else
                                {
                                    oAll.Label = "sc" + System.Convert.ToString(i);
                                }

                                // The cover's top sits the full sill-plus-receptor height above
                                // the run's bottom.
                                oAll.TopLeftY = pYBegin + heightCombinedSillAndReceptor;
                                oAll.LeftX = pXStart;
                                oAll.LengthX = pPcLen;
                                oAll.PanelNumber = i;
                                j++;
                                pXStart = pXStart + pPcLen;
                            }
                        }
                    }
                    // The next run starts on the following panel's bottom at this panel's right
                    // edge. It moves past the vertical when that vertical cuts fully through
                    // ("All") or its pass is "Int".
                    pYBegin = panelBottomY[i + 1];
                    pXStart = g_pPanBeginX[i] + g_pPanelWidth[i];
                    if (sStartCut[i] == "All" | sStartPass[i] == "Int")
                    {
                        pXStart += vertical.Profile;
                    }

                    // After a door panel, the next run starts at the door panel's right edge when
                    // the next panel has no bulkhead and door jambs stop on the receptor.
                    // Otherwise it starts at the next panel's X.
                    if (panel.HasDoorFrame && i != oElevation.NumberOfPanels)
                    {
                        MetaPanel nextPanel = panels[i];
                        if (!nextPanel.HasBulkhead && !eFrSys.DoorJambsInterruptSillReceptor)
                        {
                            pXStart = panel.X + panel.Width;
                        }
                        else
                        {
                            pXStart = nextPanel.X;
                        }
                    }

                    pPartStart = g_pPanBeginX[i] + g_pPanelWidth[i];
                    if (sStartCut[i] == "All" | sStartPass[i] == "Int")
                    {
                        pPartStart += vertical.Profile;
                    }
                }
            }
        }
        private bool VerticalIsAJamb(Elevation oElevation, int i)
        {
            return (i == 0 || i == oElevation.NumberOfPanels);
        }

        private bool VerticalInterruptsHead(Elevation oElevation, int i)
        {
            // Intermediate verticals always interrupt the head. Wall jambs interrupt it when the
            // frame says so or when they border a door.
            return !VerticalIsAJamb(oElevation, i) || oElevation.Frame.WallJambsInterruptHead || verticalIsNextToAnEntrance[i];
        }

        private bool VerticalInterruptsSill(Elevation oElevation, int i)
        {
            // Follows the same rule as for the head, using the frame's sill flag.
            return !VerticalIsAJamb(oElevation, i) || oElevation.Frame.WallJambsInterruptSill || verticalIsNextToAnEntrance[i];
        }

        private bool VerticalIsMiteredAtTop(Elevation oElevation, int i)
        {
            return oElevation.Metadata.Verticals[i].TopIsMitered;
        }

        private bool VerticalIsMiteredAtTheSill(Elevation oElevation, int i)
        {
            return oElevation.Metadata.Verticals[i].BottomIsMitered;
        }

    }
}
