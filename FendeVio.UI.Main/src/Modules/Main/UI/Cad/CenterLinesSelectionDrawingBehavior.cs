/*
 * Puts heavy white copies of the drawing's vertical-line paths into the temporary overlay so they
 * can be picked. It leaves out vertical 0 and the highest-numbered vertical. OnAttached hooks
 * mouse-down and builds the overlay, and OnDetached unhooks it.
 */
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// Highlights the vertical lines of the drawing for selection, leaving out vertical 0 and the last vertical.
    /// </summary>
    public class CenterLinesSelectionDrawingBehavior : DrawingSelectionBehavior
    {
        public override void HighlightSelectableEntities()
        {
            ActiveDrawing.TempEntities.Clear();

            // Only vertical lines drawn as LinearPath count; if the drawing has none, nothing is
            // highlighted.
            var entities = (from verticalEntity in ActiveDrawing.Entities
                            where verticalEntity.EntityData is MetaVertical && verticalEntity is LinearPath
                            select verticalEntity.EntityData as MetaVertical).ToList();
            // DefaultIfEmpty makes Max return the type's default instead of throwing when there
            // are no verticals; e.g. verticals 0, 1, 2 and 3 give a maximum of 3, so only 1 and 2
            // are highlighted.
            var maxRowIndex = entities.Select(x => x.VerticalNumber).DefaultIfEmpty().Max();

            foreach (var entity in ActiveDrawing.Entities)
            {
                if (entity.EntityData is MetaVertical && entity is LinearPath && ((MetaVertical)entity.EntityData).VerticalNumber != 0 && ((MetaVertical)entity.EntityData).VerticalNumber != maxRowIndex)
                {
                    // The clone goes into TempEntities so the real entity is left untouched; the
                    // wrapper keeps the source metadata and this behavior's type name so overlay
                    // copies can be told apart.
                    var newEntity = (LinearPath)entity.Clone();

                    newEntity.EntityData = new EntityDataWrapper()
                    {
                        Metadata = entity.EntityData,
                        Type = GetType().Name
                    };

                    newEntity.Regen(0.01);
                    ActiveDrawing.TempEntities.Add(newEntity);
                    newEntity.LineWeight = 5;
                    newEntity.Color = Color.White;
                }
            }
            // Redraws the viewport so the rebuilt overlay appears.
            ActiveDrawing.Invalidate();
        }

        public override void OnAttached(DrawingViewportLayout activeDrawing)
        {
            base.OnAttached(activeDrawing);

            if (activeDrawing == null)
                return;

            // The handler is hooked only once a drawing is attached; OnDetached removes the same
            // handler.
            ActiveDrawing.MouseDown += OnMouseDown;

            HighlightSelectableEntities();
        }

        public override void OnDetached()
        {
            if (ActiveDrawing == null)
                return;

            // Unhooks before calling the base, the reverse of the order used in OnAttached.
            ActiveDrawing.MouseDown -= OnMouseDown;
            base.OnDetached();
        }
        /// <summary>
        /// Selection and deselection have no effect in this behavior.
        /// </summary>
        protected override void OnEntityDeselected(Entity entity)
        {
        }
        protected override void OnEntitySelected(Entity entity)
        {
        }
    }
}
