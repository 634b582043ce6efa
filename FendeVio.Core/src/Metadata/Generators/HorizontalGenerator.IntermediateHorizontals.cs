/*
 * Turns horizontal commands on an elevation into MetaHorizontal members on the metadata panels,
 * and builds the back-member fragment regions those members carry. CreateIntermediateHorizontals
 * and CreateIntermediateSpacedHorizontals read the elevation's commands, look up an
 * extension-member assembly through _sharedGenerator, and test candidate rectangles built by
 * TempHorizontal or inline against each panel. AddHorizontalIfClear or AddContinuousHorizontals
 * then append the new members to panel.Horizontals. The fragment methods turn existing horizontals
 * into closed Region outlines stored in BackMemberFragments. _framingSystem must be set before a
 * command is processed, or MetadataException is thrown.
 */
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using FendeVio.Core.Util;
using PointOnCurveData = FendeVio.Core.Metadata.Generators.HorizontalCommandPreprocessor.PointOnCurveData;
namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Horizontal Operations for tool including:
    /// Spaced
    /// Continuous
    /// Regular
    /// </summary>
    public partial class HorizontalGenerator
    {
        /// <summary>
        /// Builds one concealed back fragment for a sill segment running from leftStartingPoint to
        /// rightStartingPoint. prevVector and nextVector are the neighbouring segment directions,
        /// and either may be null at an open end. The front edge is the two starting points, and
        /// the back edge is the same points offset by the profile.
        /// </summary>
        private void CreateHiddenSillFragments(Point3D leftStartingPoint, Point3D rightStartingPoint, Vector3D prevVector, Vector3D nextVector, AssemblyBaseWithProfile assembly,
            MetaHorizontal metaHorizontal)
        {
            // The segment direction, used for the shift length, the corner transforms and the
            // stored fragment vector.
            var vector = new Vector3D(leftStartingPoint, rightStartingPoint);
            var leftPoint = (Point3D)leftStartingPoint.Clone();
            var rightPoint = (Point3D)rightStartingPoint.Clone();
            // The back copies are changed in place by the transforms below, while leftPoint and
            // rightPoint stay on the front edge.
            var leftPointBack = (Point3D)leftPoint.Clone();
            var rightPointBack = (Point3D)rightPoint.Clone();
            var profile = assembly.Profile;
            // Offset used only at an open end; it is derived from the profile and the segment's
            // angle rather than being the raw profile.
            var num = GeneratorHelpers.GetVerticalShiftLengthFromVector(profile, vector.Angle);

            //Transforms left and right point to thier backside offset
            if (prevVector != null) GeneratorHelpers.TransformPointDownFromTwoVectors(profile, prevVector, vector, leftPointBack);
            else GeneratorHelpers.TransformPointOnAngleAxis(Math.PI / 2, -num, leftPointBack);
            // When a neighbour exists, the back corner is placed from both segment directions.
            // Without one, the point is moved by -num along the axis at angle PI/2.
            if (nextVector != null) GeneratorHelpers.TransformPointDownFromTwoVectors(profile, vector, nextVector, rightPointBack);
            else GeneratorHelpers.TransformPointOnAngleAxis(Math.PI / 2, -num, rightPointBack);

            // The helper orders the four corners into an outline and reports through direction
            // whether that outline is a triangle, and which way it points.
            var points = CreateListOfFragmentPoints(leftPointBack, rightPointBack, leftPoint, rightPoint, out TrianglePointDirection direction);
            // The outline is trimmed by ShapeFragmentIfIntersectsVerticals against the verticals
            // before it is wrapped as a fragment tied to metaHorizontal.
            var fragment = new MetaHorizontalFragment(ShapeFragmentIfIntersectsVerticals(new Region(new LinearPath(points)), metaHorizontal), vector, metaHorizontal, direction);
            metaHorizontal.BackMemberFragments.Add(fragment);
            // Marks the horizontal's fragments as hidden, so the fragment is not treated as a
            // plain visible member.
            metaHorizontal.FragmentsAreConcealed = true;
        }

        /// <summary>
        /// Processes every HorizontalCommand not flagged IsNotInDrawing. Continuous commands go to
        /// AddContinuousHorizontals. Other commands are tried panel by panel and only land where
        /// they do not overlap an existing horizontal.
        /// </summary>
        private void CreateIntermediateHorizontals()
        {
            var commands = _elevation.Commands.OfType<HorizontalCommand>().ToList();

            foreach (var command in commands.Where(x => !x.IsNotInDrawing))
            {
                // The assembly is looked up from the first listed panel, falling back to panel 1
                // when Panels is null.
                int startPanelIndex = command.Panels?.FirstOrDefault() ?? 1;
                if (_framingSystem == null)
                {
                    throw new MetadataException("Expected _framingSystem to be set.");
                }

                FramingSystemComponent assembly = _sharedGenerator.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation,
                    AssemblyType.ExtentionMember, _metadata, startPanelIndex, command.AssemblyId);
                // For structural-silicone (IsSsg) assemblies, the silicone width stands in for the
                // profile height in every overlap test below.
                var profile = assembly.IsSsg ? assembly.SiliconeWidth : assembly.Profile;

                if (command.IsContinuous)
                {
                    AddContinuousHorizontals(command, profile);
                }
                else
                {
                    // With AddToAllPanels set, Panels is not read, so it may be null in that case.
                    var panels = _metadata.Panels.Where(p => command.AddToAllPanels || command.Panels.Contains(p.Number));
                    foreach (var panel in panels)
                    {
                        var horizontalRegion = TempHorizontal(panel, profile, command);
                        var cmdY = MathEx.RoundTo32nd(command.Y);
                        horizontalRegion.Regen(0.01);

                        // A zero-width panel, or a rectangle that misses the panel region, gets
                        // nothing.
                        if (Region.Intersection(panel.Region, horizontalRegion).Any() && panel.Width != 0)
                        {
                            //if they try to place a horizontal at an existing horizontal's exact y
                            bool existYCheck = panel.Horizontals.Any(h => h.Y == cmdY && h.Profile == profile);
                            //if the command that we are trying to add is between the existing horizontal's min & max y
                            bool existingMinMaxYCheck = (panel.Horizontals.Where(h => !h.IsRaked)).Any(h => cmdY + profile < h.Y + h.Profile && cmdY + profile > h.Y);
                            //if the command y is within the an existing horizontal's min and max y value
                            bool trueYCheck = (panel.Horizontals.Where(h => !h.IsRaked)).Any(h => cmdY < h.Y + h.Profile && cmdY > h.Y);
                            // The overlap tests are strict, so touching edges are allowed. Take an
                            // existing horizontal at Y 40 with profile 2 (40–42) and a new profile
                            // of 2. A new Y of 41 is rejected by trueYCheck, while a new Y of 42
                            // passes every test and is added.
                            if (!(existYCheck || existingMinMaxYCheck || trueYCheck))
                            {
                                AddHorizontalIfClear(command, panel, assembly);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places one row of horizontals across groups of panels that share a HorizontalGroupId,
        /// removing panels where the row would cross an entrance or an existing horizontal. Null
        /// Panels means all panels.
        /// </summary>
        private void AddContinuousHorizontals(HorizontalCommand command, double horizontalProfile)
        {
            int[] numbers = (command.AddToAllPanels || command.Panels == null) ?
                            _metadata.Panels.Select(p => p.Number).ToArray() : command.Panels.ToArray();
            var numbersAsGroups = numbers.GroupConsecutiveNumbers();

            foreach (var group in numbersAsGroups)
            {
                // This list is pruned in place by the two loops below, and its survivors become
                // the horizontals.
                var panelsForThisRegion = _metadata.Panels.Where(p => group.Contains(p.Number)).ToList();
                // Iterates a ToList copy so that removing from panelsForThisRegion inside the loop
                // is allowed.
                foreach (var panel in panelsForThisRegion.Where(p => p.IsPartOfEntrance).ToList())
                {
                    var horizontalRegion = TempHorizontal(panel, horizontalProfile, command);

                    var entrance = panel.Entrance;
                    if (entrance != null)
                    {
                        var doorFrameHeight = entrance.DoorFrame.Height;
                        var head = entrance.DoorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorHeader)?.Profile ?? entrance.DoorFrame.DefaultProfile;

                        // Blocked height is the door frame height plus the DoorHeader assembly's
                        // profile, or the frame's DefaultProfile when no header is present. For
                        // example, 84 + 2 gives 86.
                        doorFrameHeight = entrance.DoorFrame.Height + head;
                        var entrancePoints = new List<Point3D>
                               {
                            new Point3D(panel.X, 0),
                            new Point3D(panel.X + panel.Width, 0),
                            new Point3D(panel.X + panel.Width, doorFrameHeight),
                            new Point3D(panel.X, doorFrameHeight),
                            new Point3D(panel.X, 0)
                        };
                        // A rectangle from y 0 up to the top of the door head across the panel's
                        // width; any overlap with the row drops the panel.
                        var entranceRegion = new Region(new LinearPath(entrancePoints));
                        if (Region.Intersection(horizontalRegion, entranceRegion).Any())
                        {
                            panelsForThisRegion.Remove(panel);
                        }
                    }
                }

                // Runs over a copy again, because panels are removed as they fail.
                foreach (var panel in panelsForThisRegion.ToList())
                {

                    var horizontalRegion = TempHorizontal(panel, horizontalProfile, command);

                    if (!Region.Intersection(panel.Region, horizontalRegion).Any())
                    {
                        var panelToRemove = panelsForThisRegion.FirstOrDefault(p => p.Number == panel.Number);
                        panelsForThisRegion?.Remove(panelToRemove);
                        continue;
                    }

                    // Unlike the non-continuous path, these tests are inclusive, so touching
                    // counts as a clash. With an existing horizontal at 40–42, a row at Y 42
                    // satisfies 42 <= 42 && 42 >= 40 and drops the panel.
                    var cmdY = MathEx.RoundTo32nd(command.Y);
                    //if the command that we are trying to add is between the existing horizontal's min & max y
                    bool existingMinMaxYCheck = (panel.Horizontals.Where(h => !h.IsRaked)).Any(h => cmdY + horizontalProfile <= h.Y + h.Profile && cmdY + horizontalProfile >= h.Y);
                    //if the command y is within the an existing horizontal's min and max y value
                    bool trueYCheck = (panel.Horizontals.Where(h => !h.IsRaked)).Any(h => cmdY <= h.Y + h.Profile && cmdY >= h.Y);
                    if (existingMinMaxYCheck || trueYCheck)
                    {
                        var panelToRemove = panelsForThisRegion.FirstOrDefault(p => p.Number == panel.Number);
                        panelsForThisRegion?.Remove(panelToRemove);
                        continue;
                    }
                }

                //try to create regions that contain multiple panels
                //check to see if there are consecutive panels and then create a defined ireagion of that
                foreach (var panelGroup in panelsForThisRegion.Select(p => p.Number).ToArray().GroupConsecutiveNumbers())
                {
                    // The surviving numbers are regrouped. Dropping a panel inside a group splits
                    // it, and each part gets its own assembly lookup (from its lowest-numbered
                    // panel) and its own groupId.
                    var multiplePanelGroup = _metadata.Panels.Where(p => panelGroup.Contains(p.Number)).OrderBy(p => p.Number).ToList();
                    var assembly = _sharedGenerator.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation,
                        AssemblyType.ExtentionMember, _metadata, multiplePanelGroup.First().Number, command.AssemblyId);
                    // One id is shared by every per-panel horizontal in this subgroup; it is what
                    // ties the pieces into a single continuous member.
                    var groupId = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
                    foreach (var p in multiplePanelGroup)
                    {
                        // Each panel still gets its own MetaHorizontal spanning only that panel's
                        // X and Width.
                        var horizontal = new MetaHorizontal(assembly)
                        {
                            X = p.X,
                            Y = MathEx.RoundTo32nd(command.Y),
                            MaxY = MathEx.RoundTo32nd(command.Y),
                            Length = p.Width,
                            StartPanel = p,
                            EndPanel = p,
                            Number = _labelNumber,
                            ParentCommandId = command.Id.ToString(),
                            StartPanelNumber = p.Number,
                            HorizontalGroupId = groupId
                        };
                        p.Horizontals.Add(horizontal);
                    }
                }
            }

        }

        /// <summary>
        /// Builds the candidate rectangle for a horizontal in a panel. It spans the panel's full
        /// width from the rounded command Y up by horizontalProfile, and the last point is a clone
        /// of the first so the outline closes.
        /// </summary>
        public Region TempHorizontal(MetaPanel panelWithEntrance, double horizontalProfile, HorizontalCommand command)
        {
            var region = panelWithEntrance.Region;
            var cmdY = MathEx.RoundTo32nd(command.Y);
            var leftBottomPoint = new Point3D(panelWithEntrance.X, cmdY);
            var rightBottomPoint = new Point3D(panelWithEntrance.X + panelWithEntrance.Width, cmdY);
            var rightTopPoint = new Point3D(panelWithEntrance.X + panelWithEntrance.Width, cmdY + horizontalProfile);
            var leftTopPoint = new Point3D(panelWithEntrance.X, cmdY + horizontalProfile);
            Region horizontalRegion = new Region(new LinearPath(new List<Point3D>
            {
                leftBottomPoint, rightBottomPoint, rightTopPoint, leftTopPoint, (Point3D) leftBottomPoint.Clone()
            }));
            // Regenerates the region with 0.01 tolerance so it is ready for the
            // Region.Intersection calls made by the callers.
            horizontalRegion.Regen(0.01);
            return horizontalRegion;
        }

        /// <summary>
        /// Spreads command.Count horizontals evenly between the lowest and highest existing
        /// horizontals of the start panel, then repeats that layout on every targeted panel.
        /// </summary>
        private void CreateIntermediateSpacedHorizontals()
        {
            var commands = _elevation.Commands.OfType<SpacedHorizontalCommand>().ToList();
            foreach (var command in commands)
            {
                int startPanelIndex = command.Panels?.FirstOrDefault() ?? 1;
                if (_framingSystem == null)
                {
                    throw new MetadataException("Expected _framingSystem to be set.");
                }

                FramingSystemComponent assembly = _sharedGenerator.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation,
                    AssemblyType.ExtentionMember, _metadata, startPanelIndex);
                var profile = assembly.IsSsg ? assembly.SiliconeWidth : assembly.Profile;
                // The start panel must exist and have at least one horizontal; Min and Max throw
                // on an empty sequence.
                var commandPanel = _metadata.Panels.FirstOrDefault(p => p.Number == startPanelIndex);
                // minY is the top edge of the lowest horizontal and maxY is the bottom edge of the
                // highest, so the span between them is the clear opening.
                var minY = commandPanel.Horizontals.Min(h => h.Y + h.Profile);
                var maxY = commandPanel.Horizontals.Max(h => h.Y);
                // The clear opening, less the space taken by the members, is split into Count + 1
                // equal gaps. For example, with minY 2, maxY 98, Count 2 and profile 3, length is
                // 90 and each gap is 30, placing members at Y 32 and Y 65.
                var length = maxY - minY - (command.Count * assembly.Profile);
                var spaceBetween = MathEx.RoundDownToPrecision(length / (command.Count + 1), -4);
                var panels = _metadata.Panels.Where(p => command.AddToAllPanels || command.Panels.Contains(p.Number));
                foreach (var panel in panels)
                {
                    if (panel.Width == 0) { continue; }

                    // Every panel reuses the start panel's minY and spacing, whatever its own
                    // horizontals are.
                    var y = spaceBetween + minY;

                    for (int i = 0; i < command.Count; i++)
                    {
                        var horizontalToPanelInt = panel.Region;
                        var yTemp = MathEx.RoundTo32nd(y);
                        var leftBottomPoint = new Point3D(panel.X, yTemp);
                        var rightBottomPoint = new Point3D(panel.X + panel.Width, yTemp);
                        var rightTopPoint = new Point3D(panel.X + panel.Width, yTemp + profile);
                        var leftTopPoint = new Point3D(panel.X, yTemp + profile);
                        var horizontalRegion = new Region(new LinearPath(new List<Point3D>
                        {
                            leftBottomPoint, rightBottomPoint, rightTopPoint, leftTopPoint, (Point3D) leftBottomPoint.Clone()
                        }));
                        // If a rectangle misses the panel, no member is added, but y still
                        // advances, so later members keep their slots.
                        if (Region.Intersection(horizontalToPanelInt, horizontalRegion).Any())
                        {
                            // A temporary command carries the rounded Y so that
                            // AddHorizontalIfClear can apply its bulkhead and entrance rules.
                            var h = new HorizontalCommand
                            {
                                Y = MathEx.RoundTo32nd(y),
                                AssemblyId = command.AssemblyId,
                                IsContinuous = command.IsContinuous,
                                Panels = command.Panels,
                            };
                            AddHorizontalIfClear(h, panel, assembly);
                        }
                        // Steps by gap plus assembly.Profile, even when the drawn height above
                        // used SiliconeWidth.
                        y += spaceBetween + assembly.Profile;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a single-panel MetaHorizontal at the rounded command Y, appends it to the panel
        /// and returns it.
        /// </summary>
        private MetaHorizontal AddHorizontalToPanel(
            HorizontalCommand command,
            MetaPanel panel,
            AssemblyBaseWithProfile assembly)
        {
            var horizontal = new MetaHorizontal(assembly)
            {
                X = panel.X,
                Y = MathEx.RoundTo32nd(command.Y),
                MaxY = MathEx.RoundTo32nd(command.Y),
                Length = panel.Width,
                StartPanel = panel,
                EndPanel = panel,
                Number = _labelNumber,
                ParentCommandId = command.Id.ToString(),
                StartPanelNumber = panel.Number,
                HorizontalGroupId = command.IsContinuous ? command.HorizontalGroupId : MongoDB.Bson.ObjectId.GenerateNewId().ToString()
            };
            panel.Horizontals.Add(horizontal);
            return horizontal;
        }

        /// <summary>
        /// Adds the horizontal unless it would sit inside an entrance's door frame, in which case
        /// it returns null. Above a positive bulkhead height, the entrance check is skipped
        /// entirely.
        /// </summary>
        private MetaHorizontal AddHorizontalIfClear(HorizontalCommand command, MetaPanel panel, AssemblyBaseWithProfile assembly)
        {
            var bulkheadHeight = panel.BulkheadHeight;
            if (bulkheadHeight <= 0 || MathEx.RoundTo32nd(command.Y) <= bulkheadHeight)
            {
                var entrance = panel.Entrance;
                if (entrance != null)
                {
                    var doorFrameHeight = entrance.DoorFrame.Height;
                    var head = entrance.DoorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorHeader)?.Profile ?? entrance.DoorFrame.DefaultProfile;

                    doorFrameHeight = entrance.DoorFrame.Height + head;
                    // For example, with a frame height of 84 and a header of 2, a Y of 85 is
                    // rejected and a Y of 86 is added.
                    if (MathEx.RoundTo32nd(command.Y) < doorFrameHeight) { return null; }
                    return AddHorizontalToPanel(command, panel, assembly);
                }

                return AddHorizontalToPanel(command, panel, assembly);
            }

            return AddHorizontalToPanel(command, panel, assembly);
        }

        //Fragment creation
        private void CreateFragmentForContinuousHorizontal(IEnumerable<MetaHorizontal> horizontals)
        {
            // The input must not be empty. The leftmost and rightmost horizontals, by X, set the
            // ends of one rectangle that spans the whole run.
            var metaFirstHorizontal = horizontals.FirstOrDefault(h => h.X == horizontals.Min(h1 => h1.X));
            var metaLastHorizontal = horizontals.FirstOrDefault(h => h.X == horizontals.Max(h2 => h2.X));

            var point = new Point3D(metaFirstHorizontal.X, metaFirstHorizontal.Y);
            var point2 = new Point3D(metaLastHorizontal.X + metaLastHorizontal.Length, metaLastHorizontal.Y);
            // The top edge takes each end's own Y and Assembly.Profile, so the outline follows any
            // difference in height between the two ends.
            var point3 = new Point3D(metaLastHorizontal.X + metaLastHorizontal.Length, metaLastHorizontal.Y + metaLastHorizontal.Assembly.Profile);
            var point4 = new Point3D(metaFirstHorizontal.X, metaFirstHorizontal.Y + metaFirstHorizontal.Assembly.Profile);

            var horizontalRegion = new Region(new LinearPath(new List<Point3D>
            {
                point, point2, point3, point4, point
            }));
            // The vector runs along the bottom edge from left to right, and the fragment records
            // the first horizontal as its owner.
            MetaHorizontalFragment fragment = new MetaHorizontalFragment(horizontalRegion, new Vector3D(point, point2), metaFirstHorizontal, TrianglePointDirection.NotATriangle);
            foreach (var hor in horizontals)
            {
                //Dont add if a fragment already exists in the list
                if (hor.BackMemberFragments.Count > 0) return;
                // The same fragment instance is shared by every horizontal. The return stops the
                // whole loop, so horizontals enumerated after one that already has fragments
                // receive none.
                hor.BackMemberFragments.Add(fragment);
            }
        }

        /// <summary>
        /// Gives a lone horizontal a rectangular fragment covering its X..X+Length and
        /// Y..Y+Assembly.Profile, with the vector along its bottom edge.
        /// </summary>
        private void CreateFragmentForSinglePanelHorizontal(MetaHorizontal horizontal)
        {
            //Dont add if a fragment already exists in the list
            if (horizontal.BackMemberFragments.Count > 0) return;

            var point = new Point3D(horizontal.X, horizontal.Y);
            var point2 = new Point3D(horizontal.X + horizontal.Length, horizontal.Y);
            var point3 = new Point3D(horizontal.X + horizontal.Length, horizontal.Y + horizontal.Assembly.Profile);
            var point4 = new Point3D(horizontal.X, horizontal.Y + horizontal.Assembly.Profile);

            var horizontalRegion = new Region(new LinearPath(new List<Point3D>
            {
                point, point2, point3, point4, point
            }));
            horizontal.BackMemberFragments.Add(new MetaHorizontalFragment(horizontalRegion, new Vector3D(point, point2), horizontal, TrianglePointDirection.NotATriangle));
        }
    }
}
