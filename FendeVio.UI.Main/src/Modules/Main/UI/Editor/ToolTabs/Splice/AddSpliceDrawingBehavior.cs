/*
 * A drawing behavior that subscribes the inherited OnMouseDown handler to the viewport on attach
 * and unsubscribes it on detach, with empty highlight and selection hooks. On detach it clears the
 * viewport's entire TempEntities list, not only entities it added, then repaints and drops the
 * viewport reference.
 */
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice
{
    public class AddSpliceDrawingBehavior : DrawingSelectionBehavior
    {
        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            ActiveDrawing = activeDrawing;

            if (activeDrawing == null)
                return;

            ActiveDrawing.Selection.Color = Color.Green;

            ActiveDrawing.MouseDown += OnMouseDown;

            HighlightSelectableEntities();
        }

        public override void OnDetached()
        {
            if (ActiveDrawing == null)
                return;

            ActiveDrawing.MouseDown -= OnMouseDown;

            ActiveDrawing.TempEntities.Clear();
            ActiveDrawing.Invalidate();

            ActiveDrawing = null;
        }

        public override void HighlightSelectableEntities()
        {
        }

        protected override void OnEntityDeselected(Entity entity)
        {
        }

        protected override void OnEntitySelected(Entity entity)
        {
        }
    }
}
