/*
 * Turns each panel's split records into vertical split-mullion cuts, then rolls an elevation's
 * cuts up into counts, lineal length, perimeters and areas. CutVerticalSplitMullions creates each
 * mullion through AddCutPart2, which appends a new AssemblyCut to elevation.AssemblyCuts. It then
 * breaks any mullion longer than the longest stock length, or crossing a splice, into stacked
 * pieces. CalcTotals first calls four helpers that reset and seed the door, row, frame-area and
 * frame-perimeter totals, then adds per-cut amounts for cuts whose Visibility is -1. Several
 * methods read class-level arrays indexed by 1-based panel number, such as g_pPanelWidth,
 * pPanAngle, pVertFinalY and g_pPanFinalY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Utilities;
using System.Threading;
using FendeVio.Entities;

namespace FendeVio.Services
{
    public partial class Nortetro : INortetroService
    {
        #region Split Vertical Cut

        /// <summary>
        /// Works through every split of every panel and adds one or more cuts per mullion, so
        /// elevation.AssemblyCuts grows as it runs.
        /// </summary>
        private void CutVerticalSplitMullions(Elevation elevation, PartDictionary dJobParts)
        {
            int c;
            double d;
            bool e;
            double f;
            double g;
            FramingSystem framingSystem;
            double h;
            double j = 0;
            double l;
            AssemblyCut cutPiece = null;
            framingSystem = elevation.Frame;
            string t;
            PanelList panels = elevation.Metadata.Panels;
            VerticalList verticals = elevation.Metadata.Verticals;
            ComponentPartList d3xParts;
            elevation.Frame.Components.TryGetValue(4, out d3xParts);
            // h is the longest stock length among the parts of the component list stored under key
            // 4, with the AddToStockLength setting applied; no single piece cut below may be
            // longer.
            h = GetLongestStockLengthInComponent(elevation.Settings.AddToStockLength, d3xParts, dJobParts);
            foreach (MetaPanel p in panels)
            {
                foreach (MetaSplit s in p.Splits)
                {
                    MetaWindow win = null;
                    bool skip = false;

                    // A window matches the split when both its bottom and top horizontal Y values
                    // are equal to the split's. When several windows match, win ends up as the
                    // last one without a split, and each of them gets its Split set to s.
                    foreach (MetaWindow w in p.Windows)
                    {
                        if (w.BottomHorizontal.Y == s.BottomHorizontal.Y && w.TopHorizontal.Y == s.TopHorizontal.Y)
                        {
                            if (w.ContainsSplit == false)
                            {
                                win = w;
                                win.Split = s;
                            }
                            else
                            {
                                // A matching window that already contains a split makes the whole
                                // split skipped, even if an earlier window in the loop was already
                                // linked to it.
                                skip = true;
                                break;
                            }
                        }
                    }

                    if (skip)
                    {
                        continue;
                    }
                    // The running X starts at the panel's left edge, or at the window's first
                    // panel when the split spans a window.
                    double currentPanelLeftX = p.X;
                    List<double> widths = null;
                    if (win != null)
                    {
                        // Window panel numbers are 1-based, hence the -1. The span runs from the
                        // start panel's X to the end panel's RightX, so the openings are spread
                        // across every panel the window covers.
                        double spanRightX = panels[win.EndPanel - 1].RightX;
                        double spanLeftX = currentPanelLeftX = panels[win.Panel - 1].X;

                        widths = CalculateWidthsOfSplitPanelOpenings((spanRightX - spanLeftX), s.Profile, s.Quantity, elevation.Settings.Precision);
                    }
                    else
                    {
                        widths = CalculateWidthsOfSplitPanelOpenings(p.Width, s.Profile, s.Quantity, elevation.Settings.Precision);
                    }

                    // Each mullion's LeftX is the running X advanced by the width of opening k.
                    // The running X then moves past the mullion's profile at the end of the
                    // iteration. Example: span left 0, widths 30 and 30, profile 2 gives LeftX 30
                    // for the first mullion and 62 for the second.
                    for (int k = 1; k <= s.Quantity; k++)
                    {
                        AddCutPart2(ref cutPiece, elevation, "Split", s.Profile, 0);
                        cutPiece.Label = "s" + s.CommandIndex + "p" + p.Number + "#" + (k);
                        double size = widths[k - 1];
                        currentPanelLeftX += size;
                        cutPiece.LeftX = currentPanelLeftX;
                        double slope = p.Slope;
                        // Only a split that ends at the panel's topmost glass horizontal reaches
                        // the head, so only it follows the slope or the head adjustment.
                        if (s.TopHorizontal == p.GlassHorizontals.Last())
                        {
                            if (slope != 0)
                            {
                                // The rise is measured from the panel's left X to this mullion.
                                // Example: slope 0.1 with the mullion 30 in gives a rise of 3
                                // above the horizontal's Y, plus the profile term.
                                double slopeHoriz = slope * (currentPanelLeftX - p.X);
                                double slopeVert = s.TopHorizontal.Profile * CalvobexMath.Hipo(slope);
                                cutPiece.TopLeftY = s.TopHorizontal.Y + slopeHoriz + slopeVert;
                                cutPiece.Slope = pPanAngle[p.Number];
                            }
                            else
                            {
                                // On a flat head the top snaps to the rounded TopY of the
                                // horizontal and is raised by the frame's head adjustment.
                                cutPiece.TopLeftY = Round16th(elevation, (s.TopHorizontal.TopY)) + elevation.Frame.VerticalAdjustmentAtHead;
                                cutPiece.LengthY += elevation.Frame.VerticalAdjustmentAtHead;
                            }
                        }
                        else
                        {
                            cutPiece.TopLeftY = Round16th(elevation, s.TopHorizontal.Y);
                        }
                        // At the bottom glass horizontal of a panel without a door frame, the
                        // length runs down to the horizontal's Y rather than its TopY. It can also
                        // extend by the sill receptor allowance.
                        if (s.BottomHorizontal == p.GlassHorizontals.First() && !p.HasDoorFrame)
                        {
                            // The allowance is the receptor profile minus its trim, and applies
                            // only when the frame both adjusts verticals and has a sill receptor.
                            // VerticalTrimAtSillReceptor.Value is read only in that case, and
                            // throws if it has no value there.
                            double sillReceptorCut = elevation.Frame.AdjustVerticals && elevation.Frame.HasSillReceptor ? elevation.Frame.SillReceptorProfile - elevation.Frame.VerticalTrimAtSillReceptor.Value : 0;

                            cutPiece.LengthY = (cutPiece.TopLeftY - s.BottomHorizontal.Y) + sillReceptorCut;
                        }
                        else
                        {
                            cutPiece.LengthY = (cutPiece.TopLeftY - s.BottomHorizontal.TopY);
                        }

                        // When the panel lies inside an arch's panel range, the arch recomputes
                        // both the top and the length, replacing the values set above. If several
                        // arches cover the panel, the last one wins.
                        if (s.TopHorizontal == p.GlassHorizontals.Last())
                        {
                            foreach (MetaArch arch in elevation.Metadata.Arches)
                            {
                                if (p.Number >= arch.StartPanel && p.Number <= arch.EndPanel)
                                {
                                    double pVertFinalYAtPanel = pVertFinalY[arch.StartPanel - 1];
                                    double arcRenderHeight = arch.Height;
                                    // The arch chord spans from the outer edge of the start
                                    // panel's left vertical to the outer edge of the end panel's
                                    // right vertical.
                                    double pLeftStockEdge = g_pPanBeginX[arch.StartPanel] - verticals[arch.StartPanel - 1].Profile;
                                    double pRightStockEdge = g_pPanBeginX[arch.EndPanel] + g_pPanelWidth[arch.EndPanel] + verticals[arch.EndPanel].Profile;
                                    double pCircleCenterX = (pLeftStockEdge + pRightStockEdge) / 2.0;
                                    double halfSpan = (pRightStockEdge - pLeftStockEdge) / 2.0;
                                    // The radius comes from the chord half-span and the rise.
                                    // Example: half-span 60 and height 20 give (3600 + 400) / 40 =
                                    // 100. Radius and height are then both reduced by the head and
                                    // head receptor profiles.
                                    double radius = (halfSpan * halfSpan + arcRenderHeight * arcRenderHeight) / (2 * arcRenderHeight);
                                    radius = radius - framingSystem.HeadProfile - framingSystem.HeadReceptorProfile;
                                    arcRenderHeight = arcRenderHeight - framingSystem.HeadProfile - framingSystem.HeadReceptorProfile;
                                    double newSize;
                                    double horizontalDistance = pCircleCenterX - currentPanelLeftX;
                                    // Within one profile of the centre the mullion takes the full
                                    // radius. Left of centre, the distance is reduced by the
                                    // profile so the mullion's right edge is measured. Right of
                                    // centre, its LeftX already faces the centre.
                                    if (Math.Abs(horizontalDistance) < s.Profile)
                                    {
                                        newSize = radius;
                                    }
                                    else if (horizontalDistance > 0)
                                    {
                                        horizontalDistance -= s.Profile;
                                        newSize = Math.Sqrt(radius * radius - horizontalDistance * horizontalDistance);
                                    }
                                    else
                                    {
                                        newSize = Math.Sqrt((radius * radius) - (horizontalDistance * horizontalDistance));
                                    }
                                    // adjust is the arc's height above the chord at this X.
                                    // Example: with radius 100 and height 20 (no head profiles),
                                    // the centre gives 100 - 80 = 20, and a distance of 60 gives
                                    // sqrt(10000 - 3600) - 80 = 0.
                                    double adjust = newSize - (radius - arcRenderHeight);
                                    cutPiece.TopLeftY = Round16th(elevation, pVertFinalYAtPanel + adjust);
                                    // The length runs from the arch start's final vertical Y down
                                    // to the top of the bottom glass horizontal recorded for this
                                    // split, then gains the arc adjustment.
                                    cutPiece.LengthY = pVertFinalYAtPanel - (g_pGlassHorizontalStartY[p.Number, iSplitBottHoz[p.Number, s.CommandIndex]] + g_pGlassHorizontalProfile[p.Number, iSplitBottHoz[p.Number, s.CommandIndex]]);
                                    cutPiece.LengthY = cutPiece.LengthY + adjust;
                                }
                            }
                        }

                        cutPiece.PanelNumber = p.Number;
                        e = false;
                        c = 1;

                        // t, d, f and g hold the label, slope, bottom Y and top Y of the whole
                        // mullion before the splice loop starts rewriting cutPiece.
                        t = cutPiece.Label;
                        d = cutPiece.Slope;
                        f = cutPiece.TopLeftY - cutPiece.LengthY;
                        g = cutPiece.TopLeftY;

                        // These fields are copied into every extra piece, because each later piece
                        // is a new AssemblyCut rather than a copy of the first.
                        string cutPieceMaterial = cutPiece.Material;
                        string cutPiecePartType = cutPiece.PartType;
                        bool cutPieceIsAlternate = cutPiece.IsAlternate;
                        Int16 cutPieceHorizontalType = cutPiece.HorizontalType;
                        double cutPieceLeftX = cutPiece.LeftX;
                        double cutPieceLengthX = cutPiece.LengthX;
                        double cutPieceProfile = cutPiece.Profile;
                        int cutPiecePanelNumber = cutPiece.PanelNumber;
                        int cutPieceRowNumber = cutPiece.RowNumber;
                        Int16 cutPieceVisibility = cutPiece.Visibility;

                        // Each pass cuts one piece from j upward until the top g is reached.
                        // Example: bottom 0, top 300, h 144, no splices gives 0-144, 144-288 and
                        // 288-300, labelled t, t-2 and t-3.
                        while (!e)
                        {
                            if (c > 1)
                            {
                                cutPiece = new AssemblyCut();
                                elevation.AssemblyCuts.Add(cutPiece);
                                cutPiece.JobId = elevation.JobId;
                                cutPiece.ElevationId = elevation.Id;
                                cutPiece.Label = t + "-" + c;

                                cutPiece.Material = cutPieceMaterial;
                                cutPiece.PartType = cutPiecePartType;
                                cutPiece.IsAlternate = cutPieceIsAlternate;
                                cutPiece.HorizontalType = cutPieceHorizontalType;
                                cutPiece.LeftX = cutPieceLeftX;
                                cutPiece.LengthX = cutPieceLengthX;
                                cutPiece.Profile = cutPieceProfile;
                                cutPiece.PanelNumber = cutPiecePanelNumber;
                                cutPiece.RowNumber = cutPieceRowNumber;
                                cutPiece.Visibility = cutPieceVisibility;
                            }
                            else
                            {
                                // The first pass reuses the cut made above and starts at the
                                // mullion's bottom. Its slope is cleared so that only the topmost
                                // piece carries it.
                                cutPiece.Slope = 0;
                                j = f;
                            }
                            // A result of 0 is treated as no splice between j and g. The break
                            // then falls one stock length above j, capped at the top.
                            l = GetNextSplice(elevation.Splices, j, g);
                            if (l == 0)
                            {
                                l = h + j;
                                if (l > g)
                                {
                                    l = g;
                                }
                            }
                            // Even with a splice, a piece is never longer than the stock length h.
                            if (l - j > h)
                            {
                                cutPiece.LengthY = h;
                                cutPiece.TopLeftY = h + j;
                            }
                            else if (l >= g)
                            {
                                cutPiece.LengthY = g - j;
                                cutPiece.TopLeftY = g;
                            }
                            else
                            {
                                cutPiece.LengthY = l - j;
                                cutPiece.TopLeftY = l;
                            }
                            // The next piece starts where this one ends. Reaching or passing g
                            // ends the loop.
                            j = cutPiece.TopLeftY;
                            if (cutPiece.TopLeftY >= g)
                            {
                                e = true;
                            }
                            c++;
                        }
                        // The saved slope goes back onto the last piece created, which is the top
                        // one. With a single piece, that is the original cut.
                        cutPiece.Slope = d;
                        // The next opening starts after this mullion's profile width.
                        currentPanelLeftX = currentPanelLeftX + s.Profile;
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a new cut, appends it to the elevation and hands it back through the ref
        /// parameter. A componentTypeId above 0 takes the part type name from ComponentTypes
        /// instead of componentType.
        /// </summary>
        private void AddCutPart2(ref AssemblyCut cutPiece, Elevation elevation, string componentType, double pProfile, int componentTypeId = 0)
        {
            cutPiece = new AssemblyCut();
            elevation.AssemblyCuts.Add(cutPiece);
            cutPiece.Material = MATERIAL_METAL;
            cutPiece.JobId = elevation.JobId;
            cutPiece.ElevationId = elevation.Id;
            if (componentTypeId > 0)
            {
                cutPiece.PartType = ComponentTypes.ComponentTypesById[componentTypeId].Name;
            }
            else
            {
                cutPiece.PartType = componentType;
            }
            cutPiece.Profile = Round16th(elevation, pProfile);

            // The material is chosen from componentType even when the part type came from the id.
            // The case labels match exactly, so the door names are capitalised and the glass names
            // are lower case.
            switch (componentType)
            {
                case "Door Hinge Stile":
                case "Door Lock Stile":
                case "Door Meeting Stile":
                case "Door Top Rail":
                case "Door Mid Rail":
                case "Door Bottom Rail":
                case "Door Vertical Glass Stop":
                case "Door Horizontal Glass Stop":
                    cutPiece.Material = MATERIAL_DOOR_LEAF;
                    break;
                case "door glass":
                case "arch glass":
                case "panel glass":
                case "wind glass":
                case "transom glass":
                    cutPiece.Material = MATERIAL_GLASS;
                    break;
            }
        }

        /// <summary>
        /// Recomputes an elevation's counts and totals from its cuts. It converts lengths and areas
        /// only when at least one cut exists; with no cuts, the values set by the helpers stay
        /// unscaled.
        /// </summary>
        private void CalcTotals(Elevation elevation)
        {

            elevation.GlassCount = 0;
            elevation.CutCount = 0;
            elevation.JointCount = 0;
            elevation.FramePerimeter = 0;
            elevation.GlassPerimeter = 0;
            elevation.DoorPerimeter = 0;
            elevation.LinealTotal = 0;
            double c;
            int panelIndex;
            List<AssemblyCut> cuts = elevation.AssemblyCuts;

            // The helpers must run before the loop. CalculateFrameArea and CalculateTotalPerimeter
            // reset FrameArea and FramePerimeter, which the arch case below adds to.
            this.CalculateFrameArea(elevation);
            this.CalculateDoorTotals(elevation);
            this.CalculateRowCount(elevation);
            this.CalculateTotalPerimeter(elevation);

            if (cuts.Count > 0)
            {
                foreach (AssemblyCut cut in cuts)
                {
                    // Only cuts whose Visibility is -1 add anything to the totals.
                    if (cut.Visibility == -1)
                    {
                        panelIndex = 0;

                        if (cut.PartType == "DoorJambL" |
                            cut.PartType == "DoorJambR" |
                            cut.PartType == "DoorHead")
                        {
                            if (cut.PartType == "DoorJambL")
                            {
                                panelIndex = cut.PanelNumber + 1;
                            }
                            else
                            {
                                panelIndex = cut.PanelNumber;
                            }
                            if (!elevation.DoorFrames[panelIndex].IsSubFrame)
                            {
                                panelIndex = 0;
                            }
                        }

                        // The glass types raise GlassCount. The framing types add to the lineal
                        // total and the cut count.
                        switch (cut.PartType)
                        {
                            case "panel glass":
                            case "wind glass":
                            case "arch glass":
                            case "transom glass":
                            case "door glass":
                                elevation.GlassCount = elevation.GlassCount + 1;
                                break;
                            case "Vertical":
                            case "WJamb Left":
                            case "WJamb Right":
                            case "DoorJambL":
                            case "DoorJambR":
                            case "DoorHead":
                            case "Head":
                            case "SubHead":
                            case "Sill":
                            case "SubSill":
                            case "Horizontal":
                            case "Horizontal 2":
                            case "Horizontal 3":
                            case "Horizontal 4":
                            case "Split":
                            case "Glastop Vert":
                            case "Glastop Horz":
                            case "Arch":
                            case "SubArch":
                                // Glass stops, door jambs and every part type starting with Sub
                                // are counted as cuts but kept out of LinealTotal.
                                if (!cut.PartType.StartsWith("Glastop") && !cut.PartType.StartsWith("DoorJamb") && !cut.PartType.StartsWith("Sub"))
                                {
                                    elevation.LinealTotal = elevation.LinealTotal + cut.LengthY + cut.LengthX;
                                }
                                // Labels containing a slash are left out of CutCount.
                                if (!cut.Label.Contains("/"))
                                {
                                    elevation.CutCount = elevation.CutCount + 1;
                                }
                                break;
                            default:
                                break;
                        }

                        // Trimmed part types that match add two joints each. Verticals, window
                        // jambs and door jambs add none.
                        switch (cut.PartType.Trim())
                        {
                            case "Split":
                                elevation.JointCount = elevation.JointCount + 2;
                                break;
                            case "Head":
                            case "Door Frame Head":
                                elevation.JointCount = elevation.JointCount + 2;
                                break;
                            case "Sill":
                            case "DoorHead":
                            case "Horizontal":
                            case "horizwind":
                            case "Horizontal 2":
                            case "Horizontal 3":
                            case "Horizontal 4":
                                elevation.JointCount = elevation.JointCount + 2;
                                break;
                            case "Vertical":
                            case "WJamb Left":
                            case "WJamb Right":
                            case "DoorJambR":
                            case "DoorJambL":
                                break;
                            default:
                                break;
                        }

                        // Glass adds 2 × (length + width) to the perimeter and length × width to
                        // the area.
                        switch (cut.PartType.Trim())
                        {
                            case "wind glass":
                                elevation.GlassPerimeter = elevation.GlassPerimeter + (2 * cut.LengthY + 2 * cut.LengthX);
                                elevation.GlassArea = elevation.GlassArea + (cut.LengthY * cut.LengthX);
                                break;
                            case "panel glass":
                            case "transom glass":
                            case "arch glass":
                            case "door glass":
                                elevation.GlassPerimeter = elevation.GlassPerimeter + (2 * cut.LengthY + 2 * cut.LengthX);
                                elevation.GlassArea = elevation.GlassArea + (cut.LengthY * cut.LengthX);
                                break;
                            case "Arch":
                                // c becomes atan(r / sqrt(1 - r²)), the arcsine of the
                                // height-to-width ratio r. Example: r = 0.5 gives about 0.5236. A
                                // ratio above 1 makes the square root NaN.
                                c = cut.LengthY / cut.LengthX;
                                c = Math.Atan(c / Math.Sqrt(1 - c * c));
                                elevation.FramePerimeter = elevation.FramePerimeter + (cut.LengthX * (CalvobexMath.PI - (2 * c) - 2 * Math.Cos(c)));
                                elevation.FrameArea = elevation.FrameArea + (cut.LengthX * cut.LengthX * (CalvobexMath.PI / 2 - c - Math.Cos(c) * Math.Sin(c)));
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Areas are divided by 144 and lengths by 12, then rounded with Math.Round's
                // default to-even rule. For example, 1800 / 144 = 12.5 becomes 12.
                elevation.FrameArea = Math.Round(elevation.FrameArea / 144, 0);
                elevation.FramePerimeter = Math.Round(elevation.FramePerimeter / 12, 0);
                elevation.GlassPerimeter = Math.Round(elevation.GlassPerimeter / 12, 0);
                elevation.GlassArea = Math.Round(elevation.GlassArea / 144, 0);
                elevation.DoorPerimeter = Math.Round(elevation.DoorPerimeter / 12, 0);
                elevation.DoorArea = Math.Round(elevation.DoorArea / 144, 0);
            }
        }

        /// <summary>
        /// RowCount is the highest RowNumber among cuts whose PartType equals exactly "horizontal",
        /// plus 2. With no such cut it is 2; a highest row of 3 gives 5.
        /// </summary>
        private void CalculateRowCount(Elevation elevation)
        {
            int rowId = 0;
            int maxRow = 0;
            for (int i = 0; i <= elevation.AssemblyCuts.Count - 1; i++)
            {
                AssemblyCut assemblyCut = elevation.AssemblyCuts[i];

                if (assemblyCut.PartType == "horizontal")
                {
                    rowId = assemblyCut.RowNumber;
                    if (rowId > maxRow)
                    {
                        maxRow = rowId;
                    }
                }
            }
            elevation.RowCount = maxRow + 2;
        }

        /// <summary>
        /// Sums the face area of every panel and vertical, plus caulk strips at both ends, into
        /// FrameArea in raw units that CalcTotals later divides by 144.
        /// </summary>
        private void CalculateFrameArea(Elevation oElevation)
        {
            PanelList panels = oElevation.Metadata.Panels;

            oElevation.FrameArea = 0;

            for (int i = 1; i <= oElevation.NumberOfPanels; i++)
            {
                MetaPanel panel = oElevation.Metadata.Panels[i - 1];
                // The sloped top adds a triangle of width × width × slope / 2. Example: width 40
                // and slope 0.1 give a rise of 4 and an extra 80.
                double slopeVert = panel.Width * panel.Slope;
                double slopeHoriz = slopeVert * panel.Width / 2;
                double basicarea = (panel.TopLeftY - panel.Y + panel.TopCaulkJoint + panel.BottomCaulkJoint) * panel.Width;
                oElevation.FrameArea += (basicarea + slopeHoriz);
            }

            // Each vertical is treated like a narrow panel whose width is its profile.
            foreach (MetaVertical vertical in oElevation.Metadata.Verticals)
            {
                double slopeVert = vertical.Profile * vertical.Slope;
                double slopeHoriz = slopeVert * vertical.Profile / 2;
                double basicarea = (vertical.TopLeftY - vertical.Y + vertical.TopCaulkJoint + vertical.BottomCaulkJoint) * vertical.Profile;
                oElevation.FrameArea += (basicarea + slopeHoriz);
            }

            // Both end strips use the frame's LeftCaulkJoint as their width, times the caulked
            // height of the first or last panel.
            MetaPanel leftPanel = panels[0];
            oElevation.FrameArea += (oElevation.Frame.LeftCaulkJoint * (leftPanel.TopLeftY - leftPanel.Y + leftPanel.TopCaulkJoint + leftPanel.BottomCaulkJoint));

            MetaPanel rightPanel = panels[panels.Count - 1];
            oElevation.FrameArea += (oElevation.Frame.LeftCaulkJoint * (rightPanel.TopLeftY - rightPanel.Y + rightPanel.TopCaulkJoint + rightPanel.BottomCaulkJoint));

        }

        /// <summary>
        /// Builds FramePerimeter from the outer vertical heights, panel widths, door-opening edges,
        /// vertical profiles and the steps between neighbouring panels.
        /// </summary>
        private void CalculateTotalPerimeter(Elevation oElevation)
        {
            oElevation.FramePerimeter = 0;
            int lastPanel = oElevation.NumberOfPanels;
            // Verticals hold one more entry than there are panels, so index 0 is the left end and
            // index NumberOfPanels the right end.
            MetaVertical leftVertical = oElevation.Metadata.Verticals[0];
            MetaVertical rightVertical = oElevation.Metadata.Verticals[lastPanel];
            oElevation.FramePerimeter += (leftVertical.TopLeftY - leftVertical.Y);
            oElevation.FramePerimeter += (rightVertical.TopLeftY - rightVertical.Y) + rightVertical.Profile * rightVertical.Slope;

            for (int k = 1; k <= oElevation.NumberOfPanels; k++)
            {
                // Each panel adds its bottom width plus its top width along the slope, both taken
                // from the 1-based panel arrays.
                oElevation.FramePerimeter = oElevation.FramePerimeter + g_pPanelWidth[k] * (1 + CalvobexMath.Hipo(pPanAngle[k]));
                // A middle panel with a door opening adds the bottom Y of each neighbour whose
                // bottom sits above zero.
                if (k > 1 & k < oElevation.NumberOfPanels && doorOpeningHeight[k] > 0)
                {
                    if (panelBottomY[k + 1] > 0)
                    {
                        oElevation.FramePerimeter = oElevation.FramePerimeter + panelBottomY[k + 1];
                    }
                    if (panelBottomY[k - 1] > 0)
                    {
                        oElevation.FramePerimeter = oElevation.FramePerimeter + panelBottomY[k - 1];
                    }
                }
                // The first panel checks its right neighbour and the last panel its left
                // neighbour, each only when there is more than one panel.
                if (k == 1 && oElevation.NumberOfPanels > 1)
                {
                    if (doorOpeningHeight[1] > 0 && panelBottomY[k + 1] > 0)
                    {
                        oElevation.FramePerimeter = oElevation.FramePerimeter + panelBottomY[k + 1];
                    }
                }
                if (k == oElevation.NumberOfPanels && oElevation.NumberOfPanels > 1)
                {
                    if (doorOpeningHeight[oElevation.NumberOfPanels] > 0 && panelBottomY[oElevation.NumberOfPanels - 1] > 0)
                    {
                        oElevation.FramePerimeter = oElevation.FramePerimeter + panelBottomY[oElevation.NumberOfPanels - 1];
                    }
                }
            }

            // Each vertical adds its profile at the bottom and again along its sloped top.
            foreach (MetaVertical vertical in oElevation.Metadata.Verticals)
            {
                oElevation.FramePerimeter = oElevation.FramePerimeter + vertical.Profile * (1 + CalvobexMath.Hipo(vertical.Slope));
            }

            // For every interior vertical, the bottom step between the two panels it separates is
            // added. Example: bottoms of 0 and 10 add 10. The top mismatches on each side, after
            // removing the slope rise, are added as well.
            for (int v = 1; v <= oElevation.NumberOfPanels - 1; v++)
            {
                MetaVertical vertical = oElevation.Metadata.Verticals[v];
                oElevation.FramePerimeter = oElevation.FramePerimeter + Math.Abs(panelBottomY[v] - panelBottomY[v + 1]);
                oElevation.FramePerimeter = oElevation.FramePerimeter + Math.Abs((pVertFinalY[v] - g_pPanFinalY[v]) - (g_pPanelWidth[v] * pPanAngle[v]));
                oElevation.FramePerimeter = oElevation.FramePerimeter + Math.Abs((g_pPanFinalY[v + 1] - pVertFinalY[v]) - (vertical.Profile * vertical.Slope));
            }
        }

        /// <summary>
        /// Resets and recounts door frames by hinge type and head height, and sums raw door area
        /// and perimeter for CalcTotals to scale.
        /// </summary>
        private void CalculateDoorTotals(Elevation elevation)
        {
            elevation.SingleDoorCount = 0;
            elevation.SingleNonTransomDoorCount = 0;
            elevation.PairedDoorsCount = 0;
            elevation.PairedNonTransomDoorsCount = 0;
            elevation.DoorPerimeter = 0;
            elevation.DoorArea = 0;

            foreach (DoorFrame doorFrame in elevation.DoorFrames.Values)
            {
                if (doorFrame.Hinge == "Pair")
                {
                    // A door counts in PairedDoorsCount when its panel's final Y is above the door
                    // height plus head profile, and otherwise in PairedNonTransomDoorsCount.
                    // Example: final Y 120 against 84 + 2 counts in PairedDoorsCount.
                    if (g_pPanFinalY[doorFrame.Panel] > doorFrame.Height + doorFrame.HeadProfile)
                    {
                        elevation.PairedDoorsCount = elevation.PairedDoorsCount + 1;
                    }
                    else
                    {
                        elevation.PairedNonTransomDoorsCount = elevation.PairedNonTransomDoorsCount + 1;
                    }
                }
                else
                {
                    if (g_pPanFinalY[doorFrame.Panel] > doorFrame.Height + doorFrame.HeadProfile)
                    {
                        elevation.SingleDoorCount = elevation.SingleDoorCount + 1;
                    }
                    else
                    {
                        elevation.SingleNonTransomDoorCount = elevation.SingleNonTransomDoorCount + 1;
                    }
                }
                // Area and perimeter are summed for every door frame, whatever its hinge type.
                elevation.DoorArea = elevation.DoorArea + (doorFrame.Height * doorFrame.Width);
                elevation.DoorPerimeter = elevation.DoorPerimeter + (doorFrame.Height * 2 + doorFrame.Width * 2);
            }
        }

        #endregion

    }
}
