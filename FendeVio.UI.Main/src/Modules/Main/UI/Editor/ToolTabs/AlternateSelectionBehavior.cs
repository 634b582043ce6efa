/*
 * Draws the elevation's verticals and horizontals as pickable outline paths in the drawing's
 * temporary entities, and tracks which of their metadata objects the user has picked. While
 * nothing is picked, every candidate is shown. The first pick clears that set and redraws only
 * members whose assembly name matches the pick, with the pick in the selection color. Each path
 * carries an EntityDataWrapper whose Metadata links it back to its vertical or horizontal. Every
 * pick or unpick updates SelectedMetaObjects and raises SelectedEntitiesChanged. ActiveDrawing and
 * ElevationMetadata must be set before any highlighting call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Prism.Commands;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Relies on the base behavior for ActiveDrawing, ElevationMetadata, EraseColor,
    /// SelectionColor, hover highlighting, RedrawHighlights and CalculateAdaptiveLineWeight.
    /// </summary>
    internal class AlternateSelectionBehavior : DrawingSelectionBehavior
    {
        /// <summary>
        /// Metadata objects of the current picks, in the order they were made;
        /// HighlightSelectableEntities swaps in a new empty list, so a reference held across a
        /// rebuild goes stale.
        /// </summary>
        public List<object> SelectedMetaObjects;
        public ObservableCollection<int> SelectedVerticalNumbers;
        #region Command Handlers
        /// <summary>
        /// Controls the selection of all the verticals
        /// </summary>
        public DelegateCommand SelectVerticalsCommand => _selectAllCommand ??
                                                         (_selectAllCommand = new DelegateCommand(SelectVerticals));

        /// <summary>
        /// Filled on the first read of SelectVerticalsCommand, so every binding shares one command
        /// instance.
        /// </summary>
        private DelegateCommand _selectAllCommand;

        /// <summary>
        /// Control removing of all the highlighted items.
        /// </summary>
        public DelegateCommand RemoveAllCommand => _removeAllCommand ??
                                                   (_removeAllCommand = new DelegateCommand(SelectNone));

        private DelegateCommand _removeAllCommand;
        private const string ActiveDrawingNotSetError = "ActiveDrawing is null. Did you call OnAttach first?";
        

        #endregion

        /// <summary>
        /// Raised after every pick or unpick with a copy of SelectedMetaObjects, so a handler's
        /// list does not change under it.
        /// </summary>
        public event EventHandler<AlternateSelectionEventArgs> SelectedEntitiesChanged;
        /// <summary>
        /// Set to true when we programmatically change panel selections
        /// </summary>
        private bool _ignoreSelectPanels = false;

        /// <summary>
        /// Reading RemoveAllCommand here creates that command, so the single Deselect button runs
        /// SelectNone.
        /// </summary>
        public AlternateSelectionBehavior()
        {
            DrawingButtons = new List<DrawingSelectionButton>();
            SelectedVerticalNumbers = [];
            SelectedMetaObjects = [];
            DrawingButtons.Add(new DrawingSelectionButton("Deselect", RemoveAllCommand));
        }

        public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            // Runs on every overlay pass, so hover highlighting follows the mouse's world
            // position.
            this.HighlightOnMouseover(mouseWorldLocation);
        }
        /// <summary>
        /// Highlights all the verticals and horizonal entities that assemblies contain in a MeataData class if skip
        /// verticals and horizontals are null otherwise it will skipe highlighting the verticals and horizontals inside
        /// of the list
        /// </summary>
        public void HighlightSelectableEntities(List<int> skipVerticals, List<AssemblySelection> skipHorizontals)
        {
            // Starts an empty pick list because every path drawn below is created unselected.
            this.SelectedMetaObjects = new List<object>();
            ActiveDrawing.TempEntities.Clear();
            // Verticals must be drawn before horizontals, because HighlightVerticals clears
            // TempEntities itself and would erase horizontal paths drawn earlier.
            HighlightVerticals(skipVerticals);
            HighlightHorizontals(skipHorizontals);

            this.ActiveDrawing.Invalidate();
        }




        /// <summary>
        /// Draws one path per vertical that has a Region and whose VerticalNumber is not in
        /// entitiesToIgnore; a null list skips nothing.
        /// </summary>
        public void HighlightVerticals(List<int> entitiesToIgnore = null)
        {
            if (this.ElevationMetadata == null) throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");
            if (this.ActiveDrawing == null) throw new InvalidOperationException(ActiveDrawingNotSetError);
            ActiveDrawing.TempEntities.Clear();

            foreach (var vertical in this.ElevationMetadata.Verticals)
            {
                if (entitiesToIgnore != null && entitiesToIgnore.FindIndex(x => x == vertical.VerticalNumber) >= 0)
                    continue;

                if (vertical.Region != null)
                {
                    // The region outline becomes a polyline, regenerated at a 0.01 tolerance
                    // before it is added.
                    var path = new LinearPath(vertical.Region.GetOutline());
                    path.Regen(0.01);

                    // Non-entrance verticals get a weight computed from a base of 2.0 and the
                    // current zoom factor.
                    if (vertical.Entrance == null && path != null)

                    {
                        this.ActiveDrawing.TempEntities.Add(path);
                        // The wrapper is required, because OnEntitySelected and OnEntityDeselected
                        // cast EntityData to EntityDataWrapper to read Metadata.
                        path.EntityData = new EntityDataWrapper()
                        {
                            Metadata = vertical,
                            Type = this.GetType().Name
                        };
                        path.Selectable = true;
                        path.Selected = false;
                        var zoomFactor = this.ActiveDrawing.CurrentZoomFactor;
                        var lineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor, false);
                        path.LineWeight = (float)lineWeight;
                        path.Color = this.EraseColor;
                    }
                    // Entrance verticals start at a fixed weight of 5 until a zoom change makes
                    // RefreshAlternateSelectionLineWeights give them the adaptive weight as well.
                    if (vertical.Entrance != null)
                    {

                        this.ActiveDrawing.TempEntities.Add(path);
                        path.EntityData = new EntityDataWrapper()
                        {
                            Metadata = vertical,
                            Type = this.GetType().Name
                        };
                        path.Selectable = true;
                        path.Selected = false;
                        path.LineWeight = 5;
                        path.Color = EraseColor;
                    }
                }
            }
            this.ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Draws one path per HorizontalGroupId across all panels, using the first horizontal met
        /// in that group, and throws as soon as any horizontal lacks a group id.
        /// </summary>
        public void HighlightHorizontals(List<AssemblySelection> skipHorizontals = null)
        {
            if (this.ActiveDrawing == null)
                throw new InvalidOperationException(ActiveDrawingNotSetError);

            if (ElevationMetadata == null)
                throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");

            HashSet<string?> horizontalGroups = new();

            foreach (var panel in this.ElevationMetadata.Panels)
            {
                foreach (var horizontal in panel.Horizontals)
                {
                    if (horizontal.HorizontalGroupId == null)
                    {
                        throw new InvalidOperationException("Exepcted a horizontalGroupId to be set on horizontal in panel " + panel.Number + " for horizontal at height " + horizontal.Y);
                    }
                    // The group is claimed before the skip test, so skipping it in one panel hides
                    // the whole group. With group G in panels 1 and 2 and a matching skip entry
                    // for panel 1, panel 2's horizontal finds G already in the set and is not
                    // drawn either.
                    if (!horizontalGroups.Contains(horizontal.HorizontalGroupId))
                    {
                        horizontalGroups.Add(horizontal.HorizontalGroupId);
                        // An entry matches when both ParentCommandId and PanelNumber are equal;
                        // Row plays no part.
                        var selectionObject = skipHorizontals?.FirstOrDefault((s) => s.ParentCommandId == horizontal.ParentCommandId && s.PanelNumber == panel.Number);
                        if (skipHorizontals != null && selectionObject != null)
                        {
                            continue;
                        }
                        // A horizontal without a BackMemberRun draws nothing but still uses up its
                        // group.
                        if (horizontal.BackMemberRun != null)
                        {
                            var path = new LinearPath(horizontal.BackMemberRun.GetOutline());
                            path.Regen(0.01);
                            this.ActiveDrawing.TempEntities.Add(path);

                            path.EntityData = new EntityDataWrapper()
                            {
                                Metadata = horizontal,
                                Type = this.GetType().Name
                            };
                            var zoomFactor = this.ActiveDrawing.CurrentZoomFactor;
                            var lineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor, false);
                            path.LineWeight = (float)lineWeight;
                            path.Color = this.EraseColor;
                            path.Selectable = true;
                            path.Selected = false;
                        }
                    }
                }
            }
            this.ActiveDrawing.Invalidate();
        }

        protected override void OnEntityDeselected(Entity entity)
        {

            // Every entity reaching here must carry an EntityDataWrapper, or this cast throws.
            var metaObject = ((EntityDataWrapper)entity.EntityData).Metadata;

            // Remove does nothing for an object that was never picked, yet an empty list below
            // still triggers a full rebuild of TempEntities and SelectedMetaObjects.
            this.SelectedMetaObjects.Remove(metaObject);

            // If after this deselect we have nothing selected, return
            // back to highlighting all selectable options
            if (SelectedMetaObjects.Count == 0 && ActiveDrawing != null)
            {
                HighlightSelectableEntities();
            }


            // Raised after any rebuild, so handlers see the final, possibly empty, pick list.
            OnSelectedEntitiesChanged();
        }

        protected override void OnEntitySelected(Entity entity)
        {
            var metaObject = ((EntityDataWrapper)entity.EntityData).Metadata;
            entity.Selected = true;
            /* If there were no previously selected objects, clear the view and
             * highlight only the verticals or horizontals with the same assembly
             * as this selection. Otherwise, just add the selected object to the
             * list of selected objects.
             */
            if (SelectedMetaObjects.Count == 0 && ActiveDrawing != null) {
                // Clearing drops the clicked entity itself; the same-type call below adds a fresh
                // path for the same metadata and marks it selected.
                ActiveDrawing.TempEntities.Clear();

                // Metadata that is neither a MetaHorizontal nor a MetaVertical leaves the drawing
                // empty after the clear.
                if (metaObject is MetaHorizontal) 
                {
                    HighlightSameTypeHorizontals((MetaHorizontal)metaObject);
                }

                if (metaObject is MetaVertical) 
                {
                    HighlightSameTypeVerticals((MetaVertical)metaObject);
                }
            }

            // Added after the redraw, so the Count == 0 test above detects only the first pick.
            SelectedMetaObjects.Add(metaObject);

            OnSelectedEntitiesChanged();
        }

        /// <summary>
        /// The flag is true only while handlers run, and the finally block resets it even if a
        /// handler throws.
        /// </summary>
        private void OnSelectedEntitiesChanged() {
            this._ignoreSelectPanels = true;
            try {
                SelectedEntitiesChanged?.Invoke(this, new AlternateSelectionEventArgs(this.SelectedMetaObjects.ToList()));
            } finally {
                this._ignoreSelectPanels = false;
            }
        }

        /// <summary>
        /// Selects, in list order, each temporary entity whose metadata is a MetaPanel with one of
        /// the given numbers.
        /// </summary>
        public void SelectPanels(List<int> panelNumbers) {
            foreach (var number in panelNumbers)
            {
                this.SelectPanelByNumber(number);
            }
        }

        private void SelectPanelByNumber(int number) {
            // Works on a snapshot because SelectEntity reaches OnEntitySelected, which clears and
            // refills TempEntities on the first pick.
            foreach (var entity in ActiveDrawing.TempEntities.ToList()) {
                var wrapper = entity.EntityData as EntityDataWrapper;
                if (wrapper != null) {
                    var panel = wrapper.Metadata as MetaPanel;
                    if (panel != null && panel.Number == number) {
                        this.SelectEntity(entity);
                    }
                }
            }
            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Clears everything and redraws the full highlight set, then selects each vertical
        /// that is not already selected.
        /// </summary>
        private void SelectVerticals()
        {
            this.SelectNone();
            // After SelectNone, every rebuilt path starts unselected, so the first vertical takes
            // the SelectEntity branch and triggers the same-assembly redraw. The snapshot keeps
            // this loop valid while TempEntities is replaced.
            foreach (var entity in this.ActiveDrawing.TempEntities.ToList())
            {
                var wrapper = entity.EntityData as EntityDataWrapper;
                if (wrapper != null && wrapper.Metadata is MetaVertical)
                {
                    if (!entity.Selected)
                    {
                        this.SelectEntity(entity);
                    }
                    else
                    {
                        this.DeselectEntity(entity);
                    }
                }
            }
            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Select a drawing entity
        /// </summary>
        /// <param name="entity"></param>
        private void SelectEntity(Entity entity)
        {
            // Green marks the pick before OnEntitySelected records its metadata and raises the
            // change event.
            entity.Selected = true;
            entity.Color = System.Drawing.Color.Green;
            OnEntitySelected(entity);
        }

        /// <summary>
        /// Remove a drawing entity
        /// </summary>
        /// <param name="entity"></param>
        private void DeselectEntity(Entity entity)
        {
            entity.Selected = false;
            // White marks the entity as unpicked before OnEntityDeselected removes its metadata.
            entity.Color = System.Drawing.Color.White;
            OnEntityDeselected(entity);
        }

        /// <summary>
        /// Each DeselectEntity call may rebuild the candidate set, so the loop uses a snapshot. The
        /// final HighlightSelectableEntities leaves a full unselected set and an empty pick list,
        /// whatever the loop did.
        /// </summary>
        private void SelectNone()
        {
            foreach (var entity in ActiveDrawing.TempEntities.ToList())
            {
                DeselectEntity(entity);
            }

            HighlightSelectableEntities();
            this.ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Base hook; passing null for both skip lists draws every candidate.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
            HighlightSelectableEntities(null, null);
        }

        protected override void OnZoomChanged(object? sender, double newZoomFactor)
        {
            // Base zoom handling runs first; then every LinearPath in TempEntities is re-weighted
            // for the new zoom.
            base.OnZoomChanged(sender, newZoomFactor);
            this.RefreshAlternateSelectionLineWeights();
        }

        private void RefreshAlternateSelectionLineWeights()
        {
            // Returns quietly when no drawing is attached, whereas the highlight methods throw.
            if (this.ActiveDrawing?.TempEntities == null) return;
            var zoomFactor = this.ActiveDrawing.CurrentZoomFactor;

            foreach (Entity entity in this.ActiveDrawing.TempEntities)
            {
                if (entity is LinearPath path)
                {
                    // Every path gets the base-2.0 weight, including entrance verticals first
                    // drawn at 5 and picked paths.
                    var lineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor, false);
                    path.LineWeight = (float)lineWeight;
                }
            }
        }

        /// <summary>
        /// Adds paths for verticals whose Assembly.Name equals the input's, skipping those with no
        /// Region or Assembly. It does not clear TempEntities, so the caller does that first; an
        /// input with no Assembly draws nothing.
        /// </summary>
        public void HighlightSameTypeVerticals(MetaVertical input)
        {
            if (this.ElevationMetadata == null) throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");
            if (this.ActiveDrawing == null) throw new InvalidOperationException(ActiveDrawingNotSetError);
            
            var shouldShowEntranceOptions = true;
            foreach (var vertical in this.ElevationMetadata.Verticals)
            {
                if (vertical.Region != null && vertical.Assembly != null && input.Assembly != null && vertical.Assembly.Name == input.Assembly.Name)
                {
                    var path = new LinearPath(vertical.Region.GetOutline());
                    path.Regen(0.01);

                    if (vertical.Entrance == null && path != null)
                    {
                        this.ActiveDrawing.TempEntities.Add(path);
                        path.EntityData = new EntityDataWrapper()
                        {
                            Metadata = vertical,
                            Type = this.GetType().Name
                        };
                        var zoomFactor = this.ActiveDrawing.CurrentZoomFactor;
                        var lineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor, false);
                        path.LineWeight = (float)lineWeight;
                        path.Color = this.EraseColor;
                        // Reference comparison: only the exact input object is marked selected and
                        // given SelectionColor.
                        if (vertical == input)
                        {
                            path.Selected = true;
                            path.Color = SelectionColor;
                        }
                    }
                    // Here entrance verticals get the adaptive weight rather than the fixed 5 used
                    // by HighlightVerticals.
                    if (vertical.Entrance != null && shouldShowEntranceOptions)
                    {

                        this.ActiveDrawing.TempEntities.Add(path);
                        path.EntityData = new EntityDataWrapper()
                        {
                            Metadata = vertical,
                            Type = this.GetType().Name
                        };
                        var zoomFactor = this.ActiveDrawing.CurrentZoomFactor;
                        var lineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor, false);
                        path.LineWeight = (float)lineWeight;
                        path.Color = this.EraseColor;
                        if (vertical == input)
                        {
                            path.Selected = true;
                            path.Color = SelectionColor;
                        }
                    }
                }
            }
            // Base RedrawHighlights runs once all paths are in place, and then Invalidate
            // repaints.
            this.RedrawHighlights();
            this.ActiveDrawing.Invalidate();
        }
        /// <summary>
        /// Draws one path per group whose drawn horizontal has the input's assembly name, marking
        /// the input's own path as selected.
        /// </summary>
        public void HighlightSameTypeHorizontals(MetaHorizontal input)
        {
            if (this.ActiveDrawing == null)
                throw new InvalidOperationException(ActiveDrawingNotSetError);

            if (ElevationMetadata == null) throw new InvalidOperationException("ElevationMetadata not set. It must be set before highlighting.");

            HashSet<string?> horizontalGroups = new();

            foreach (var panel in this.ElevationMetadata.Panels)
            {
                foreach (var horizontal in panel.Horizontals)
                {
                    // Horizontals without a group id or BackMemberRun are passed over without
                    // claiming their group, so a later member of that group can still represent
                    // it.
                    if (horizontal.HorizontalGroupId != null && horizontal.BackMemberRun != null && !horizontalGroups.Contains(horizontal.HorizontalGroupId))
                    {
                        horizontalGroups.Add(horizontal.HorizontalGroupId);
                        if (horizontal.Assembly.Name == input.Assembly.Name)
                        {
                            var path = new LinearPath(horizontal.BackMemberRun.GetOutline());
                            path.Regen(0.01);
                            this.ActiveDrawing.TempEntities.Add(path);

                            path.EntityData = new EntityDataWrapper()
                            {
                                Metadata = horizontal,
                                Type = this.GetType().Name
                            };
                            var zoomFactor = this.ActiveDrawing.CurrentZoomFactor;
                            var lineWeight = CalculateAdaptiveLineWeight(2.0, zoomFactor, false);
                            path.LineWeight = (float)lineWeight;
                            path.Color = this.EraseColor;
                            // Only the group's drawn horizontal is compared with input, by
                            // reference, so the selected mark appears only when input is that
                            // horizontal.
                            if (horizontal == input)
                            {
                                path.Selected = true;
                                path.Color = SelectionColor;
                            }
                        }
                    }
                }
            }
            this.RedrawHighlights();
            this.ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Removes every unselected temporary entity but requests no repaint, so the caller must
        /// invalidate the drawing to show the change.
        /// </summary>
        public virtual void RemoveNonSelectedHighlightedEntities() {
            if (this.ActiveDrawing == null)
                throw new InvalidOperationException(ActiveDrawingNotSetError);

            List<Entity> entitiesToRemove = new List<Entity>();
            foreach (Entity entity in this.ActiveDrawing.TempEntities) {
                if (entity.Selected == false) {
                    entitiesToRemove.Add(entity);
                }
            }
            // Removal happens in a second pass because removing from TempEntities while
            // enumerating it would break the enumerator.
            foreach (Entity entity in entitiesToRemove) {
                this.ActiveDrawing.TempEntities.Remove(entity);
            }
        }
    }
}
