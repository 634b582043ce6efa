/*
 * Draws an elevation's joints and bridges as selectable temporary entities in an Eyeshot drawing,
 * and shows their part numbers as text labels on the drawing and as a tooltip at the cursor.
 * HighlightSelectableEntities rebuilds the whole temp-entity set from ElevationMetadata according
 * to the Show* toggles. DrawOverlay runs with each mouse position: it finds the nearest joint or
 * bridge entity within a zoom-based buffer, swaps in a highlighted preview clone, and writes that
 * item's parts next to the cursor. Part-number texts are tracked in a private list so they can be
 * removed on their own without clearing the other temp entities. Errors are caught in each method
 * and shown as toast notifications instead of propagating.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Cad;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Joints
{
    /// <summary>
    /// Selection behavior for the joints tool tab; highlighting, hover preview and part-number
    /// labels are all built from ElevationMetadata and ActiveDrawing, which come from the base
    /// class.
    /// </summary>
    public class JointsDrawingBehavior : DrawingSelectionBehavior
    {
        #region Fields

        /// <summary>
        /// Keeps the over-500-joints warning to one toast per attach; OnAttached resets it.
        /// </summary>
        private bool _hasShownPerformanceWarning = false;
        /// <summary>
        /// MatchingEntity as of the previous DrawOverlay call, compared against the current one to
        /// detect when the hover target changes.
        /// </summary>
        private Entity? _lastHoveredEntity;

        #endregion

        #region Properties

        #region Layer Visibility Properties
        /// <summary>
        /// Layer toggles read by HighlightSelectableEntities and CreateJointPartNumberEntities;
        /// turning all five off makes HighlightSelectableEntities return right after clearing the
        /// temp entities.
        /// </summary>
        public bool ShowJointLocations { get; set; } = true;
        public bool ShowBridgedJoints { get; set; } = true;
        public bool ShowEdgeJoints { get; set; } = true;
        public bool ShowReceptorJoints { get; set; } = true;
        /// <summary>
        /// Forced to false by HighlightSelectableEntities and DrawOverlay whenever the elevation
        /// has more than 500 joints, and left false after that.
        /// </summary>
        public bool ShowPartNumbers { get; set; } = true;
        #endregion

        #region Color Properties
        /// <summary>
        /// Used for any joint without a JointAssembly, and for a bridge when none of its joints has
        /// one.
        /// </summary>
        public Color UnassignedJointColor { get; set; } = Color.Gray;
        public Color BridgeColor { get; set; } = Color.Magenta;
        #endregion

        #region Entity Tracking
        /// <summary>
        /// Every part-number MultilineText added to TempEntities, so RemovePartNumberEntities can
        /// remove exactly these and leave the joint and bridge geometry in place.
        /// </summary>
        private readonly List<Entity> _partNumberEntities = new List<Entity>();
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with no drawing buttons; quickToaster receives every warning and error this class
        /// reports.
        /// </summary>
        public JointsDrawingBehavior(Notifier quickToaster)
        {
            DrawingButtons = new List<DrawingSelectionButton>();
            QuickToaster = quickToaster;
        }

        #endregion

        #region Events and Properties

        public Notifier QuickToaster { get; }
        /// <summary>
        /// Unlike the colors above, these three have no initializer and hold default(Color) until
        /// they are assigned.
        /// </summary>
        public Color MemberToMemberJointColor { get; set; }
        public Color EdgeJointColor { get; set; }
        public Color ReceptorJointColor { get; set; }

        #endregion

        #region Drawing Methods

        /// <summary>
        /// Rebuilds all joint, bridge and part-number temp entities from scratch, so it can be
        /// called again after any toggle or metadata change.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
            try
            {
                if (ActiveDrawing == null) return;
                if (ElevationMetadata == null) return;

                // Clears every temp entity, including the hover preview and the tracked
                // part-number texts; the part-number list is emptied further down by
                // RemovePartNumberEntities.
                ActiveDrawing.TempEntities.Clear();

                var jointCount = ElevationMetadata.Joints.Count;
                // Part-number labels are switched off for elevations with more than 500 joints;
                // the toast is shown once, but ShowPartNumbers stays false on later calls too.
                if (jointCount > 500 && ShowPartNumbers)
                {
                    if (!_hasShownPerformanceWarning)
                    {
                        QuickToaster?.ShowWarning(
                            $"Could not apply 'Show Part Numbers' setting. The elevation has {jointCount} joints, " +
                            $"which exceeds the limit of 500 for performance reasons.");
                        _hasShownPerformanceWarning = true;
                    }

                    ShowPartNumbers = false;
                }

                if (!ShowJointLocations && !ShowBridgedJoints && !ShowPartNumbers && !ShowEdgeJoints && !ShowReceptorJoints) return;

                // Member-to-member joints are drawn whether or not they are bridged, while the
                // edge and receptor helpers below draw only joints that are not bridged.
                if (ShowJointLocations)
                    foreach (var joint in ElevationMetadata.Joints.Where(j => j.JointType == JointType.MemberToMember))
                    {
                        bool isConfigured = joint.JointAssembly != null;

                        if (joint.EdgePath != null)
                        {
                            // The joint's EdgePath is cloned so that color, weight and EntityData
                            // changes affect only the temp copy.
                            var pathClone = (LinearPath)joint.EdgePath.Clone();
                            pathClone.Color = isConfigured ? MemberToMemberJointColor : UnassignedJointColor;
                            pathClone.LineWeight = 4f;
                            pathClone.LineWeightMethod = colorMethodType.byEntity;
                            pathClone.ColorMethod = colorMethodType.byEntity;
                            pathClone.Selectable = true;
                            // The wrapper carries the joint back to HighlightClosestJoint and
                            // DrawOverlay, which use it to filter and label hovered entities.
                            pathClone.EntityData = new EntityDataWrapper { Metadata = joint, Type = GetType().Name };
                            pathClone.Regen(new RegenParams(0.01, ActiveDrawing));
                            ActiveDrawing.TempEntities.Add(pathClone);
                        }
                    }

                if (ShowEdgeJoints)
                {
                    DrawEdgePathsForJoints(ElevationMetadata.Joints.Where(j => !j.IsBridged && j.JointType == JointType.Edge));
                }

                if (ShowReceptorJoints)
                {
                    DrawReceptorLinesForJoints(ElevationMetadata.Joints.Where(j => !j.IsBridged && j.JointType == JointType.Receptor));
                }

                if (ShowBridgedJoints)
                {
                    foreach (var bridge in ElevationMetadata.Bridges)
                    {
                        // Bridges without joints have no points to draw, so they are skipped.
                        if (bridge.Joints.Count < 1) continue;

                        var isConfigured = bridge.Joints.Any(j => j.JointAssembly != null);
                        var p1 = bridge.Joints.First().CenterOfJoint;
                        // The line runs from the first joint's center to the last one's; with a
                        // single joint both ends start at the same point.
                        var p2 = bridge.Joints.Count > 1 ? bridge.Joints.Last().CenterOfJoint : p1;

                        // A degenerate bridge, either one joint or ends closer than 0.001, is
                        // stretched along the joint's SplineVector by the meet profile length, in
                        // XY only and keeping p1's Z. Example: p1 (10,20,0), SplineVector (0,3,0),
                        // length 2.0 gives p2 (10,22,0).
                        if (bridge.Joints.Count == 1 || p1.DistanceTo(p2) < 0.001)
                        {
                            var singleJoint = bridge.Joints.First();
                            double meetProfileLength = GetMeetProfileLength(singleJoint);

                            if (meetProfileLength > 0)
                            {
                                var direction = singleJoint.SplineVector;
                                direction.Normalize();
                                direction.Length = meetProfileLength;
                                p2 = new Point3D(p1.X + direction.X, p1.Y + direction.Y, p1.Z);
                            }
                        }

                        // Configured bridges are drawn thicker (5 against 4) and in BridgeColor so
                        // they stand out from unassigned ones.
                        var bridgeLine = new Line(p1, p2)
                        {
                            Color = isConfigured ? BridgeColor : UnassignedJointColor,
                            LineWeight = isConfigured ? 5f : 4f,
                            ColorMethod = colorMethodType.byEntity,
                            Selectable = true,
                            EntityData = new EntityDataWrapper { Metadata = bridge, Type = GetType().Name }
                        };
                        bridgeLine.Regen(new RegenParams(0.01, ActiveDrawing));
                        ActiveDrawing.TempEntities.Add(bridgeLine);
                    }
                }

                // Labels are rebuilt only while at least one joint layer is visible; otherwise the
                // else branch removes any that are tracked.
                if (ShowPartNumbers && (ShowJointLocations || ShowBridgedJoints || ShowEdgeJoints || ShowReceptorJoints))
                {
                    RemovePartNumberEntities();

                    // Inside a bridge, each configured joint gets its own label next to the
                    // bridge's label; CreateJointPartNumberEntities leaves plug parts out of these
                    // bridged-joint labels.
                    if (ShowBridgedJoints)
                    {
                        foreach (var bridge in ElevationMetadata.Bridges)
                        {
                            CreateBridgePartNumberEntities(bridge);
                            foreach (var joint in bridge.Joints)
                            {
                                if (joint.JointAssembly != null)
                                {
                                    CreateJointPartNumberEntities(joint);
                                }
                            }
                        }
                    }

                    // Bridged joints are excluded here because the bridge loop above already
                    // labels them.
                    foreach (var joint in ElevationMetadata.Joints.Where(j => !j.IsBridged).ToList())
                    {
                        if (joint.JointAssembly != null)
                        {
                            CreateJointPartNumberEntities(joint);
                        }
                    }
                }
                else if (!ShowPartNumbers || (!ShowJointLocations && !ShowBridgedJoints && !ShowEdgeJoints && !ShowReceptorJoints))
                {
                    RemovePartNumberEntities();
                }

                // Asks the viewport to redraw so the rebuilt temp entities appear.
                ActiveDrawing.Invalidate();
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error in HighlightSelectableEntities: " + ex.Message);
            }
        }

        /// <summary>
        /// Updates MatchingEntity and PreviewEntity to the joint or bridge entity nearest the
        /// mouse, or clears both when nothing is within the buffer.
        /// </summary>
        private void HighlightClosestJoint(Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null) return;

            double currentZoom = ActiveDrawing.CurrentZoomFactor;
            // The base class derives the buffer from the current zoom; a candidate farther away
            // than this is never picked.
            double baseBuffer = CalculateAdaptiveSelectionBuffer(currentZoom);

            Entity? closestEntity = null;
            double minDistance = double.MaxValue;

            foreach (Entity tempEntity in ActiveDrawing.TempEntities)
            {
                // The preview clone is skipped so the hover highlight can never be matched as its
                // own target.
                if (PreviewEntity != null && tempEntity == PreviewEntity) continue;
                if (!tempEntity.Selectable) continue;

                if (tempEntity.EntityData is not EntityDataWrapper wrapper) continue;
                // Only entities whose wrapper carries a MetaJoint or MetaBridge are candidates;
                // part-number texts and the preview, whose wrapper has no Metadata, fail this
                // test.
                if (wrapper.Metadata is not (MetaJoint or MetaBridge)) continue;

                double distance = double.MaxValue;

                // For a polyline, the distance is the minimum over its consecutive vertex
                // segments; entity types other than LinearPath and Line keep double.MaxValue and
                // cannot be chosen.
                if (tempEntity is LinearPath path)
                {
                    var vertices = path.Vertices;
                    for (int i = 0; i < vertices.Length - 1; i++)
                    {
                        double d = DistancePointToLine(mouseWorldLocation, vertices[i], vertices[i + 1]);
                        distance = Math.Min(distance, d);
                    }
                }
                else if (tempEntity is Line line)
                {
                    distance = DistancePointToLine(mouseWorldLocation, line.StartPoint, line.EndPoint);
                }

                if (distance < minDistance && distance <= baseBuffer)
                {
                    minDistance = distance;
                    closestEntity = tempEntity;
                }
            }

            if (closestEntity != null)
            {
                // The preview is rebuilt only when the target changes, so hovering over the same
                // entity does not churn the temp entities.
                if (MatchingEntity != closestEntity)
                {
                    ActiveDrawing.TempEntities.Remove(PreviewEntity);
                    PreviewEntity = null;

                    MatchingEntity = closestEntity;

                    Entity? entityToClone = null;
                    if (closestEntity is LinearPath)
                    {
                        // The preview is a clone of the hovered entity, drawn on top in
                        // PreviewSelectionColor while the original stays in place.
                        entityToClone = (LinearPath)closestEntity.Clone();
                    }
                    else if (closestEntity is Line)
                    {
                        entityToClone = (Line)closestEntity.Clone();
                    }

                    if (entityToClone != null)
                    {
                        entityToClone.Color = PreviewSelectionColor;
                        // The wrapper has no Metadata and the clone is not selectable, so the
                        // preview is excluded by the filters above on later passes.
                        entityToClone.EntityData = new EntityDataWrapper { Type = GetType().Name };
                        entityToClone.Selectable = false;

                        // Preview line weight starts from 3.0 and is adjusted for the current zoom
                        // by the base-class helper.
                        double originalLineWeight = 3.0;
                        double adaptiveLineWeight = CalculateAdaptiveLineWeight(originalLineWeight, currentZoom, true);
                        entityToClone.LineWeight = (float)adaptiveLineWeight;

                        entityToClone.Regen(new RegenParams(0.01, ActiveDrawing));
                        PreviewEntity = entityToClone;
                        ActiveDrawing.TempEntities.Add(PreviewEntity);
                    }
                }
            }
            else if (MatchingEntity != null || PreviewEntity != null)
            {
                // When nothing is in range, the old preview is removed and the hover state is
                // cleared, so DrawOverlay stops drawing a tooltip.
                ActiveDrawing.TempEntities.Remove(PreviewEntity);
                MatchingEntity = null;
                PreviewEntity = null;
            }
        }

        /// <summary>
        /// Distance from a point to a segment, not to an infinite line: the projection parameter t
        /// is clamped to [0,1]. Example: segment (0,0,0)-(10,0,0), point (4,3,0) gives t 0.4,
        /// closest (4,0,0), distance 3; point (-2,0,0) clamps to t 0 and gives distance 2.
        /// </summary>
        private double DistancePointToLine(Point3D point, Point3D lineStart, Point3D lineEnd)
        {
            Point3D lineDirection = lineEnd - lineStart;
            Point3D pointToLineStart = point - lineStart;

            double lineLengthSquared = lineDirection.X * lineDirection.X + lineDirection.Y * lineDirection.Y + lineDirection.Z * lineDirection.Z;
            // A zero-length segment would divide by zero below, so the distance to its single
            // point is used instead.
            if (lineLengthSquared == 0.0)
                return point.DistanceTo(lineStart);

            double t = Math.Max(0, Math.Min(1, (pointToLineStart.X * lineDirection.X + pointToLineStart.Y * lineDirection.Y + pointToLineStart.Z * lineDirection.Z) / lineLengthSquared));

            Point3D intersectionPoint = lineStart + t * lineDirection;
            return point.DistanceTo(intersectionPoint);
        }

        /// <summary>
        /// Called with each mouse position; it updates the hover highlight and then draws the
        /// hovered item's part list next to the cursor.
        /// </summary>
        public override void DrawOverlay(RenderContextBase renderContext, Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            try
            {
                if (ActiveDrawing == null) return;
                if (ElevationMetadata == null) return;

                int jointCount = ElevationMetadata.Joints?.Count ?? 0;
                // The same 500-joint limit as in HighlightSelectableEntities, applied here without
                // a toast.
                if (jointCount > 500)
                {
                    ShowPartNumbers = false;
                }

                HighlightClosestJoint(mouseWorldLocation);

                // When the hover target changes while part numbers are switched off, any tracked
                // part-number texts still on the drawing are removed.
                if (_lastHoveredEntity != MatchingEntity)
                {
                    if (_lastHoveredEntity != null && !ShowPartNumbers)
                    {
                        RemovePartNumberEntities();
                    }
                    _lastHoveredEntity = MatchingEntity;
                }

                // Joints with an assembly show their parts, joints without one show a fixed
                // notice, and bridges show their aggregated bridge parts.
                if (MatchingEntity?.EntityData is EntityDataWrapper wrapper)
                {
                    if (wrapper.Metadata is MetaJoint joint)
                    {
                        if (joint.JointAssembly != null)
                        {
                            DrawJointPartNumbersMagnified(joint, mouseWorldLocation);
                        }
                        else
                        {
                            var noPartsText = "NO CONFIGURATION FOR THIS JOINT";
                            DrawTextNextToCursor(noPartsText, fixedText: false, mouseWorldLocation, dropDistance: 60);
                        }
                    }
                    else if (wrapper.Metadata is MetaBridge bridge)
                    {
                        DrawBridgePartNumbersMagnified(bridge, mouseWorldLocation);
                    }
                }
                else if (MatchingEntity == null && _lastHoveredEntity != null)
                {
                    if (!ShowPartNumbers) RemovePartNumberEntities();
                    _lastHoveredEntity = null;
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error in DrawOverlay: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes only the tracked label texts from the drawing and then empties the tracking
        /// list, so calling it twice in a row has no further effect.
        /// </summary>
        private void RemovePartNumberEntities()
        {
            if (ActiveDrawing == null) return;

            foreach (var entity in _partNumberEntities)
            {
                ActiveDrawing.TempEntities.Remove(entity);
            }
            _partNumberEntities.Clear();
        }

        /// <summary>
        /// Bridge parts that share a part number are summed, unlike the joint methods, which keep
        /// the last quantity. Example: two entries "A" with quantities 2 and 3 show as one line
        /// with x5.
        /// </summary>
        private void DrawBridgePartNumbersMagnified(MetaBridge bridge, Point3D mouseWorldLocation)
        {
            var partNumbers = new Dictionary<string, int>();
            try
            {
                if (ActiveDrawing == null) return;

                foreach (var part in bridge.BridgeParts)
                {
                    if (partNumbers.ContainsKey(part.PartNumber))
                        partNumbers[part.PartNumber] += part.Quantity;
                    else
                        partNumbers[part.PartNumber] = part.Quantity;
                }

                if (partNumbers.Any())
                {
                    // One line per part number, in dictionary enumeration order; quantities above
                    // 1 add " x" and the count after the key and a space, and a quantity of 1
                    // leaves only the key and a trailing space.
                    string lines = string.Join(
                        "\r\n",
                        partNumbers.Select(kvp => $"{kvp.Key} {(kvp.Value > 1 ? $" x{kvp.Value}" : string.Empty)}")
                    );

                    DrawTextNextToCursor(lines, fixedText: false, mouseWorldLocation, dropDistance: 60);
                }
                else
                {
                    var noPartsText = "NO PARTS CONFIGURED";
                    DrawTextNextToCursor(noPartsText, fixedText: false, mouseWorldLocation, dropDistance: 60);
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error in DrawBridgePartNumbersMagnified: " + ex.Message);
            }
        }

        /// <summary>
        /// Falls back to the origin when the bridge has no CenterOfBridge.
        /// </summary>
        private Point3D CalculateBridgeMidpoint(MetaBridge bridge)
        {
            return bridge.CenterOfBridge ?? new Point3D(0, 0, 0);
        }

        /// <summary>
        /// Builds the hover tooltip for one joint; it uses the same part list as
        /// CreateJointPartNumberEntities, but draws at the cursor instead of adding a tracked
        /// entity.
        /// </summary>
        private void DrawJointPartNumbersMagnified(MetaJoint joint, Point3D mouseWorldLocation)
        {
            var partNumbers = new Dictionary<string, int>();
            try
            {
                if (joint.JointAssembly == null) return;
                if (ActiveDrawing == null) return;

                bool isBridged = joint.IsBridged;

                foreach (var part in joint.JointAssembly.PerJointParts)
                {
                    // Plain assignment: a repeated part number keeps the last quantity seen, and a
                    // plug part overwrites a per-joint part with the same number.
                    partNumbers[part.PartNumber] = part.Quantity;
                }

                // Plug parts are listed only for joints that are not bridged.
                if (!isBridged)
                {
                    foreach (var part in joint.JointAssembly.PlugParts)
                    {
                        partNumbers[part.PartNumber] = part.Quantity;
                    }
                }

                if (partNumbers.Any())
                {
                    string lines = string.Join(
                        "\r\n",
                        partNumbers.Select(kvp => $"{kvp.Key} {(kvp.Value > 1 ? $" x{kvp.Value}" : string.Empty)}")
                    );

                    DrawTextNextToCursor(lines, fixedText: false, mouseWorldLocation, dropDistance: 60);
                }
                else
                {
                    var noPartsText = "NO PARTS CONFIGURED";
                    DrawTextNextToCursor(noPartsText, fixedText: false, mouseWorldLocation, dropDistance: 60);
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error in DrawJointPartNumbersMagnified: " + ex.Message);
            }
        }

        protected override void OnEntitySelected(Entity entity)
        {

        }

        protected override void OnEntityDeselected(Entity entity)
        {

        }

        /// <summary>
        /// Resets the per-attach state: the warning may be shown again, and no labels or hover
        /// target carry over from an earlier drawing.
        /// </summary>
        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            base.OnAttached(activeDrawing);
            _hasShownPerformanceWarning = false;
            _partNumberEntities.Clear();
            _lastHoveredEntity = null;
        }

        public override void OnDetached()
        {
            // Tracked part-number texts are taken off the drawing before the base detach logic
            // runs.
            RemovePartNumberEntities();
            base.OnDetached();
        }
        #endregion
        #region Part Numbers Rendering

        /// <summary>
        /// Adds one tracked label for a configured joint near its center, provided the layer for
        /// its joint type is visible; a joint type not listed in the switch is always rendered.
        /// </summary>
        private void CreateJointPartNumberEntities(MetaJoint joint)
        {
            try
            {
                if (joint.JointAssembly == null) return;
                if (ActiveDrawing == null) return;

                bool shouldRender = joint.JointType switch
                {
                    JointType.MemberToMember => ShowJointLocations,
                    JointType.Edge => ShowEdgeJoints,
                    JointType.Receptor => ShowReceptorJoints,
                    _ => true
                };
                // A bridged joint is also hidden when bridged joints are switched off, whatever
                // its own type's toggle says.
                if (joint.IsBridged && !ShowBridgedJoints) shouldRender = false;
                if (!shouldRender) return;

                var isBridged = joint.IsBridged;

                var partNumbers = new Dictionary<string, int>();
                foreach (var part in joint.JointAssembly.PerJointParts)
                {
                    partNumbers[part.PartNumber] = part.Quantity;
                }

                if (!isBridged)
                {
                    foreach (var part in joint.JointAssembly.PlugParts)
                    {
                        partNumbers[part.PartNumber] = part.Quantity;
                    }
                }

                if (partNumbers.Any())
                {
                    string lines = string.Join(
                        "\r\n",
                        partNumbers.Select(kvp => $"{kvp.Key} {(kvp.Value > 1 ? $" x{kvp.Value}" : string.Empty)}")
                    );

                    var textPosition = CalculateTextPosition(joint, lines);

                    var textEntity = new MultilineText(
                        textPosition.X,
                        textPosition.Y,
                        lines,
                        0.0,
                        0.5,
                        0.7
                    );

                    // MemberToMember and Receptor get their own colors; any other type falls
                    // through to EdgeJointColor.
                    textEntity.Color = joint.JointType == JointType.MemberToMember ? MemberToMemberJointColor :
                                       joint.JointType == JointType.Receptor ? ReceptorJointColor :
                                       EdgeJointColor;
                    textEntity.ColorMethod = colorMethodType.byEntity;
                    textEntity.Alignment = CalculateTextAlignment(joint);
                    textEntity.LineWeight = 1f;

                    // Recorded in the tracking list before being added to the drawing, so
                    // RemovePartNumberEntities can find it later.
                    _partNumberEntities.Add(textEntity);
                    textEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(textEntity);
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error in CreateJointPartNumberEntities: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one tracked label at the bridge's center, shifted down by
        /// SELECTION_BUFFER_SCALING_FACTOR and centered on its baseline; a bridge with no parts
        /// gets no label.
        /// </summary>
        private void CreateBridgePartNumberEntities(MetaBridge bridge)
        {
            try
            {
                if (ActiveDrawing == null) return;

                var partNumbers = new Dictionary<string, int>();
                foreach (var part in bridge.BridgeParts)
                {
                    if (partNumbers.ContainsKey(part.PartNumber))
                        partNumbers[part.PartNumber] += part.Quantity;
                    else
                        partNumbers[part.PartNumber] = part.Quantity;
                }

                if (partNumbers.Any())
                {
                    string lines = string.Join(
                        "\r\n",
                        partNumbers.Select(kvp => $"{kvp.Key} {(kvp.Value > 1 ? $" x{kvp.Value}" : string.Empty)}")
                    );

                    var midpoint = CalculateBridgeMidpoint(bridge);

                    var textEntity = new MultilineText(
                        midpoint.X,
                        midpoint.Y - SELECTION_BUFFER_SCALING_FACTOR,
                        lines,
                        0.0,
                        0.5,
                        0.7
                    );

                    textEntity.Color = BridgeColor;
                    textEntity.ColorMethod = colorMethodType.byEntity;
                    textEntity.Alignment = Text.alignmentType.BaselineCenter;
                    textEntity.LineWeight = 1f;

                    _partNumberEntities.Add(textEntity);
                    textEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(textEntity);
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error in CreateBridgePartNumberEntities: " + ex.Message);
            }
        }

        /// <summary>
        /// Places the label on the opposite side of the joint's center from its Side: Right moves
        /// left by 3 and Left moves right by 3. Bottom moves up and Top moves down by
        /// SELECTION_BUFFER_SCALING_FACTOR. Example: center (100,50) on the Right gives (97,50).
        /// </summary>
        private Point3D CalculateTextPosition(MetaJoint joint, string text)
        {
            double centerX = joint.CenterOfJoint.X;
            double centerY = joint.CenterOfJoint.Y;

            switch (joint.Side)
            {
                case Side.Right:
                    return new Point3D(centerX - 3, centerY, joint.CenterOfJoint.Z);
                case Side.Left:
                    return new Point3D(centerX + 3, centerY, joint.CenterOfJoint.Z);
                case Side.Bottom:
                    return new Point3D(centerX, centerY + SELECTION_BUFFER_SCALING_FACTOR, joint.CenterOfJoint.Z);
                case Side.Top:
                default:
                    return new Point3D(centerX, centerY - SELECTION_BUFFER_SCALING_FACTOR, joint.CenterOfJoint.Z);
            }
        }

        /// <summary>
        /// Top-side labels are middle-centered; every other side, including Left, uses a
        /// baseline-centered alignment.
        /// </summary>
        private Text.alignmentType CalculateTextAlignment(MetaJoint joint)
        {
            switch (joint.Side)
            {
                case Side.Top:
                    return Text.alignmentType.MiddleCenter;
                case Side.Right:
                case Side.Bottom:
                default:
                    return Text.alignmentType.BaselineCenter;
            }
        }

        /// <summary>
        /// Length used to extend a single-joint bridge: the profile of the assembly matching
        /// MeetEndAssemblyId if it is positive, otherwise 2.0. When no assembly matches, the
        /// framing system's profile is used if it is positive. A missing id, a missing framing
        /// system or an exception also give 2.0.
        /// </summary>
        private double GetMeetProfileLength(MetaJoint joint)
        {
            try
            {
                if (string.IsNullOrEmpty(joint.MeetEndAssemblyId) || ElevationMetadata?.FramingSystem == null)
                {
                    return 2.0;
                }

                var meetEndAssembly = ElevationMetadata.FramingSystem.Assemblies
                    .FirstOrDefault(a => a.Id == joint.MeetEndAssemblyId);

                if (meetEndAssembly != null)
                {
                    // A matching assembly with a non-positive profile gives 2.0 and does not fall
                    // through to the framing system's profile.
                    return meetEndAssembly.Profile > 0 ? meetEndAssembly.Profile : 2.0;
                }

                return ElevationMetadata.FramingSystem.Profile > 0 ? ElevationMetadata.FramingSystem.Profile : 2.0;
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error getting meet profile length: " + ex.Message);
                return 2.0;
            }
        }

        /// <summary>
        /// Draws the edge joints it is given as selectable clones of their EdgePath; joints without
        /// an EdgePath are skipped, and an exception stops only this loop.
        /// </summary>
        private void DrawEdgePathsForJoints(IEnumerable<MetaJoint> edgeJoints)
        {
            try
            {
                foreach (var joint in edgeJoints)
                {
                    bool isConfigured = joint.JointAssembly != null;

                    if (joint.EdgePath != null)
                    {
                        var pathClone = (LinearPath)joint.EdgePath.Clone();
                        // Configured edge joints are drawn thicker (5 against 4) in
                        // EdgeJointColor; unconfigured ones use the shared unassigned color.
                        if (isConfigured)
                        {
                            pathClone.Color = EdgeJointColor;
                            pathClone.LineWeight = 5f;
                        }
                        else
                        {
                            pathClone.Color = UnassignedJointColor;
                            pathClone.LineWeight = 4f;
                        }

                        pathClone.ColorMethod = colorMethodType.byEntity;
                        pathClone.Selectable = true;
                        pathClone.EntityData = new EntityDataWrapper { Metadata = joint, Type = GetType().Name };
                        pathClone.Regen(new RegenParams(0.01, ActiveDrawing));
                        ActiveDrawing.TempEntities.Add(pathClone);
                    }
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error drawing edge joints: " + ex.Message);
            }
        }

        /// <summary>
        /// Same as the edge-path drawing, but configured joints are colored with
        /// ReceptorJointColor; an exception here does not stop the bridge and label steps that
        /// follow in HighlightSelectableEntities.
        /// </summary>
        private void DrawReceptorLinesForJoints(IEnumerable<MetaJoint> receptorJoints)
        {
            try
            {
                foreach (var joint in receptorJoints)
                {
                    bool isConfigured = joint.JointAssembly != null;

                    if (joint.EdgePath != null)
                    {
                        var pathClone = (LinearPath)joint.EdgePath.Clone();
                        pathClone.Color = isConfigured ? ReceptorJointColor : UnassignedJointColor;
                        pathClone.LineWeight = isConfigured ? 5f : 4f;
                        pathClone.ColorMethod = colorMethodType.byEntity;
                        pathClone.Selectable = true;
                        pathClone.EntityData = new EntityDataWrapper { Metadata = joint, Type = GetType().Name };
                        pathClone.Regen(new RegenParams(0.01, ActiveDrawing));
                        ActiveDrawing.TempEntities.Add(pathClone);
                    }
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error drawing receptor joints: " + ex.Message);
            }
        }
        #endregion
    }
}
