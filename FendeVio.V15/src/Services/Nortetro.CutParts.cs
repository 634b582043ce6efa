/*
 * Builds the cut-part list for one elevation and prepares the panel metadata it is cut from.
 * CreateCutParts resets the elevation's AssemblyCuts and runs a fixed chain of Cut* steps, arches
 * first, then doors, framing members, glass, stops and adapters. It ends by resizing glass cuts to
 * saved lites and hiding excluded labels. The helpers above it add a missing head, sill or door
 * header to a panel's GlassHorizontals, turn "Split" and "glastop" commands into splits and stop
 * sides on panel metadata, and fit vertical tops and opening tops to arches. They share the
 * elevation's panels, verticals and openings and the class arrays pVertFinalY, g_pPanFinalY,
 * pPanAngle and g_pPanelWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FendeVio.Entities;
using FendeVio.Entities.Metadata;

namespace FendeVio.Services
{
    /// <summary>
    /// Creates cut parts data for creation of VectorDraw DXF drawings.
    /// </summary>
    public partial class Nortetro : INortetroService
    {
        /// <summary>
        /// Adds a head horizontal to the panel unless one already sits right under the head
        /// receptor. The top-of-horizontal test compares doubles exactly, and both sides are scaled
        /// by CalvobexMath.Hipo of the panel slope.
        /// </summary>
        void EnsurePanelHasAHead(MetaPanel panel, FramingSystem frame)
        {
            MetaHorizontal head = null;
            if (panel.GlassHorizontals.Any(h => h.Y + h.Profile * CalvobexMath.Hipo(panel.Slope) == panel.TopLeftY - frame.HeadReceptorProfile * CalvobexMath.Hipo(panel.Slope)))
                return;
            // With a door frame that is not a subframe, the head is skipped when the door reaches
            // the receptor. For example, with Height 84 and HeadProfile 2, upperReference is 86,
            // so a TopLeftY of 88 with a receptor of 2 gives 86 <= 86 and the method returns.
            if (panel.HasDoorFrame)
            {
                var doorframe = panel.DoorFrame;
                double upperReference;
                if (doorframe.IsSubFrame)
                {
                    upperReference = doorframe.Height + doorframe.HeadProfile + frame.HeadProfile;
                }
                else
                {
                    upperReference = doorframe.Height + doorframe.HeadProfile;
                    if (panel.TopLeftY - frame.HeadReceptorProfile <= upperReference)
                    {
                        return;
                    }
                }
                // A non-subframe door with this exact style string gets a transom header of
                // component type 89 in place of the frame head. It uses the door frame's
                // TransomHeaderProfile and is placed the same way under the receptor.
                if (!doorframe.IsSubFrame && panel.DoorFrame.Style == "Transom(w/ Transom Header)")
                {
                    head = new MetaHorizontal{ Profile = doorframe.TransomHeaderProfile, ComponentType = 89 };
                    head.Y = panel.TopLeftY - (head.Profile + frame.HeadReceptorProfile) * CalvobexMath.Hipo(panel.Slope);
                }
            }
            // This is the fallback when no transom header was chosen, including every panel
            // without a door frame. It uses the frame head profile and component type 1.
            if(head == null)
            {
                head = new MetaHorizontal { Profile = frame.HeadProfile, ComponentType = 1 };
                head.Y = panel.TopLeftY - (head.Profile + frame.HeadReceptorProfile) * CalvobexMath.Hipo(panel.Slope);

            }
            // The head is tied to this panel alone. It is added at the end of GlassHorizontals, so
            // list order depends on later handling.
            head.PanelNumber = head.EndPanel = panel.Number;
            panel.GlassHorizontals.Add(head);
        }

        /// <summary>
        /// Makes sure the panel has its lowest glass horizontal: a sill when there is no door, a
        /// door header over a plain door frame, or a horizontal over a subframe door. It is added
        /// only when no horizontal already has exactly that Y.
        /// </summary>
        void EnsurePanelHasASillOrDoorHeader(MetaPanel panel, FramingSystem frame)
        {
            double firstHorizontalY;
            MetaHorizontal firstHorizontal = null;
            if (panel.HasDoorFrame)
            {
                if (panel.DoorFrame.IsSubFrame)
                {
                    // Over a subframe door the first horizontal sits at door height plus door head
                    // profile and uses the frame's HorizontalProfile. It is dropped when its TopY
                    // meets the receptor, because the head would fill that place.
                    firstHorizontalY = panel.DoorFrame.Height + panel.DoorFrame.HeadProfile;
                    firstHorizontal = new MetaHorizontal { Profile = frame.HorizontalProfile, 
                        Y = panel.DoorFrame.Height + panel.DoorFrame.HeadProfile, 
                        ComponentType = 3 };
                    if (firstHorizontal.TopY == panel.TopLeftY - frame.HeadReceptorProfile)
                        return;
                }
                else
                {
                    // A plain door frame's own head, component type 87, starts at door height and
                    // keeps a link to the door frame for later cuts.
                    firstHorizontalY = panel.DoorFrame.Height;
                    firstHorizontal = new MetaHorizontal { Profile = panel.DoorFrame.HeadProfile, 
                        Y = panel.DoorFrame.Height, 
                        ComponentType = 87,
                        DoorFrame = panel.DoorFrame };
                }
            }
            else
            {
                // Without a door, the sill rests on the sill receptor: panel.Y plus
                // SillReceptorProfile.
                firstHorizontalY = panel.Y + frame.SillReceptorProfile;
                firstHorizontal = new MetaHorizontal { Profile = frame.SillProfile,
                    Y = panel.Y + frame.SillReceptorProfile,
                    ComponentType = 2 };
            }

            if (!panel.GlassHorizontals.Any(h => h.Y == firstHorizontalY))
            {
                panel.GlassHorizontals.Add(firstHorizontal);
            }
        }

        /// <summary>
        /// Turns each "Split" command into one MetaSplit per panel in its range. A command is
        /// skipped when its Quantity is not positive or its EndPanel lies past the last panel.
        /// </summary>
        void DefineSplits(Elevation elevation)
        {
            foreach (ElevationCommand c in elevation.Commands)
            {
                if (c.CommandName == "Split" && c.Quantity > 0 && c.EndPanel <= elevation.NumberOfPanels)
                {
                    int startPanel = c.Panel;
                    int endPanel = c.EndPanel;

                    // Every split takes the frame's vertical profile as its width.
                    double horizontalsProfile = elevation.Frame.VerticalProfile;
                    for (int panelNum = startPanel; panelNum <= endPanel; panelNum++)
                    {
                        MetaPanel p = elevation.Metadata.Panels[panelNum - 1];
                        if (p.GlassHorizontals.Count > 1)
                        {
                            // This walks consecutive pairs, so it relies on GlassHorizontals being
                            // in ascending Y order. The bottom horizontal is the lower member of
                            // the first pair whose upper Y is above the command's Y.
                            for (int i = 1; i <= p.GlassHorizontals.Count - 1; i++)
                            {
                                MetaHorizontal h = p.GlassHorizontals[i - 1];
                                MetaHorizontal nextH = p.GlassHorizontals[i];
                                if (c.Y < nextH.Y)
                                {
                                    MetaSplit split = new MetaSplit { BottomHorizontal = h, Profile = horizontalsProfile };
                                    split.Quantity = c.Quantity;
                                    split.CommandIndex = c.Index;
                                    // The scan continues from the upper member of that pair and
                                    // stops at the first horizontal whose top (Y + Profile)
                                    // reaches EndY; if none does, h is left as the last
                                    // horizontal. For example, with horizontals at Y 0, 40 and 96
                                    // (profile 2) and a command from 10 to 96, the bottom is Y 0
                                    // and the top is Y 96.
                                    for (i++; i <= p.GlassHorizontals.Count; i++)
                                    {
                                        h = p.GlassHorizontals[i - 1];
                                        if (c.EndY <= h.Y + h.Profile)
                                            break;
                                    }
                                    split.TopHorizontal = h;
                                    p.Splits.Add(split);
                                    // Leaves the pair loop, so each command makes at most one
                                    // split per panel.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets which sides of each opening get glass stops, and with which profile.
        /// </summary>
        void DefineGlassStops(Elevation elevation)
        {
            FramingSystem frame = elevation.Frame;
            PanelList elevationPanels = elevation.Metadata.Panels;

            // Openings under door frames get their stops first, and this step runs whatever the
            // frame setting.
            ApplyHorizontalStopsToTransomOpenings(elevationPanels);

            // With UseStopsOnAllLites set, every opening without a door frame gets all four stops
            // and the "glastop" commands are not read at all.
            if (frame.UseStopsOnAllLites)
            {
                ApplyStopsToAllNonTransomOpenings(frame, elevationPanels);
                return;
            }

            foreach (ElevationCommand c in elevation.Commands)
            {
                if (c.CommandName == "glastop")
                {
                    int startPanel = c.Panel;
                    int endPanel = c.EndPanel;
                    // EndPanel is clamped to the panel count. StartPanel is used as given.
                    if (endPanel > elevation.NumberOfPanels)
                        endPanel = elevation.NumberOfPanels;

                    for (int panelNum = startPanel; panelNum <= endPanel; panelNum++)
                    {
                        foreach (MetaOpening opening in elevation.Metadata.Panels[panelNum - 1].Openings)
                        {
                            if (opening.DoorFrame == null)
                            {
                                MetaHorizontal bottomH = opening.BottomHorizontal;
                                MetaHorizontal topH = opening.TopHorizontal;
                                // These names are used as they stand: openingBottom is the top of
                                // the bottom horizontal, openingTop its Y, openingTopInterior the
                                // Y of the top horizontal, and openingBottomInterior the top of
                                // the top horizontal.
                                double openingBottom = bottomH.Y + bottomH.Profile;
                                double openingTop = bottomH.Y;
                                double openingBottomInterior = topH.Y + topH.Profile;
                                double openingTopInterior = topH.Y;


                                // A command matches when it spans the whole daylight or lies
                                // within the opening's framing. For example, bottom Y 0 and top Y
                                // 50 with profile 2 give 2, 0, 52 and 50; a command from 0 to 60
                                // matches the first test, and one from 1 to 30 matches the second.
                                if ((c.Y <= openingBottom && c.EndY >= openingTopInterior)
                                    || (c.Y >= openingTop && c.Y < openingTopInterior && c.EndY <= openingBottomInterior && c.EndY > openingBottom))
                                {
                                    // Alt1 chooses vertical-side stops (1 left, 2 right, 3 both),
                                    // and Alt2 chooses top and bottom stops (1 top, 2 bottom, 3
                                    // both). The flags are ORed, so stops set earlier are kept.
                                    int HorizontalFaces = Convert.ToInt32(c.Alt1, System.Globalization.CultureInfo.InvariantCulture);
                                    int VerticalFaces = Convert.ToInt32(c.Alt2, System.Globalization.CultureInfo.InvariantCulture);
                                    if (VerticalFaces == 1 || VerticalFaces == 3)
                                    {
                                        opening.GlassStopLocations = opening.GlassStopLocations | SidesOfGlassEnum.Top;
                                        opening.StopProfileTop = frame.TopStopProfile;
                                    }
                                    if (HorizontalFaces == 2 || HorizontalFaces == 3)
                                    {
                                        opening.GlassStopLocations = opening.GlassStopLocations | SidesOfGlassEnum.Right;
                                        opening.StopProfileRight = frame.RightStopProfile;
                                    }
                                    if (VerticalFaces == 2 || VerticalFaces == 3)
                                    {
                                        opening.GlassStopLocations = opening.GlassStopLocations | SidesOfGlassEnum.Bottom;
                                        opening.StopProfileBottom = frame.BottomStopProfile;
                                    }
                                    if (HorizontalFaces == 1 || HorizontalFaces == 3)
                                    {
                                        opening.GlassStopLocations = opening.GlassStopLocations | SidesOfGlassEnum.Left;
                                        opening.StopProfileLeft = frame.LeftStopProfile;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the stop flags of every opening without a door frame with all four sides, and
        /// sets each side's profile from the frame.
        /// </summary>
        void ApplyStopsToAllNonTransomOpenings(FramingSystem frame, PanelList panels)
        {
            foreach (MetaPanel p in panels)
            {
                foreach (MetaOpening opening in p.Openings)
                {
                    if(opening.DoorFrame == null)
                    {
                        opening.GlassStopLocations = SidesOfGlassEnum.Top |SidesOfGlassEnum.Right | SidesOfGlassEnum.Bottom | SidesOfGlassEnum.Left;
                        opening.StopProfileLeft = frame.LeftStopProfile;
                        opening.StopProfileRight = frame.RightStopProfile;
                        opening.StopProfileTop = frame.TopStopProfile;
                        opening.StopProfileBottom = frame.BottomStopProfile;
                    }
                }
            }
        }

        /// <summary>
        /// Walks all openings and hands only those with a door frame to the single-opening version.
        /// </summary>
        static void ApplyHorizontalStopsToTransomOpenings(PanelList elevationPanels)
        {
            foreach (MetaPanel p in elevationPanels)
            {
                foreach (MetaOpening opening in p.Openings)
                {
                    if (opening.DoorFrame != null)
                    {
                        ApplyHorizontalStopsToTransomOpening(elevationPanels, opening);
                    }
                }
            }
        }

        /// <summary>
        /// The door frame must have a positive TransomHorizontalStopProfile or a component keyed
        /// 93. When only the component is present, the stop profile applied can be zero or less.
        /// </summary>
        static void ApplyHorizontalStopsToTransomOpening(PanelList elevationPanels, MetaOpening opening)
        {
            MetaPanel firstPanel = elevationPanels[opening.PanelNumber - 1];
            MetaPanel lastPanel = elevationPanels[opening.EndPanelNumber - 1];
            DoorFrame df = opening.DoorFrame;
            if (df.TransomHorizontalStopProfile > 0 || df.Components.ContainsKey(93))
            {
                // The top stop needs both a stop position other than NoStop and a top horizontal
                // that is a transom header.
                if (df.StopPositions != TransomStopOpeningEnum.NoStop) 
                {
                    if (opening.TopHorizontal.IsTransomHeader)
                    {
                        opening.GlassStopLocations = opening.GlassStopLocations | SidesOfGlassEnum.Top;
                        opening.StopProfileTop = df.TransomHorizontalStopProfile;
                    }
                }
                // The bottom stop over a door header does not check StopPositions.
                if (opening.BottomHorizontal.IsDoorHeader)
                {
                    opening.GlassStopLocations = opening.GlassStopLocations | SidesOfGlassEnum.Bottom;
                    opening.StopProfileBottom = df.TransomHorizontalStopProfile;
                }
            }
        }

        /// <summary>
        /// The order counts: the arch step changes vertical tops and opening tops that later cuts
        /// read. The last two steps change cuts that the earlier ones made.
        /// </summary>
        public void CreateCutParts(Elevation oElevation, PartDictionary dJobParts)
        {
            oElevation.AssemblyCuts = new AssemblyCutList();
            CutArches(oElevation);
            CutDoors(oElevation);
            CutVerticals(oElevation, dJobParts);
            CutVerticalSplitMullions(oElevation, dJobParts);
            CutSills(oElevation);
            CutSubSills(oElevation, dJobParts);
            CutHeads(oElevation);
            // Sub heads are cut only when the frame has a head receptor.
            if(oElevation.Frame.HasHeadReceptor)
                CutSubHeads(8, oElevation, dJobParts);
            CutHeadCovers(oElevation, dJobParts);
            CutDoorHeads(oElevation);
            CutHorizontals(oElevation);
            CutHorizontalFaceCaps(oElevation, dJobParts);
            CutSubFrames(oElevation);
            CutGlass(oElevation);
            CutGlassStops(oElevation);
            CutAdapters(oElevation);
            ApplyGlassOverrides(oElevation);
            RemoveExcludedCuts(oElevation);
        }

        /// <summary>
        /// Gives each glass cut whose label matches a saved lite that lite's Width and Height.
        /// LeftX moves by half the width change, so the cut stays centred across; TopLeftY moves by
        /// half the height change.
        /// </summary>
        void ApplyGlassOverrides(Elevation oElevation)
        {
            IEnumerable<AssemblyCut> glassCuts = oElevation.AssemblyCuts.Where(c => c.Material == MATERIAL_GLASS);
            // ToDictionary throws on two saved lites with the same Label.
            Dictionary<string, FendeVio.Entities.Lite> savedLites = oElevation.Lites.Where(l => l.Save).ToDictionary(l => l.Label);
            if (savedLites.Count > 0)
            {
                foreach (AssemblyCut cut in glassCuts)
                {
                    if (savedLites.ContainsKey(cut.Label))
                    {
                        FendeVio.Entities.Lite lite = savedLites[cut.Label];
                        // For example, a cut 30 wide against a lite 29 wide gives deltaX 1, so
                        // LeftX moves right by 0.5 and LengthX becomes 29.
                        double deltaX = cut.LengthX - lite.Width;
                        double deltaY = cut.LengthY - lite.Height;
                        cut.TopLeftY = cut.TopLeftY + deltaY / 2;
                        cut.LeftX = cut.LeftX + deltaX / 2;
                        cut.LengthX = lite.Width;
                        cut.LengthY = lite.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Hides cuts named by "exclude" commands by setting Visibility to 1; no cut is taken out
        /// of the list.
        /// </summary>
        void RemoveExcludedCuts(Elevation elevation)
        {
            AssemblyCutList cuts = elevation.AssemblyCuts;
            foreach (ElevationCommand c in elevation.Commands)
            {
                if (c.CommandName == "exclude")
                {
                    // Panel -1 is an elevation-wide exclude: a label starting with "sl" hides
                    // every cut whose label starts with "sl", and "hd" does the same for "hd". Any
                    // other label with -1 hides nothing.
                    if (c.Panel == -1)
                    {
                        if (c.Label.StartsWith("sl"))
                        {
                            foreach (AssemblyCut cut in cuts)
                            {
                                if (cut.Label.StartsWith("sl"))
                                    cut.Visibility = 1;
                            }
                        }
                        else if (c.Label.StartsWith("hd"))
                        {
                            foreach (AssemblyCut cut in cuts)
                            {
                                if (cut.Label.StartsWith("hd"))
                                    cut.Visibility = 1;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise only exact label matches are hidden, and every cut with that
                        // label is hidden.
                        foreach (AssemblyCut cut in cuts)
                        {
                            if (cut.Label == c.Label)
                                cut.Visibility = 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when every panel in the range has the same top as the start panel's left
        /// vertical and no angle or slope. It compares doubles exactly, and an empty range returns
        /// true.
        /// </summary>
        bool PanelRangeIsFlat(int iStartPanel, int iEndPanel, ElevationMetadata metadata)
        {
            VerticalList verticals = metadata.Verticals;
            // Verticals are indexed from zero on the left, so verticals[p] is the right-hand
            // vertical of panel p, while the class arrays are indexed by p.
            double refY = verticals[iStartPanel - 1].TopLeftY;
            for (int p = iStartPanel; p <= iEndPanel; p++)
            {

                if ((g_pPanFinalY[p] == refY) & (pPanAngle[p] == 0) & (pVertFinalY[p] == refY) & (verticals[p].Slope == 0))
                {  // same as the one in the last loop
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the sub arch, arch and arch glass cuts for each arch, and first trims verticals
        /// and glass to the arc when horizontals do not run under it. The cuts carry arc geometry:
        /// LengthX holds a radius, LengthY holds Y1, and LeftX and TopLeftY hold the centre.
        /// </summary>
        void CutArches(Elevation elevation)
        {
            int I = 0;
            foreach (var arch in elevation.Metadata.Arches)
            {
                ++I;
                double Radius, CenterX, Y0, Y1;
                Radius = arch.Radius;
                CenterX = arch.CenterX;
                Y0 = arch.CenterY;
                int StartPanel = arch.StartPanel;
                // Y1 is the distance from the centre down to the chord; for example, Radius 40 and
                // Height 10 give 30.
                Y1 = Radius - arch.Height;

                // The trimming uses the inner radius left after the receptor and head; with Radius
                // 40, receptor 1 and head 2, that is 37.
                if (false == arch.RunHorizontalsUnderArch)
                {
                    // Change top of verticals along bottom of arc
                    RunVerticalsToBottomOfArch(arch.StartPanel, arch.EndPanel, Radius - elevation.Frame.HeadReceptorProfile - elevation.Frame.HeadProfile, Y1, CenterX, elevation);
                    AdjustGlassHeightsUnderArches(arch.StartPanel, arch.EndPanel, Radius - elevation.Frame.HeadReceptorProfile - elevation.Frame.HeadProfile, Y1, CenterX, elevation);
                }

                AssemblyCut archCut = null;

                // The sub arch exists only with a head receptor, and it uses the full radius.
                if (elevation.Frame.HasHeadReceptor)
                {
                    AddCutPart2(ref archCut, elevation, "SubArch", elevation.Frame.HeadReceptorProfile, 0);
                    archCut.Label = "subarch#" + Convert.ToString(I);
                    archCut.LengthX = Radius;
                    archCut.LengthY = Y1;
                    archCut.LeftX = CenterX;
                    archCut.TopLeftY = Y0;
                    archCut.PanelNumber = StartPanel;
                }
                // The arch sits inside the sub arch, so its radius is reduced by the receptor
                // profile. Labels are numbered from 1 in arch order.
                AddCutPart2(ref archCut, elevation, "Arch", elevation.Frame.HeadProfile, 0);
                archCut.Label = "arch#" + I.ToString();
                archCut.LengthX = Radius - elevation.Frame.HeadReceptorProfile;
                archCut.LengthY = Y1;
                archCut.LeftX = CenterX;
                archCut.TopLeftY = Y0;
                archCut.PanelNumber = StartPanel;

                // The arch glass radius is the inner radius plus half of VerticalAddToDaylight;
                // for example, 40 - 1 - 2 + 0.25 gives 37.25, with Y1 of 30 giving 29.75.
                if (arch.RunHorizontalsUnderArch)
                {
                    AddCutPart2(ref archCut, elevation,"arch glass", 0, 0);
                    archCut.Label = "arch glass#" + I.ToString();
                    archCut.LengthX = Radius - elevation.Frame.HeadReceptorProfile - elevation.Frame.HeadProfile + elevation.Frame.VerticalAddToDaylight / 2;
                    archCut.LengthY = Y1 - elevation.Frame.VerticalAddToDaylight / 2;
                    archCut.LeftX = CenterX;
                    archCut.TopLeftY = Y0;
                    archCut.PanelNumber = StartPanel;
                }
            }
        }
        void ShowError(string message) { }

        /// <summary>
        /// Sets the top of each panel's last opening to the arc height over the panel. The arc's
        /// highest point over the panel is used, so the glass clears the arc. Radius and Y0 are the
        /// inner radius and the chord offset.
        /// </summary>
        public void AdjustGlassHeightsUnderArches(int StartPanel, int EndPanel, double Radius, double Y0, double CenterX, Elevation elevation)
        {
            PanelList panels = elevation.Metadata.Panels;

            for (int p = StartPanel; p <= EndPanel; p++)
            {
                double previousRadius, offsetX;
                MetaPanel panel = panels[p - 1];

                offsetX = CenterX - panel.X;
                // When the centre lies over the panel, the full radius is used.
                if (CenterX >= panel.X && CenterX <= panel.X + panel.Width)
                {
                    previousRadius = Radius;
                }
                else if (offsetX > 0)
                {
                    // When the centre is to the right, the offset is measured from the panel's
                    // right edge, the edge nearer the centre. For example, an offset of 12 with
                    // Radius 37 gives sqrt(1369 - 144) = 35.
                    offsetX = offsetX - g_pPanelWidth[p];
                    previousRadius = Math.Sqrt(Radius * Radius - offsetX * offsetX);
                }
                else
                {
                    // When the centre is to the left, the negative offset is already measured from
                    // the left edge, and squaring removes its sign. An edge farther than Radius
                    // from the centre makes Math.Sqrt return NaN.
                    previousRadius = Math.Sqrt(Radius * Radius - offsetX * offsetX);
                }



                MetaOpening lastOpening = panel.Openings.LastOrDefault();
                if(lastOpening == null)
                {
                    // A panel with no openings gets one full-width opening, resting on the top of
                    // its first glass horizontal. First() throws if the panel has no horizontals.
                    MetaHorizontal glassHorizontal = panel.GlassHorizontals.First();

                    lastOpening = new MetaOpening();
                    lastOpening.TopLeft.X = panel.X;
                    lastOpening.BottomRight.X = panel.X + panel.Width;
                    lastOpening.BottomRight.Y = glassHorizontal.Y + glassHorizontal.Profile;

                    lastOpening.TopHorizontal = new MetaHorizontal { ComponentType = 1 };
                    lastOpening.BottomHorizontal = glassHorizontal;
                    lastOpening.SplitNumber = 0;
                    lastOpening.Slope = 0;
                    lastOpening.DoorFrame = panel.DoorFrame;
                    lastOpening.PanelNumber = panel.Number;
                    lastOpening.EndPanelNumber = panel.Number;
                    lastOpening.RowNumber = 1;
                    var glassWidth = new List<double> { panel.Width };
                    // The new opening gets bites and stops as a single lite of panel width, and
                    // door-frame stops if the panel has a door frame.
                    SetOpeningGlassBitesAndStops(elevation.Frame, elevation.Metadata.Verticals, panel, panel, glassWidth, 0, lastOpening);

                    panel.Openings.Add(lastOpening);
                    if (lastOpening.DoorFrame != null)
                        ApplyHorizontalStopsToTransomOpening(elevation.Metadata.Panels, lastOpening);


                }
                // For example, Radius 37 and Y0 30 with the centre over the panel raise the top to
                // TopLeftY + 7; with the rounded value 35 it is TopLeftY + 5.
                lastOpening.TopLeft.Y = panel.TopLeftY + (previousRadius - Y0);
            }
        }

        /// <summary>
        /// Sets pVertFinalY for each vertical inside the arch span, measured from the arch's
        /// leftmost vertical.
        /// </summary>
        public void RunVerticalsToBottomOfArch(int StartPanel, int EndPanel, double Radius, double Y0, double CenterX, Elevation elevation)
        {
            double OffsetX;
            double PreviousRadius;

            // A single-panel arch has no inner verticals to trim.
            if (StartPanel == EndPanel)
                return;
            for (int p = StartPanel; p <= EndPanel - 1; p++)
            {
                // Verticals[p] is the vertical at the right edge of panel p, which is panels[p -
                // 1].
                MetaVertical vertical = elevation.Metadata.Verticals[p];
                MetaPanel panel = elevation.Metadata.Panels[p - 1];
                OffsetX = CenterX - (panel.X + panel.Width);
                // Within one profile of the centre, the arc peak lies over the vertical itself, so
                // the full radius is used.
                if (Math.Abs(OffsetX) < vertical.Profile)
                {
                    PreviousRadius = Radius;
                }
                else if (OffsetX > 0)
                {
                    // When the centre is to the right, the profile is subtracted so the offset is
                    // measured from the vertical's face nearer the centre; an edge 14 away with
                    // profile 2 gives 12, so Radius 37 gives 35.
                    OffsetX = OffsetX - vertical.Profile;
                    PreviousRadius = Math.Sqrt(Radius * Radius - OffsetX * OffsetX);
                }
                else
                {
                    PreviousRadius = Math.Sqrt(Radius * Radius - OffsetX * OffsetX);
                }

                // The new top is the left end's top plus the arc rise over the chord, passed
                // through Round16th. For example, 35 - 30 adds 5.
                pVertFinalY[p] = Round16th(elevation, pVertFinalY[StartPanel - 1] + (PreviousRadius - Y0));
            }



        }
    }
}
