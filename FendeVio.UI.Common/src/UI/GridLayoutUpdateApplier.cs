using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// Pure data transformation on a saved grid layout — no Telerik, no file
    /// I/O. No column can be dropped or duplicated on this path, so nothing
    /// silently disappears from a user's saved layout.
    /// </summary>
    public static class GridLayoutUpdateApplier
    {
        /// <summary>
        /// Folds in the catalog's latest entry if it is newer than
        /// layout.AppliedUpdateVersion and advances the stamp. Returns true if
        /// anything changed, so the caller writes once.
        /// </summary>
        public static bool ApplyPending(GridLayoutService.GridLayout layout, IGridLayoutUpdateCatalog catalog, string gridKey)
        {
            var latest = catalog.GetLatestFor(gridKey);
            // A null stamp compares false against any version, so layouts saved before stamping
            // receive the latest update.
            if (latest == null || layout.AppliedUpdateVersion >= latest.UpdateVersion)
            {
                return false;
            }

            Apply(layout, latest);

            // Advancing the stamp even when Apply returned early keeps a move whose anchor is
            // missing from being retried on every load.
            layout.AppliedUpdateVersion = latest.UpdateVersion;
            return true;
        }

        /// <summary>
        /// Stamps a layout with the catalog's current latest version for
        /// gridKey without applying (or looking at) any individual update.
        /// Used when saving a freshly captured layout.
        /// </summary>
        public static void StampCurrent(GridLayoutService.GridLayout layout, IGridLayoutUpdateCatalog catalog, string gridKey)
        {
            layout.AppliedUpdateVersion = catalog.GetLatestVersionFor(gridKey);
        }

        public static void Apply(GridLayoutService.GridLayout layout, GridLayoutUpdate update)
        {
            // A layout deserialized from an older or hand-edited file may have
            // no column list — guard rather than throw mid-load.
            if (layout.Columns == null)
            {
                layout.Columns = new List<GridLayoutService.GridColumnLayout>();
            }

            if (string.IsNullOrWhiteSpace(update.ColumnUniqueName) || string.IsNullOrWhiteSpace(update.AfterUniqueName))
            {
                return;
            }

            // Positions are taken from DisplayIndex, not from list order, because saved lists
            // follow the grid's collection order.
            var ordered = layout.Columns.OrderBy(column => column.DisplayIndex).ToList();

            var moved = ordered.FirstOrDefault(column => string.Equals(column.Name, update.ColumnUniqueName, StringComparison.OrdinalIgnoreCase));
            if (moved != null)
            {
                ordered.Remove(moved);
            }
            else
            {
                // A column missing from the saved layout is added visible, so a column new since
                // the last save appears at its intended place.
                moved = new GridLayoutService.GridColumnLayout
                {
                    Name = update.ColumnUniqueName,
                    IsVisible = true,
                    // 0 = "let the grid decide" — SetColumnLayout already
                    // treats any value <= 1 as "don't set a fixed width."
                    Width = 0
                };
            }

            var insertIndex = ordered.FindIndex(column => string.Equals(column.Name, update.AfterUniqueName, StringComparison.OrdinalIgnoreCase));
            // Without the anchor column nothing is inserted; an existing moved column is still in
            // the original list, so it is not lost.
            if (insertIndex < 0)
            {
                return;
            }

            ordered.Insert(insertIndex + 1, moved);

            // Indexes are renumbered 0..n-1. Example: order A, Description, B with Handing moved
            // gives Description 1, Handing 2, B 3.
            for (int i = 0; i < ordered.Count; i++)
            {
                ordered[i].DisplayIndex = i;
            }

            layout.Columns = ordered;
        }
    }
}
