using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    /// <summary>
    /// Vertical selection for panel insertion that allows only one selected vertical at a time.
    /// </summary>
    public class InsertPanelVerticalSelectionBehavior : VerticalSelectionDrawingBehavior
    {
        public InsertPanelVerticalSelectionBehavior()
        {
            // Starts with no drawing buttons.
            DrawingButtons = new List<DrawingSelectionButton>();
        }

        /// <summary>
        /// Override OnEntitySelected to ensure only one entity can be selected at a time
        /// </summary>
        protected override void OnEntitySelected(Entity entity)
        {
            // First, deselect the other selected temporary entities
            if (ActiveDrawing != null)
            {
                // Get all entities from the TempEntities collection
                var allEntities = ActiveDrawing.TempEntities;
                
                // Deselect every entity that's currently selected
                foreach (var tempEntity in allEntities)
                {
                    // The entity being selected is skipped, so reselecting it does not clear it
                    // before base selection runs.
                    if (tempEntity != entity && tempEntity.Selected)
                    {
                        tempEntity.Selected = false;
                        // Deselected entities are also recoloured white, since clearing Selected
                        // alone leaves the highlight colour on them.
                        tempEntity.Color = Color.White;
                    }
                }
            }
            
            // Now call the base implementation to select the new entity
            base.OnEntitySelected(entity);
        }
    }
}
