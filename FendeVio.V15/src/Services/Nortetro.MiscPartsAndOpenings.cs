/*
 * Builds the generated miscellaneous part list for an elevation and lays out its glass openings.
 * MiscParts walks each component group of the frame and, for every component part whose part id is
 * in the job dictionary, derives either a length or a count from the elevation's assembly cuts,
 * door counts, joint count or perimeter. It then hands that value to SaveMiscPart, which appends
 * one MiscPart record per unit of elevation quantity to elevation.GeneratedMiscParts.
 * DefineOpenings fills each MetaPanel's Openings from pairs of glass horizontals, windows, splits
 * and door frames, and sets daylight additions and glass stops on each opening. CutGlass then
 * reads those openings and appends one glass cut per opening to AssemblyCuts, so it only sees
 * openings that DefineOpenings has already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Entities.Metadata;

namespace FendeVio.Services
{
    public partial class Nortetro : INortetroService
    {
        #region  Misc Parts (figured out, sets up)

        /// <summary>
        /// Reads only the cuts already in elevation.AssemblyCuts, so cuts appended later (for
        /// example by CutGlass) are not counted. Each component part takes one of two routes: a
        /// spaced count when its component allows spacing and has a nonzero spacing, otherwise the
        /// switch on its component id. Any part id missing from jobPartsByPartId is skipped without
        /// output.
        /// </summary>
        private void MiscParts(Elevation elevation, PartDictionary jobPartsByPartId)
        {
            // Shared scratch totals; every case that uses them resets them first, so nothing
            // carries over between component parts.
            double totalLengthX = 0;
            double totalLengthY = 0;
            string componentType;

            FramingSystem frame = elevation.Frame;

            // A frame with no components returns here and keeps whatever GeneratedMiscParts list
            // the elevation already had; any other frame gets a new list, so running again
            // discards earlier results.
            if (frame.Components.Count == 0) return;

            elevation.GeneratedMiscParts = new MiscPartList();

            // Enumerates a copy of the component groups rather than the dictionary's live Values
            // collection.
            foreach (var componentGroup in new List<ComponentPartList>(frame.Components.Values))
            {
                // The group's component id is read from its first part and decides whether the
                // group may use spaced parts; the switch below uses each part's own ComponentId
                // instead.
                int componentId = componentGroup.First().ComponentId;
                bool componentCanHaveSpacedParts = ComponentTypes.ComponentCanHaveSpacedParts(componentId);

                foreach (ComponentPart cp in componentGroup)
                {
                    // Spacing is nullable, so both null and zero fall through to the per-component
                    // switch.
                    if (componentCanHaveSpacedParts && cp.Spacing != null && cp.Spacing != 0)
                    {
                        Part part;
                        try
                        {
                            // A lookup failure for a missing key is caught and the part is
                            // skipped.
                            part = jobPartsByPartId[cp.PartId];
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        int spacedCount = 0;
                        // The component id is mapped to the assembly cut PartType whose cuts
                        // receive the spaced parts.
                        string componentName = MiscComponentToAssemblyMap[componentId];

                        IEnumerable<AssemblyCut> assemblyCuts;

                        // Component 114 is matched against the "Horizontal 3" and "Horizontal 4"
                        // cuts instead of the mapped name.
                        if (componentId == 114)
                            assemblyCuts = elevation.AssemblyCuts.Where(c => c.PartType == "Horizontal 3" || c.PartType == "Horizontal 4");
                        else
                            assemblyCuts = elevation.AssemblyCuts.Where(c => c.PartType == componentName);

                        // Visibility is not checked here, so every cut with a matching PartType
                        // adds pieces.
                        foreach (var assemblyCut in assemblyCuts) 
                        {
                            var distFromEnd = cp.DistanceFromTheEnds.GetValueOrDefault();
                            var spacing = (double)cp.Spacing;
                            
                            int pieces = 0;
                            var cutLength = assemblyCut.Length;

                            // A cut shorter than twice the end distance still gets one piece.
                            // Otherwise there is one piece plus one per spacing interval, rounded
                            // up. Example: length 100, end distance 4, spacing 12 gives 100 - 8 =
                            // 92, 92 / 12 = 7.67, ceiling 8, so 9 pieces.
                            if (cutLength < distFromEnd * 2) { pieces = 1; }
                            else { pieces = 1 + (int)Math.Ceiling((cutLength - (distFromEnd * 2)) / spacing); }

                            spacedCount += pieces;
                        }

                        // With no matching cuts the count stays zero and nothing is saved.
                        if (spacedCount <= 0) continue;

                        SaveCountedPart(elevation, part, componentName, spacedCount, cp.Quantity);

                        // Spaced parts never reach the switch below, even when their component id
                        // is in its range.
                        continue;
                    }

                    // Only ids 15 through 80 and 108, 109, 113, 114 and 115 get per-component
                    // handling. Parts with any other id are skipped silently.
                    if (cp.ComponentId > 14 && cp.ComponentId < 81 ||
                        cp.ComponentId == 108 || cp.ComponentId == 109 ||
                        cp.ComponentId == 114 || cp.ComponentId == 115 ||
                        cp.ComponentId == 113)
                    {
                        // The display name of the component type becomes the ComponentType on
                        // every record saved for this part.
                        componentType = ComponentTypes.ComponentTypesById[cp.ComponentId].Name;
                        Part part;
                        try
                        {
                            part = jobPartsByPartId[cp.PartId];
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        switch (cp.ComponentId)
                        {
                            // These five component kinds produce no miscellaneous parts here.
                            case (int)ComponentTypes.Standard.OFF_THE_SHELF_COMPONENT:
                                continue;

                            case (int)ComponentTypes.Standard.OFF_THE_SHELF_START_CONNECTOR:
                                continue;

                            case (int)ComponentTypes.Standard.CUSTOM_ASSEMBLY_COMPONENT:
                                continue;

                            case (int)ComponentTypes.Standard.MULLION_WALL_COMPONENT:
                                continue;

                            case (int)ComponentTypes.Standard.ALUMINUM_END_COMPONENT:
                                continue;

                            case (int)ComponentTypes.Standard.HEAD_COMPONENT:
                                // Sums the horizontal length of visible head and arch cuts; a
                                // Visibility of -1 is the only value treated as included in these
                                // length cases.
                                totalLengthX = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1) &&
                                        (assemblyCut.PartType == "Head" ||
                                         (assemblyCut.PartType == "Arch")))
                                    {
                                        totalLengthX += assemblyCut.LengthX;
                                    }
                                }

                                // A zero total skips the save; SaveMiscPart would also return
                                // early on it.
                                if (totalLengthX <= 0) continue;

                                // Passing a length with a zero count makes SaveMiscPart use length
                                // handling; "Vinyl" is used only when the job part has an empty
                                // PartType.
                                SaveMiscPart(elevation, part, componentType, totalLengthX, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.SILL_COMPONENT:
                                // Sums LengthX over visible "Sill" cuts.
                                totalLengthX = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 
                                        && assemblyCut.PartType == "Sill"))
                                    {
                                        totalLengthX += assemblyCut.LengthX;
                                    }
                                }
                                if (totalLengthX <= 0) continue;
                                SaveMiscPart(elevation, part, componentType, totalLengthX, 0,
                                    cp.Quantity, "Vinyl");
                                continue;

                            case (int)ComponentTypes.Standard.HORIZONTAL_COMPONENT:
                                // All four horizontal cut kinds share one length total.
                                totalLengthX = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];

                                    if (assemblyCut.Visibility == -1)
                                    {
                                        if (assemblyCut.PartType == "Horizontal"
                                        || assemblyCut.PartType == "Horizontal 2"
                                        || assemblyCut.PartType == "Horizontal 3"
                                        || assemblyCut.PartType == "Horizontal 4")
                                        {
                                            totalLengthX += assemblyCut.LengthX;
                                        }
                                    }
                                }

                                if (totalLengthX <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthX, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.VERT_COMPONENT:
                                // Vertical members are measured by LengthY, not LengthX; split
                                // cuts are added to the same total as verticals.
                                totalLengthY = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if (assemblyCut.Visibility == -1 
                                        && (assemblyCut.PartType == "Vertical"
                                        || assemblyCut.PartType == "Split"))
                                    {
                                        totalLengthY += assemblyCut.LengthY;
                                    }
                                }

                                if (totalLengthY <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthY, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.WJAMB_COMPONENT_LEFT:
                                // Left and right jambs are totalled separately, each from its own
                                // PartType.
                                totalLengthY = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 && assemblyCut.PartType == "WJamb Left"))
                                    {
                                        totalLengthY += assemblyCut.LengthY;
                                    }
                                }

                                if (totalLengthY <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthY, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.WJAMB_COMPONENT_RIGHT:
                                totalLengthY = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 
                                        && assemblyCut.PartType == "WJamb Right"))
                                    {
                                        totalLengthY += assemblyCut.LengthY;
                                    }
                                }

                                if (totalLengthY <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthY, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.SILL_COVER_COMPONENT:
                                // Sill, head and horizontal cover cuts are pooled into one cover
                                // length.
                                totalLengthX = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1
                                        && (assemblyCut.PartType == "SillCover" 
                                        || assemblyCut.PartType == "HeadCover" 
                                        || assemblyCut.PartType == "HorizCover")))
                                    {
                                        totalLengthX += assemblyCut.LengthX;
                                    }
                                }

                                if (totalLengthX <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthX, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.DOOR_JAMB_COMPONENT_LEFT:
                                // Door jambs are measured by LengthY, like the other vertical
                                // members.
                                totalLengthY = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 
                                        && assemblyCut.PartType == "DoorJambL"))
                                    {
                                        totalLengthY += assemblyCut.LengthY;
                                    }
                                }

                                if (totalLengthY <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthY, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.DOOR_JAMB_COMPONENT_RIGHT:
                                totalLengthY = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 
                                        && assemblyCut.PartType == "DoorJambR"))
                                    {
                                        totalLengthY += assemblyCut.LengthY;
                                    }
                                }

                                if (totalLengthY <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthY, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.GLAZING_BEAD_COMPONENT:
                                // Computes bead length as the perimeter of each visible glass cut,
                                // less the daylight additions on both sides. Example: a 30 by 40
                                // cut with horizontal and vertical additions of 1 gives (60 - 2) +
                                // (80 - 2) = 136.
                                totalLengthX = 0;
                                totalLengthY = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];

                                    if (assemblyCut.Visibility == -1
                                        && (assemblyCut.PartType == "panel glass" ||
                                            assemblyCut.PartType == "wind glass" ||
                                            assemblyCut.PartType == "arch glass" ||
                                            assemblyCut.PartType == "transom glass"))
                                    {
                                        totalLengthX += (assemblyCut.LengthX * 2) - (frame.HorizontalAddToDaylight * 2);
                                        totalLengthY += (assemblyCut.LengthY * 2) - (frame.VerticalAddToDaylight * 2);
                                    }
                                }

                                // Only the vertical total is tested; the saved length is the sum
                                // of both totals.
                                if (totalLengthY <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, totalLengthY + totalLengthX, 0,
                                    cp.Quantity, "Vinyl");

                                continue;

                            case (int)ComponentTypes.Standard.PANEL_PERIMETERS:

                                // The perimeter is multiplied by 12 and SaveMiscPart divides
                                // lengths by 12, so the stored quantity equals FramePerimeter
                                // times the component quantity. A perimeter of 0 or less makes
                                // SaveMiscPart return without saving.
                                SaveMiscPart(elevation, part, componentType, elevation.FramePerimeter*12, 0, 
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.REGULATION_COMPONENT:

                                // Always saves a count of 1, so each unit of elevation quantity
                                // gets the component quantity once.
                                SaveMiscPart(elevation, part, componentType, 0, 1, 
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_HEADLONG:
                                // The PANELS_ cases count cuts instead of summing lengths.
                                // totalCount is declared in this case and reused by the later
                                // cases, each of which resets it.
                                int totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    // Counts visible "Head" cuts only; arch cuts are not included
                                    // in this count.
                                    if ((assemblyCut.Visibility == -1 && assemblyCut.PartType == "Head"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;


                            case (int)ComponentTypes.Standard.PANELS_SILLLONG:
                                totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 
                                        && assemblyCut.PartType == "Sill"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_HORLONG:
                                totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 
                                        && assemblyCut.PartType == "Horizontal"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_HORLONG2:
                                totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1
                                        && assemblyCut.PartType == "Horizontal 2"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_HORLONG3:
                                totalCount = 0;
                                // "Horizontal 3" and "Horizontal 4" cuts are counted together.
                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1
                                        && (assemblyCut.PartType == "Horizontal 3" || 
                                            assemblyCut.PartType == "Horizontal 4")))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_VERTLONG:
                                totalCount = 0;
                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    // Vertical cuts whose label contains "/" are left out of this
                                    // count.
                                    if ((assemblyCut.Visibility == -1
                                        && assemblyCut.PartType == "Vertical"
                                        && !assemblyCut.Label.Contains("/")))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_WJAMBLONG_LEFT:
                                totalCount = 0;
                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    // The break stops at the first match, so this count is at most
                                    // 1 however many left jamb cuts exist.
                                    if ((assemblyCut.Visibility == -1 &&  assemblyCut.PartType == "WJamb Left"))
                                    {
                                        totalCount++;
                                        break;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_WJAMBLONG_RIGHT:
                                totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    // Same as the left jamb case: at most one is counted.
                                    if ((assemblyCut.Visibility == -1 && assemblyCut.PartType == "WJamb Right"))
                                    {
                                        totalCount++;
                                        break;
                                    }
                                }
                                if (totalCount <= 0) continue;
                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_SUBHEADLONG:
                                totalCount = 0;
                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 && assemblyCut.PartType == "SubHead"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.PANELS_SUBSILLLONG:
                                totalCount = 0;
                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    if ((assemblyCut.Visibility == -1 && assemblyCut.PartType == "SubSill"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.GLAZING_PANELS:
                                // Counts every non-null cut whose PartType contains the glass
                                // material string except "door glass", whatever its visibility.
                                // With no guard, a zero count reaches SaveMiscPart, which returns
                                // without saving.
                                totalCount = elevation.AssemblyCuts.OfType<AssemblyCut>().Where(c => c.PartType.Contains(MATERIAL_GLASS) && c.PartType != "door glass").Count();

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.ABOVE_HEAD_BITE_PANELS:
                                totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];
                                    // A glass cut counts when its top edge reaches the panel's
                                    // g_pPanFinalY entry minus the head and head receptor
                                    // profiles. The array is indexed by the cut's PanelNumber and
                                    // is filled outside this method.
                                    if (assemblyCut.Material == MATERIAL_GLASS &&
                                        assemblyCut.TopLeftY >= g_pPanFinalY[assemblyCut.PanelNumber] - frame.HeadProfile - frame.HeadReceptorProfile)
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.BELOW_SILL_BITE_PANELS:
                                totalCount = 0;

                                for (int j = 0; j <= elevation.AssemblyCuts.Count - 1; j++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[j];

                                    // For "gw" labels, the bottom edge (TopLeftY minus LengthY) is
                                    // compared with the panel bottom plus the sill and sill
                                    // receptor profiles. Other cuts count only as panel glass
                                    // labelled from "g" and ending in "#1". Visibility is not
                                    // checked in either branch.
                                    if (assemblyCut.Label.StartsWith("gw"))
                                    {
                                        if ((assemblyCut.TopLeftY - assemblyCut.LengthY) <= (panelBottomY[assemblyCut.PanelNumber] + frame.SillProfile + frame.SillReceptorProfile))
                                        {
                                            totalCount++;
                                        }
                                    }

                                    else if (assemblyCut.PartType == "panel glass" &&
                                        assemblyCut.Label.StartsWith("g") &&
                                        assemblyCut.Label.EndsWith("#1"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.CLIPS:
                                // One set of clips per joint; a zero JointCount saves nothing.
                                SaveMiscPart(elevation, part, componentType, 0, elevation.JointCount, 
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.CLIPS2:
                                // Here cp.Quantity is a divisor rather than a multiplier. Example:
                                // LinealTotal 100 and Quantity 12 gives 8.33, rounded to 8.
                                // Math.Round with no mode rounds midpoints to even, so 2.5 becomes
                                // 2. A Quantity of 0 or less leaves qty at 0, so nothing is saved.
                                // The 0 passed as part quantity is raised to 1 inside
                                // SaveMiscPart.
                                double qty = 0;

                                if (cp.Quantity > 0)
                                {
                                    qty = elevation.LinealTotal / cp.Quantity;
                                }

                                SaveMiscPart(elevation, part, componentType, 0, (int)Math.Round(qty, 0), 
                                    0, "Clip");

                                continue;

                            case (int)ComponentTypes.Standard.ENTRANCE_DOORS:
                                // Each nonzero door count is saved as its own set of records, so
                                // up to four sets can come from one component part.
                                if (elevation.SingleDoorCount > 0) SaveMiscPart(elevation, part, componentType, 0, elevation.SingleDoorCount, cp.Quantity, "Entrance");
                                if (elevation.SingleNonTransomDoorCount > 0) SaveMiscPart(elevation, part, componentType, 0, elevation.SingleNonTransomDoorCount, cp.Quantity, "Entrance");
                                if (elevation.PairedDoorsCount > 0) SaveMiscPart(elevation, part, componentType, 0, elevation.PairedDoorsCount, cp.Quantity, "Entrance");
                                if (elevation.PairedNonTransomDoorsCount > 0) SaveMiscPart(elevation, part, componentType, 0, elevation.PairedNonTransomDoorsCount, cp.Quantity, "Entrance");
                                continue;

                            case (int)ComponentTypes.Standard.MISC_LEFT_JAMB_COMPONENT:
                                totalCount = 0;

                                for (int p = 0; p <= elevation.AssemblyCuts.Count - 1; p++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[p];
                                    // This case counts cuts whose Visibility is anything but 1,
                                    // unlike the -1 test in the other cases, and takes both "rj"
                                    // and "lj" labels that contain "/".
                                    if ((assemblyCut.Visibility != 1)
                                        && (assemblyCut.Label.StartsWith("rj") 
                                        || assemblyCut.Label.StartsWith("lj")) 
                                        && assemblyCut.Label.Contains("/"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount <= 0) continue;

                                SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                    cp.Quantity, "Misc");
                                continue;

                            case (int)ComponentTypes.Standard.MISC_RIGHT_JAMB_COMPONENT:
                                totalCount = 0;

                                for (int p = 0; p <= elevation.AssemblyCuts.Count - 1; p++)
                                {
                                    AssemblyCut assemblyCut = elevation.AssemblyCuts[p];
                                    // Counts cuts whose label starts with "v" and contains "/";
                                    // Substring(0, 1) needs a label at least one character long.
                                    if ((assemblyCut.Visibility != 1 && assemblyCut.Label.Substring(0, 1) == "v") && assemblyCut.Label.Contains("/"))
                                    {
                                        totalCount++;
                                    }
                                }
                                if (totalCount > 0)
                                {
                                    SaveMiscPart(elevation, part, componentType, 0, totalCount,
                                        cp.Quantity, "Misc");
                                }
                                continue;

                            default:
                                continue;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Adds records for exactly one of two modes: a positive length with a zero count, or a
        /// positive count with a zero length. If neither is positive, nothing is added. If both are
        /// nonzero and either is positive, it throws.
        /// </summary>
        private void SaveMiscPart(Elevation elevation, Part jobPart, string componentType, double length, int componentInstanceCount,
                                                int componentPartQuantity, string defaultPartType)
        {
            if (length <= 0 && componentInstanceCount <= 0) return;

            // Example: length 0 and count 3 passes on to count handling. Length -5 and count 3
            // throws, because length is nonzero while the count is positive.
            if ((length > 0 && componentInstanceCount != 0) || (length != 0 && componentInstanceCount > 0))
                throw new ArgumentException("Must call SaveMiscPart with either a length, or count, but not both.");

            var handlingType = length > 0 ? PartHandling.Length : PartHandling.Count;

            // A part quantity of 0 or less is treated as 1, so callers that pass 0 still get one
            // per counted instance.
            componentPartQuantity = Math.Max(componentPartQuantity, 1);

            if (length > 0 || componentInstanceCount > 0)
            {
                List<MiscPart> savedParts = elevation.GeneratedMiscParts;

                // Adds one identical record per unit of elevation.Quantity; a Quantity of 0 or
                // less adds none.
                for (int i = 1; i <= elevation.Quantity; i++)
                {
                    MiscPart miscPartRecord = new MiscPart();
                    miscPartRecord.JobId = elevation.JobId;
                    miscPartRecord.ElevationId = elevation.Id;
                    miscPartRecord.PartId = jobPart.PartID;
                    miscPartRecord.PartNumber = jobPart.PartNumber;
                    miscPartRecord.Description = jobPart.Description;
                    miscPartRecord.Handling = handlingType;
                    // The job part's own PartType wins unless it is an empty string.
                    miscPartRecord.PartType = jobPart.PartType == "" ? defaultPartType : jobPart.PartType;

                    if (miscPartRecord.Handling == PartHandling.Length)
                    {
                        // Length is divided by 12 and stored as a float. Example: length 120 with
                        // part quantity 2 stores 20.
                        miscPartRecord.Quantity = (float)(length * componentPartQuantity / 12);
                    }
                    else
                    {
                        // Count handling multiplies the instance count by the part quantity, for
                        // example 4 instances times 3 gives 12.
                        miscPartRecord.Quantity = componentInstanceCount * componentPartQuantity;
                    }

                    miscPartRecord.Multiplier = jobPart.Multiplier;
                    miscPartRecord.PackageQuantity = jobPart.PackageQuantity;

                    miscPartRecord.ComponentType = componentType;

                    savedParts.Add(miscPartRecord);

                }
            }
        }

        /// <summary>
        /// Count-only wrapper used by the spaced-part route; it always passes a zero length and the
        /// "Misc" default type.
        /// </summary>
        private void SaveCountedPart(Elevation elevation, Part jobPart, string componentType, int componentInstanceCount,
                                                int componentPartQuantity)
        {
            SaveMiscPart(elevation, jobPart, componentType, 0, componentInstanceCount, componentPartQuantity, "Misc");
        }

        #endregion
        #region Openings

        #region Glass Openings

        /// <summary>
        /// Scans split indices 1 through 50 for this panel. It returns true at the first one where
        /// the position lies above the start Y of the split's bottom horizontal and at or below the
        /// start Y of its top horizontal. The single &amp; evaluates both comparisons every time.
        /// </summary>
        private bool SplitHozNumTest(int iPan, double horizontalPosition, int splitCommandIndex)
        {
            for (int i = 1; i <= 50; i++)
            {
                if (horizontalPosition <= g_pGlassHorizontalStartY[iPan, this.iSplitTopHoz[iPan, i]] & horizontalPosition > g_pGlassHorizontalStartY[iPan, this.iSplitBottHoz[iPan, i]])
                {
                    splitCommandIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the usable length of the longest stock among the listed parts found in the job
        /// dictionary, plus AddToStockLength.
        /// </summary>
        private double GetLongestStockLengthInComponent(double AddToStockLength, ComponentPartList componentParts, PartDictionary jobPartsByPartId)
        {
            double MaxStockLength = 0;
            double Cuts = 0;

            if (componentParts != null)
            {
                foreach (ComponentPart cp in componentParts)
                {
                    int id = cp.PartId;
                    if (jobPartsByPartId.ContainsKey(id))
                    {
                        Part part = jobPartsByPartId[id];
                        // Strictly greater, so on a tie the first part with the longest stock
                        // supplies the cleanup cuts.
                        if (part.StockLength > MaxStockLength)
                        {
                            MaxStockLength = part.StockLength;
                            // Cleanup cut lengths at start and end come from vendor settings and
                            // are dropped for parts flagged as not needing them.
                            Cuts = part.DoesNotNeedCleanupCuts ? 0 : this.vendorSettings.StockCleanupCutLengthAtStart + this.vendorSettings.StockCleanupCutLengthAtEnd;
                        }
                    }
                }
            }

            // Falls back to 288 when the list is null, empty, has no parts in the dictionary, or
            // all stock lengths are 0; in that case Cuts stays 0.
            if (MaxStockLength == 0)
            {
                MaxStockLength = 288;
            }

            // Cleanup cuts are subtracted only if they leave a positive length. Example: stock
            // 240, add 0, cleanup 1 and 1 returns 238. If the cuts were 240 or more, 240 would be
            // returned unreduced.
            if (Cuts >= MaxStockLength + AddToStockLength)
            {
                return MaxStockLength + AddToStockLength;
            }
            else
            {
                MaxStockLength = MaxStockLength + AddToStockLength - Cuts;
                return MaxStockLength;
            }
        }

        private bool IsDoorFrameComponent(int iComponentId)
        {
            // True only for component ids 81 through 93.
            return (iComponentId > 80) & (iComponentId < 94);
        }

        /// <summary>
        /// Builds one MetaOpening per gap between consecutive glass horizontals of each panel,
        /// split into several side-by-side openings when a split runs through it. A window that
        /// spans panels yields openings only while its first panel is being processed, and those
        /// openings reach across to the window's end panel.
        /// </summary>
        private void DefineOpenings(Elevation elevation)
        {
            FramingSystem frame = elevation.Frame;

            ElevationMetadata metadata = elevation.Metadata;
            PanelList panels = metadata.Panels;
            VerticalList verticals = metadata.Verticals;

            for (int panelNumber = 1; panelNumber <= elevation.NumberOfPanels; panelNumber++)
            {
                // Panel numbers start at 1 while the list is indexed from 0.
                MetaPanel panel = panels[panelNumber - 1];

                // Row i is the gap between horizontal i - 1 below and horizontal i above, so a
                // panel with n glass horizontals gives n - 1 rows.
                for (int i = 1; i <= panel.GlassHorizontals.Count - 1; i++)
                {
                    MetaPanel panelWithDoorAfterThisOpening = panel;
                    double slope;

                    MetaHorizontal topHorizontal = panel.GlassHorizontals[i];
                    MetaHorizontal bottomHorizontal = panel.GlassHorizontals[i - 1];

                    var containingWindow = default(MetaWindow);

                    // A window contains the row when both horizontals lie between its bottom
                    // horizontal Y and its top horizontal TopY; if several match, the last one
                    // wins.
                    foreach (MetaWindow window in panel.Windows)
                    {
                        if (topHorizontal.Y <= window.TopHorizontal.TopY && topHorizontal.Y >= window.BottomHorizontal.Y && bottomHorizontal.Y >= window.BottomHorizontal.Y && bottomHorizontal.Y <= window.TopHorizontal.TopY)
                        {
                            containingWindow = window;
                        }
                    }

                    MetaSplit split = null;
                    DoorFrame doorFrame = null;

                    if (containingWindow != null)
                    {
                        // We're going to make an opening for this Window, not the Panel 
                        // that contains it.
                        if (containingWindow.Panel != panelNumber) continue; // This opening will be covered on another iteration of the outer loop.

                        // The opening's right edge and right-side daylight come from the window's
                        // end panel instead of the current panel.
                        panelWithDoorAfterThisOpening = panels[containingWindow.EndPanel - 1];

                        // See if this Window contains any Splits or DoorFrames
                        for (int panelNum = containingWindow.Panel - 1; panelNum <= containingWindow.EndPanel - 1; panelNum++)
                        {
                            // The first split found across the spanned panels, and the first door
                            // frame that is not a subframe, apply to the whole window opening.
                            var currentPanel = panels[panelNum];
                            if (split == null)
                            { split = FindSplitUnderOrThroughHorizontal(currentPanel, topHorizontal); }

                            if (doorFrame == null)
                            {
                                doorFrame = currentPanel.DoorFrame != null && !currentPanel.DoorFrame.IsSubFrame ? currentPanel.DoorFrame : null;
                            }                           
                        }
                    }
                    else
                    {
                        // A subframe door frame is treated as no door frame, so the opening gets
                        // plain frame daylight additions.
                        doorFrame = panel.DoorFrame != null && !panel.DoorFrame.IsSubFrame ? panel.DoorFrame : null;
                        split = FindSplitUnderOrThroughHorizontal(panel, topHorizontal);
                    }

                    // Only the top row follows the panel's slope; lower rows are flat.
                    if (i == panel.GlassHorizontals.Count - 1)
                    {
                        slope = panel.Slope;
                    }
                    else
                    {
                        slope = 0.0;
                    }

                    double inLeft = panel.X;
                    // The right edge is the X of the vertical at the index equal to the end
                    // panel's Number, and the left edge is the start panel's X.
                    double inWidth = verticals[panelWithDoorAfterThisOpening.Number].X - inLeft;
                    // The height runs from the top horizontal's Y down to the bottom horizontal's
                    // Y, plus the bottom horizontal's profile.
                    double inHeight = topHorizontal.Y - bottomHorizontal.Y + bottomHorizontal.Profile;

                    // Rows with no positive width or height produce no opening.
                    if (inWidth <= 0 || inHeight <= 0) continue;

                    List<double> widthOfOpeningsInSection = null;

                    if (split != null)
                    {
                        // The section width is divided among split.Quantity openings separated by
                        // the split profile, at the elevation's precision.
                        widthOfOpeningsInSection = CalculateWidthsOfSplitPanelOpenings(inWidth, split.Profile, split.Quantity, elevation.Settings.Precision);
                    }
                    else
                    {
                        widthOfOpeningsInSection = new List<double>();
                        widthOfOpeningsInSection.Add(inWidth);
                    }

                    double currentWidthOfPreviousOpenings = inLeft;

                    for (int j = 0; j <= widthOfOpeningsInSection.Count - 1; j++)
                    {
                        double openingWidth = widthOfOpeningsInSection[j];

                        if (j > 0)
                        {
                            // Each later opening starts after the previous width plus one split
                            // profile. Example: left 10, widths 20 and 20, profile 2 gives starts
                            // at 10 and 32.
                            currentWidthOfPreviousOpenings += widthOfOpeningsInSection[j - 1] + split.Profile;
                        }

                        // On a sloped top row, each opening's top Y rises by the slope times its
                        // distance from the section's left edge.
                        double topY = topHorizontal.Y + (currentWidthOfPreviousOpenings - inLeft) * slope;

                        inHeight = inHeight + (currentWidthOfPreviousOpenings - inLeft) * slope;


                        MetaOpening opening = new MetaOpening();
                        opening.TopLeft.X = currentWidthOfPreviousOpenings;
                        opening.TopLeft.Y = topY;
                        opening.BottomRight.X = currentWidthOfPreviousOpenings + openingWidth;
                        // The opening's bottom sits on top of the bottom horizontal's profile.
                        opening.BottomRight.Y = bottomHorizontal.Y + bottomHorizontal.Profile;
                        opening.TopHorizontal = topHorizontal;
                        opening.BottomHorizontal = bottomHorizontal;
                        // SplitNumber is 1-based for split sections and 0 when the section holds a
                        // single opening.
                        opening.SplitNumber = widthOfOpeningsInSection.Count > 1 ? j + 1 : 0;
                        opening.DoorFrame = doorFrame;
                        opening.Slope = slope;
                        opening.PanelNumber = panelNumber;
                        opening.EndPanelNumber = panelWithDoorAfterThisOpening.Number;
                        opening.RowNumber = i;

                        // Must run after DoorFrame, TopHorizontal and BottomHorizontal are set,
                        // because it reads them to pick daylight values.
                        SetOpeningGlassBitesAndStops(frame, verticals, panel, panelWithDoorAfterThisOpening, widthOfOpeningsInSection, j, opening);

                        panel.Openings.Add(opening);

                    }

                }

            }
        }

        /// <summary>
        /// Sets the daylight addition on each side of an opening, as half of the frame or door
        /// frame value, and marks vertical glass stops next to a door frame. Parameter i is the
        /// opening's index within its split section, so only the first opening gets door treatment
        /// on the left and only the last on the right.
        /// </summary>
        private static void SetOpeningGlassBitesAndStops(FramingSystem frame, VerticalList verticals, MetaPanel startPanel, MetaPanel endPanel, List<double> widthOfOpeningsInSection, int i, MetaOpening opening)
        {
            if (opening.DoorFrame == null)
            {
                // Without a door frame, every side gets half of the frame's vertical or horizontal
                // addition.
                opening.AddToDaylightBottom = opening.AddToDaylightTop = frame.VerticalAddToDaylight / 2d;
                opening.AddToDaylightLeft = opening.AddToDaylightRight = frame.HorizontalAddToDaylight / 2d;
            }
            else
            {
                var doorFrame = opening.DoorFrame;

                // A nonzero transom vertical addition is used at the bottom only when the bottom
                // horizontal is the door header.
                if (opening.BottomHorizontal.IsDoorHeader && doorFrame.TransomAddToVerticalDaylight != 0)
                {
                    opening.AddToDaylightBottom = doorFrame.TransomAddToVerticalDaylight / 2d;
                }
                else
                {
                    opening.AddToDaylightBottom = frame.VerticalAddToDaylight / 2d;
                }

                // At the top, the transom value applies under a transom header or a standard panel
                // header.
                if (doorFrame.TransomAddToVerticalDaylight != 0 && (opening.TopHorizontal.IsTransomHeader || opening.TopHorizontal.IsStandardPanelHeader))
                {
                    opening.AddToDaylightTop = doorFrame.TransomAddToVerticalDaylight / 2d;
                }
                else
                {
                    opening.AddToDaylightTop = frame.VerticalAddToDaylight / 2d;
                }

                // Example: a transom horizontal addition of 0.5 gives 0.25 per side; when it is 0,
                // half the frame's horizontal addition is used.
                double nonTransomAddToDaylight = doorFrame.TransomAddToHorizontalDaylight != 0 ? doorFrame.TransomAddToHorizontalDaylight / 2d : frame.HorizontalAddToDaylight / 2d;
                double standardAddToDaylight = frame.HorizontalAddToDaylight / 2d;

                var parentVertical = verticals[startPanel.Number - 1];


                // The left side gets the door treatment only for the first opening and only when
                // the start panel's own door frame is not a subframe.
                if (i == 0 && startPanel.HasDoorFrame && !startPanel.DoorFrame.IsSubFrame)
                {
                    opening.AddToDaylightLeft = nonTransomAddToDaylight;
                    // A stop is marked when the door frame has a positive transom vertical stop
                    // profile or holds component 90; the profile recorded may then be 0.
                    if (doorFrame.TransomVerticalStopProfile > 0 || doorFrame.Components.ContainsKey(90))
                    {
                        opening.GlassStopLocations |= SidesOfGlassEnum.Left;
                        opening.StopProfileLeft = doorFrame.TransomVerticalStopProfile;
                    }
                }
                else
                {
                    opening.AddToDaylightLeft = standardAddToDaylight;
                }

                // The right side mirrors the left, using the last opening and the end panel's door
                // frame.
                if (i == widthOfOpeningsInSection.Count - 1 && endPanel.HasDoorFrame && !endPanel.DoorFrame.IsSubFrame)
                {
                    opening.AddToDaylightRight = nonTransomAddToDaylight;
                    if (doorFrame.TransomVerticalStopProfile > 0 || doorFrame.Components.ContainsKey(90))
                    {
                        opening.GlassStopLocations |= SidesOfGlassEnum.Right;
                        opening.StopProfileRight = doorFrame.TransomVerticalStopProfile;
                    }
                }
                else
                {
                    opening.AddToDaylightRight = standardAddToDaylight;
                }
            }
        }

        /// <summary>
        /// Returns the first split of the panel whose range, above its bottom horizontal and up to
        /// and including its top horizontal, holds the horizontal's Y; null when none does.
        /// </summary>
        private MetaSplit FindSplitUnderOrThroughHorizontal(MetaPanel panel, MetaHorizontal horizontal)
        {
            var splitsForThisPanel = panel.Splits;
            foreach (MetaSplit split in splitsForThisPanel)
            {
                if (horizontal.Y <= split.TopHorizontal.Y && horizontal.Y > split.BottomHorizontal.Y)
                {
                    return split;
                }
            }
            return null;
        }

        /// <summary>
        /// Must follow DefineOpenings, since it only reads the openings already stored on each
        /// MetaPanel; cuts are appended in panel order, then opening order.
        /// </summary>
        private void CutGlass(Elevation elevation)
        {
            foreach (MetaPanel metaPanel in elevation.Metadata.Panels)
            {
                foreach (MetaOpening opening in metaPanel.Openings)
                {
                    var glassCut = CreateGlassCutFromOpening(elevation, opening);
                    elevation.AssemblyCuts.Add(glassCut);
                }
            }
        }

        #endregion

        #endregion
    }
}
