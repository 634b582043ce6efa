using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// The compiled-in list of layout-default changes. Edit
    /// <see cref="COMPILED_UPDATES"/> below (and only that) to ship a change.
    /// An update only moves an existing column.
    /// </summary>
    public class GridLayoutUpdateCatalog : IGridLayoutUpdateCatalog
    {
        /// <summary>
        /// <para>Authoring rule: to record a change, APPEND a new
        /// GridLayoutUpdate with the next UpdateVersion for that GridKey. Never
        /// edit or delete an existing entry — GridLayoutUpdateApplier applies
        /// an update only when its version is greater than the layout
        /// file's stored AppliedUpdateVersion, so an entry rewritten in place
        /// would be silently skipped on every machine that had already
        /// advanced past it.</para>
        ///
        /// <para>Only the latest entry per GridKey is applied. AfterUniqueName
        /// must name a column present in the saved layout; otherwise the
        /// update leaves the layout unchanged.</para>
        /// </summary>
        private static readonly IReadOnlyList<GridLayoutUpdate> COMPILED_UPDATES = new[]
        {
            new GridLayoutUpdate
            {
                GridKey = "EntrancesListView",
                UpdateVersion = 1,
                ColumnUniqueName = "Handing",
                AfterUniqueName = "Description",
                Reason = "Place the Handing column immediately after Description for existing saved layouts"
            },
            new GridLayoutUpdate
            {
                GridKey = "DoorLeavesPickerView",
                UpdateVersion = 1,
                ColumnUniqueName = "Handing",
                AfterUniqueName = "Description",
                Reason = "Place the Handing column immediately after Description for existing saved layouts"
            },
            new GridLayoutUpdate
            {
                GridKey = "DoorFramesPickerView",
                UpdateVersion = 1,
                ColumnUniqueName = "Handing",
                AfterUniqueName = "Description",
                Reason = "Place the Handing column immediately after Description for existing saved layouts"
            },
            // The Parts picker's pin column is "IsPinned" (its header is a
            // pin glyph, not literally "Pin").
            new GridLayoutUpdate
            {
                GridKey = "PartsPickerView",
                UpdateVersion = 1,
                ColumnUniqueName = "Thumbnail",
                AfterUniqueName = "IsPinned",
                Reason = "Place the Thumbnail column immediately after Pin (before Part #) for existing saved layouts"
            },
        };

        private readonly Dictionary<string, GridLayoutUpdate> _latestByGridKey;

        public GridLayoutUpdateCatalog()
            : this(COMPILED_UPDATES)
        {
        }

        internal GridLayoutUpdateCatalog(IEnumerable<GridLayoutUpdate> updates)
        {
            // Entries without a GridKey are dropped before indexing so they cannot form a group.
            _latestByGridKey = BuildIndex(Sanitize(updates));
        }

        public GridLayoutUpdate GetLatestFor(string gridKey)
        {
            if (string.IsNullOrWhiteSpace(gridKey))
            {
                return null;
            }

            if (!_latestByGridKey.TryGetValue(gridKey, out var latest))
            {
                return null;
            }

            return latest;
        }

        public int? GetLatestVersionFor(string gridKey)
        {
            return GetLatestFor(gridKey)?.UpdateVersion;
        }

        private static IReadOnlyList<GridLayoutUpdate> Sanitize(IEnumerable<GridLayoutUpdate> updates)
        {
            IReadOnlyList<GridLayoutUpdate> sanitized = updates?
                .Where(update => !string.IsNullOrWhiteSpace(update?.GridKey))
                .ToList();

            return sanitized ?? Array.Empty<GridLayoutUpdate>();
        }

        private static Dictionary<string, GridLayoutUpdate> BuildIndex(IReadOnlyList<GridLayoutUpdate> updates)
        {
            // Keys match case-insensitively, and the highest UpdateVersion wins; with equal
            // versions the earlier listed entry is kept.
            return updates
                .GroupBy(update => update.GridKey, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.Key,
                    group => group.OrderByDescending(update => update.UpdateVersion).First(),
                    StringComparer.OrdinalIgnoreCase);
        }
    }
}
