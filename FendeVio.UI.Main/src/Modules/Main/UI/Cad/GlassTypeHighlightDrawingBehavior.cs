/*
 * Overlays the glass of a CAD drawing as pickable outlines, and on hover draws heavier copies of
 * the lite, row or whole elevation under the cursor. HighlightSelectableEntities adds clones of
 * lite paths and operable-window daylight outlines to TempEntities, each tagged with a wrapper
 * naming this behavior. RefreshHighlightedGlass rebuilds these outlines and adds copies of the
 * tracked product's lites in the selection color; it reruns after every DrawingFinished event.
 * DrawOverlay removes the previous hover copies and builds new ones. Zoom changes rescale the line
 * weights of all linear-path temp entities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Region = devDept.Eyeshot.Entities.Region;
using devDept.Geometry;
using devDept.Graphics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// Behavior that highlights glass lites and operable-window daylight outlines,
    /// and keeps a highlight on the currently tracked glass.
    /// </summary>
    public class GlassTypeHighlightDrawingBehavior : DrawingSelectionBehavior
    {
        public GlassTypeHighlightDrawingBehavior()
        {
            // This behavior offers no drawing buttons.
            DrawingButtons = new List<DrawingSelectionButton>();
        }

        // ──────────────────────────────────────────────────────────────────────
        // Layer 1 – Persistent tracking state
        // ──────────────────────────────────────────────────────────────────────

        public string? HighlightedJobGlassId { get; set; }

        // ──────────────────────────────────────────────────────────────────────
        // Layer 2 – Mouse-hover state (owns SelectedEntities + DrawOverlay)
        // ──────────────────────────────────────────────────────────────────────

        public string? SelectionType { get; set; }

        /// <summary>
        /// When true, hover copies use ErasePreviewColor instead of SelectionColor.
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// Holds the hover copies built by the latest DrawOverlay. They also sit in TempEntities
        /// and are found there by reference when line weights are rescaled. The list is created in
        /// OnAttached, which must run before DrawOverlay clears it.
        /// </summary>
        public List<Entity> SelectedEntities { get; set; }

        public Color SelectionColor { get; set; }

        public Color ErasePreviewColor { get; set; }

        public Color EraseColor { get; set; }

        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            base.OnAttached(activeDrawing);

            // Every finished drawing update rebuilds the tracked-glass highlight; OnDetached
            // unsubscribes the same handler.
            EventAggregator?.GetEvent<Editor.ToolTabs.DrawingFinishedEvent>().Subscribe(HandleDrawingUpdated);

            SelectedEntities = new List<Entity>();

            RoamingDrawingSettings? settings = UserSettings?.RoamingUserSettings.GetDrawingSettings();
            // The three colors come from roaming user settings, with fixed fallbacks when the
            // settings are missing.
            SelectionColor = settings?.ClickSelected ?? Color.Green;
            ErasePreviewColor = settings?.HoverDeselected ?? Color.LightSlateGray;
            EraseColor = settings?.ClickDeselected ?? Color.White;
        }

        public override void OnDetached()
        {
            EventAggregator?.GetEvent<Editor.ToolTabs.DrawingFinishedEvent>().Unsubscribe(HandleDrawingUpdated);

            // Restore the zoom-to-fit-on-edit flag
            if (ActiveDrawing != null)
                ActiveDrawing.ResetZoomOnEntityUpdate = true;

            base.OnDetached();
        }

        /// <summary>
        /// Re-creates the highlight overlay for the tracked glass once the drawing has finished updating.
        /// </summary>
        private void HandleDrawingUpdated(Editor.ToolTabs.DrawingFinishedEventArgs e)
        {
            RefreshHighlightedGlass();
        }

        /// <summary>
        /// Removes and recreates the highlight for the currently tracked glass.
        /// </summary>
        public void RefreshHighlightedGlass(string? id = null)
        {
            // Passing an id switches the tracked glass, while passing none re-applies the current
            // one; nothing is drawn while no glass is tracked or no drawing is attached.
            if (id != null)
                HighlightedJobGlassId = id;

            if (HighlightedJobGlassId == null)
                return;

            if (ActiveDrawing == null)
                return;

            // The selectable outlines are rebuilt first, so the tracked copies added below come
            // after them in TempEntities.
            RemoveHighlightedEntities();
            HighlightSelectableEntities();

            // ToList snapshots the entities. Matching is by ProductId, so every lite of that
            // product gets a copy, whatever its entity shape.
            foreach (Entity ent in ActiveDrawing.Entities.ToList())
            {
                if (ent.EntityData is MetaLite thinLiteData &&
                    thinLiteData.ProductId == HighlightedJobGlassId)
                {
                    Entity highlighted = (Entity)ent.Clone();
                    highlighted.EntityData = new EntityDataWrapper
                    {
                        Metadata = ent.EntityData,
                        Type = GetType().Name
                    };
                    // Each copy is regenerated against this drawing with a 0.01 tolerance before
                    // it is shown.
                    highlighted.Regen(new RegenParams(0.01, ActiveDrawing));
                    ActiveDrawing.TempEntities.Add(highlighted);
                    highlighted.Color = SelectionColor;
                }
            }

            ActiveDrawing.Invalidate();
        }

        public override void HighlightSelectableEntities()
        {
            if (ActiveDrawing == null)
                return;

            // Holds the location labels already outlined, so operable windows that share a label
            // produce one outline.
            HashSet<string> highlightedRegions = new HashSet<string>();

            foreach (Entity? entity in ActiveDrawing.Entities)
            {
                // Thin Lite path — highlight the linear paths of the glass
                if (entity.EntityData is MetaLite thinLiteData)
                {
                    // Only LinearPath lites get a clone, but every MetaLite entity ends its
                    // iteration here, so it is never treated as a window.
                    if (entity is LinearPath)
                    {
                        LinearPath newEntity = (LinearPath)entity.Clone();
                        newEntity.EntityData = new EntityDataWrapper
                        {
                            Metadata = thinLiteData,
                            Type = GetType().Name
                        };
                        // EraseColor marks the idle state; hover copies get SelectionColor or
                        // ErasePreviewColor instead.
                        newEntity.Color = EraseColor;

                        // Use adaptive line weight for thin highlights
                        double currentZoom = ActiveDrawing.CurrentZoomFactor;
                        // A base weight of 2 is scaled by zoom with the non-hover flag; hover
                        // copies use 3 with the hover flag.
                        double lineWeight = CalculateAdaptiveLineWeight(2.0, currentZoom, false);
                        newEntity.LineWeight = (float)lineWeight;

                        newEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                        ActiveDrawing.TempEntities.Add(newEntity);
                    }
                    continue;
                }

                // Thick MetaOperableWindow path — highlight the daylight outline region
                if (entity.EntityData is not MetaOperableWindow metaData)
                    continue;

                MetaLite liteData = metaData.MetaLite;
                if (liteData.LocationLabel == null)
                    continue; // no region label, skip
                // Add returns false for a label already seen, so a repeated label is skipped.
                if (!highlightedRegions.Add(liteData.LocationLabel))
                    continue;

                // No outline is built when the region is null; the vertex count then skips empty
                // outlines.
                LinearPath? outline = liteData.DaylightOpeningRegion?.GetOutline() is { } outlinePoints ? new LinearPath(outlinePoints) : null;
                if (outline == null || outline.Vertices.Count() <= 0)
                    continue;

                // The wrapper holds the window's lite data rather than the window metadata, so
                // GetMetaLite can read its RowIndex for Row hovering.
                outline.EntityData = new EntityDataWrapper
                {
                    Metadata = liteData,
                    Type = GetType().Name
                };
                outline.Color = EraseColor;

                // Use adaptive line weight for thick highlights
                double currentZoom2 = ActiveDrawing.CurrentZoomFactor;
                double lineWeight2 = CalculateAdaptiveLineWeight(2.0, currentZoom2, false);
                outline.LineWeight = (float)lineWeight2;

                outline.Regen(new RegenParams(0.01, ActiveDrawing));
                ActiveDrawing.TempEntities.Add(outline);
            }
        }

        public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null)
                return;

            // The list is cleared on every overlay pass, and the old hover copies are also taken
            // out of TempEntities just below.
            SelectedEntities.Clear();

            List<Entity>? temp = new List<Entity>();
            foreach (Entity temporaryEntity in ActiveDrawing.TempEntities)
            {
                // Hover copies are tagged with this type name and made non-selectable. The
                // outlines from HighlightSelectableEntities carry the same tag but keep their
                // Selectable value, so they are not removed here.
                if (temporaryEntity.EntityData is EntityDataWrapper wrapper && wrapper.Type == GetType().Name && !temporaryEntity.Selectable)
                {
                    temp.Add(temporaryEntity);
                }
            }

            // Removing in a second pass keeps the scan from changing the collection it enumerates.
            foreach (Entity tempEntity in temp)
            {
                ActiveDrawing.TempEntities.Remove(tempEntity);
            }

            // Get current zoom for adaptive buffer calculation
            double currentZoom = ActiveDrawing.CurrentZoomFactor;
            // The hit-test tolerance follows the current zoom through the base-class helper.
            double adaptiveBuffer = CalculateAdaptiveSelectionBuffer(currentZoom);

            foreach (Entity entity in ActiveDrawing.TempEntities)
            {
                if (entity is LinearPath path)
                {
                    // Each path is treated as a closed region for the point-inside test.
                    Region pathRegion = new Region(path);
                    Color color = SelectionColor;
                    if (IsDelete)
                    {
                        color = ErasePreviewColor;
                    }

                    // The buffered test lets a cursor slightly outside an outline still count as a
                    // hit.
                    if (IsPointInsideWithBuffer(pathRegion, mouseWorldLocation, adaptiveBuffer))
                    {
                        // Lite mode copies only the hovered path and does not stop the scan, so
                        // overlapping outlines under the cursor each get a copy.
                        if (SelectionType == "Lite")
                        {
                            LinearPath brokenEntity = (LinearPath)entity.Clone();
                            brokenEntity.EntityData = new EntityDataWrapper()
                            {
                                Type = GetType().Name
                            };
                            brokenEntity.Selectable = false;
                            
                            // Use adaptive line weight for hover effects
                            double lineWeight = CalculateAdaptiveLineWeight(3.0, currentZoom, true);
                            brokenEntity.LineWeight = (float)lineWeight;
                            
                            brokenEntity.Color = color;
                            SelectedEntities.Add(brokenEntity);
                        }
                        
                        // Row mode copies every linear path whose lite RowIndex equals the hovered
                        // one; paths without lite metadata are skipped. For example, hovering a
                        // lite in row 2 lights up all the row-2 lites.
                        if (SelectionType == "Row")
                        {
                            foreach (Entity rowEntity in ActiveDrawing.TempEntities)
                            {
                                if (rowEntity is LinearPath rowPath)
                                {
                                    MetaLite pathMetaLite = GetMetaLite(entity.EntityData);
                                    MetaLite rowPathMetaLite = GetMetaLite(rowEntity.EntityData);

                                    if (pathMetaLite != null && rowPathMetaLite != null && pathMetaLite.RowIndex == rowPathMetaLite.RowIndex)
                                    {
                                        LinearPath brokenEntity = (LinearPath)rowEntity.Clone();
                                        brokenEntity.EntityData = new EntityDataWrapper()
                                        {
                                            Type = GetType().Name
                                        };
                                        brokenEntity.Selectable = false;
                                        
                                        // Use adaptive line weight for row hover effects
                                        double lineWeight = CalculateAdaptiveLineWeight(3.0, currentZoom, true);
                                        brokenEntity.LineWeight = (float)lineWeight;
                                        
                                        brokenEntity.Color = color;
                                        SelectedEntities.Add(brokenEntity);
                                    }
                                }
                            }
                            // Ends the outer scan after the first hovered path, so only one row is
                            // drawn even where outlines overlap.
                            if (IsPointInsideWithBuffer(pathRegion, mouseWorldLocation, adaptiveBuffer))
                            {
                                break;
                            }
                        }
                        // Elevation mode copies every linear path in TempEntities, so hovering any
                        // glass lights up the whole elevation once.
                        if (SelectionType == "Elevation")
                        {
                            foreach (Entity elevationEntity in ActiveDrawing.TempEntities)
                            {
                                if (elevationEntity is LinearPath elevationPath)
                                {
                                    LinearPath brokenEntity = (LinearPath)elevationEntity.Clone();
                                    brokenEntity.EntityData = new EntityDataWrapper()
                                    {
                                        Type = GetType().Name
                                    };
                                    brokenEntity.Selectable = false;
                                    
                                    // Use adaptive line weight for elevation hover effects
                                    double lineWeight = CalculateAdaptiveLineWeight(3.0, currentZoom, true);
                                    brokenEntity.LineWeight = (float)lineWeight;
                                    
                                    brokenEntity.Color = color;
                                    SelectedEntities.Add(brokenEntity);
                                }
                            }
                            if (IsPointInsideWithBuffer(pathRegion, mouseWorldLocation, adaptiveBuffer))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // The copies join TempEntities only after the loops, because those loops enumerate
            // TempEntities.
            foreach (Entity selectedEntity in SelectedEntities)
            {
                selectedEntity.Regen(new RegenParams(0.01, ActiveDrawing));
                ActiveDrawing.TempEntities.Add(selectedEntity);
            }
        }

        protected override void OnEntityDeselected(Entity entity) { }

        protected override void OnEntitySelected(Entity entity)
        {
            if (ActiveDrawing == null)
                return;

            // Publishes the picked entity along with all entities in the drawing, as a select
            // action that does not act on a single entity.
            EventAggregator?.GetEvent<Editor.SelectedLiteEvent>().Publish(new Editor.SelectedLiteEventArgs()
            {
                SelectedEntity = entity,
                Entities = ActiveDrawing.Entities,
                ActOnSingleEntity = false,
                Action = (Editor.SelectedLiteAction.Select),
            });
        }

        /// <summary>
        /// Intercept zoom changes to refresh glass selection highlight LineWeight.
        /// </summary>
        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor);

            // Rescales line weights after the base class has handled the zoom change.
            RefreshGlassTypeHighlightLineWeights();
        }

        /// <summary>
        /// Refresh LineWeights of all linear-path temp entities.
        /// Handles both the persistent tracking overlay (TempEntities) and mouse-hover overlays (SelectedEntities).
        /// </summary>
        private void RefreshGlassTypeHighlightLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null)
                return;

            double currentZoom = ActiveDrawing.CurrentZoomFactor;

            foreach (Entity? entity in ActiveDrawing.TempEntities)
            {
                if (entity is not LinearPath)
                    continue;

                // Hover copies are found by reference and get base weight 3 with the hover flag;
                // every other linear path gets 2.
                bool isSelectionOverlay = SelectedEntities?.Contains(entity) == true;
                double baseLineWeight = isSelectionOverlay ? 3.0 : 2.0;
                double lineWeight = CalculateAdaptiveLineWeight(baseLineWeight, currentZoom, isSelectionOverlay);
                ((LinearPath)entity).LineWeight = (float)lineWeight;
            }
        }

        /// <summary>
        /// Reads lite data from a wrapped overlay or from a raw entity. It returns null otherwise,
        /// and also for hover copies, whose wrapper carries no metadata.
        /// </summary>
        private MetaLite GetMetaLite(object entityData)
        {
            if (entityData is EntityDataWrapper wrapper)
            {
                return wrapper.Metadata as MetaLite;
            }
            else if (entityData is MetaLite metaLite)
            {
                return metaLite;
            }
            return null;
        }

    }
}
