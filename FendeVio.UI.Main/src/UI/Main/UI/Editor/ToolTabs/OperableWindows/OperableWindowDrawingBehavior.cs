/*
 * Shows operable-window candidates as temporary outline paths over the active drawing and turns
 * mouse hover and selection into published lite events. HighlightSelectableEntities rebuilds the
 * outlines from the elevation's lites. DrawOverlay recolours and reweights them on each draw
 * according to whether the mouse is over them, and zoom changes rescale their line weights.
 * Selection changes from the base behaviour are relayed as SelectedLiteEvent messages, while
 * rebuilding, clearing and SelectLites publish LiteSelectionEvent with the current selected lites.
 * All methods share ActiveDrawing.TempEntities, and each outline carries its MetaLite in
 * EntityData so handlers can map an outline back to its lite.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FendeVio.Core;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Processing;
using Point = System.Windows.Point;
using Vector2D = devDept.Geometry.Vector2D;
using Point2D = devDept.Geometry.Point2D;
using devDept.Eyeshot.Entities;
using Point3D = devDept.Geometry.Point3D;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows
{
    /// <summary>
    /// Editor selection behavior for operable window lites
    /// </summary>
    public class OperableWindowDrawingBehavior : DrawingSelectionBehavior
    {
        private DelegateCommand _clearAllSelectedCommand;
        public DelegateCommand ClearAllSelectedCommand => _clearAllSelectedCommand ??= new DelegateCommand(ClearAllSelected);

        /// <summary>
        /// When true, outlines are made for every eligible lite rather than only operable windows,
        /// and the hover and idle colours swap roles. The set of outlined lites only changes when
        /// HighlightSelectableEntities runs again.
        /// </summary>
        public bool IsAddMode { get; set;} = false;

        public OperableWindowDrawingBehavior() : base()
        {
            // The Clear button is added only when the base constructor has created DrawingButtons;
            // otherwise the null-conditional skips it.
            DrawingButtons?.Add(new DrawingSelectionButton("Clear", ClearAllSelectedCommand));
        }

        public override void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(sender, e);
        }

        protected override void OnZoomChanged(object sender, double newZoomFactor)
        {
            base.OnZoomChanged(sender, newZoomFactor);
            
            // Update existing temp entities with adaptive line weights
            RefreshOperableWindowLineWeights();
        }

        /// <summary>
        /// Reapplies adaptive line weights after a zoom change without touching colours. An outline
        /// currently showing a preview colour keeps the heavier 3.0 base weight, and all others use
        /// 2.0.
        /// </summary>
        private void RefreshOperableWindowLineWeights()
        {
            if (ActiveDrawing?.TempEntities == null)
                return;

            var zoom = ActiveDrawing.CurrentZoomFactor;
            
            foreach (Entity tempEntity in ActiveDrawing.TempEntities)
            {
                if (tempEntity is LinearPath linearPath)
                {
                    // Hover state is read from colour alone, so this test holds only while
                    // DrawOverlay gives hovered outlines exactly these two preview colours.
                    var isPreview = tempEntity.Color == PreviewSelectionColor || tempEntity.Color == PreviewEraseColor;
                    var baseWeight = isPreview ? 3.0 : 2.0;
                    var adaptiveWeight = CalculateAdaptiveLineWeight(baseWeight, zoom, isPreview);
                    linearPath.LineWeight = (float)adaptiveWeight;
                }
            }
        }

        /// <summary>
        /// Restyles each outline on every overlay draw. The outline under the mouse, within a
        /// zoom-dependent buffer, gets a preview colour and a 3.0 base weight, and all others get
        /// an idle colour and 2.0. In add mode the hover colour is PreviewSelectionColor and the
        /// idle colour is EraseColor; otherwise the hover colour is PreviewEraseColor and the idle
        /// colour is SelectionColor.
        /// </summary>
        public override void DrawOverlay(devDept.Graphics.RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
        {
            if (ActiveDrawing == null)
                return;

            var zoom = ActiveDrawing.CurrentZoomFactor;
            var selectionBuffer = CalculateAdaptiveSelectionBuffer(zoom);
            
            foreach (Entity tempEntity in ActiveDrawing.TempEntities)
            {
                if (tempEntity is LinearPath linearPath)
                {
                    // A region is built from the outline path so the mouse position can be tested
                    // for containment against the outlined area.
                    devDept.Eyeshot.Entities.Region region = new devDept.Eyeshot.Entities.Region(linearPath);
                    
                    // Use adaptive buffer around mouse position for easier selection
                    if (IsPointInsideWithBuffer(region, mouseWorldLocation, selectionBuffer))
                    {
                        if (IsAddMode)
                        {
                            tempEntity.Color = PreviewSelectionColor;
                        }
                        else
                        {
                            tempEntity.Color = PreviewEraseColor;
                        }
                            
                        // Use thicker line for hover effect with adaptive scaling
                        var hoverWeight = CalculateAdaptiveLineWeight(3.0, zoom, true);
                        linearPath.LineWeight = (float)hoverWeight;
                    }
                    else
                    {
                        // Set consistent color and weight for non-hovered entities
                        if (IsAddMode)
                        {
                            tempEntity.Color = EraseColor;
                        }
                        else
                        {
                            tempEntity.Color = SelectionColor;
                        }
                            
                        var normalWeight = CalculateAdaptiveLineWeight(2.0, zoom, false);
                        linearPath.LineWeight = (float)normalWeight;
                    }
                }
            }
        }
        

        /// <summary>
        /// Rebuilds the outline set from scratch. Old temp entities are dropped and a null
        /// selection is published first, so listeners clear their selection even when the method
        /// then returns because Lites is null.
        /// </summary>
        public override void HighlightSelectableEntities()
        {
            if (ActiveDrawing == null)
                return;

            if (ElevationMetadata == null)
                return;

            ActiveDrawing.TempEntities.Clear();
            
            EventAggregator?.GetEvent<LiteSelectionEvent>()
                .Publish(new LiteSelectionChangedEventArgs(null));

            var lites = ElevationMetadata.Lites;
            
            if (lites == null)
                return;

            foreach (var lite in lites)
            {
                
                // Only rectangular lites that are not door-leaf lites and that have a daylight
                // opening region get an outline; any other lite cannot be picked here.
                if (!lite.IsDoorLeafLite && !lite.IsNonRectangular && lite.DaylightOpeningRegion != null)
                { 
                    // Outside add mode, only lites already flagged IsOperableWindow are outlined;
                    // in add mode every eligible lite is.
                    if (IsAddMode || lite.IsOperableWindow)
                    {
                        var highlightModel = new LinearPath(lite.DaylightOpeningRegion.GetOutline());

                        if (IsAddMode)
                        { 
                            highlightModel.Color = EraseColor;
                        }
                        else
                        {
                            highlightModel.Color = SelectionColor;
                        }
                        
                        // byEntity makes the renderer use this entity's own colour, and with
                        // LineWeightMethod below its own weight, which is what lets DrawOverlay
                        // restyle each outline separately.
                        highlightModel.ColorMethod = colorMethodType.byEntity;
                        
                        var zoom = ActiveDrawing.CurrentZoomFactor;
                        var adaptiveWeight = CalculateAdaptiveLineWeight(2.0, zoom, false);
                        highlightModel.LineWeight = (float)adaptiveWeight;
                        highlightModel.LineWeightMethod = colorMethodType.byEntity;
                    
                        // The lite is stored on the path so selection handlers and SelectLites can
                        // recover it from a picked outline.
                        highlightModel.EntityData = lite;
                        highlightModel.Regen(0.01);

                        ActiveDrawing.TempEntities.Add(highlightModel);
                    }
                }
            }

            ActiveDrawing.Invalidate();
        }

        /// <summary>
        /// Tells listeners to remove the lite behind the deselected outline, passing the drawing's
        /// full entity list with ActOnSingleEntity false.
        /// </summary>
        protected override void OnEntityDeselected(Entity entity)
        {
            EventAggregator?.GetEvent<SelectedLiteEvent>().Publish(new SelectedLiteEventArgs()
            {
                SelectedEntity = entity,
                Entities = ActiveDrawing.Entities,
                ActOnSingleEntity = false,
                Action = SelectedLiteAction.Delete,
            });
        }

        protected override void OnEntitySelected(Entity entity)
        {
            if (ActiveDrawing == null)
                return;

            EventAggregator?.GetEvent<SelectedLiteEvent>().Publish(new SelectedLiteEventArgs()
            {
                SelectedEntity = entity,
                Entities = ActiveDrawing.Entities,
                ActOnSingleEntity = false,
                Action = SelectedLiteAction.Select,
            });
        }

        /// <summary>
        /// Unselects every outline but leaves them on screen, then publishes a null selection so
        /// listeners empty their lite list.
        /// </summary>
        public void ClearAllSelected()
        {
            if (ActiveDrawing == null)
                return;

            ActiveDrawing.TempEntities.ForEach(x => x.Selected = false);
            ActiveDrawing.Invalidate();

            EventAggregator?.GetEvent<LiteSelectionEvent>()
                .Publish(new LiteSelectionChangedEventArgs(null));
        }

        /// <summary>
        /// Selects the lites whose LocationLabel appears in locationLabels by adding new outlines
        /// already marked Selected. Existing temp entities are not cleared, so the published list
        /// holds these lites plus any outline that was already selected.
        /// </summary>
        public void SelectLites(List<string> locationLabels)
        {
            if (ActiveDrawing == null)
                return;

            var itemsToHighlight = ElevationMetadata?.Lites?.Where(x => locationLabels.Contains(x.LocationLabel));

            if (itemsToHighlight == null)
                return;

            foreach (var lite in itemsToHighlight)
            {
                if (!lite.IsDoorLeafLite && !lite.IsNonRectangular && lite.DaylightOpeningRegion != null)
                {
                    var highlightModel = new LinearPath(lite.DaylightOpeningRegion.GetOutline());

                    highlightModel.Selected = true;
                    highlightModel.Color = SelectionColor;
                    highlightModel.ColorMethod = colorMethodType.byEntity;
                    
                    var zoom = ActiveDrawing.CurrentZoomFactor;
                    var adaptiveWeight = CalculateAdaptiveLineWeight(2.0, zoom, false);
                    highlightModel.LineWeight = (float)adaptiveWeight;
                    highlightModel.LineWeightMethod = colorMethodType.byEntity;
                    
                    highlightModel.EntityData = lite;
                    highlightModel.Regen(0.01);
                    
                    ActiveDrawing.TempEntities.Add(highlightModel);
                }
            }

            ActiveDrawing.Invalidate();

            // Gathers every selected temp entity carrying a MetaLite. For example, two newly
            // matched eligible lites plus one outline selected earlier gives three published
            // lites.
            var selectedLites = ActiveDrawing.TempEntities
                .Where(x => x.Selected && x.EntityData is MetaLite)
                .Select(x => x.EntityData)
                .Cast<MetaLite>()
                .ToList();

            EventAggregator?.GetEvent<LiteSelectionEvent>()
                .Publish(new LiteSelectionChangedEventArgs(selectedLites));
        }
    }
}
