/*
 * Lets the user choose a range of elevation panels for an entrance by picking up to two end panels
 * in the drawing. HighlightSelectableEntities rebuilds the temporary entities as one outline per
 * panel and indexes them by panel number in entitiesByPanelNumber. DrawOverlay adds a preview
 * clone under the mouse and colours the panels between an already chosen end and the hovered
 * panel. OnEntitySelected fills the first end slot and then the second; once both are set,
 * outlines outside the range are dropped and those inside are coloured and made unselectable.
 * SelectPanels applies a selection from outside, and SelectedEntitiesChanged reports changes, with
 * a flag that stops the two from feeding back into each other.
 */
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Entrances
{
   public class SelectEntrancePanelBehavior : DrawingSelectionBehavior
   {
      private DelegateCommand _removeAllCommand;
      /// <summary>
      /// Outline entity of the first chosen end; SelectedPanel holds its MetaPanel, and
      /// SecondSelectedEntity and SecondSelectedPanel hold the other end.
      /// </summary>
      private Entity SelectedEntity { get; set; }
      public List<MetaPanel> SelectedPanels;

      public ObservableCollection<int> SelectedPanelNumbers;

      public MetaPanel SelectedPanel { get; set; }
      private Entity SecondSelectedEntity { get; set; }
      public MetaPanel SecondSelectedPanel { get; set; }

      /// <summary>
      /// Holds only panels that received an outline. Zero-width panels are left out, and so are
      /// panels already covered by an entrance unless that is allowed, so a lookup by number can
      /// miss.
      /// </summary>
      private Dictionary<int, Entity> entitiesByPanelNumber;
      /// <summary>
      /// True while SelectedEntitiesChanged is being raised, so a handler that calls SelectPanels
      /// back is ignored.
      /// </summary>
      private bool _ignoreSelectPanels;
      /// <summary>
      /// When false, panels that lie inside an entrance command's range and already have an
      /// Entrance are not offered for selection.
      /// </summary>
      private bool _allowEntrancePanelsToBeSelected;
      private readonly ElevationWrapper _elevation;

      public SelectEntrancePanelBehavior(ElevationWrapper elevation, bool allowEntrancePanelsToBeSelected = false)
      {
         _elevation = elevation;
         _allowEntrancePanelsToBeSelected = allowEntrancePanelsToBeSelected;
         DrawingButtons = new List<DrawingSelectionButton>();
         SelectedPanelNumbers = new ObservableCollection<int>();

         // The single "Deselect" button runs SelectNone through RemoveAllCommand.
         DrawingButtons.Add(new DrawingSelectionButton("Deselect", RemoveAllCommand));
      }

      public DelegateCommand RemoveAllCommand
      {
         get
         {
            // Created on first access and reused afterwards, so the button and any other caller
            // share one command instance.
            return _removeAllCommand ?? (_removeAllCommand = new DelegateCommand(SelectNone));
         }
      }

      public event EventHandler<EventArgs> SelectedEntitiesChanged;


      public bool IsInitializing { get; set; }

      /// <summary>
      /// Runs as the mouse moves. It finds the first panel outline whose region contains the mouse
      /// point, allowing a zoom-dependent buffer, and replaces the preview with a clone of that
      /// outline. When nothing is under the mouse, the preview is removed.
      /// </summary>
      public override void DrawOverlay(RenderContextBase renderContext, Point mouseScreenLocation,
         Point3D mouseWorldLocation)
      {
         if (ActiveDrawing == null)
            return;

         bool matchFound = false;

         double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
         double adaptiveSelectionBuffer = CalculateAdaptiveSelectionBuffer(currentZoomFactor);

         foreach (var entity in ActiveDrawing.TempEntities)
         {
            if (entity is LinearPath)
            {
               // The preview is also a LinearPath in TempEntities, so it is skipped to keep it
               // from matching itself.
               if (PreviewEntity == null || entity != PreviewEntity)
               {
                  // A Region is built from the outline curve so the containment test can use the
                  // buffered point check.
                  var panelRegion = new devDept.Eyeshot.Entities.Region(entity as ICurve);
                  if (IsPointInsideWithBuffer(panelRegion, mouseWorldLocation, adaptiveSelectionBuffer))
                  {
                     matchFound = true;

                     if (MatchingEntity == null || MatchingEntity != entity)
                     {
                        // An outline whose XY vertices equal those of the current match counts as
                        // the same panel, so the preview is not rebuilt while the mouse stays on
                        // one panel.
                        bool same = false;
                        if (MatchingEntity != null &&
                            MatchingEntity.Vertices.Count() == entity.Vertices.Count())
                        {
                           same = true;
                           for (int i = 0; i < MatchingEntity.Vertices.Count(); i++)
                              if (MatchingEntity.Vertices[i].X != entity.Vertices[i].X ||
                                  MatchingEntity.Vertices[i].Y != entity.Vertices[i].Y)
                                 same = false;
                        }

                        if (!same)
                        {
                           MatchingEntity = entity;

                           // The old preview is removed before a new one is made, so at most one
                           // preview exists at a time.
                           ActiveDrawing.TempEntities.Remove(PreviewEntity);

                           PreviewEntity = null;
                           LinearPath region = entity.Clone() as LinearPath;
                           // An outline that is already selected is previewed in
                           // PreviewEraseColor; an unselected one is previewed in
                           // PreviewSelectionColor.
                           if (entity.Selected)
                              region.Color = PreviewEraseColor;
                           else
                           {
                              region.Color = PreviewSelectionColor;
                              var panel = entity.EntityData as MetaPanel;

                              // if entity index is greater
                              if (SelectedPanel != null && panel != null && Math.Abs(panel.Number - SelectedPanel.Number) > 1)
                                 foreach (var item in entitiesByPanelNumber.Values)
                                 {
                                    var otherPanel = item.EntityData as MetaPanel;
                                    if (otherPanel != null)
                                    {

                                       if (SelectedPanel.Number < panel.Number && otherPanel.Number < panel.Number &&
                                           otherPanel.Number > SelectedPanel.Number)
                                          item.Color = PreviewSelectionColor;
                                       else if (SelectedPanel.Number > panel.Number &&
                                                otherPanel.Number > panel.Number &&
                                                otherPanel.Number < SelectedPanel.Number)
                                          item.Color = PreviewSelectionColor;
                                       else if (SelectedPanel.Number != otherPanel.Number && panel.Number != otherPanel.Number)
                                          item.Color = EraseColor;
                                    }
                                 }
                              else if (SecondSelectedPanel != null && panel != null && Math.Abs(panel.Number - SecondSelectedPanel.Number) > 1)
                                 foreach (Entity item in entitiesByPanelNumber.Values)
                                 {
                                    var otherPanel = item.EntityData as MetaPanel;
                                    if (otherPanel != null)
                                    {
                                       // if entity index is greater
                                       if (SecondSelectedPanel.Number < panel.Number &&
                                           otherPanel.Number < panel.Number && otherPanel.Number > SecondSelectedPanel.Number)
                                          item.Color = PreviewSelectionColor;
                                       // if entity index is less 
                                       else if (SecondSelectedPanel.Number > panel.Number &&
                                                otherPanel.Number > panel.Number &&
                                                otherPanel.Number < SecondSelectedPanel.Number)
                                          item.Color = PreviewSelectionColor;
                                       else if (SecondSelectedPanel.Number != otherPanel.Number && panel.Number != otherPanel.Number)
                                          item.Color = EraseColor;
                                    }
                                 }
                           }

                           // The preview carries a wrapper tagged with this behaviour's type name
                           // instead of a MetaPanel, so code that reads EntityData as MetaPanel
                           // skips it.
                           region.EntityData = new EntityDataWrapper()
                           {
                              Type = GetType().Name
                           };

                           // Use adaptive line weight for preview entities
                           double adaptivePreviewLineWeight = CalculateAdaptiveLineWeight(3, currentZoomFactor, true);
                           region.LineWeight = (float)adaptivePreviewLineWeight;
                           region.Regen(0.01);

                           PreviewEntity = region;

                           ActiveDrawing.TempEntities.Add(PreviewEntity);

                           // Stops after one preview is built, since TempEntities has just changed
                           // and its enumeration must not go on.
                           break;
                        }
                     }
                  }
               }
            }


         }


         if (!matchFound)
         {
            ActiveDrawing.TempEntities.Remove(PreviewEntity);

            MatchingEntity = null;
            PreviewEntity = null;
         }

      }


      /// <summary>
      /// Rebuilds all panel outlines from scratch. It clears every temporary entity, including the
      /// preview and any kept selection entities, then adds one outline per positive-width panel in
      /// EraseColor with a zoom-adjusted weight of 2. ActiveDrawing and ElevationMetadata must
      /// already be set.
      /// </summary>
      public override void HighlightSelectableEntities()
      {


         entitiesByPanelNumber = new Dictionary<int, Entity>();

         ActiveDrawing.TempEntities.Clear();

         var entranceCommands = _elevation.ElevationCommands.OfType<EntranceCommand>();

         foreach (var panel in ElevationMetadata.Panels)
         {
            if (panel.Width <= 0)
               continue;

            var pathEntity = new LinearPath(panel.Region.GetOutline());
            pathEntity.Regen(0.01);

            // A panel counts as having an entrance when any entrance command's StartPanel to
            // EndPanel range includes its number, inclusive at both ends; a command from 3 to 5
            // covers panels 3, 4 and 5.
            bool hasEntrance =
               entranceCommands.Any(
                  e =>
                     e.StartPanel <= panel.Number && e.EndPanel >= panel.Number);

            if (pathEntity != null)
            {
               if (!_allowEntrancePanelsToBeSelected && hasEntrance && panel.Entrance != null)
                  continue;

               ActiveDrawing.TempEntities.Add(pathEntity);

               pathEntity.EntityData = panel;
               
               // Set initial line weight (will be adjusted for zoom in RefreshEntrancePanelLineWeights)
               double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
               double adaptiveLineWeight = CalculateAdaptiveLineWeight(2, currentZoomFactor, false);
               pathEntity.LineWeight = (float)adaptiveLineWeight;
               pathEntity.Color = EraseColor;
            }

            // Dictionary.Add throws on a repeated key, so panel numbers must be unique within the
            // metadata.
            entitiesByPanelNumber.Add(panel.Number, pathEntity);
         }

         ActiveDrawing.Invalidate();
      }


      public override void OnAttached(DrawingViewportLayout activeDrawing)
      {
         base.OnAttached(activeDrawing);
      }

      /// <summary>
      /// With both ends chosen, trims the outlines to the range. Panels at or below the lower end
      /// and at or above the upper end are removed from the drawing and the dictionary, and those
      /// strictly between are coloured PreviewSelectionColor and made unselectable. With ends 3 and
      /// 7, panels 1–3 and 7 onward are removed, 4–6 stay highlighted, and the two end entities are
      /// then added back.
      /// </summary>
      private void RemoveHighlightOnEntities()
      {
         if (SelectedPanel == null || SecondSelectedPanel == null || ActiveDrawing == null)
            return;

				List<int> removeKeys = new List<int>();

            foreach (var entity in entitiesByPanelNumber.Values)
            {
               var panel = entity.EntityData as MetaPanel;
               if (panel != null && panel.Number <= SelectedPanel.Number && panel.Number <= SecondSelectedPanel.Number)
               {
                  ActiveDrawing.TempEntities.Remove(entity);
                  removeKeys.Add(panel.Number);
               }
               else
               {
                  var lowPanel = entity.EntityData as MetaPanel;
                  if (lowPanel != null && lowPanel.Number >= SelectedPanel.Number &&
                      lowPanel.Number >= SecondSelectedPanel.Number)
                  {
                     ActiveDrawing.TempEntities.Remove(entity);
                     removeKeys.Add(lowPanel.Number);
                  }
                  else
                  {
                     // Use adaptive line weight for selectable entities too
                     double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
                     double adaptiveLineWeight = CalculateAdaptiveLineWeight(2, currentZoomFactor, false);
                     entity.LineWeight = (float)adaptiveLineWeight;
                     entity.Color = PreviewSelectionColor;
                     entity.Selectable = false;
                  }
               }
            }

				// Keys are removed after the loop because changing the dictionary while
				// enumerating its Values would throw.
				foreach (var key in removeKeys)
				{
					entitiesByPanelNumber.Remove(key);
				}


            ActiveDrawing.TempEntities.Add(SelectedEntity);
            ActiveDrawing.TempEntities.Add(SecondSelectedEntity);


      }

      /// <summary>
      /// Clearing one end rebuilds every outline and then puts the remaining end's entity back in
      /// place of its fresh outline, so its selection colour survives; the dictionary entry is
      /// pointed at the kept entity. Any entity other than SelectedEntity is treated as the second
      /// end, including plain outlines passed in by SelectNone.
      /// </summary>
      protected override void OnEntityDeselected(Entity entity)
      {
         if (ActiveDrawing == null)
            return;

         if (entity == SelectedEntity)
         {
            SelectedEntity = null;
            SelectedPanel = null;
            HighlightSelectableEntities();
            if (SecondSelectedEntity != null)
            {
               ActiveDrawing.TempEntities.Remove(entitiesByPanelNumber[(SecondSelectedPanel).Number]);

               ActiveDrawing.TempEntities.Add(SecondSelectedEntity);
               entitiesByPanelNumber[(SecondSelectedPanel).Number] = SecondSelectedEntity;
            }
         }
         else
         {
            SecondSelectedEntity = null;
            SecondSelectedPanel = null;
            HighlightSelectableEntities();
            if (SelectedEntity != null)
            {
               ActiveDrawing.TempEntities.Remove(entitiesByPanelNumber[(SelectedPanel).Number]);

               ActiveDrawing.TempEntities.Add(SelectedEntity);
               if (SecondSelectedEntity != null)
               {
                  ActiveDrawing.TempEntities.Remove(entitiesByPanelNumber[(SecondSelectedPanel).Number]);
                  ActiveDrawing.TempEntities.Add(SecondSelectedEntity);
                  entitiesByPanelNumber[(SecondSelectedPanel).Number] = SecondSelectedEntity;
               }

            }

         }

         OnSelectedEntitiesChanged();
      }
      protected override void OnZoomChanged(object sender, double newZoomFactor)
      {
         // Call base implementation first
         base.OnZoomChanged(sender, newZoomFactor);
         
         // Adjust panel line weights based on new zoom factor
         RefreshEntrancePanelLineWeights();
      }
      
      /// <summary>
      /// Gives every LinearPath in TempEntities a weight from a base of 3 for the preview or 2
      /// otherwise, scaled for the current zoom, matching the weights used when the entities were
      /// created.
      /// </summary>
      private void RefreshEntrancePanelLineWeights()
      {
         if (ActiveDrawing?.TempEntities == null)
            return;
            
         double currentZoomFactor = ActiveDrawing.CurrentZoomFactor;
         
         // Update line weights for all panel entities
         foreach (var entity in ActiveDrawing.TempEntities)
         {
            if (entity is LinearPath linearPath)
            {
               bool isPreview = (entity == PreviewEntity);
               double baseLineWeight = isPreview ? 3 : 2;
               
               double adaptiveLineWeight = CalculateAdaptiveLineWeight(baseLineWeight, currentZoomFactor, isPreview);
               linearPath.LineWeight = (float)adaptiveLineWeight;
            }
         }
      }

      private void OnSelectedEntitiesChanged()
      {
         // The flag is set and cleared in try/finally, so it is reset even if a handler throws.
         _ignoreSelectPanels = true;
         try
         {
            if (SelectedEntitiesChanged != null)
               SelectedEntitiesChanged(this, new EventArgs());

         }
         finally
         {
            _ignoreSelectPanels = false;
         }
      }

      /// <summary>
      /// Fills the first empty end slot with the clicked panel. When both slots are already full,
      /// neither slot changes, but range trimming is applied again and the change event is still
      /// raised.
      /// </summary>
      protected override void OnEntitySelected(Entity entity)
      {
         var panel = entity.EntityData as MetaPanel;
         if (panel != null)
         {
            if (SelectedPanel == null)
            {
               SelectedEntity = entity;
               SelectedPanel = panel;

               entity.Color = SelectionColor;


               // Removes the preview drawn over the clicked outline.
               ActiveDrawing.TempEntities.Remove(PreviewEntity);
            }
            else if (SecondSelectedPanel == null)
            {
               SecondSelectedEntity = entity;

               SecondSelectedPanel = panel;
               entity.Color = SelectionColor;
            }

            if (SelectedPanel != null && SecondSelectedPanel != null)
            {
               RemoveHighlightOnEntities();
               HighlightBetweenPanels();
            }

            OnSelectedEntitiesChanged();

            ActiveDrawing.Invalidate();
         }
      }

      private void HighlightBetweenPanels()
      {
         foreach (var panel in ElevationMetadata.Panels)
         {
         }
      }

      /// <summary>
      /// Applies a selection given as panel numbers. Null or empty clears both ends; otherwise the
      /// outlines are rebuilt, the panel numbered panelNumbers[0] becomes the first end, and a
      /// second number larger than the first makes that panel the second end and trims the range.
      /// With outlines in ascending panel order, {4, 8} selects 4 and 8 and highlights 5–7, while
      /// {8, 4} sets only 8 here.
      /// </summary>
      public void SelectPanels(int[] panelNumbers)
      {
         if (_ignoreSelectPanels)
            return;

         if (panelNumbers == null || panelNumbers.Length == 0)
         {
            SelectedPanel = null;
            SelectedEntity = null;
            SecondSelectedPanel = null;
            SecondSelectedEntity = null;
            HighlightSelectableEntities();
            DeselectOtherPanels(null);
            ActiveDrawing.Invalidate();
            return;
         }

         HighlightSelectableEntities();

         foreach (var entity in ActiveDrawing.TempEntities)
         {
            var panel = entity.EntityData as MetaPanel;
            if (panel != null)
            {
               if (panel.Number == panelNumbers[0])
               {
                  SelectedPanel = panel;
                  SelectedEntity = entity;
                  entity.Selected = true;
                  entity.Color = SelectionColor;
                  DeselectOtherPanels(entity);

                  // With a single number, the second end is cleared and the search stops.
                  if (panelNumbers.Length == 1)
                  {
                     SecondSelectedEntity = null;
                     SecondSelectedPanel = null;
                     break;
                  }
               }

               if (panelNumbers.Length > 1)
               {
                  var secondPanel = entity.EntityData as MetaPanel;
                  if (secondPanel != null)
                  {
                     if (secondPanel.Number == panelNumbers[1] &&
                         panelNumbers[1] > panelNumbers[0])
                     {
                        SecondSelectedPanel = secondPanel;
                        SecondSelectedEntity = entity;
                        entity.Selected = true;
                        entity.Color = SelectionColor;
                        RemoveHighlightOnEntities();
                        HighlightBetweenPanels();
                        // Stops the loop because RemoveHighlightOnEntities has just changed
                        // TempEntities, which is being enumerated.
                        break;
                     }
                  }
               }
            }
         }



         ActiveDrawing.Invalidate();
      }

      /// <summary>
      /// Passing null resets every temporary entity, because no entity equals null.
      /// </summary>
      private void DeselectOtherPanels(Entity entity)
      {
         foreach (var item in ActiveDrawing.TempEntities)
         {
            if (item != entity)
            {
               item.Selected = false;
               item.Color = EraseColor;
            }
         }
      }

      private void SelectNone()
      {

         // Iterates a ToList copy because OnEntityDeselected rebuilds TempEntities during the
         // loop.
         foreach (Entity item in ActiveDrawing.TempEntities.ToList()) DeselectEntity(item);

         ActiveDrawing.Invalidate();
      }

      private void DeselectEntity(Entity entity)
      {
         entity.Selected = false;
         entity.Color = EraseColor;

         OnEntityDeselected(entity);
      }
   }
}
