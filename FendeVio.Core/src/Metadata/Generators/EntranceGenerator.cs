/*
 * Turns the elevation's entrance commands into entrance metadata. DefineEntranceMetadata walks
 * EntranceCommand entries in start-panel order and resolves each one's entrance system by
 * EntranceId. It may resize the elevation's OriginalWidth and OriginalHeight, checks height, frame
 * type and panel range (reporting E001, E002, E008, E010 and E028), then links each accepted
 * entrance to its panels and to the two verticals around them, which become door jambs.
 * DefineSubframeJambs must run afterwards, because it reads the entrances that were added and
 * builds standalone jambs only for subframe door frames. Both methods write into the Elevation and
 * ElevationMetadata given to the constructor, and each creates its own SharedGenerator for
 * assembly lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Places entrances on panels, sizes single-panel and punched openings around the door frame,
    /// and reports height and profile errors.
    /// </summary>
    public class EntranceGenerator
    {
        /// <summary>
        /// Metadata being filled: Panels and Verticals are read and updated, and Entrances,
        /// RoughOpeningWidth and RoughOpeningHeight are written.
        /// </summary>
        private readonly ElevationMetadata _metadata;
        private readonly Dictionary<string, Entrance> _entranceSystemsById;
        /// <summary>
        /// The elevation being generated; its OriginalWidth and OriginalHeight may be overwritten
        /// while entrances are placed.
        /// </summary>
        private readonly Elevation _elevation;
        /// <summary>
        /// May be null. The caulk-joint fallbacks treat null as 0, but the subframe path and the
        /// non-punched-opening path throw NullReferenceException when it is missing.
        /// </summary>
        private readonly FramingSystem _framingSystem;

        /// <summary>
        /// Builds no metadata by itself; call DefineEntranceMetadata and then DefineSubframeJambs,
        /// since the second only sees entrances the first has added.
        /// </summary>
        public EntranceGenerator(
            Elevation elevation,
            FramingSystem framingSystem,
            ElevationMetadata metadata,
            List<Entrance> entranceSystems)
        {
            _elevation = elevation;
            _metadata = metadata;
            // ToDictionary throws if two entrance systems share an Id, and the lookup below throws
            // for an unknown EntranceId.
            _entranceSystemsById = entranceSystems.ToDictionary(es => es.Id);
            _framingSystem = framingSystem;
        }

        /// <summary>
        /// Validates and places every entrance command in one pass. A command that fails a check is
        /// skipped with an error and gets no MetaEntrance, but any width or height change made
        /// earlier in that same iteration stays in place.
        /// </summary>
        internal void DefineEntranceMetadata()
        {
            // The same list as _metadata.Panels, so setting Entrance on its items changes the
            // metadata. It is indexed as panel number minus one: panel 1 is at index 0.
            var originalPanels = _metadata.Panels;
            // Commands are handled in start panel order.
            var commands = _elevation.Commands.OfType<EntranceCommand>().OrderBy(e => e.StartPanel).ToList();
            var shared = new SharedGenerator();

            // Later commands see sizes already changed by earlier ones, so processing order
            // affects the resulting OriginalWidth and OriginalHeight.
            foreach (var command in commands)
            {
                // Each gap uses the elevation's own value first, then the framing system's, then
                // 0. For example, a null Top with a framing TopCaulkJoint of 0.25 gives a top
                // clearance of 0.25.
                var frameTopClearance = _elevation.CaulkJoints.Top == null ? (_framingSystem == null ? 0 : _framingSystem.TopCaulkJoint) : _elevation.CaulkJoints.Top.Value;
                var leftCaulkJ = _elevation.CaulkJoints.Left == null ? (_framingSystem == null ? 0 : _framingSystem.LeftCaulkJoint) : _elevation.CaulkJoints.Left.Value;
                var rightCaulkJ = _elevation.CaulkJoints.Right == null ? (_framingSystem == null ? 0 : _framingSystem.RightCaulkJoint) : _elevation.CaulkJoints.Right.Value;
                // Unlike the other gaps this stays null when neither the elevation nor a framing
                // system gives a value.
                var bottomCaulkJ = _elevation.CaulkJoints.Bottom == null ? _framingSystem?.BottomCaulkJoint : _elevation.CaulkJoints.Bottom.Value;
                // Commands marked IsNotInDrawing are skipped completely: no size change, no error
                // and no entrance.
                if (!command.IsNotInDrawing)
                {
                    var entranceSystem = _entranceSystemsById[command.EntranceId];
                    // Stays false except in the single-panel subframe case where the existing
                    // height already fits the door, leaving room above for a transom.
                    bool subframePO = false;
                    // A one-panel elevation starting at the entrance is widened to fit the door:
                    // frame width plus both jambs plus side gaps.
                    if (_elevation.NumberOfPanels == 1 && command.StartPanel == 1)
                    {
                        var leftJamb = shared.GetDoorJambAssembly(entranceSystem.DoorFrame, Models.Assemblies.AssemblyType.LeftDoorJamb, _elevation);
                        var rightJamb = shared.GetDoorJambAssembly(entranceSystem.DoorFrame, Models.Assemblies.AssemblyType.RightDoorJamb, _elevation);
                        var horizAssembly = shared.GetDoorFrameAssembly(entranceSystem, Models.Assemblies.AssemblyType.DoorHeader, _elevation, command.StartPanel);

                        // Overwrites any width already set. For example, a 36 door with 1.75 jambs
                        // and 0.25 side gaps gives 36 + 3.5 + 0.5 = 40.
                        _elevation.OriginalWidth = entranceSystem.DoorFrame.Width + (leftJamb?.Profile ?? 0) + (rightJamb?.Profile ?? 0) + leftCaulkJ + rightCaulkJ;

                        if (entranceSystem.DoorFrame.FrameType == DoorFrameType.Subframe)
                        {
                            if (_framingSystem == null)
                            {
                                throw new NullReferenceException($"{nameof(_framingSystem)} is null, but it should not be because this is a subframe entrance.");
                            }
                            // Vertical indexes 0 and 1 are the members to the left and right of
                            // the only panel.
                            var leftVert = shared.GeVerticalAssemblyByTypeOrDefault(_framingSystem, _elevation, Models.Assemblies.AssemblyType.Vertical, _metadata, 0);
                            var rightVert = shared.GeVerticalAssemblyByTypeOrDefault(_framingSystem, _elevation, Models.Assemblies.AssemblyType.Vertical, _metadata, 1);
                            var topHoriz = shared.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation, Models.Assemblies.AssemblyType.ExtentionMember, _metadata, panelNumber: 1);
                            var norm = shared.GetDefaultDoorFrameAssemblyByType(entranceSystem.DoorFrame, Models.Assemblies.AssemblyType.DoorHeader);

                            // The subframe also needs room for its surrounding mullions: with 2
                            // verticals on each side, 40 becomes 44.
                            _elevation.OriginalWidth += (leftVert?.Profile ?? 0) + (rightVert?.Profile ?? 0);
                            // For example, an 84 door plus a 4.5 header, a 2 top horizontal and
                            // 0.25 clearance needs 90.75. An OriginalHeight of 90 is raised to
                            // 90.75, while 96 is kept and marks a transom.
                            double entHeightWithSF = entranceSystem.DoorFrame.Height + (norm?.Profile ?? 0) + (topHoriz?.Profile ?? 0) + frameTopClearance;
                            // A subframe door grows the height only when it needs more; otherwise
                            // the spare height above is flagged as a transom.
                            if (entHeightWithSF > _elevation.OriginalHeight)
                            {
                                _elevation.OriginalHeight = entHeightWithSF;
                            }
                            else
                            {
                                subframePO = true;
                            }
                        }
                    }
                    // For an elevation that is not a punched opening, the height is only checked
                    // against the door and is never changed.
                    if (!_elevation.IsPunchOpening)
                    {
                        if (_framingSystem == null)
                        {
                            throw new NullReferenceException($"{nameof(_framingSystem)} is null, but it should not be because this is not a punched opening.");
                        }
                        // Uses the door frame's DoorHeader profile, or its DefaultProfile if there
                        // is no DoorHeader. For example, 84 + 2 + 0.5 clearance = 86.5.
                        double aluminumProfile = (entranceSystem.DoorFrame.Assemblies.FirstOrDefault(a => a.Type == Models.Assemblies.AssemblyType.DoorHeader))?.Profile ?? entranceSystem.DoorFrame.DefaultProfile;
                        double generalElevationOfDrawing = entranceSystem.DoorFrame.Height + aluminumProfile + frameTopClearance;
                        // With pressure plates the needed height adds the plate profile, and any
                        // non-subframe door is rejected with E002.
                        if (_framingSystem.HasPressurePlates)
                        {
                            // Uses the pressure plate assembly's profile, or the framing Profile
                            // if there is none. For example, 86.5 + 0.75 = 87.25, so an
                            // OriginalHeight of 87 gets E001.
                            double pressurePlateToAdd = _framingSystem.Assemblies.FirstOrDefault(asm => asm.Type == Models.Assemblies.AssemblyType.FramingSystemPressurePlate)?.Profile ?? _framingSystem.Profile;
                            generalElevationOfDrawing += pressurePlateToAdd;
                            if (generalElevationOfDrawing > _elevation.OriginalHeight)
                            {
                                // The two values fill the template's {0} (start panel) and {1}
                                // (the minimum-height sentence).
                                _metadata.AddElevationError(_elevation.Id, "E001", ErrorSeverity.Error, command.StartPanel, $"Minimum height of selected entrance is {generalElevationOfDrawing}\"");
                                // Each error skips the command, so that entrance is never added to
                                // the metadata.
                                continue;
                            }
                            else
                            {
                                // E002 is reported only after the height check passes, so a door
                                // that is too tall and also not a subframe reports E001 and never
                                // E002.
                                if (entranceSystem.DoorFrame.FrameType != DoorFrameType.Subframe)
                                {
                                    if (_framingSystem.HasPressurePlates)
                                    {
                                        _metadata.AddElevationError(_elevation.Id, "E002", ErrorSeverity.Error);
                                        continue;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (generalElevationOfDrawing > _elevation.OriginalHeight)
                            {
                                // The same E001 check without plates, using the door height,
                                // header profile and clearance only.
                                _metadata.AddElevationError(_elevation.Id, "E001", ErrorSeverity.Error, command.StartPanel, $"Minimum height of selected entrance is {generalElevationOfDrawing}\"");
                                continue;
                            }
                        }
                        // A profile mismatch between door frame and framing only warns.
                        if (entranceSystem.DoorFrame.FrameType != DoorFrameType.Subframe && entranceSystem.DoorFrame.DefaultProfile != _framingSystem.Profile)
                        {
                            // Passes three values for the template's {0}, {1} and {2}. Because
                            // this is a warning and does not continue, the entrance is still
                            // placed.
                            _metadata.AddElevationError(_elevation.Id, "E028", ErrorSeverity.Warning, command.StartPanel, entranceSystem.DoorFrame.DefaultProfile, _framingSystem.Profile);
                        }
                    }
                    else if (_elevation.ElevationType == ElevationTypesEnum.Storefront)
                    {
                        // A storefront punched opening accepts only NORMAL door frames.
                        if (entranceSystem.DoorFrame.FrameType != DoorFrameType.NORMAL)
                        {
                            // E010 takes no values; its template has no placeholders.
                            _metadata.AddElevationError(_elevation.Id, "E010", ErrorSeverity.Error);
                            continue;
                        }

                        // Uses the EntranceSill profile, or the door frame's DefaultProfile if
                        // there is no sill.
                        double bottomRail = (entranceSystem.DoorFrame.Assemblies.FirstOrDefault(asm => asm.Type == Models.Assemblies.AssemblyType.EntranceSill))?.Profile ?? entranceSystem.DoorFrame.DefaultProfile;
                        // For example, an 84 door + 2 top + 2 sill + 0.5 clearance = 88.5.
                        double generalElevationOfDrawing = entranceSystem.DoorFrame.Height + entranceSystem.DoorFrame.DefaultProfile + bottomRail + frameTopClearance;
                        // This branch only raises the height: 88.5 against 96 leaves 96. Punched
                        // openings that are not storefront pass neither this branch nor the height
                        // checks.
                        if (generalElevationOfDrawing > _elevation.OriginalHeight)
                        {
                            _elevation.OriginalHeight = generalElevationOfDrawing;
                        }
                    }
                    // The panel range is checked only after sizing, so an out-of-range command may
                    // already have changed the width or height.
                    if (command.EndPanel > _elevation.NumberOfPanels || command.EndPanel < 0 || (command.IsMultiPanel && command.EndPanel < 1) || command.StartPanel < 1 || command.StartPanel > _elevation.NumberOfPanels)
                    {
                        // Start and end panel fill {0} and {1}. For example, with 3 panels a
                        // command from panel 2 to 4 is rejected. A single-panel command with
                        // EndPanel 0 passes, because only multi-panel commands need EndPanel of at
                        // least 1.
                        _metadata.AddElevationError(_elevation.Id, "E008", ErrorSeverity.Error, command.StartPanel, command.EndPanel);
                        continue;
                    }

                    var entrance = new MetaEntrance(command, entranceSystem)
                    {
                        SubframePOWithTransom = subframePO
                    };

                    // A single-panel entrance ignores EndPanel.
                    int entranceEndPanel = command.IsMultiPanel ? command.EndPanel : command.StartPanel;

                    // Direct indexing relies on the list order matching panel numbers, which the
                    // range check above keeps within bounds.
                    var panelStart = originalPanels[command.StartPanel - 1];
                    var panelEnd = originalPanels[entranceEndPanel - 1];


                    if (panelStart != null)
                    {
                        // Starts at panelStart.Number and runs through the last panel of the
                        // entrance, so a one-panel entrance covers just its start panel.
                        for (int i = panelStart.Number; i <= entranceEndPanel; i++)
                        {
                            // Overwrites any entrance already on the panel, so when runs overlap,
                            // the command processed later (higher start panel) keeps the panel.
                            originalPanels[i - 1].Entrance = entrance;
                            entrance.Panels.Add(originalPanels[i - 1]);
                        }

                        // Vertical n-1 is left of panel n and vertical n is right of it, so the
                        // jambs are the verticals around the run.
                        var leftMember = _metadata.Verticals[panelStart.Number - 1];
                        leftMember.IsDoorJamb = true;
                        // For example, an entrance on panels 2 to 3 marks Verticals[1] and
                        // Verticals[3] as its jambs.
                        var rightMember = _metadata.Verticals[panelEnd.Number];
                        rightMember.IsDoorJamb = true;
                        leftMember.Entrance = rightMember.Entrance = entrance;

                        // Either jamb may come back null, as the ?. uses elsewhere allow, and a
                        // null is then assigned as the member's assembly below.
                        var jambLeft = shared.GetDoorJambAssembly(entranceSystem.DoorFrame, Models.Assemblies.AssemblyType.LeftDoorJamb, _elevation);
                        var jambRight = shared.GetDoorJambAssembly(entranceSystem.DoorFrame, Models.Assemblies.AssemblyType.RightDoorJamb, _elevation);
                        // Subframe entrances keep the framing mullions here; their jambs are built
                        // separately in DefineSubframeJambs.
                        if (entranceSystem.DoorFrame.FrameType != DoorFrameType.Subframe)
                        {
                            // For non-subframe frames, the door jambs replace the mullion
                            // assemblies at both ends of the run.
                            rightMember.Assembly = jambRight;
                            leftMember.Assembly = jambLeft;
                        }

                        if (_elevation.IsPunchOpening)
                        {
                            // A punched opening is resized to the door: for example, a 36 door
                            // with 2 jambs and 0.25 gaps gives 40.5.
                            _elevation.OriginalWidth = entranceSystem.DoorFrame.Width + (jambLeft?.Profile ?? 0) + (jambRight?.Profile ?? 0) + leftCaulkJ + rightCaulkJ;
                            double leftProfileWithCJ = jambLeft?.Profile ?? 0;
                            double rightProfileWithCJ = jambRight?.Profile ?? 0;
                            double horizProfile = (shared.GetDoorFrameAssembly(entranceSystem, Models.Assemblies.AssemblyType.DoorHeader, _elevation, command.StartPanel))?.Profile ?? 0;
                            if (_elevation.ElevationType == ElevationTypesEnum.Storefront)
                            {
                                _elevation.OriginalHeight = _elevation.OriginalHeight;
                            }
                            else
                            {
                                // Outside storefront, the height is reset to door + header +
                                // clearance, so it can also shrink. For example, 84 + 2 + 0.5 =
                                // 86.5.
                                _elevation.OriginalHeight = entranceSystem.DoorFrame.Height + horizProfile + frameTopClearance;
                            }


                            if (entranceSystem.DoorFrame.FrameType == DoorFrameType.Subframe)
                            {
                                // Using the existing example, 40.5 plus two jambs of 2 gives 44.5.
                                _elevation.OriginalWidth += leftProfileWithCJ + rightProfileWithCJ;
                                // A subframe adds the jamb and head profiles again for the
                                // surrounding frame.
                                _elevation.OriginalHeight += horizProfile;
                            }
                            // The rough opening is recorded only for punched openings and takes
                            // the final width and height after the subframe additions.
                            _metadata.RoughOpeningWidth = _elevation.OriginalWidth;
                            _metadata.RoughOpeningHeight = _elevation.OriginalHeight;
                        }
                    }

                    // Reached even when panelStart is null, in which case the entrance has no
                    // panels and no jambs.
                    _metadata.Entrances.Add(entrance);
                }
            }
        }

        /// <summary>
        /// Builds separate jamb members for subframe entrances at the start panel's position; they
        /// are not added to Verticals.
        /// </summary>
        internal void DefineSubframeJambs()
        {
            // Found below by Number rather than by index, so a missing panel gives null instead of
            // an exception.
            var originalPanels = _metadata.Panels;
            var shared = new SharedGenerator();
            // Only subframe door frames are included; all other frames use the verticals already
            // assigned in DefineEntranceMetadata.
            var entrances = _metadata.Entrances.Where(e => e.DoorFrame.FrameType == DoorFrameType.Subframe);

            foreach (MetaEntrance entrance in entrances)
            {
                var command = entrance.Command;
                if (!command.IsNotInDrawing)
                {
                    var panel = originalPanels.FirstOrDefault(p => p.Number == command.StartPanel);
                    if (panel != null)
                    {
                        var jambLeft = shared.GetDoorJambAssembly(entrance.System.DoorFrame, Models.Assemblies.AssemblyType.LeftDoorJamb, _elevation);
                        var jambRight = shared.GetDoorJambAssembly(entrance.System.DoorFrame, Models.Assemblies.AssemblyType.RightDoorJamb, _elevation);
                        // The header profile sets both jambs' height. For example, an 84 door with
                        // a 2 header gives Height 86 and TopY = panel Y + 86.
                        var horizAssembly = shared.GetDoorHorizontalAssembly(entrance.DoorFrame, Models.Assemblies.AssemblyType.DoorHeader, _elevation, command.Id.ToString(), panel.Number);
                        // VerticalNumber -1 keeps these out of number-based lookups such as
                        // exclude and alternate commands.
                        var subframeJambLeft = new MetaVertical
                        {
                            ParentCommandId = entrance.Id.ToString(),
                            VerticalNumber = -1,
                            Entrance = entrance,
                            Assembly = jambLeft,
                            IsDoorJamb = true,
                            X = panel.X,
                            Y = panel.Y,
                            TopY = panel.Y + entrance.DoorFrame.Height + horizAssembly.Profile,
                            Height = entrance.DoorFrame.Height + horizAssembly.Profile,
                            BackMemberFragments = new VerticalFragmentsList()
                        };

                        // The right jamb starts after the left jamb profile plus the door width.
                        var subframeJambRight = new MetaVertical
                        {
                            ParentCommandId = entrance.Id.ToString(),
                            VerticalNumber = -1,
                            Entrance = entrance,
                            Assembly = jambRight,
                            IsDoorJamb = true,
                            X = panel.X + (jambLeft?.Profile ?? 0) + entrance.DoorFrame.Width,
                            Y = panel.Y,
                            TopY = panel.Y + entrance.DoorFrame.Height + horizAssembly.Profile,
                            Height = entrance.DoorFrame.Height + horizAssembly.Profile,
                            BackMemberFragments = new VerticalFragmentsList()
                        };
                        // Assigned to the entrance only, replacing any jambs set there before. For
                        // example, with panel X 10, a left profile of 2 and a 36 door, the right
                        // jamb sits at X 48.
                        entrance.SubframeJambLeft = subframeJambLeft;
                        entrance.SubframeJambRight = subframeJambRight;
                    }
                }
            }
        }

    }
}
