/*
 * Builds the horizontal framing members of an elevation's panels as MetaHorizontal objects and
 * stores them on each panel in the shared ElevationMetadata. These members are heads, sills, door
 * and transom headers, and extension members above subframe doors. DefineHorizontals branches once
 * between punched openings and framed systems, then runs shared fragment, run, row and numbering
 * passes. Head and sill creation walk each panel outline's top or bottom points segment by
 * segment. Each segment becomes a revealed region offset by the reveal profile and, for continuous
 * systems, a concealed back-member region beyond it. The _labelNumber counter numbers every
 * horizontal created, and raked heads reuse those numbers as rake command indexes that later group
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using MongoDB.Bson.Serialization.Conventions;
using FendeVio.Core.Util;
using FendeVio.Core.Infrastructure;
using System.Windows;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using MongoDB.Bson;
using Point = System.Windows.Point;
using Vector3D = devDept.Geometry.Vector3D;
using Point3D = devDept.Geometry.Point3D;
using Line = devDept.Eyeshot.Entities.Line;
using Vector2D = devDept.Geometry.Vector2D;

namespace FendeVio.Core.Metadata.Generators;

public partial class HorizontalGenerator
{
    /// <summary>
    /// Metadata being filled in; each pass reads and writes its Panels and their Horizontals lists.
    /// </summary>
    private ElevationMetadata _metadata;
    private Elevation _elevation;
    /// <summary>
    /// May be null; DefineHorizontals then takes the punched-opening path, because the head and
    /// sill creators throw MetadataException without it.
    /// </summary>
    private FramingSystem _framingSystem;
    private SharedGenerator _sharedGenerator;
    /// <summary>
    /// Starts at zero and is post-incremented for each horizontal built, so Numbers follow creation
    /// order: heads first, then sills and door headers.
    /// </summary>
    private int _labelNumber;

    public HorizontalGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
    {
        _elevation = elevation;
        _metadata = metadata;
        _framingSystem = framingSystem;
        _sharedGenerator = new SharedGenerator();
    }

    /// <summary>
    /// Fills every panel's Horizontals and then the metadata's HorizontalRows. Later steps read
    /// what earlier steps wrote, so the call order below matters.
    /// </summary>
    internal void DefineHorizontals()
    {
        if (_elevation.IsPunchOpening || _framingSystem == null)
        {
            CreatePunchedOpeningHorizontals();
        }
        else
        {
            // Heads are built before sills because CreateSillAndDoorHeadHorizontals skips entrance
            // panels whose head was already turned into a door header here.
            CreateHeadHorizontals();
            CreateSillAndDoorHeadHorizontals();
            CreateIntermediateHorizontals();
            CreateIntermediateSpacedHorizontals();
            SortHorizontals();
            SetIntermediateHorizontalAlternates();
            // The merge commands are validated once, and the same list feeds head merging, sill
            // merging and the intermediate group ids.
            var mergeCommands = ValidateAndReturnMergeCommands(_elevation, _metadata);
            MergeHeadHorizontals(mergeCommands);
            MergeHeadHorizontalsAboveAnUpAndOver();
            MergeHeadHorizontalsWhereVerticalDoesNotInterruptHead();
            MergeSillHorizontals(mergeCommands);
            MergeSillHorizontalsWhereVerticalDoesNotInterruptSill();
            AssignHorizontalGroupIdsToIntermediateHorizontals(mergeCommands);
        }
        // These passes run for both punched-opening and framed elevations.
        DefineHorizontalFragment();
        ShapeHorizontalFragmentsIntersectingHead();
        ClearIntermediateHorizontalsFloatingInRakedSpace();
        CreateBackMemberRuns();
        // Jamb interrupt values are adjusted on the same metadata before rows are grouped.
        var adjustmentGenerator = new AdjustmentGenerator(_elevation, _framingSystem, _metadata);
        adjustmentGenerator.AdjustingJambYInterruptValues();
        // Row grouping runs once the horizontal set is final, and the row-based passes for
        // pressure plates, face covers and row numbers follow it.
        GroupHorizontalRows();
        CreatePressurePlateRows();
        CreateFaceCoverRows();
        AssignRowNumbers();
        // ToList snapshots each horizontal's back-member fragments into a new list, so later
        // changes to the BackMemberFragments list leave BackMemberFragmentsUnspliced as it is. The
        // fragment objects themselves are shared by both lists.
        foreach (var panel in _metadata.Panels)
        {
            foreach (var horizontal in panel.Horizontals)
            {
                horizontal.BackMemberFragmentsUnspliced = horizontal.BackMemberFragments.ToList();
            }
        }
    }

    /// <summary>
    /// Sorts all panel horizontals into MetaHorizontalRow groups, matching by approximate MaxY or,
    /// for raked ones, by shared rake command indexes. Rows are then ordered by MaxY with RowIndex
    /// equal to position, so index 0 is the lowest row.
    /// </summary>
    private void GroupHorizontalRows()
    {
        var metaHorizontalRows = new List<MetaHorizontalRow>();
        foreach (var panel in _metadata.Panels)
        {
            foreach (var horizontal in panel.Horizontals)
            {
                // One MetaHorizontal instance can sit in several panels, because door headers are
                // added to every panel of their entrance. A Head or Sill already placed is pulled
                // from its row, and the row is dropped once empty, before being placed again.
                // Other types fall through and may be added twice, which the Distinct pass below
                // removes.
                var rowWithHorizontal = metaHorizontalRows.FirstOrDefault(r => r.Horizontals.Contains(horizontal));
                if (rowWithHorizontal != null)
                {
                    if (horizontal.Assembly.Type == AssemblyType.Head || horizontal.Assembly.Type == AssemblyType.Sill)
                    {
                        rowWithHorizontal.Horizontals.Remove(horizontal);
                        if (rowWithHorizontal.Horizontals.Count == 0)
                        {
                            metaHorizontalRows.Remove(rowWithHorizontal);
                        }
                    }
                }
                // A non-raked horizontal whose MaxY approximately matches an existing row joins
                // that row. Raked ones are placed below.
                var rowWithMatchingMaxY = metaHorizontalRows.FirstOrDefault(r => r.MaxY.AreApproximatelySame(horizontal.MaxY));
                if (rowWithMatchingMaxY != null && !horizontal.IsRaked)
                {
                    rowWithMatchingMaxY.Horizontals.Add(horizontal);
                    continue;
                }
                if (horizontal.IsRaked)
                {
                    // A row sharing any rake command index with this panel takes the horizontal.
                    // The row's MaxY only grows: a row at 96 that receives a raked head with MaxY
                    // 110 becomes 110. The panel's indexes are then merged in without duplicates.
                    var rowWithMatchingRakeCommandIndexes = metaHorizontalRows.FirstOrDefault(r => panel.RakeCommandIndexes.Any(i => r.RakeCommandIndexes.Contains(i)));
                    if (rowWithMatchingRakeCommandIndexes != null)
                    {
                        if (horizontal.MaxY > rowWithMatchingRakeCommandIndexes.MaxY)
                        {
                            rowWithMatchingRakeCommandIndexes.MaxY = horizontal.MaxY;
                        }
                        rowWithMatchingRakeCommandIndexes.Horizontals.Add(horizontal);
                        foreach (var index in panel.RakeCommandIndexes)
                        {
                            if (!rowWithMatchingRakeCommandIndexes.RakeCommandIndexes.Contains(index))
                            {
                                rowWithMatchingRakeCommandIndexes.RakeCommandIndexes.Add(index);
                            }
                        }

                        continue;
                    }
                    // This fallback matches any row, raked or not, by approximate MaxY and then
                    // marks it raked.
                    var rakedRowWithMatchingMaxY = metaHorizontalRows.FirstOrDefault(rakeRow =>
                        rakeRow.MaxY.AreApproximatelySame(horizontal.MaxY));
                    if (rakedRowWithMatchingMaxY != null)
                    {
                        rakedRowWithMatchingMaxY.Horizontals.Add(horizontal);
                        rakedRowWithMatchingMaxY.IsRaked = true;
                        foreach (var index in panel.RakeCommandIndexes)
                        {
                            if (!rakedRowWithMatchingMaxY.RakeCommandIndexes.Contains(index))
                            {
                                rakedRowWithMatchingMaxY.RakeCommandIndexes.Add(index);
                            }
                        }
                        continue;
                    }
                    // With no match, a new row is seeded with this horizontal and the panel's rake
                    // indexes; a non-raked row gets null indexes instead.
                    metaHorizontalRows.Add(new MetaHorizontalRow(horizontal, panel.RakeCommandIndexes));
                }
                else
                {
                    metaHorizontalRows.Add(new MetaHorizontalRow(horizontal, null));
                }
            }
        }
        // Removes the duplicates left when a shared non-head, non-sill horizontal was added once
        // per panel.
        metaHorizontalRows.ForEach(r =>
        {
            r.Horizontals = r.Horizontals.Distinct().ToList();
        });
        // Ascending MaxY, so RowIndex 0 is the lowest row; IndexOf finds each row by reference in
        // the sorted list.
        metaHorizontalRows = metaHorizontalRows.OrderBy(r => r.MaxY)
            .ToList();
        foreach (var row in metaHorizontalRows)
        {
            // Each row's outline is rebuilt from its final set of horizontals.
            row.UpdateRowOutlineFromHorizontals();
            row.RowIndex = metaHorizontalRows.IndexOf(row);
        }
        _metadata.HorizontalRows = metaHorizontalRows;
    }

    /// <summary>
    /// Creates one head per nonzero-width panel, spanning X to X + Width. It first decides whether
    /// that head is really a door or transom header, then builds its fragments from the top of
    /// RegionMinusReceptors.
    /// </summary>
    private void CreateHeadHorizontals()
    {
        foreach (var panel in _metadata.Panels)
        {
            // The check sits inside the loop, so an elevation with no panels never throws.
            if (_framingSystem == null)
            {
                throw new MetadataException("Expected _framingSystem to be set.");
            }
            var metaDataSharedMethods = new SharedGenerator();
            AssemblyBaseWithProfile headAssembly = metaDataSharedMethods.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation, AssemblyType.Head, _metadata, panel.Number);
            // Zero-width panels get no head, although the assembly lookup above has already run.
            if (panel.Width == 0)
            {
                continue;
            }
            var topHorizontal = new MetaHorizontal(headAssembly)
            {
                X = panel.X,
                StartPanel = panel,
                EndPanel = panel,
                Length = panel.Width,
                Number = _labelNumber++,
                ParentCommandId = "HeadHorizontal",
                StartPanelNumber = panel.Number,
                HorizontalGroupId = ObjectId.GenerateNewId().ToString()
            };
            double? topHorizontalRevealOverride = null;
            
            if (panel.Entrance != null)
            {
                var isHeadHorizontalAdjustedToEntrance = false;
                // determines if a door frame is above a head horizontal that needs to be adjusted to the header height
                if (_framingSystem.HasContinuousHead 
                    && _metadata.HeadReceptor != null
                    && panel.Entrance.DoorFrame.FrameType != DoorFrameType.Subframe)
                {
                    // Builds a rectangle across the panel from the door frame height up to that
                    // height plus the door header profile, and intersects it with each head
                    // receptor fragment. Any overlap turns the head into the door header, with a
                    // reveal of header profile minus overlap height. For example, a profile of 2.5
                    // with a 1.0-high overlap leaves a reveal of 1.5. When several fragments
                    // overlap, the last one's values stand.
                    var doorFrameSharedGenerator = new SharedGenerator();
                    var entranceTopFrame = doorFrameSharedGenerator.GetDefaultDoorFrameAssemblyByType(panel.Entrance.DoorFrame, AssemblyType.DoorHeader);
                    var doorFrameHeightWithCrossMemberOrDrip = 
                        panel.Entrance.DoorFrame.Height + entranceTopFrame.Profile;
                    var receptorFragments = _metadata.HeadReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments);
                    var receptorArea = new Point3D(topHorizontal.X, doorFrameHeightWithCrossMemberOrDrip - entranceTopFrame.Profile);
                    var receptorEnd = new Point3D(topHorizontal.X + topHorizontal.Length, doorFrameHeightWithCrossMemberOrDrip - entranceTopFrame.Profile);
                    var headerEnd = new Point3D(topHorizontal.X + topHorizontal.Length, doorFrameHeightWithCrossMemberOrDrip);
                    var headerStart = new Point3D(topHorizontal.X, doorFrameHeightWithCrossMemberOrDrip);
                    var area = new Region(new LinearPath(new List<Point3D>
                    {
                        receptorArea,
                        receptorEnd,
                        headerEnd,
                        headerStart,
                        receptorArea.Clone() as Point3D
                    }));
                    foreach (var receptorFrag in receptorFragments)
                    {
                        var intersectingRegions = Region.Intersection(area, receptorFrag.Region);
                        if (intersectingRegions.Any())
                        {
                            var intersectingRegion = intersectingRegions[0];
                            var headerHeightFromBeginHorizontal = intersectingRegion.GetMaxY() - intersectingRegion.GetMinY();
                            topHorizontalRevealOverride =
                                entranceTopFrame.Profile - headerHeightFromBeginHorizontal;
                            headAssembly = entranceTopFrame;
                            topHorizontal.Assembly = entranceTopFrame;
                            topHorizontal.IsDoorHeader = true;
                            topHorizontal.Entrance = panel.Entrance;
                            isHeadHorizontalAdjustedToEntrance = true;
                        }
                    }
                }
                // determines if head horizontal should be set to the height of a door frame that does not have crossmember or drip
                if(!isHeadHorizontalAdjustedToEntrance
                    && panel.Entrance.DoorFrame.FrameType != DoorFrameType.Subframe)
                {
                    // Applies when no receptor matched. The head becomes the door header, with no
                    // reveal override, when door height plus header profile approximately equals
                    // the top of ElevationMinusCaulkRegion.
                    var doorFrameSharedGenerator = new SharedGenerator();
                    var entranceTopFrame = doorFrameSharedGenerator.GetDefaultDoorFrameAssemblyByType(panel.Entrance.DoorFrame, AssemblyType.DoorHeader);
                    var panelHeightWithoutCaulk = _metadata.ElevationMinusCaulkRegion.GetMaxY();
                    if((panel.Entrance.DoorFrame.Height + entranceTopFrame.Profile).AreApproximatelySame(panelHeightWithoutCaulk))
                    {
                        headAssembly = entranceTopFrame;
                        topHorizontal.Assembly = entranceTopFrame;
                        topHorizontal.IsDoorHeader = true;
                        topHorizontal.Entrance = panel.Entrance;
                        isHeadHorizontalAdjustedToEntrance = true;
                    }
                }
                // Otherwise, when the entrance system's frame type is FrameWithTransomHeader, the
                // transom header assembly is swapped in. This reads
                // panel.Entrance.System.DoorFrame rather than panel.Entrance.DoorFrame.
                if(!isHeadHorizontalAdjustedToEntrance
                    && panel.Entrance.System.DoorFrame.FrameType == DoorFrameType.FrameWithTransomHeader)
                {
                    headAssembly = _sharedGenerator.GetDoorFrameAssembly(panel.Entrance.System, AssemblyType.TransomHeader, _elevation, panel.Number);
                    topHorizontal.Assembly = headAssembly;
                    topHorizontal.IsTransomHeader = true;
                }
            }
            // Item1 of GetTopBottomPoints is the top outline; any override computed above replaces
            // the reveal profile for every segment.
            var topHorizontalPoints = panel.RegionMinusReceptors.GetTopBottomPoints().Item1;
            CreateHeadFragments(topHorizontalPoints, headAssembly, topHorizontal, topHorizontalRevealOverride);
            panel.Horizontals.Add(topHorizontal);
            // On a single-panel elevation whose panel 1 holds an entrance without
            // SubframePOWithTransom, this head is also recorded as the entrance's SubframeHeader.
            if (panel.Number == 1 && panel.Entrance != null && _elevation.NumberOfPanels == 1 && !panel.Entrance.SubframePOWithTransom)
            {
                panel.Entrance.SubframeHeader = topHorizontal;
            }
        }
    }

    /// <summary>
    /// Turns each consecutive pair of top points into one fragment, so n points give n - 1
    /// segments, then sets the horizontal's Y extents from the result. prevVector and nextVector
    /// describe the neighbouring segments and are null at the outline ends.
    /// </summary>
    private void CreateHeadFragments(List<Point3D> topPoints,
        AssemblyBaseWithProfile headAssembly, MetaHorizontal metaHorizontal, double? revealOverride = null)
    {
        var profile = revealOverride ?? GetRevealProfile(headAssembly);
        for (var i = 0; i < topPoints.Count() - 1; i++)
        {
            var firstPoint = topPoints[i];
            var secondPoint = topPoints[i + 1];
            var prevPoint = (i > 0) ? topPoints[i - 1] : null;
            var prevVector = (prevPoint == null) ? null : new Vector3D(prevPoint, firstPoint);
            var nextPoint = (i + 2 < topPoints.Count()) ? topPoints[i + 2] : null;
            var nextVector = (nextPoint == null) ? null : new Vector3D(secondPoint, nextPoint);
            // A positive reveal gives a visible fragment hanging below the outline. Zero or
            // negative means the head is fully concealed, so only hidden fragments are built,
            // directly from the outline points.
            if (profile > 0)
            {
                var firstPointCopy = firstPoint.Clone() as Point3D;
                var secondPointCopy = secondPoint.Clone() as Point3D;
                var hypotenuseVector = new Vector3D(firstPoint, secondPoint);
                // The vertical shift comes from the profile and the segment's angle, not from the
                // profile alone.
                var lengthToMove = GeneratorHelpers.GetVerticalShiftLengthFromVector(profile, hypotenuseVector.Angle);
                // At an interior joint the corner moves using both the current and the adjoining
                // segment vectors; at an outline end it drops straight down by the computed
                // length. Copies are moved so the original points still form the polygon's top
                // edge.
                if(prevVector != null)
                {
                    var prevPointVectorMagnitude = profile;
                    GeneratorHelpers.TransformPointDownFromTwoVectors(prevPointVectorMagnitude, hypotenuseVector, prevVector, firstPointCopy);
                }else
                {
                    firstPointCopy.Y -= lengthToMove;
                }
                if(nextVector != null)
                {
                    GeneratorHelpers.TransformPointDownFromTwoVectors(profile, nextVector, hypotenuseVector, secondPointCopy);
                }else
                {
                    secondPointCopy.Y -= lengthToMove;
                }
                var listOfPoints = CreateListOfFragmentPoints(firstPointCopy, secondPointCopy, firstPoint, secondPoint, out var fragmentPointDirection);
                var headRegion = ShapeFragmentIfIntersectsVerticals(new Region(new LinearPath(listOfPoints)), metaHorizontal);
                // Regenerates the shaped region's geometry at a 0.01 tolerance before it is
                // stored.
                headRegion.Regen(0.01);
                var headVector = new Vector3D(firstPointCopy, secondPointCopy);
                // An edge that is neither horizontal (angle 0) nor vertical (π/2) marks the whole
                // horizontal as raked. For example, an edge from (0,100) to (50,120) has a nonzero
                // angle, so it counts as raked.
                if(!headVector.Angle.AreApproximatelySame(Math.PI * 0.5)
                    && !headVector.Angle.AreApproximatelySame(0))
                {
                    metaHorizontal.IsRaked = true;
                    // Each panel already holding this horizontal records its Number as a rake
                    // command index, which GroupHorizontalRows uses to match raked pieces into
                    // rows.
                    var panelsWithRakedHorizontal = _metadata.Panels.Where(p =>  p.Horizontals.Contains(metaHorizontal));
                    foreach (var panel in panelsWithRakedHorizontal)
                    {
                        panel.RakeCommandIndexes.Add(metaHorizontal.Number);
                    }
                }

                var newFragment = new MetaHorizontalFragment(headRegion, headVector, metaHorizontal, fragmentPointDirection);
                // With a continuous head, the visible piece goes to BackMemberRevealedFragments
                // and a concealed piece of full assembly profile is stacked above the shifted
                // points. Otherwise the visible piece is itself the back-member fragment.
                if (_framingSystem.HasContinuousHead)
                {
                    metaHorizontal.BackMemberRevealedFragments.Add(newFragment);
                    CreateHiddenHeadFragments(firstPointCopy, secondPointCopy, prevVector, nextVector, headAssembly, metaHorizontal);
                }
                else
                {
                    metaHorizontal.BackMemberFragments.Add(newFragment);
                }
            }
            else
            {
                CreateHiddenHeadFragments(firstPoint, secondPoint, prevVector, nextVector, headAssembly, metaHorizontal);
            }
        }
        SetMetaHorizontalYMinMaxValues(metaHorizontal);
    }

    /// <summary>
    /// Builds the concealed part of a segment as a polygon from the two starting points up by the
    /// assembly profile, then adds it to BackMemberFragments and flags the horizontal's fragments
    /// as concealed. The starting points are cloned first, so the caller's points do not move.
    /// </summary>
    private void CreateHiddenHeadFragments(Point3D leftStartingPoint, Point3D rightStartingPoint,
        Vector3D prevVector, Vector3D nextVector, AssemblyBaseWithProfile assembly, MetaHorizontal metaHorizontal)
    {
        var hypotenuseVector = new Vector3D(leftStartingPoint, rightStartingPoint);
        var firstPoint = leftStartingPoint.Clone() as Point3D;
        var secondPoint = rightStartingPoint.Clone() as Point3D;
        var firstPointCopy = firstPoint.Clone() as Point3D;
        var secondPointCopy = secondPoint.Clone() as Point3D;
        var assemblyProfile = assembly.Profile;
        var lengthToMove = GeneratorHelpers.GetVerticalShiftLengthFromVector(assemblyProfile, hypotenuseVector.Angle);
        // Interior joints again use both segment vectors, while outline ends move along angle π/2
        // (straight up) by the slope-derived shift length.
        if(prevVector != null)
        {
            GeneratorHelpers.TransformPointUpFromTwoVectors(assemblyProfile, prevVector, hypotenuseVector, firstPointCopy);
        }else
        {
            
            GeneratorHelpers.TransformPointOnAngleAxis(Math.PI * 0.5, lengthToMove, firstPointCopy);
        }
        if(nextVector != null)
        {
            GeneratorHelpers.TransformPointUpFromTwoVectors(assemblyProfile, hypotenuseVector, nextVector, secondPointCopy);
        }else
        {
            GeneratorHelpers.TransformPointOnAngleAxis(Math.PI * 0.5, lengthToMove, secondPointCopy);
        }
        
        var listOfPoints = CreateListOfFragmentPoints(firstPoint, secondPoint, firstPointCopy, secondPointCopy, out var fragmentPointDirection);
        // Fewer than three points cannot enclose a region, so no fragment is made and
        // FragmentsAreConcealed keeps its previous value.
        if (listOfPoints.Count < 3)
        {
            return;
        }

        var frag = new MetaHorizontalFragment(ShapeFragmentIfIntersectsVerticals(
            new Region(new LinearPath(listOfPoints)), metaHorizontal), hypotenuseVector, metaHorizontal, fragmentPointDirection);
        metaHorizontal.BackMemberFragments.Add(frag);
        metaHorizontal.FragmentsAreConcealed = true;
    }

    /// <summary>
    /// Creates sills for ordinary panels and one door header per entrance. That header is built on
    /// the entrance's start panel and then added to every panel of that entrance, so they all share
    /// one instance.
    /// </summary>
    private void CreateSillAndDoorHeadHorizontals()
    {
        foreach (var panel in _metadata.Panels)
        {
            if (_framingSystem == null)
            {
                throw new MetadataException("Expected _framingSystem to be set.");
            }
            var metaDataSharedMethods = new SharedGenerator();
            AssemblyBaseWithProfile sillAssembly = metaDataSharedMethods.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation, AssemblyType.Sill, _metadata, panel.Number);
            // Non-entrance panels of nonzero width get a sill spanning the panel, built from the
            // bottom outline (Item2) after RemoveIntermediatePointsWithSameVector has thinned it.
            if (!panel.IsPartOfEntrance)
            {
                if (panel.Width == 0)
                {
                    continue;
                }
                var bottomHorizontal = new MetaHorizontal(sillAssembly)
                {
                    X = panel.X,
                    Length = panel.Width,
                    StartPanel = panel,
                    EndPanel = panel,
                    Number = _labelNumber++,
                    ParentCommandId = "SillHorizontal",
                    StartPanelNumber = panel.Number,
                    HorizontalGroupId = ObjectId.GenerateNewId().ToString()
                };
                var bottomHorizontalPoints = panel.RegionMinusReceptors.GetTopBottomPoints().Item2;
                GeneratorHelpers.RemoveIntermediatePointsWithSameVector(bottomHorizontalPoints);
                CreateSillFragments(bottomHorizontalPoints, sillAssembly, bottomHorizontal);
                panel.Horizontals.Add(bottomHorizontal);
                continue;
            }
            // A door header already on the panel means it has been handled, so it is skipped: the
            // header added by the start panel, or a head that became the door header.
            if (panel.Horizontals.Any(h => h.IsDoorHeader))
            {
                continue;
            }
            // A missing door frame fails here with an explicit message.
            var doorFrame = panel.Entrance.DoorFrame ?? throw new NullReferenceException("panel.Entrance.DoorFrame is unexpectedly null");
            var doorTopFrame = _sharedGenerator.GetDoorFrameAssembly(panel.Entrance.System, AssemblyType.DoorHeader, _elevation, panel.Entrance.PanelNumber);
            var doorLeftJamb = _sharedGenerator.GetDoorJambAssembly(doorFrame, AssemblyType.LeftDoorJamb, _elevation);
            var doorRightJamb = _sharedGenerator.GetDoorJambAssembly(doorFrame, AssemblyType.RightDoorJamb, _elevation);
            MetaHorizontal doorHeader = null;
            // Only the entrance's start panel builds a header; the other panels receive it through
            // the loop at the end. Command.EndPanel is 1-based, hence the -1 index. Y is the door
            // frame height and MaxY adds the header profile, so a height of 84 with a profile of 2
            // gives 86.
            if (panel.Number == panel.Entrance.Command.StartPanel)
            {
                doorHeader = new MetaHorizontal(doorTopFrame)
                {
                    X = panel.X,
                    Length = panel.Entrance.DoorFrame.Width,
                    StartPanel = panel,
                    EndPanel = _metadata.Panels[panel.Entrance.Command.EndPanel - 1],
                    IsDoorHeader = true,
                    Entrance = panel.Entrance,
                    Number = _labelNumber++,
                    ParentCommandId = panel.Entrance.Id,
                    StartPanelNumber = panel.Number,
                    HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                    MaxY = panel.Entrance.DoorFrame.Height + doorTopFrame.Profile
                };
                doorHeader.Y = panel.Entrance.DoorFrame.Height;
                
                // For a subframe door, an existing horizontal whose MaxY and Y both sit at the
                // door height plus the top-frame profile is reused as the subframe header. No new
                // member is made in that case.
                if (doorFrame.FrameType == DoorFrameType.Subframe)
                {
                    var approxSubHeader = panel.Horizontals.FirstOrDefault(h => h.MaxY.AreApproximatelySame(doorFrame.Height + doorTopFrame.Profile));
                    if (approxSubHeader != null
                        && (doorFrame.Height + doorTopFrame.Profile).AreApproximatelySame(approxSubHeader.Y))
                    {
                        approxSubHeader.ParentCommandId = $"{panel.Entrance.Id}horizontal_above_header";
                        panel.Entrance.SubframeHeader = approxSubHeader;
                        // The continue skips adding any header to the entrance's panels.
                        continue;
                    }
                    // Otherwise the built header becomes the subframe header, shifted right by the
                    // left jamb profile and referenced from the entrance rather than added to
                    // panels here. doorHeader is then replaced by an extension member spanning the
                    // door width plus both jamb profiles. Its Y and MaxY are both set to door
                    // height plus the subframe header's profile.
                    var subframeHeader = doorHeader;
                    subframeHeader.X += doorLeftJamb.Profile;
                    panel.Entrance.SubframeHeader = subframeHeader;
                    var subframeHeaderSillAssembly = _sharedGenerator.GetHorizontalAssemblyOrDefault(_framingSystem, _elevation, AssemblyType.ExtentionMember, _metadata, panel.Number);
                    doorHeader = new MetaHorizontal(subframeHeaderSillAssembly)
                    {
                        X = panel.X,
                        Length =
                            doorFrame.Width
                            + doorLeftJamb.Profile
                            + doorRightJamb.Profile,
                        StartPanel = panel,
                        EndPanel = _metadata.Panels[panel.Entrance.Command.EndPanel - 1],
                        IsDoorHeader = false,
                        Number = _labelNumber++,
                        ParentCommandId = $"{panel.Entrance.Id}horizontal_above_header",
                        StartPanelNumber = panel.Number,
                        HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                        MaxY = panel.Entrance.DoorFrame.Height + subframeHeader.Profile
                    };
                    doorHeader.Y = panel.Entrance.DoorFrame.Height + subframeHeader.Profile;
                }
            }
            if (doorHeader != null)
            {
                // The same instance goes into every panel whose entrance has this Id, which is why
                // GroupHorizontalRows can meet it more than once.
                foreach (var currentPanel in _metadata.Panels.Where(p => p.Entrance != null
                                                                         && p.Entrance.Id == panel.Entrance.Id))
                {
                    currentPanel.Horizontals.Add(doorHeader);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors CreateHeadFragments for sills, offsetting each bottom-outline segment upward by the
    /// reveal profile. Unlike the head version, it takes no override and does no rake detection.
    /// </summary>
    private void CreateSillFragments(List<Point3D> bottomPoints, AssemblyBaseWithProfile sillAssembly, MetaHorizontal metaHorizontal)
    {
        var profile = GetRevealProfile(sillAssembly);
        for (var i = 0; i < bottomPoints.Count() - 1; i++)
        {
            var firstPoint = bottomPoints[i];
            var secondPoint = bottomPoints[i + 1];
            var prevPoint = (i > 0) ? bottomPoints[i - 1] : null;
            var prevVector = (prevPoint == null) ? null : new Vector3D(prevPoint, firstPoint);
            var nextPoint = (i + 2 < bottomPoints.Count()) ? bottomPoints[i + 2] : null;
            var nextVector = (nextPoint == null) ? null : new Vector3D(secondPoint, nextPoint);
            // A reveal of zero or less means a fully concealed sill, built only from the hidden
            // fragments.
            if (profile > 0)
            {
                var firstPointCopy = firstPoint.Clone() as Point3D;
                var secondPointCopy = secondPoint.Clone() as Point3D;
                var hypotenuseVector = new Vector3D(firstPoint, secondPoint);
                var lengthToMove = GeneratorHelpers.GetVerticalShiftLengthFromVector(profile, hypotenuseVector.Angle);
                // Interior joints move using both segment vectors, while outline ends rise
                // straight up by the slope-derived shift length.
                if(prevVector != null)
                {
                    var prevPointVectorMagnitude = profile;
                    GeneratorHelpers.TransformPointUpFromTwoVectors(prevPointVectorMagnitude, hypotenuseVector, prevVector, firstPointCopy);
                }else
                {
                    firstPointCopy.Y += lengthToMove;
                }
                if(nextVector != null)
                {
                    GeneratorHelpers.TransformPointUpFromTwoVectors(profile, nextVector, hypotenuseVector, secondPointCopy);
                }else
                {
                    secondPointCopy.Y += lengthToMove;
                }

                var listOfPoints = CreateListOfFragmentPoints(firstPoint, secondPoint, firstPointCopy, secondPointCopy, out var fragmentPointDirection);
                var newFragment = new MetaHorizontalFragment(ShapeFragmentIfIntersectsVerticals(new Region(new LinearPath(listOfPoints)), metaHorizontal), new Vector3D(firstPointCopy, secondPointCopy), metaHorizontal, fragmentPointDirection);
                // HasContinuousSill splits revealed and concealed pieces in the same way
                // HasContinuousHead does for heads.
                if (_framingSystem.HasContinuousSill)
                {
                    metaHorizontal.BackMemberRevealedFragments.Add(newFragment);
                    CreateHiddenSillFragments(firstPointCopy, secondPointCopy, prevVector, nextVector, sillAssembly, metaHorizontal);
                }
                else
                {
                    metaHorizontal.BackMemberFragments.Add(newFragment);
                }
            }
            else
            {
                CreateHiddenSillFragments(firstPoint, secondPoint, prevVector, nextVector, sillAssembly, metaHorizontal);
            }
        }
        SetMetaHorizontalYMinMaxValues(metaHorizontal);
    }
}
