/*
 * Sets the heights, widths and horizontal positions of the panels and verticals in an elevation's
 * metadata. DefineTopYForPanels numbers the panels, sets their top heights from panel height
 * commands and derives the rough opening height. DefineFixedPanelMetadata sizes the panels of each
 * entrance to fill its door frame, marks them fixed width and drops entrances that cannot be
 * filled. DefineDefaultPanelWidths keeps every panel already marked fixed width, splits the
 * remaining space between pinned verticals among the other panels and places every panel and
 * vertical. Panels are addressed by 1-based number through Panels[number - 1], and vertical i
 * stands between panel i and panel i + 1, with vertical 0 at the left edge.
 */
using System;
using System.Linq;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class PanelGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;

        public PanelGenerator(Elevation elevation, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
        }

        internal void DefineTopYForPanels()
        {
            // Every panel starts at the full original height and gets its 1-based number, so a
            // panel with no height command keeps the original height.
            for (int i = 1; i <= _elevation.NumberOfPanels; i++)
            {
                var currPanel = _metadata.Panels[i - 1];
                currPanel.TopY = _elevation.OriginalHeight;
                currPanel.Number = i;
            }
            // Commands are applied in order, so a later command naming the same panel overwrites
            // the TopY set by an earlier one.
            foreach (var command in _elevation.Commands.OfType<PanelHeightCommand>())
            {
                if (command.IsNotInDrawing)
                {
                    continue;
                }
                foreach (var panel in command.Panels)
                {
                    // Panel numbers beyond the elevation's panel count are ignored.
                    if (panel > _elevation.NumberOfPanels)
                    {
                        continue;
                    }
                    var panelMeta = _metadata.Panels[panel - 1];
                    if (panelMeta.IsPartOfEntrance)
                    {
                        var doorFrameHeight = panelMeta.Entrance?.DoorFrame?.Height;
                        // For an entrance panel the command applies only if it is taller than the
                        // door frame; e.g. with a door frame height of 84, a command of 96 applies
                        // but one of 80 does not. When the entrance or the door frame is missing,
                        // the comparison is false and the command is skipped too.
                        if (!(doorFrameHeight < command.Height))
                        {
                            // This panel height command doesn't apply because the door overrides it
                            continue;
                        }
                    }

                    _metadata.Panels[panel - 1].PanelHasHeightCommand = true;
                    // The top caulk joint is taken off the commanded height, so a height of 96
                    // with a 0.25 joint gives a TopY of 95.75.
                    _metadata.Panels[panel - 1].TopY = command.Height - _metadata.CaulkJoints.Top;
                }
            }

            if(_metadata.Panels != null)
            _metadata.RoughOpeningHeight = _metadata.Panels[0].TopY;
            foreach (var panel in _metadata.Panels)
            {
                if (panel.TopY > _metadata.RoughOpeningHeight)
                {
                    _metadata.RoughOpeningHeight = panel.TopY;
                }
            }
        }

        internal void DefineFixedPanelMetadata()
        {
            // First figure out which ones are "pre-set"
            var panels = _metadata.Panels;
            var verticals = _metadata.Verticals;
            var entrances = _metadata.Entrances;
            // Each entrance covers panels StartPanel through EndPanel, and the verticals inside it
            // are verticals[StartPanel] through verticals[EndPanel - 1].
            foreach (var entrance in entrances)
            {
                double fixedWidths = 0.0;
                int flexPanels = 0;

                var ec = entrance.Command;

                for (int i = ec.StartPanel; i <= ec.EndPanel; i++)
                {
                    var panel = panels[i - 1];
                    if (panel.IsFixedWidth)
                    {
                        fixedWidths += panel.Width;
                    }
                    else
                    {
                        flexPanels++;
                    }
                    // The verticals on the outer edges of the span are not counted.
                    if (i != ec.EndPanel)
                    {
                        fixedWidths += verticals[i].Profile;
                    }
                }

                // The panels and interior verticals of the span together must add up to this
                // width.
                double totalPanelWidthWithMods = entrance.DoorFrame.Width;
                // A subframe's jambs stand inside the panel, so the left and right jamb profiles are
                // added to the space to fill.
                if (entrance.DoorFrame.FrameType == DoorFrameType.Subframe)
                {
                    var sm = new SharedGenerator();
                    double leftProfile = sm.GetDoorJambAssembly(entrance.System.DoorFrame,AssemblyType.LeftDoorJamb,_elevation).Profile;
                    double rightProfile = sm.GetDoorJambAssembly(entrance.System.DoorFrame,AssemblyType.RightDoorJamb,_elevation).Profile;
                    totalPanelWidthWithMods += leftProfile + rightProfile;
                }

                double amountLeftToFill = totalPanelWidthWithMods - fixedWidths;

                // The amount to fill is rounded down to the elevation's precision before it is
                // shared out, and each flexible panel's share is rounded down again.
                double roundedAmountLeftToFill = MathEx.RoundDownToPrecision(totalPanelWidthWithMods - fixedWidths, _elevation.Settings.Precision);


                double panelWidth = MathEx.RoundDownToPrecision(roundedAmountLeftToFill / flexPanels, _elevation.Settings.Precision);
                // The remainder is measured against the unrounded amount, so whatever both
                // round-downs removed is put back; e.g. 70.5 to fill across two flexible panels
                // gives each the rounded-down half, and the difference lands on the end panel.
                double extraWidthForFirstPanel = amountLeftToFill - panelWidth * flexPanels;

                // With space left but no flexible panel to take it, error E035 is logged and the
                // entrance is marked invalid; it is removed from the list after all entrances are
                // processed.
                if (roundedAmountLeftToFill > 0 && flexPanels == 0)
                {
                   _metadata.AddElevationError(_metadata.ElevationId, "E035",  ErrorSeverity.Error, entrance.Command.StartPanel.ToString(), entrance.Command.EndPanel.ToString());
                    entrance.InvalidEntrance = true;
                }
                else
                {
                    entrance.InvalidEntrance = false; 
                }

                for (int i = ec.StartPanel; i <= ec.EndPanel; i++)
                {
                    var panel = panels[i - 1];
                    // Every panel after the first one in the span is marked as extending the
                    // entrance, whether or not the entrance is valid.
                    if (panel.Number > ec.StartPanel)
                    {
                        panel.IsExtendingEntrance = true;
                    }
                    if (i != ec.EndPanel)
                    {
                        var vertical = verticals[i];
                        // Interior verticals are tied to the entrance only when it is valid.
                        if (entrance.InvalidEntrance is false)
                        {
                            vertical.IsExtendingEntrance = true;
                            vertical.Entrance = entrance;
                        }
                    }

                    if (entrance.InvalidEntrance)
                    {
                        // Panels of an invalid entrance lose their link to it.
                        panel.Entrance = null;
                        var vertical = verticals[i];
                    }

                    if (!panel.IsFixedWidth)
                    {
                        // The remainder goes only to the span's end panel, and only when that
                        // panel is flexible.
                        if (ec.EndPanel == i && extraWidthForFirstPanel > 0)
                        {
                            panel.Width = panelWidth + extraWidthForFirstPanel;
                        }
                        else
                        {
                            panel.Width = panelWidth;
                        }
                        // Once marked fixed width, the panel keeps this width in
                        // DefineDefaultPanelWidths and is not given a share of any split space.
                        panel.IsFixedWidth = true;
                    }
                }
            }
            // Removal waits until after the loop, because the list cannot be changed while the
            // foreach is walking it.
            entrances.RemoveAll(x => x.InvalidEntrance); 
        }

        internal void DefineDefaultPanelWidths()
        {
            int precision = _elevation.Settings.Precision;

            // Verticals holds one more entry than there are panels; the last one is set flush
            // against the right caulk joint and the first against the left caulk joint.
            var lastVertical = _metadata.Verticals[_elevation.NumberOfPanels];
            lastVertical.X = _metadata.RoughOpeningWidth - _metadata.CaulkJoints.Right - lastVertical.Profile;
            _metadata.Verticals[0].X = _metadata.CaulkJoints.Left;

            // Door jambs are skipped; any other vertical whose number matches a centerline is
            // pinned with its center on the centerline position.
            foreach (var vert in _metadata.Verticals.Where(x => !x.IsDoorJamb))
            {
                foreach (var centerLine in _elevation.CenterLines)
                {
                    if (vert.VerticalNumber == centerLine.VerticalNumber)
                    {
                        vert.IsFixed = true;
                        vert.IsNotInDrawing = centerLine.IsNotInDrawing;
                        vert.X = centerLine.Position - vert.Profile/2;
                    }
                }
            }

            // Each pass handles one span between pinned verticals: spanEnd is the span's left
            // vertical and spanStart becomes its right vertical.
            int spanStart = 0;
            int spanEnd = 0;
            while (spanStart != _elevation.NumberOfPanels)
            {
                spanEnd = spanStart;
                // Precision is reset on each pass because a span with a single flexible panel
                // overrides it further down.
                precision = _elevation.Settings.Precision;
                // The scan stops at the first pinned vertical or at the last one, so each pass
                // moves spanStart right and the loop ends when it reaches the panel count.
                for (int i = spanStart + 1; i <= _elevation.NumberOfPanels; i++)
                {
                    var v = _metadata.Verticals[i];
                    // A pinned last vertical is placed flush with the right side of the frame
                    // width rather than on its centerline.
                    if (v.IsFixed && i == _elevation.NumberOfPanels && v.VerticalNumber == i)
                    {
                        v.X = _metadata.FrameWidth - v.Profile;
                        spanStart = i;
                        break;
                    }
                    if (v.IsFixed || i == _elevation.NumberOfPanels)
                    {
                        spanStart = i;
                        break;
                    }
                }
                var start = _metadata.Verticals[spanEnd];
                var end = _metadata.Verticals[spanStart];
                // Space is measured between vertical centers, so the two verticals at the span
                // edges count half their profile and interior verticals count their full profile.
                double spaceUsedByVerticalMods = 0.0;
                for (int i = spanEnd; i <= spanStart; i++)
                {
                    var vert = _metadata.Verticals[i];
                    if (i == spanEnd || i == spanStart)
                    {
                        spaceUsedByVerticalMods += vert.Profile / 2;
                    }
                    else
                    {
                        spaceUsedByVerticalMods += vert.Profile;
                    }
                }
                int lastFlexPanelIndex = -1;

                double spaceUsedByModPanels = 0.0;
                int flexPanelsBetween = 0;
                // Fixed-width panels keep their width; the index of the last flexible panel is
                // kept so that panel can take the rounding remainder.
                for (int i = spanEnd + 1; i <= spanStart; i++)
                {
                    var panel = _metadata.Panels[i - 1];
                    if (panel.IsFixedWidth)
                    {
                        spaceUsedByModPanels += panel.Width;
                    }
                    else
                    {
                        lastFlexPanelIndex = i;
                        flexPanelsBetween++;
                    }
                }

                double start2 = start.CenterX;
                // E.g. edge centers at 1 and 101 with three verticals of profile 2 and no fixed
                // panels: 1 + 2 + 1 = 4 is used, leaving 96, so two flexible panels get 48 each.
                double amountToSplit2 = end.CenterX - start2 - spaceUsedByVerticalMods - spaceUsedByModPanels;
                // In the last span, a shortfall or any amount with no flexible panel is set to
                // zero so it raises no error; in other spans the checks below throw.
                if (amountToSplit2 < 0.0 || flexPanelsBetween == 0)
                {
                    if (spanStart == _elevation.NumberOfPanels)
                    {
                        amountToSplit2 = 0.0;
                    }
                }

                if (amountToSplit2 < 0.0)
                {
                    // We don't have enough space between these two verticals to account for all the docors/mods that have been requested
                    throw new InvalidOperationException($"The total width of unequal panels, doors, and vertical profiles is too large to fit between verticals {spanEnd} and {spanStart}.");
                }

                if (amountToSplit2 > 0.0 && flexPanelsBetween == 0)
                {
                    throw new InvalidOperationException($"No flexible panels between verticals {spanEnd} and {spanStart} to fill remaining width, try freeing up a panel, adjusting a centerline, or change the elevation width");
                }

                if (flexPanelsBetween == 1)
                {
                    // The one panel can be filled any width it wants
                    precision = -5;
                }

                /* WE NOW KNOW THE FOLLOWING
                     * start
                     * end
                     * lastFlexPanelIndex
                     * flexPanelsBetween
                     * amountToSplit2
                     */




                // round down the panel widths.
                double panelSize2 = Fract.RoundDownToPrecision(amountToSplit2 / flexPanelsBetween, precision);
                // this is how much extra width from the round down we will need to add to the last panel or some random middle panel so the rough opening isn't undersized
                double extraWidth = Fract.RoundDownToPrecision(amountToSplit2 - (panelSize2 * flexPanelsBetween), precision);

                // When unmodified panels are to be equal, the remainder is dropped so every
                // flexible panel keeps the same rounded width.
                if (_elevation.MakeUnmodifiedPanelsEqual)
                {
                    if (extraWidth > 0)
                    {
                        extraWidth = 0.0;
                    }
                }

                // Positions are set left to right: each panel starts at the right edge of its left
                // vertical, and the right vertical follows the panel unless it is pinned and
                // drawn.
                for (int i = spanEnd + 1; i <= spanStart; i++)
                {
                    var leftVert = _metadata.Verticals[i - 1];
                    var panel = _metadata.Panels[i - 1];
                    var rightVert = _metadata.Verticals[i];
                    panel.X = leftVert.X + leftVert.Profile;
                    if (!panel.IsFixedWidth)
                    {
                        // In the last span the remainder is added only when RoundLastPanel is set;
                        // in every earlier span it goes to the last flexible panel so the pinned
                        // vertical is reached.
                        if (i == lastFlexPanelIndex && (_elevation.Settings.RoundLastPanel || spanStart != _elevation.NumberOfPanels))
                        {
                            panel.Width = panelSize2 + extraWidth;
                        }
                        else
                        {
                            panel.Width = panelSize2;
                        }
                    }

                    // might already be set via an entrance
                    if (rightVert.IsFixed is false || rightVert.IsNotInDrawing)
                    {
                        rightVert.X = panel.X + panel.Width;
                    }
                }
            }
            
            // This is measured from the placed last vertical, so it can differ from
            // RoughOpeningWidth once the spans have repositioned that vertical.
            _metadata.ActualRoughOpeningWidth = lastVertical.X + lastVertical.Profile + _metadata.CaulkJoints.Right;

            // For a punch opening the frame width is left as it was.
            if (_metadata.IsPunchOpening)
            {
                return;
            }

            _metadata.FrameWidth = lastVertical.X + lastVertical.Profile - _metadata.CaulkJoints.Left;
        }
    }
}
