/*
 * Turns the openings in an elevation's metadata into AssemblyCut parts for glass, glass stops and
 * glass adapters, and splits a split panel's glass width into near-equal opening widths. Each
 * Create...Cut method builds one part's label, position and length from the opening's corners,
 * slope and per-side profiles. The CutGlassStops and CutAdapters loops append those parts to
 * elevation.AssemblyCuts. DefineAdapters sets the GlassAdapterLocations flags from "Adapter"
 * commands, so it has to run before CutAdapters for those adapters to be cut. Vertical stops in a
 * panel's top row are trimmed down to any arch they reach. Most coordinates pass through
 * Round16th, which rounds using the elevation's Precision setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Metadata;

namespace FendeVio.Services
{
    public partial class Nortetro : INortetroService
    {
        /// <summary>
        /// Given an opening, a GlassPart is created.
        /// </summary>
        private AssemblyCut CreateGlassCutFromOpening(Elevation elevation, MetaOpening opening)
        {
            // Builds the label from a prefix, then panel#row, then an optional "s" split suffix.
            // The prefix is "w" for an opening spanning more than one panel and "g" otherwise, so
            // panel 3, row 2, split 1 gives "g3#2s1".
            string sGlassLabel = null;
            AssemblyCut cut = new AssemblyCut(elevation);
            cut.Material = MATERIAL_GLASS;
            // A door frame marks the glass as transom glass; otherwise PartType stays null and
            // falls back to panel glass below.
            if (opening.DoorFrame != null)
            {
                cut.PartType = "transom glass";
            }

            if (opening.EndPanelNumber != opening.PanelNumber)
            {
                //'Part is a wide opening that goes over a split.
                sGlassLabel = "w";
            }

            if (cut.PartType == null)
            {
                cut.PartType = "panel glass";
            }
            if (sGlassLabel == null)
            {
                sGlassLabel = "g";
            }
            sGlassLabel += string.Format("{0}#{1}", opening.PanelNumber, opening.RowNumber);
            if (opening.SplitNumber > 0)
            {
                sGlassLabel += string.Format("s{0}", opening.SplitNumber);
            }
            double slope = opening.Slope;
            cut.Label = sGlassLabel;
            cut.Slope = slope;
            // Each side's adjustment is the amount added to daylight less that side's stop
            // profile; for example, AddToDaylightLeft 0.5 and StopProfileLeft 0.25 give 0.25.
            double adjustAmtTop = opening.AddToDaylightTop - opening.StopProfileTop;
            double adjustAmtBottom = opening.AddToDaylightBottom - opening.StopProfileBottom;
            double adjustAmtRight = opening.AddToDaylightRight - opening.StopProfileRight;
            double adjustAmtLeft = opening.AddToDaylightLeft - opening.StopProfileLeft;
            // The glass edge moves outward by the left adjustment: TopLeft.X 10 with an adjustment
            // of 0.25 gives LeftX 9.75 before rounding.
            cut.LeftX = Round16th(elevation, opening.TopLeft.X - opening.AddToDaylightLeft + opening.StopProfileLeft);
            // On a sloped opening the top is raised by the top adjustment scaled by Hipo(slope)
            // and lowered by the left adjustment times the slope, because the glass's left edge
            // starts further out along the sloped head.
            cut.TopLeftY = Round16th(elevation, opening.TopLeft.Y + adjustAmtTop * CalvobexMath.Hipo(slope) - adjustAmtLeft * slope);
            cut.LengthY = Round16th(elevation, opening.TopLeft.Y - opening.BottomRight.Y + adjustAmtBottom + adjustAmtTop * CalvobexMath.Hipo(slope) - adjustAmtLeft * slope);
            // Width adds both side adjustments: BottomRight.X 40, TopLeft.X 10 and 0.25 per side
            // give 30.5 before rounding. The same value is also stored as Profile.
            var widthAdjustment = Round16th(elevation, opening.BottomRight.X - opening.TopLeft.X + adjustAmtLeft + adjustAmtRight);
            cut.LengthX = widthAdjustment;
            cut.Profile = widthAdjustment;
            cut.PanelNumber = opening.PanelNumber;
            cut.RowNumber = opening.RowNumber;
            return cut;
        }

        /// <summary>
        /// This method now checks if a stop needs to be cut when it overlaps an ARCH.
        /// </summary>
        /// <param name="stopCut">Stop cut.</param>
        /// <param name="adjustmentForHeadProfiles">Adjustment for head profiles.</param>
        private void CutAtHeadLine(Elevation elevation, AssemblyCut stopCut, double adjustmentForHeadProfiles)
        {
            
            // Arches are checked in turn, so a stop under more than one arch is trimmed by each
            // arch it reaches.
            foreach (MetaArch arch in elevation.Metadata.Arches)
            {
                // Skips arches whose center is at least one radius away horizontally from the
                // stop's left edge.
                if (Math.Abs(arch.CenterX - stopCut.LeftX) >= arch.Radius)
                {
                    //Stop cut doesnt involve the curve. Move along.
                    continue;
                }
                double xOnCircle;
                // Picks the x where the circle is highest over the stop. That is the arch center
                // if it lies inside the stop's width (LeftX to LeftX + Profile), otherwise the
                // stop edge nearer the center.
                if (arch.CenterX > stopCut.LeftX && arch.CenterX < (stopCut.LeftX + stopCut.Profile))
                {
                    xOnCircle = arch.CenterX;
                }
                else if (arch.CenterX > stopCut.LeftX)
                {
                    xOnCircle = stopCut.LeftX + stopCut.Profile;
                } else {
                    xOnCircle = stopCut.LeftX;
                }
                // Gives the circle height at that x, with the radius reduced by the head profiles.
                // For CenterX 50, CenterY 100, Radius 30, adjustment 2 and a stop at LeftX 40 with
                // Profile 1, x is 41 and the result is 100 + sqrt(784 - 81) ≈ 126.51.
                var yOnCircle = Math.Sqrt(Math.Pow(arch.Radius - adjustmentForHeadProfiles, 2) - Math.Pow(xOnCircle - arch.CenterX, 2)) + arch.CenterY;
                // LengthY shrinks by exactly as much as the top moves down, so the stop's bottom
                // end stays put.
                stopCut.LengthY -= stopCut.TopLeftY - yOnCircle;
                stopCut.TopLeftY = yOnCircle;
            }
        }

        /// <summary>
        /// Cuts the glass stops.
        /// </summary>
        private void CutGlassStops(Elevation elevation)
        {
            // For each opening, one stop is appended per side flagged in GlassStopLocations, in
            // left, right, top, bottom order.
            foreach (MetaPanel panel in elevation.Metadata.Panels)
            {
                foreach (MetaOpening opening in panel.Openings)
                {
                    //'Figure out which sides have stops and cut a part for each of them.
                    bool topStop = (opening.GlassStopLocations & SidesOfGlassEnum.Top) > 0;
                    bool rightStop = (opening.GlassStopLocations & SidesOfGlassEnum.Right) > 0;
                    bool bottomStop = (opening.GlassStopLocations & SidesOfGlassEnum.Bottom) > 0;
                    bool leftStop = (opening.GlassStopLocations & SidesOfGlassEnum.Left) > 0;

                    if (leftStop)
                    {
                        AssemblyCut cut = CreateLeftStopCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                    if (rightStop)
                    {
                        AssemblyCut cut = CreateRightStopCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                    if (topStop)
                    {
                        AssemblyCut cut = CreateTopStopCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                    if (bottomStop)
                    {
                        AssemblyCut cut = CreateBottomStopCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }

                    
                }
            }
        }

        private AssemblyCut CreateRightStopCut(Elevation elevation, MetaOpening opening)
        {
            string strLabel, sType;
            int panel;

            // Openings with a door frame get transom stop labels and take their panel number from
            // the door frame rather than from the opening.
            DoorFrame doorFrame = opening.DoorFrame;
            if (doorFrame == null) {
                strLabel = "gsVR";
                sType = "Glastop Vert";
                panel = opening.PanelNumber;
            } else {
                strLabel = "trgsR";
                sType = "VertTranStop";
                panel = doorFrame.Panel;
            }
            bool bTop = (opening.GlassStopLocations & SidesOfGlassEnum.Top) > 0;
            bool bBottom = (opening.GlassStopLocations & SidesOfGlassEnum.Bottom) > 0;

            AssemblyCut cut = new AssemblyCut(elevation);
            cut.PartType = sType;
            cut.Material = MATERIAL_METAL;
            cut.Profile = opening.StopProfileRight;
            // Labels read prefix, panel, "#", row, for example "gsVR3#2".
            cut.Label = string.Format("{0}{1}#{2}", strLabel, panel, opening.RowNumber);
            cut.Slope = opening.Slope;
            // The right stop starts Width - StopProfileRight from the left corner, so its top is
            // raised by that distance times the slope to follow a sloped head.
            cut.TopLeftY = opening.TopLeft.Y + (opening.Width - opening.StopProfileRight) * opening.Slope;
            cut.LengthY = cut.TopLeftY - opening.BottomRight.Y;
            // With full-length horizontal stops, this vertical stop fits between them. On a side
            // that has a stop, it is shortened by that stop's profile: the top profile is scaled
            // by Hipo of the slope and also lowers TopLeftY.
            if (elevation.Settings.HorizontalStopsRunFullLength) {
                if (bTop) {
                    cut.LengthY = cut.LengthY - opening.StopProfileTop * CalvobexMath.Hipo(opening.Slope);
                    cut.TopLeftY = cut.TopLeftY - opening.StopProfileTop * CalvobexMath.Hipo(opening.Slope);
                }
                if (bBottom) {
                    cut.LengthY = cut.LengthY - opening.StopProfileBottom;
                }
            }
            cut.LeftX = Round16th(elevation, opening.BottomRight.X - opening.StopProfileRight);
            cut.PanelNumber = panel;
            cut.RowNumber = opening.RowNumber;
            //--The top opening of the panel is trimmed to the head line.
            if (elevation.Metadata.Panels[opening.PanelNumber - 1].Openings.Count == opening.RowNumber)
            {
                // Rows are numbered from 1, and the opening whose RowNumber equals its panel's
                // opening count is the top one. Only that opening is trimmed to arches, with the
                // head receptor and head profiles reducing the arch radius. Panels is indexed by
                // PanelNumber - 1 because panel numbers are 1-based.
                CutAtHeadLine(elevation, cut, elevation.Frame.HeadReceptorProfile + elevation.Frame.HeadProfile);
            }
            return cut;
        }

        private AssemblyCut CreateLeftStopCut(Elevation elevation, MetaOpening opening)
        {
            string strLabel, sType;
            int panel;

            DoorFrame doorFrame = opening.DoorFrame;
            if (doorFrame == null) {
                strLabel = "gsVL";
                sType =  "Glastop Vert";
                panel = opening.PanelNumber;
            } else {
                strLabel = "trgsL";
                sType = "VertTranStop";
                panel = doorFrame.Panel;
            }


            AssemblyCut cut = new AssemblyCut(elevation);
            cut.PartType = sType;
            cut.Material = MATERIAL_METAL;
            cut.Profile = opening.StopProfileLeft;
            cut.Label = string.Format("{0}{1}#{2}", strLabel, panel, opening.RowNumber);
            cut.Slope = opening.Slope;
            // The left stop starts at the opening's left corner, so its top needs no slope offset.
            cut.LeftX = Round16th(elevation, opening.TopLeft.X);
            // With full-length horizontal stops, the top drops by StopProfileTop scaled by Hipo of
            // the slope, and the length also loses StopProfileBottom.
            if (elevation.Settings.HorizontalStopsRunFullLength) {
                cut.LengthY = opening.TopLeft.Y - opening.BottomRight.Y - opening.StopProfileTop * CalvobexMath.Hipo(opening.Slope) - opening.StopProfileBottom;
                cut.TopLeftY = opening.TopLeft.Y - opening.StopProfileTop * CalvobexMath.Hipo(opening.Slope);
            } else {
                cut.LengthY = opening.TopLeft.Y - opening.BottomRight.Y;
                cut.TopLeftY = opening.TopLeft.Y;

            }
            cut.PanelNumber = panel;
            cut.RowNumber = opening.RowNumber;
            //--The top opening of the panel is trimmed to the head line.
            if (elevation.Metadata.Panels[opening.PanelNumber - 1].Openings.Count == opening.RowNumber)
            {
                CutAtHeadLine(elevation, cut, elevation.Frame.HeadReceptorProfile + elevation.Frame.HeadProfile);
            }
            return cut;
        }

        private AssemblyCut CreateTopStopCut(Elevation elevation, MetaOpening opening)
        {
            string strLabel, sType;
            int panel;
            DoorFrame doorFrame = opening.DoorFrame;
            if (doorFrame == null) {
                strLabel = "gsHT";
                sType = "Glastop Horz";
                panel = opening.PanelNumber;
            } else {
                strLabel = "trgsT";
                sType = "HozTranStop";
                panel = doorFrame.Panel;
            }


            AssemblyCut cut = new AssemblyCut(elevation);
            cut.PartType = sType;
            cut.Material = MATERIAL_METAL;
            cut.Profile = opening.StopProfileTop;
            cut.Label = string.Format("{0}{1}#{2}", strLabel, panel, opening.RowNumber);
            cut.Slope = opening.Slope;
            cut.TopLeftY = opening.TopLeft.Y;

            // Full-length top stops span the whole opening width from its left corner; otherwise
            // they fit between the vertical stops.
            if (elevation.Settings.HorizontalStopsRunFullLength) {
                cut.LeftX = opening.TopLeft.X;
                // Passes the larger of the stop profile and AddToDaylightTop, with the slope, to
                // compute the sloped cut length.
                cut.LengthX = CalvobexMath.CalculateSlopedHorizontalCutLength(opening.Width, Math.Max(cut.Profile, opening.AddToDaylightTop), cut.Slope);
            } else {
                // Starting after the left stop puts the top stop StopProfileLeft further along the
                // slope, which is why its top is raised by that amount times the slope. Its width
                // also loses both side profiles.
                cut.LeftX = opening.TopLeft.X + opening.StopProfileLeft;
                //'Adjust overlapping Vert stop on Slopes.
                cut.TopLeftY += opening.StopProfileLeft * opening.Slope;
                cut.LengthX = CalvobexMath.CalculateSlopedHorizontalCutLength(
                            opening.Width - opening.StopProfileLeft - opening.StopProfileRight,
                            Math.Max(cut.Profile, opening.AddToDaylightTop),
                            cut.Slope);

            }
            cut.PanelNumber = panel;
            cut.RowNumber = opening.RowNumber;

            return cut;
        }

        private AssemblyCut CreateBottomStopCut(Elevation elevation, MetaOpening opening)
        {
            string strLabel, sType;
            int panel;
            DoorFrame doorFrame = opening.DoorFrame;
            if (doorFrame == null)
            {
                strLabel = "gsHB";
                sType = "Glastop Horz";
                panel = opening.PanelNumber;
            } else {
                strLabel = "trgsB";
                sType = "HozTranStop";
                panel = doorFrame.Panel;
            }


            AssemblyCut cut = new AssemblyCut(elevation);
            cut.PartType = sType;
            cut.Material = MATERIAL_METAL;
            cut.Profile = opening.StopProfileBottom;
            cut.Label = string.Format("{0}{1}#{2}", strLabel, panel, opening.RowNumber);
            // The bottom stop's top edge sits one profile above the opening's bottom. No slope is
            // set on this part.
            cut.TopLeftY = Round16th(elevation, opening.BottomRight.Y + opening.StopProfileBottom);
            if (elevation.Settings.HorizontalStopsRunFullLength) {
                cut.LeftX = Round16th(elevation, opening.TopLeft.X);
                cut.LengthX = Round16th(elevation, opening.Width);
            } else {
                // Fits between the vertical stops: Width 30 with side profiles of 0.5 gives
                // LengthX 29, starting at TopLeft.X + 0.5.
                cut.LeftX = Round16th(elevation, opening.TopLeft.X + opening.StopProfileLeft);
                cut.LengthX = Round16th(elevation, opening.Width - opening.StopProfileLeft - opening.StopProfileRight);

            }
            cut.PanelNumber = panel;
            cut.RowNumber = opening.RowNumber;

            return cut;
        }

        private void CutAdapters(Elevation elevation)
        {
            // Follows the same pattern as the stop loop, driven by the GlassAdapterLocations
            // flags.
            foreach (MetaPanel panel in elevation.Metadata.Panels)
            {
                foreach (MetaOpening opening in panel.Openings)
                {
                    bool topAdapter = (opening.GlassAdapterLocations & SidesOfGlassEnum.Top) > 0;
                    bool rightAdapter = (opening.GlassAdapterLocations & SidesOfGlassEnum.Right) > 0;
                    bool bottomAdapter = (opening.GlassAdapterLocations & SidesOfGlassEnum.Bottom) > 0;
                    bool leftAdapter = (opening.GlassAdapterLocations & SidesOfGlassEnum.Left) > 0;

                    if (leftAdapter)
                    {
                        AssemblyCut cut = CreateLeftAdapterCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                    if (rightAdapter)
                    {
                        AssemblyCut cut = CreateRightAdapterCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                    if (topAdapter)
                    {
                        AssemblyCut cut = CreateTopAdapterCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                    if (bottomAdapter)
                    {
                        AssemblyCut cut = CreateBottomAdapterCut(elevation, opening);
                        elevation.AssemblyCuts.Add(cut);
                    }
                }
            }
        }

        private AssemblyCut CreateLeftAdapterCut(Elevation elevation, MetaOpening opening)
        {
            // Adapters sit on the opening's edges with no profile offsets. Labels follow the
            // prefix, panel, "#", row pattern, for example "gadVL2#1".
            return new AssemblyCut(elevation, MATERIAL_METAL, "Adapter")
            {
                Label = string.Format("gadVL{0}#{1}", opening.PanelNumber, opening.RowNumber),
                Slope = opening.Slope,
                LeftX = Round16th(elevation, opening.TopLeft.X),
                LengthY = Round16th(elevation, opening.TopLeft.Y - opening.BottomRight.Y),
                TopLeftY = Round16th(elevation, opening.TopLeft.Y),
                PanelNumber = opening.PanelNumber,
                RowNumber = opening.RowNumber
            };
        }

        private AssemblyCut CreateRightAdapterCut(Elevation elevation, MetaOpening opening)
        {
            // The right adapter sits at the opening's right edge. Its top is raised by the full
            // width times the slope, and its length grows by the same amount.
            return new AssemblyCut(elevation, MATERIAL_METAL, "Adapter")
            {
                Label = string.Format("gadVR{0}#{1}", opening.PanelNumber, opening.RowNumber),
                Slope = opening.Slope,
                LeftX = Round16th(elevation, opening.BottomRight.X),
                LengthY = Round16th(elevation, opening.TopLeft.Y - opening.BottomRight.Y + opening.Width * opening.Slope),
                TopLeftY = Round16th(elevation, opening.TopLeft.Y + opening.Width * opening.Slope),
                PanelNumber = opening.PanelNumber,
                RowNumber = opening.RowNumber
            };
        }

        private AssemblyCut CreateTopAdapterCut(Elevation elevation, MetaOpening opening)
        {
            return new AssemblyCut(elevation, MATERIAL_METAL, "Adapter")
            {
                Label = string.Format("gadHT{0}#{1}", opening.PanelNumber, opening.RowNumber),
                Slope = opening.Slope,
                LeftX = Round16th(elevation, opening.TopLeft.X),
                LengthX = Round16th(elevation, opening.Width),
                TopLeftY = Round16th(elevation, opening.TopLeft.Y),
                PanelNumber = opening.PanelNumber,
                RowNumber = opening.RowNumber
            };
        }

        private AssemblyCut CreateBottomAdapterCut(Elevation elevation, MetaOpening opening)
        {
            // Unlike the other adapters, the bottom one gets no Slope and sits at the bottom
            // corner's Y.
            return new AssemblyCut(elevation, MATERIAL_METAL, "Adapter")
            {
                Label = string.Format("gadHB{0}#{1}", opening.PanelNumber, opening.RowNumber),
                LeftX = Round16th(elevation, opening.TopLeft.X),
                LengthX = Round16th(elevation, opening.Width),
                TopLeftY = Round16th(elevation, opening.BottomRight.Y),
                PanelNumber = opening.PanelNumber,
                RowNumber = opening.RowNumber
            };
        }

        /// <summary>
        /// Determine adapters from commands.
        /// </summary>
        private void DefineAdapters(Elevation oElevation)
        {
            int panel, endpane;
            // Only "Adapter" commands are used. Each one applies to every opening in panels Panel
            // through EndPanel whose height range it matches.
            foreach (ElevationCommand command in oElevation.Commands)
            {
                PanelList panels = oElevation.Metadata.Panels;
                if (command.CommandName != "Adapter")
                {
                    continue;
                }
                int startPanel = command.Panel;
                endpane = command.EndPanel;
                // Caps EndPanel at the elevation's panel count, which keeps the Panels lookup
                // below in range on the high side.
                if (endpane > oElevation.NumberOfPanels)
                {
                    endpane = oElevation.NumberOfPanels;
                }
                for (panel = startPanel; panel <= endpane; panel++)
                {
                    // Panel numbers are 1-based, hence the - 1 index.
                    foreach (var opening in panels[panel - 1].Openings)
                    {
                        MetaHorizontal topline = opening.TopHorizontal;
                        MetaHorizontal bottomline = opening.BottomHorizontal;
                        // A horizontal's Y is treated as its high edge and Y + Profile as its low
                        // edge.
                        double bottomLineLowEdge = bottomline.Y + bottomline.Profile;
                        double bottomLineHighEdge = bottomline.Y;
                        double topLineLowEdge = topline.Y + topline.Profile;
                        double topLineHighEdge = topline.Y;
                        // Because & binds tighter than ||, there are two alternatives. Either the
                        // command runs from at or below the bottom line's low edge to at or above
                        // the top line's high edge. Or it starts at or above the bottom's high
                        // edge and below the top's high edge, and ends above the bottom's low edge
                        // and at or below the top's low edge.
                        if (command.Y <= bottomLineLowEdge & command.EndY >= topLineHighEdge ||
                            (command.Y >= bottomLineHighEdge) & (command.Y < topLineHighEdge) & (command.EndY <= (topLineLowEdge) && command.EndY > bottomLineLowEdge))
                        {
                            // Alt1 picks vertical sides (1 left, 2 right, 3 both) and Alt2
                            // horizontal ones (1 top, 2 bottom, 3 both). Flags are OR'ed in, so
                            // repeated or overlapping commands can only add sides.
                            if (Convert.ToDouble(command.Alt1) == 1 | Convert.ToDouble(command.Alt1) == 3)
                            {
                                opening.GlassAdapterLocations |= SidesOfGlassEnum.Left;
                            }
                            if (Convert.ToDouble(command.Alt1) == 2 | Convert.ToDouble(command.Alt1) == 3)
                            {
                                opening.GlassAdapterLocations |= SidesOfGlassEnum.Right;
                            }
                            if (Convert.ToDouble(command.Alt2) == 1 | Convert.ToDouble(command.Alt2) == 3)
                            {
                                opening.GlassAdapterLocations |= SidesOfGlassEnum.Top;
                            }
                            if (Convert.ToDouble(command.Alt2) == 2 | Convert.ToDouble(command.Alt2) == 3)
                            {
                                opening.GlassAdapterLocations |= SidesOfGlassEnum.Bottom;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Delegates to MathEx.RoundDownToPrecision with the elevation's Precision setting.
        /// </summary>
        private double Round16th(Elevation oElevation, double pValue)
        {
            return Utilities.MathEx.RoundDownToPrecision(pValue, oElevation.Settings.Precision);
        }

        #region Fillers calculation

        [ComVisible(false)]
        public List<double> CalculateWidthsOfSplitPanelOpenings(double panelWidth, double splitProfile, int splitQuantity, int precision)
        {
            // Precision must be negative. Its absolute value p sets the working unit to 1/2^p, so
            // -4 works in sixteenths.
            if(precision >= 0)
                throw new ArgumentException("The argument 'precision' must be a number greater than 0");

            precision = Math.Abs(precision);
            var splitWidths = new List<double>();
            // With splitQuantity 0 there is a single part, which receives the whole width.
            var totalParts = splitQuantity + 1;
            var isEven = totalParts % 2 == 0;
            // This is the glass width left after the splits, converted below to whole units with
            // any fraction under one unit dropped.
            var glassWidth = panelWidth - splitQuantity * splitProfile;
            var divisionsByHalf = false;

            double exponentialDecimal = Math.Pow(2, precision);
            var glassWidthWholeNumber = (int)(glassWidth * exponentialDecimal);

            //'IsEven is used when counting the partitions of split panel. split panels with even
            //'number of splits are the hardest to subdivide equally
            if (isEven && glassWidthWholeNumber % 2 > 0)
            {
                //'We are going to shave off one unit of precision
                divisionsByHalf = true;
                // An even part count mirrors evenly only from an even unit count. So one unit is
                // held back here and added to the last part at the end; for example, 2 parts with
                // 101 units give 50 and 51.
                glassWidthWholeNumber -= 1;
            }

            // Only the left half, plus the center for an odd count, is built directly; the rest is
            // mirrored later.
            var firstHalfTotalNum = (long)Math.Ceiling(totalParts / 2.0);
            var fillerLowTotal = (long)Math.Floor(glassWidthWholeNumber / (double)totalParts);

            for (var i = 1; i <= firstHalfTotalNum; i++)
            {
                splitWidths.Add(fillerLowTotal / exponentialDecimal);
            }

            // For an odd count, an odd remainder puts one unit in the center part so the rest can
            // be split into pairs. For an even count the remainder is already even, since the unit
            // count was made even.
            var largeFillerReminder = glassWidthWholeNumber % totalParts;
            if (!isEven & largeFillerReminder > 0 && largeFillerReminder % 2 > 0 )
            {
                //--Add one unit to the center part so the rest can be divided evenly by 2.
                int index = splitWidths.Count - 1;
                splitWidths[index] = splitWidths[index] + 1 / exponentialDecimal;
                largeFillerReminder -= 1;
            }

            // Half the remainder goes one unit at a time to the parts just left of center, moving
            // outward; their mirrors get the other half. The remainder is below the part count, so
            // the index never passes 0.
            largeFillerReminder = largeFillerReminder / 2;
            var belowCenterIndex = isEven ? splitWidths.Count - 1 : splitWidths.Count - 2;
            while (largeFillerReminder > 0)
            {
                splitWidths[belowCenterIndex] = splitWidths[belowCenterIndex] + 1 / exponentialDecimal;
                largeFillerReminder -= 1;
                belowCenterIndex -= 1;
            }
            //'now mirror to the other side by copiying whats on left to the right.
            belowCenterIndex = isEven ? splitWidths.Count - 1 : splitWidths.Count - 2;

            // Copies from the part just left of center down to the first, so an odd count keeps
            // its center once. For panelWidth 40, splitProfile 1, 2 splits and precision -4: 608
            // units over 3 parts give base 202 and remainder 2. The extra unit goes to part 0,
            // producing 12.6875, 12.625 and 12.6875, which sum to 38.
            for (int i = belowCenterIndex; i >= 0; i--)
            {
                splitWidths.Add(splitWidths[i]);
            }


            if (divisionsByHalf)
            {
                splitWidths[splitWidths.Count - 1] = splitWidths[splitWidths.Count - 1] + 1 / exponentialDecimal;
            }

            return splitWidths;
        }

        private class HorizontalRow 
        {
            public double Y { get; set; }
            public int RowNumber { get; set; }
            public List<MetaHorizontal> Horizontals { get; set; }
        }

        /// <summary>
        /// TopY is derived from BottomY + CutLength on each read, so it follows changes to either
        /// value.
        /// </summary>
        private class FillerCut
        {
            internal double CutLength { get; set; }
            internal bool IsFlatFiller { get; set; }
            internal double BottomY { get; set; }
            internal double TopY { get { return BottomY + CutLength; } }
        }

        #endregion


    }

    /// <summary>
    /// Read-only holder for a vertical component's label, name, id, parts and optional door frame.
    /// IsADoorJambComponent is true exactly when a door frame was given.
    /// </summary>
    class VerticalCutComponent
    {
        public VerticalCutComponent(string label, string componentName, DoorFrame doorFrame, int componentId,
            ComponentPartList componentParts)
        {
            Label = label;
            ComponentName = componentName;
            DoorFrame = doorFrame;
            ComponentId = componentId;
            ComponentParts = componentParts;
        }

        public string Label { get; }
        /// <summary>
        /// Gets the name of the component.
        /// </summary>
        /// <value>The name of the component.</value>
        public string ComponentName { get; }
        /// <summary>
        /// Gets the door frame that this vertical cut is associated with. This would only be set for a "Door Jamb" component.
        /// </summary>
        /// <value>The door frame.</value>
        public DoorFrame DoorFrame { get; }
        public int ComponentId { get; }
        public ComponentPartList ComponentParts { get; }
        public bool IsADoorJambComponent
        {
            get { return DoorFrame != null; }
        }
    }
}
