/*
 * Turns an elevation's metal and door-leaf assembly cuts into JobCut records and works out the
 * separate per-door and per-door-frame parts. CreateElevationJobCuts filters and sorts the cuts
 * and maps each part type to a component type name and a source: the frame, a door frame or a
 * door. FillJobCutParts takes the part list from an alternate elevation command or from that
 * source, and FillJobCutPartsFromFrameParts works out the final lengths. Door jambs with no door
 * beside them get filler cuts from StartFillerAtTopOfAdjacentBulkhead. Every JobCut is appended to
 * elevation.JobCuts, which CreateElevationJobCuts replaces first; MiscDoorParts and
 * MiscDrFrameParts report their parts through SaveMiscPart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Config;
using Ninject;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Services
{
    public partial class Nortetro
    {
        /// <summary>
        /// Rebuilds elevation.JobCuts from scratch. Each kept assembly cut is handled in part-type
        /// order, and a door-frame jamb stop pair is then added on both sides of each door frame
        /// that lies within the elevation's panels. An unknown part type reaches ShowError, but the
        /// loop goes on to the next cut.
        /// </summary>
        private void CreateElevationJobCuts(Elevation elevation, PartDictionary jobParts)
        {
            // Holds the part type of the previous cut, so that the counters below can be reset
            // whenever a new part type group starts.
            string pPartTypeOld;
            int x;
            int iPos;
            int i;
            // For the first Vertical of a run, this holds the number of cuts directly after it
            // whose Label contains "/". It stays 0 until that lookahead runs.
            int j = 0;
            // Position counter within the current part type group. Vertical and the WJamb cases
            // share it, and it is reset whenever PartType changes.
            int k = 0;
            double dTWidth;
            // Working list of only those cuts that become job cuts, in the sorted order that the
            // group counters depend on.
            List<AssemblyCut> assemblyCutsById = new List<AssemblyCut>();

            // Any earlier job cuts on the elevation are dropped here. Every FillJobCutParts call
            // below appends to this new list.
            elevation.JobCuts = new JobCutList();
            for (i = 0; i <= elevation.AssemblyCuts.Count - 1; i++)
            {
                AssemblyCut assemblyCut = elevation.AssemblyCuts[i];
                // Only metal and door-leaf cuts are kept. Cuts marked InvisibleTjMitre are left
                // out even when their material matches.
                if ((assemblyCut.Material == MATERIAL_METAL || assemblyCut.Material == MATERIAL_DOOR_LEAF) && assemblyCut.Visibility != AssemblyCutVisibility.InvisibleTjMitre) {
                    assemblyCutsById.Add(assemblyCut);
                }
            }

            // Sorting by PartType first and then by Label puts each part type in one block. The
            // reset on a PartType change and the "/" lookahead both rely on this grouping.
            assemblyCutsById.Sort(delegate (AssemblyCut c1, AssemblyCut c2) {
                int result = c1.PartType.CompareTo(c2.PartType);
                if (result != 0) {
                    return result;
                }
                return c1.Label.CompareTo(c2.Label);
            });

            pPartTypeOld = "";
            for (x = 0; x <= assemblyCutsById.Count() - 1; x++)
            {
                AssemblyCut assemblyCut = assemblyCutsById[x];
                // The first cut in a new part type group clears both counters. j and k also start
                // at 0, so the very first cut leaves them at 0 either way.
                if (pPartTypeOld != assemblyCut.PartType)
                {
                    k = 0;
                    j = 0;
                }

                // The lookahead runs only at the start of a Vertical run, and never for the last
                // cut. It checks Label only, not PartType. Example: with sorted labels v1, v1/a,
                // v1/b, v2, at v1 it sets j to 2 and stops at v2.
                if (assemblyCut.PartType == "Vertical" && j == 0 && x != assemblyCutsById.Count - 1)
                {
                    for (iPos = x + 1; iPos <= assemblyCutsById.Count - 1; iPos++)
                    {
                        if (assemblyCutsById[iPos].Label.Contains("/") == false)
                        {
                            break;
                        }
                        j = j + 1;
                    }
                }

                // Each case passes a component type name, the source of the parts ("Frame",
                // "DrFrame" or "Door") and a panel number. It may also pass a height or width that
                // overrides the cut's own LengthY or LengthX, where 0 means "use the cut's value".
                switch (assemblyCut.PartType)
                {
                    case "Door Frame Head":
                        // Door frame parts are looked up in elevation.DoorFrames under this panel
                        // number. If no frame has that key, FillJobCutParts adds nothing.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Frame Head", "DrFrame", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "DoorHead":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Head", "DrFrame", assemblyCut.PanelNumber, 0, 0);
                        // The stop is given the head's own LengthX as its width. The threshold
                        // below is given the door frame's Width, but only when a frame exists for
                        // this panel.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Head Stop", "DrFrame", assemblyCut.PanelNumber, 0, assemblyCut.LengthX);
                        if (elevation.DoorFrames.ContainsKey(assemblyCut.PanelNumber))
                        {
                            DoorFrame doorFrame = elevation.DoorFrames[assemblyCut.PanelNumber];
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Threshold", "DrFrame", assemblyCut.PanelNumber, 0, doorFrame.Width);
                        }
                        break;
                    case "DoorJambR":
                        // The right jamb uses the cut's own panel number as its door frame key.
                        // The left jamb case below uses the cut's panel number plus one.
                        int doorPanelNumberR = assemblyCut.PanelNumber;
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Right Door Jamb", "DrFrame", doorPanelNumberR, 0, 0, assemblyCut.IsAlternate);
                        if (!assemblyCut.IsAlternate)
                        {
                            // This direct index has no ContainsKey check before it. A right jamb
                            // cut assumes that a door frame is stored under its panel number.
                            DoorFrame doorFrame = elevation.DoorFrames[doorPanelNumberR];
                            // Filler cuts are made only when no door frame sits in the next panel
                            // to the right. A door next to another door gets no jamb filler on
                            // that side.
                            if (!elevation.DoorFrames.ContainsKey(doorPanelNumberR + 1))
                            {
                                foreach (FillerCut fillerCut in StartFillerAtTopOfAdjacentBulkhead(elevation, doorFrame, assemblyCut, "Right Door Jamb"))
                                {
                                    // Make a copy of the assemblyCut and change a couple properties to reflect what is needed for end profiling
                                    var assemblyCutDeepCopy = assemblyCut.DeepCopy();
                                    // The copy gets the filler's length and top, so the flat
                                    // filler job cut records the filler's own size and position.
                                    // The original cut is left unchanged for the next filler in
                                    // the list.
                                    assemblyCutDeepCopy.LengthY = fillerCut.CutLength;
                                    assemblyCutDeepCopy.TopLeftY = fillerCut.TopY;

                                    if (fillerCut.IsFlatFiller)
                                    {
                                        FillJobCutParts(elevation, assemblyCutDeepCopy, jobParts, "Right Door Jamb Flat Filler", "DrFrame", doorPanelNumberR, fillerCut.CutLength, 0);
                                    }
                                    else
                                    {
                                        // A real filler is built from the original cut, and the
                                        // filler's length is passed as the height override. Its
                                        // position therefore stays that of the whole jamb.
                                        FillJobCutParts(elevation, assemblyCut, jobParts, "Right Door Jamb Filler", "DrFrame", doorPanelNumberR, fillerCut.CutLength, 0);
                                    }
                                }
                            }
                        }
                        break;
                    case "DoorJambL":
                        // The left jamb's door frame key is one more than the cut's panel number,
                        // so the neighbour checked next is this key minus one.
                        int doorPanelNumberL = assemblyCut.PanelNumber + 1;
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Left Door Jamb", "DrFrame", doorPanelNumberL, 0, 0, assemblyCut.IsAlternate);
                        if (!assemblyCut.IsAlternate)
                        {
                            // As for the right jamb, this index has no existence check before it.
                            DoorFrame doorFrame = elevation.DoorFrames[doorPanelNumberL];
                            // Fillers are made only when no door frame sits in the panel to the
                            // left of this door frame.
                            if (!elevation.DoorFrames.ContainsKey(doorPanelNumberL - 1))
                            {
                                foreach (FillerCut fillerCut in StartFillerAtTopOfAdjacentBulkhead(elevation, doorFrame, assemblyCut, "Left Door Jamb"))
                                {
                                    var assemblyCutDeepCopy = assemblyCut.DeepCopy();
                                    assemblyCutDeepCopy.LengthY = fillerCut.CutLength;
                                    assemblyCutDeepCopy.TopLeftY = fillerCut.TopY;

                                    if (fillerCut.IsFlatFiller)
                                    {
                                        FillJobCutParts(elevation, assemblyCutDeepCopy, jobParts, "Left Door Jamb Flat Filler", "DrFrame", doorPanelNumberL, fillerCut.CutLength, 0);
                                    }
                                    else
                                    {
                                        FillJobCutParts(elevation, assemblyCut, jobParts, "Left Door Jamb Filler", "DrFrame", doorPanelNumberL, fillerCut.CutLength, 0);
                                    }                                    
                                }
                            }
                        }
                        break;
                    case "Glastop Vert":
                        // Frame parts come from elevation.Frame.Components. The panel number is
                        // not used for lookup, so 0 is passed.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Vert Stops", "Frame", 0, 0, 0);
                        break;
                    case "Glastop Horz":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horz Stops", "Frame", 0, 0, 0);
                        break;
                    case "Adapter":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Glazing Adapter", "Frame", 0, 0, 0);
                        break;
                    case "Horizontal":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horizontal", "Frame", 0, 0, 0);
                        break;
                    case "Horizontal 2":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horizontal 2", "Frame", 0, 0, 0);
                        break;
                    case "Horizontal 3":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horizontal 3", "Frame", 0, 0, 0);
                        break;
                    case "Horizontal 4":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horizontal 4", "Frame", 0, 0, 0);
                        break;
                    case "HorizArch":
                        // An arched horizontal is emitted under the same "Horizontal" component
                        // type as a straight one.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horizontal", "Frame", 0, 0, 0);
                        break;
                    case "HorizCover":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Horz Face Cvr", "Frame", 0, 0, 0);
                        break;
                    case "Head":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Head", "Frame", 0, 0, 0);
                        break;
                    case "SubHead":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Head Receptor", "Frame", 0, 0, 0);
                        break;
                    case "Arch":
                        // The arc length is 2·acos(LengthY/LengthX)·LengthX. Example: LengthX 10
                        // and LengthY 5 give 2·1.0472·10 ≈ 20.944. A ratio outside −1..1 makes
                        // Math.Acos return NaN. The panel number −1 tells
                        // FillJobCutPartsFromFrameParts to round this width, add AddToArchLength
                        // and drop the height.
                        dTWidth = 2.0 * Math.Acos(assemblyCut.LengthY / assemblyCut.LengthX) * assemblyCut.LengthX;
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Head", "Frame", -1, 0, dTWidth);
                        break;
                    case "SubArch":
                        // This uses the same arc-length formula and −1 marker as "Arch", but under
                        // the "Head Receptor" component type.
                        dTWidth = 2.0 * Math.Acos(assemblyCut.LengthY / assemblyCut.LengthX) * assemblyCut.LengthX;
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Head Receptor", "Frame", -1, 0, dTWidth);
                        break;
                    case "HeadCover":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Head Face Cvr", "Frame", 0, 0, 0);
                        break;
                    case "WJamb Left":
                        // k numbers this jamb within its sorted group, and q counts the visible
                        // "WJamb Left" cuts in the whole unfiltered AssemblyCuts list. Both
                        // outcomes pass checkForAlternateVertical as true, so an alternate command
                        // on the cut's panel can supply the parts.
                        k = k + 1;
                        int q = 0;
                        foreach (AssemblyCut ass in elevation.AssemblyCuts)
                        {
                            if (ass.Visibility == AssemblyCutVisibility.Visible && ass.PartType == "WJamb Left")
                            {
                                q = q + 1;
                            }
                        }
                        if (k < q)
                        {
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Left Wjamb", "Frame", 0, 0, 0, true);
                        }
                        else
                        {
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Left Wjamb", "Frame", 0, 0, 0, true);
                        }
                        break;
                    case "WJamb Right":
                        // This is the right-hand counterpart of the left jamb count, comparing k
                        // with the number of visible "WJamb Right" cuts.
                        k = k + 1;
                        int r = 0;
                        foreach (AssemblyCut ass in elevation.AssemblyCuts) {
                            if (ass.Visibility == AssemblyCutVisibility.Visible && ass.PartType == "WJamb Right") {
                                r = r + 1;
                            }
                        }
                        if (k < r)
                        {
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Right Wjamb", "Frame", 0, 0, 0, true);
                        }
                        else
                        {
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Right Wjamb", "Frame", 0, 0, 0, true);
                        }
                        break;
                    case "Split":
                        // A split is emitted as a "Vertical" component, with the alternate-command
                        // check turned off.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Vertical", "Frame", 0, 0, 0, false);
                        break;
                    case "Sill":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Sill", "Frame", 0, 0, 0);
                        break;
                    case "SillCover":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Sill Face Cvr", "Frame", 0, 0, 0);
                        break;
                    case "SubSill":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Sill Receptor", "Frame", 0, 0, 0);
                        break;
                    case "Vertical":
                        // When k reaches the run length j, the run is over and both counters
                        // reset, so the next Vertical does a new lookahead. Example: in the run
                        // v1, v1/a, v1/b with j = 2, k goes 0→1 at v1, then 1→2 at v1/a, and
                        // resets at v1/b.
                        if (j == k)
                        {
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Vertical", "Frame", 0, 0, 0, true);
                            j = 0;
                            k = 0;
                        }
                        else
                        {
                            FillJobCutParts(elevation, assemblyCut, jobParts, "Vertical", "Frame", 0, 0, 0, true);
                            k = k + 1;
                        }
                        break;
                    case "Door Hinge Stile":
                        // Door parts are looked up in elevation.Doors under the cut's panel
                        // number. A missing door means no job cut.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Hinge Stile", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Lock Stile":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Lock Stile", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Meeting Stile":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Meeting Stile", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Bottom Rail":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Bottom Rail", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Mid Rail":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Mid Rail", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Top Rail":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Top Rail", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "HozTranStop":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Hoz Trans Stop", "DrFrame", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "VertTranStop":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Vert Trans Stop", "DrFrame", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Horizontal Glass Stop":
                        // Horizontal and vertical door glass stops both map to the single "Door
                        // Glass Stop" component type.
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Glass Stop", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    case "Door Vertical Glass Stop":
                        FillJobCutParts(elevation, assemblyCut, jobParts, "Door Glass Stop", "Door", assemblyCut.PanelNumber, 0, 0);
                        break;
                    default:
                        // An unrecognised part type adds no job cut. The loop still records it as
                        // the previous type, so the next cut of a different type resets the
                        // counters.
                        ShowError("An unknown PartType was encountered in the CutParts table!");
                        break;
                }
                // This must run after the switch, because the reset check at the top of the next
                // pass compares against it.
                pPartTypeOld = assemblyCut.PartType;
            }

            // A left and a right jamb stop are made for each door frame whose Panel does not
            // exceed NumberOfPanels. These cuts do not exist in AssemblyCuts and are built here
            // from the frame height and the panel metadata.
            foreach (DoorFrame doorFrame in elevation.DoorFrames.Values)
            {
                if (doorFrame.Panel <= elevation.NumberOfPanels)
                {
                    // Metadata panels are indexed from zero, so panel p is read at p − 1. The left
                    // jamb cut is numbered p − 1, which matches the DoorJambL rule that the frame
                    // key is the cut's panel number plus one.
                    var metaPanel = elevation.Metadata.Panels[doorFrame.Panel - 1];
                    var panelNumber = doorFrame.Panel - 1;
                    var assemblyCut = new AssemblyCut {
                        Label = "dj" + panelNumber,
                        LengthY = doorFrame.Height,
                        Material = "Metal",
                        PanelNumber = panelNumber,
                        PartType = "DoorJambL",
                        TopLeftY = doorFrame.Height,
                        LeftX = metaPanel.X,
                        ElevationId = elevation.Id,
                        Visibility = AssemblyCutVisibility.Visible,
                    };
                    // The height is passed as an explicit override. The frame itself is looked up
                    // by doorFrame.Panel, not by the cut's panel number.
                    FillJobCutParts(elevation, assemblyCut, jobParts, "Left Jamb Stop", "DrFrame", doorFrame.Panel, assemblyCut.LengthY, 0);

                    panelNumber = doorFrame.Panel;
                    assemblyCut = new AssemblyCut {
                        Label = "dj" + panelNumber,
                        LengthY = doorFrame.Height,
                        Material = "Metal",
                        PanelNumber = panelNumber,
                        PartType = "DoorJambR",
                        TopLeftY = doorFrame.Height,
                        LeftX = metaPanel.X + metaPanel.Width,
                        ElevationId = elevation.Id,
                        Visibility = AssemblyCutVisibility.Visible,
                    };
                    FillJobCutParts(elevation, assemblyCut, jobParts, "Right Jamb Stop", "DrFrame", doorFrame.Panel, assemblyCut.LengthY, 0);
                }
            }
        }

        /// <summary>
        /// Calculates a list of filler parts for a door jamb given the conditions. The heights and real/filler specs are later taken into account.
        /// </summary>
        /// <param name="componentTypeName">"Left Door Jamb" or "Right Door Jamb"</param>
        private List<FillerCut> StartFillerAtTopOfAdjacentBulkhead(Elevation elevation, DoorFrame doorFrame, AssemblyCut doorJambCut, string componentTypeName)
        {
            // Every filler the door frame's handling does not split into parts takes the jamb's
            // full LengthY.
            double fullHeight = doorJambCut.LengthY;
            var fillerCuts = new List<FillerCut>();

            // Any other componentTypeName falls through both branches and reaches the
            // ArgumentException at the end.
            if (componentTypeName == "Left Door Jamb")
            {
                // Is there a leaf on the left side of the door panel
                if (doorFrame.Panel == 1)
                {
                    // At left edge to flat out whole opening.
                    var fillerCut = new FillerCut { CutLength = fullHeight, IsFlatFiller = true, BottomY = doorJambCut.Bottom };
                    // At the first panel there is no neighbour to check. The full-height flat
                    // filler is returned before the BothFlatFiller filter, so this case keeps its
                    // flat filler under every handling.
                    fillerCuts.Add(fillerCut);
                    return fillerCuts;
                }
                else
                {
                    // Panels[Panel − 2] is the panel to the left of this door's panel, because
                    // metadata is indexed from zero.
                    MetaPanel panel = elevation.Metadata.Panels[doorFrame.Panel - 2];
                    if (panel.HasBulkhead)
                    {
                        if (doorFrame.SideliteFillerHandling == SideliteFillerHandling.BothRealFiller)
                        {
                            // With BothRealFiller, the full-height real filler is returned at once
                            // and is never filtered.
                            var fillerCut = new FillerCut { CutLength = fullHeight, IsFlatFiller = false, BottomY = doorJambCut.Bottom };
                            fillerCuts.Add(fillerCut);
                            return fillerCuts;
                        }
                        else
                        {
                            // The flat filler runs from the jamb bottom up to the neighbouring
                            // panel's Y. A real filler then covers from that filler's TopY up to
                            // the jamb's TopRightY. Example: a bottom of 0 and a bulkhead Y of 84
                            // give an 84-long flat filler.
                            var flatFillerCut = new FillerCut { CutLength = panel.Y - doorJambCut.Bottom, IsFlatFiller = true, BottomY = doorJambCut.Bottom };
                            fillerCuts.Add(flatFillerCut);

                            var partialFillerCut = new FillerCut { CutLength = doorJambCut.TopRightY - flatFillerCut.TopY, IsFlatFiller = false, BottomY = flatFillerCut.TopY };
                            fillerCuts.Add(partialFillerCut);
                        }
                    }
                    else
                    {
                        var fillerCut = new FillerCut { CutLength = fullHeight, IsFlatFiller = false, BottomY = doorJambCut.Bottom };
                        fillerCuts.Add(fillerCut);
                    }

                    // For this handling the flat fillers are filtered out.
                    if (doorFrame.SideliteFillerHandling == SideliteFillerHandling.BothFlatFiller)
                    {
                        // Under BothFlatFiller, only the real filler parts are kept. For the split
                        // case that leaves only the upper partial filler.
                        fillerCuts.RemoveAll(c => c.IsFlatFiller);
                    }
                    return fillerCuts;
                }
            }

            if (componentTypeName == "Right Door Jamb")
            {
                // Is there a leaf on the right side of the door panel
                if (doorFrame.Panel == elevation.NumberOfPanels)
                {
                    // At right edge to flat out whole opening.
                    var fillerCut = new FillerCut { CutLength = fullHeight, IsFlatFiller = true, BottomY = doorJambCut.Bottom };
                    fillerCuts.Add(fillerCut);
                    return fillerCuts;
                }
                else
                {
                    // Panels[Panel] is the panel to the right of this door's panel in zero-based
                    // metadata.
                    MetaPanel panel = elevation.Metadata.Panels[doorFrame.Panel];
                    if (panel.HasBulkhead)
                    {
                        // This full-height real filler is used only when the handling is
                        // BothRealFiller. Unlike the left side, that case still goes on to the
                        // BothFlatFiller check, which has no effect on a real filler.
                        var fillerCut = new FillerCut { CutLength = fullHeight, IsFlatFiller = false, BottomY = doorJambCut.Bottom };

                        if (doorFrame.SideliteFillerHandling == SideliteFillerHandling.BothRealFiller)
                        {
                            fillerCuts.Add(fillerCut);
                        }
                        else
                        {
                            var flatFillerCut = new FillerCut { CutLength = panel.Y - doorJambCut.Bottom, IsFlatFiller = true, BottomY = doorJambCut.Bottom };
                            fillerCuts.Add(flatFillerCut);

                            // The right side measures the partial filler up to the jamb's
                            // TopLeftY, where the left side uses TopRightY.
                            var partialFillerCut = new FillerCut { CutLength = doorJambCut.TopLeftY - flatFillerCut.TopY, IsFlatFiller = false, BottomY = flatFillerCut.TopY };
                            fillerCuts.Add(partialFillerCut);
                        }
                    }
                    else
                    {
                        var fillerCut = new FillerCut { CutLength = fullHeight, IsFlatFiller = false, BottomY = doorJambCut.Bottom };
                        fillerCuts.Add(fillerCut);
                    }

                    // For this handling the flat fillers are filtered out.
                    if (doorFrame.SideliteFillerHandling == SideliteFillerHandling.BothFlatFiller)
                    {
                        fillerCuts.RemoveAll(c => c.IsFlatFiller);
                    }
                }

                return fillerCuts;
            }

            // Only "Left Door Jamb" and "Right Door Jamb" are accepted.
            throw new ArgumentException("componentTypeName");
        }

        /// <summary>
        /// Creates and inserts a JobCut record in JobCuts for each ComponentPart of this ComponentType and quantity
        /// </summary>
        private void FillJobCutParts(Elevation elevation, AssemblyCut assemblyCut, PartDictionary jobPartsByPartId, string componentTypeName,
            string sWhichRS, int doorPanelNumber, double pTHeight, double pTWidth, bool checkForAlternateVertical = false)
        {
            // An unknown component type name adds nothing and gives no error, so the caller cannot
            // tell whether any job cut was created.
            if (ComponentTypes.ComponentTypesByName.ContainsKey(componentTypeName) == false)
            {
                return;
            }
            ComponentType compType = ComponentTypes.ComponentTypesByName[componentTypeName];

            ElevationCommand pRFS = null;
            // Only callers that pass true search the elevation's commands. The first command on
            // the same panel that is marked IsAlternate is used.
            if (checkForAlternateVertical)
            {
                foreach (ElevationCommand rfs in elevation.Commands)
                {
                    if ((assemblyCut.PanelNumber == rfs.Panel) && rfs.IsAlternate)
                    {
                        pRFS = rfs;
                        break;
                    }
                }
            }


            // An alternate command's own parts replace the normal component lookup. Here the
            // pTHeight and pTWidth overrides are ignored, and lengths come only from the cut.
            if (pRFS != null && pRFS.ComponentParts != null)
            {
                // A cut with no length in either direction gives no alternate job cuts.
                if (assemblyCut.LengthX == 0 && assemblyCut.LengthY == 0)
                {
                    return;
                }

                foreach (ComponentPart part in pRFS.ComponentParts)
                {
                    JobCut jobCut = new JobCut();
                    jobCut.JobID = elevation.JobId;
                    jobCut.ElevationId = elevation.Id;
                    jobCut.Label = assemblyCut.Label;
                    jobCut.Material = assemblyCut.Material;
                    // The alternate path records the cut's own PartType, while
                    // FillJobCutPartsFromFrameParts records the component type name. ItemIndex is
                    // fixed at 0 here.
                    jobCut.PartType = assemblyCut.PartType;
                    jobCut.IsAlternate = assemblyCut.IsAlternate;
                    jobCut.PartID = part.PartId;
                    jobCut.ComponentId = compType.Id;
                    jobCut.ItemIndex = 0;
                    jobCut.LeftX = assemblyCut.LeftX;
                    jobCut.TopLeftY = assemblyCut.TopLeftY;
                    jobCut.Slope = assemblyCut.Slope;
                    jobCut.ElevationQuantity = part.Quantity * elevation.Quantity;

                    // LengthAdjustment is added only to a dimension that is not zero, so a zero
                    // dimension stays zero. There is no stock-length check on this path.
                    if (assemblyCut.LengthX != 0)
                    {
                        jobCut.LengthX = assemblyCut.LengthX + part.LengthAdjustment;
                    }
                    else
                    {
                        jobCut.LengthX = 0;
                    }
                    if (assemblyCut.LengthY != 0)
                    {
                        jobCut.LengthY = assemblyCut.LengthY + part.LengthAdjustment;
                    }
                    else
                    {
                        jobCut.LengthY = 0;
                    }
                    jobCut.Profile = assemblyCut.Profile;
                    jobCut.PanelNumber = assemblyCut.PanelNumber;
                    jobCut.Visibility = assemblyCut.Visibility;

                    elevation.JobCuts.Add(jobCut);
                }
            }
            else
            {
                ComponentPartList pComponentList = null;
                Dictionary<int, ComponentPartList> components = null;
                // sWhichRS picks the parts source. Any value other than the three handled leaves
                // components null, and nothing is added.
                switch (sWhichRS)
                {
                    case "DrFrame":
                        if (elevation.DoorFrames.ContainsKey(doorPanelNumber))
                        {
                            components = elevation.DoorFrames[doorPanelNumber].Components;
                        }
                        break;
                    case "Door":
                        if (elevation.Doors.ContainsKey(doorPanelNumber))
                        {
                            components = elevation.Doors[doorPanelNumber].Components;
                        }
                        break;
                    case "Frame":
                        components = elevation.Frame.Components;
                        break;
                }

                // A source with no entry for this component type adds nothing, just as when the
                // source itself is missing.
                if ((components != null) && components.ContainsKey(compType.Id))
                {
                    pComponentList = components[compType.Id];
                }

                if (pComponentList != null)
                {
                    FillJobCutPartsFromFrameParts(pComponentList, compType, elevation, assemblyCut, jobPartsByPartId,
                        componentTypeName, doorPanelNumber, pTHeight, pTWidth);
                }
            }

            return;
        }

        /// <summary>
        /// Create JobCut record(s) (one for each combination of components/quantities)
        /// </summary>
        private void FillJobCutPartsFromFrameParts(ComponentPartList componentParts, ComponentType componentType, Elevation elevation, AssemblyCut assemblyCut,
             PartDictionary dJobParts, string componentTypeName, int panelNumberOrIsArch, double pTHeight, double pTWidth)
        {
            int iPartId;
            List<JobCut> cutParts;

            cutParts = elevation.JobCuts;

            // A height or width of 0 means "no override": the cut's own length is used.
            if (pTHeight == 0)
            {
                pTHeight = assemblyCut.LengthY;
            }

            if (pTWidth == 0)
            {
                pTWidth = assemblyCut.LengthX;
            }
            else if (panelNumberOrIsArch == -1)
            {
                pTWidth = Round16th(elevation, pTWidth);
                pTWidth += elevation.Settings.AddToArchLength;
                pTHeight = 0;
            }


            // A sloped, non-glass cut with a height gets extra length of Slope·Profile plus
            // 0.001953125, and the total is then rounded down to the elevation's precision.
            // Example: Slope 0.1 and Profile 2 add 0.201953125 before rounding.
            if ((assemblyCut.Slope > 0) && (pTHeight > 0) && (assemblyCut.Material != MATERIAL_GLASS))
            {
                double pTHeightSl;
                pTHeightSl = assemblyCut.Slope * assemblyCut.Profile + 0.001953125;

                pTHeight = MathEx.RoundDownToPrecision(pTHeight + pTHeightSl, elevation.Settings.Precision);
            }


            foreach (ComponentPart part in componentParts)
            {
                iPartId = part.PartId;

                // A part is skipped entirely when both final dimensions are 0.
                if ((pTWidth != 0) || (pTHeight != 0))
                {
                    var jobCut = new JobCut();
                    jobCut.JobID = elevation.JobId;
                    jobCut.ElevationId = elevation.Id;
                    jobCut.Label = assemblyCut.Label;
                    jobCut.Material = assemblyCut.Material;
                    jobCut.PartType = componentTypeName;
                    jobCut.IsAlternate = assemblyCut.IsAlternate;
                    jobCut.PartID = iPartId;
                    jobCut.ComponentId = componentType.Id;
                    jobCut.ItemIndex = part.Index;
                    jobCut.LeftX = assemblyCut.LeftX;
                    jobCut.TopLeftY = assemblyCut.TopLeftY;
                    jobCut.Slope = assemblyCut.Slope;

                    jobCut.LengthX = pTWidth;
                    jobCut.LengthY = pTHeight;
                    if (pTWidth != 0)
                    {
                        Part oPart = null;
                        try {
                            // A part that is missing from the job parts dictionary skips this
                            // component part altogether. No partial JobCut is added.
                            oPart = dJobParts[iPartId];
                        }
                        catch (KeyNotFoundException ex) {
                            continue;
                        }
                        // The usable stock is the stock length, or DEFAULT_STOCK_LENGTH when
                        // StockLength is not positive, less the start and end cleanup cuts unless
                        // the part needs none. Example: stock 240 with cleanups of 1 and 1 leaves
                        // 238.
                        double usageLength = oPart.DoesNotNeedCleanupCuts ? 0 :
                            vendorSettings.StockCleanupCutLengthAtStart + vendorSettings.StockCleanupCutLengthAtEnd;
                        double oUsableLength = (oPart.StockLength > 0 ? oPart.StockLength : DEFAULT_STOCK_LENGTH) - usageLength;
                        // A cut that already fills the usable stock keeps its raw length. Shorter
                        // cuts get the part's LengthAdjustment. Example: with 238 usable, a width
                        // of 238 stays 238, while a width of 100 with an adjustment of −0.125
                        // becomes 99.875.
                        if (jobCut.LengthX >= oUsableLength)
                            jobCut.LengthX = pTWidth;
                        else
                            jobCut.LengthX = pTWidth + part.LengthAdjustment;
                    }
                    else
                    {
                        jobCut.LengthX = 0;
                    }
                    if (pTHeight != 0)
                    {
                        // The height goes through the same lookup and stock rule as the width. If
                        // the part is missing here, the JobCut that is being filled is dropped.
                        Part oPart = null;
                        try {
                            oPart = dJobParts[iPartId];
                        }
                        catch (KeyNotFoundException ex) {
                            continue;
                        }
                        double usageLength = oPart.DoesNotNeedCleanupCuts ? 0 :
                            vendorSettings.StockCleanupCutLengthAtStart + vendorSettings.StockCleanupCutLengthAtEnd;
                        double oUsableLength = (oPart.StockLength > 0 ? oPart.StockLength : DEFAULT_STOCK_LENGTH) - usageLength;
                        if (jobCut.LengthY >= oUsableLength)
                            jobCut.LengthY = pTHeight;
                        else
                            jobCut.LengthY = pTHeight + part.LengthAdjustment;
                    }
                    else
                    {
                        jobCut.LengthY = 0;
                    }

                    jobCut.Profile = assemblyCut.Profile;
                    jobCut.PanelNumber = assemblyCut.PanelNumber;
                    jobCut.Visibility = assemblyCut.Visibility;
                    // The quantity is per elevation: the part's quantity times the number of
                    // identical elevations.
                    jobCut.ElevationQuantity = elevation.Quantity * part.Quantity;

                    cutParts.Add(jobCut);
                }
            }
        }

        /// <summary>
        /// This method calculates the vinyl and a few other miscellaneous parts needed for the door. They are individual quantities and items required for each door.
        /// </summary>
        private void MiscDoorParts(Elevation oElevation, PartDictionary dJobParts)
        {
            double dRealHeight;
            string thisComponentName;

            // oPart is reused across loop passes. Each pass either assigns it or skips with
            // continue before it is used.
            Part oPart = null;

            // If no doors in elevation.Doors then return
            if (oElevation.Doors.Count == 0)
            {
                return;
            }

            foreach (Door oDoor in oElevation.Doors.Values)
            {
                foreach (ComponentPartList cpl in oDoor.Components.Values)
                {
                    foreach (ComponentPart part in cpl)
                    {
                        // Skip if it is not a door component.
                        if (part.ComponentId < 74 || part.ComponentId > 103) {
                            continue;
                        }
                        // set comp name (for commit to DB)
                        thisComponentName = ComponentTypes.ComponentTypesById[part.ComponentId].Name;
                        // Search the JobPart Collections
                        try {
                            if (dJobParts.ContainsKey(part.PartId)) {
                                oPart = dJobParts[part.PartId];
                            }
                            else {
                                continue;
                            }
                        }
                        catch (KeyNotFoundException ex) {
                            continue;
                        }

                        switch (part.ComponentId)
                        {
                            case 75:
                                SaveMiscPart(oElevation, oPart, thisComponentName, 0, 1, part.Quantity, "Door");
                                break;
                            case 95:
                                SaveMiscPart(oElevation, oPart, thisComponentName, 0, 1, part.Quantity, "Door");
                                break;
                            case 96: // Based on Door Type
                                // A "Pair" hinge door saves a count of 2 for this component. Any
                                // other Hinge value saves 1.
                                if (oDoor.Hinge == "Pair") {
                                    SaveMiscPart(oElevation, oPart, thisComponentName, 0, 2, part.Quantity, "Door");
                                }
                                else {
                                    SaveMiscPart(oElevation, oPart, thisComponentName, 0, 1, part.Quantity, "Door");
                                }
                                break;
                            case 97:
                                int iQuantity = 0;
                                int idx = 0;
                                // Get the visible door glasses
                                for (idx = 0; idx <= oElevation.AssemblyCuts.Count - 1; idx++) {
                                    var oAR = oElevation.AssemblyCuts[idx];
                                    if (oAR.Visibility == AssemblyCutVisibility.Visible && oAR.PartType == "door glass") {
                                        iQuantity++;
                                    }
                                }
                                if (iQuantity > 0) {
                                    SaveMiscPart(oElevation, oPart, thisComponentName, 0, iQuantity, part.Quantity, "Door");
                                }
                                break;
                            case 98:
                                double dVinylOI = 0;
                                double dVinylReal = 0;

                                foreach (AssemblyCut oAR in oElevation.AssemblyCuts) {
                                    if (oAR.Visibility == AssemblyCutVisibility.Visible &&
                                        oAR.PartType == "door glass") {
                                        // For each visible door glass, the horizontal
                                        // add-to-daylight is taken off its LengthX and the
                                        // vertical add-to-daylight off its LengthY. The sums are
                                        // kept separately so that both can be doubled as a
                                        // perimeter.
                                        dVinylOI += oAR.LengthX - oDoor.HorizontalAddToDaylight;
                                        dVinylReal += oAR.LengthY - oDoor.VerticalAddToDaylight;
                                    }
                                }

                                // The vinyl length is twice the summed heights plus twice the
                                // summed widths. Example: one 30 × 70 glass with both
                                // add-to-daylights at 1 gives 2·69 + 2·29 = 196.
                                dRealHeight = (dVinylReal * 2) + (dVinylOI * 2);

                                if (dRealHeight > 0) {
                                    // This length goes in the slot that the per-each cases leave
                                    // at 0, with 0 in the count slot, and it is tagged "DrVinyl"
                                    // instead of "Door".
                                    SaveMiscPart(oElevation, oPart, thisComponentName, dRealHeight, 0, part.Quantity, "DrVinyl");
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This Sub calculates the vinyl and a few other miscellaneous parts needed for the door frame. They are individual quantities and items required for each door frame.
        /// </summary>
        private void MiscDrFrameParts(Elevation elevation, PartDictionary jobPartsByPartId)
        {
            Part tPart = null;
            string thisComponentName;

            // If no door frames in elevation.DoorFrames then return
            if (elevation.DoorFrames.Count == 0)
            {
                return;
            }

            foreach (DoorFrame doorFrame in elevation.DoorFrames.Values)
            {
                // A frame with no components is skipped before its component lists are iterated.
                if (doorFrame.Components.Count <= 0) {
                    continue;
                }
                foreach (ComponentPartList cpl in doorFrame.Components.Values)
                {
                    foreach (ComponentPart part in cpl)
                    {
                        // skip if not frame component
                        if (!((part.ComponentId > 45 && part.ComponentId < 81) || part.ComponentId == 112 || part.ComponentId == 115)) {
                            continue;
                        }
                        // get the comp name
                        thisComponentName = ComponentTypes.ComponentTypesById[part.ComponentId].Name;
                        // Search the PartDictionary
                        if (!jobPartsByPartId.ContainsKey(part.PartId)) {
                            continue;
                        }
                        tPart = jobPartsByPartId[part.PartId];
                        switch (part.ComponentId) {
                            case 75: // Handled in MiscDoorParts()
                                continue;
                            case 74: // Per Each
                                SaveMiscPart(elevation, tPart, thisComponentName, 0, 1, part.Quantity, "DrFrame");
                                continue;
                            case 76: // Per Each
                                SaveMiscPart(elevation, tPart, thisComponentName, 0, 1, part.Quantity, "DrFrame");
                                continue;
                            case 77: // Per Each
                                SaveMiscPart(elevation, tPart, thisComponentName, 0, 1, part.Quantity, "DrFrame");
                                continue;
                            case 78: // Per Each
                                SaveMiscPart(elevation, tPart, thisComponentName, 0, 1, part.Quantity, "DrFrame");
                                continue;
                            case 79: // Per Each
                                SaveMiscPart(elevation, tPart, thisComponentName, 0, 1, part.Quantity, "DrFrame");
                                continue;
                            case 80: // Per Each
                                SaveMiscPart(elevation, tPart, thisComponentName, 0, 1, part.Quantity, "DrFrame");
                                continue;
                            case 115:
                                // The length of this component is two frame heights plus one frame
                                // width. Example: a frame 84 high and 36 wide gives 204.
                                SaveMiscPart(elevation, tPart, thisComponentName, (doorFrame.Height * 2) + doorFrame.Width, 0, part.Quantity, "DrFrame");
                                continue;
                        }
                    }
                }
            }
        }
    }
}
