/*
 * Indexes a list of versioned form position updates by form key, so callers can ask for the newest
 * update recorded for a form, or just its version number. Construction first drops null entries
 * and entries with a blank key. It then groups the rest case-insensitively and keeps only the
 * highest version for each key. After that, lookups only read the resulting dictionary. The public
 * constructor uses the built-in list, and the internal one accepts any sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.UI.Common.Settings
{
    /// <summary>
    /// A versioned update to a form's remembered position.
    /// </summary>
    public class FormPositionUpdate
    {
        public string FormKey { get; set; }

        public int UpdateVersion { get; set; }

        public FormPositionUpdateMode Mode { get; set; }

        /// <summary>
        /// Why the update was recorded.
        /// </summary>
        public string Reason { get; set; }
    }

    /// <summary>
    /// The compiled-in list of form position updates, indexed by form key to the
    /// latest version.
    /// </summary>
    public class FormPositionUpdateCatalog : IFormPositionUpdateCatalog
    {
        /// <summary>
        /// Built once in the constructor and never changed afterward. Keys compare
        /// ordinal-ignore-case, so "labelmenu" finds the "LabelMenu" entry.
        /// </summary>
        private readonly Dictionary<string, FormPositionUpdate> _latestByFormKey;

        public FormPositionUpdateCatalog()
            : this(COMPILED_UPDATES)
        {
        }

        internal FormPositionUpdateCatalog(IEnumerable<FormPositionUpdate> updates)
        {
            _latestByFormKey = BuildIndex(Sanitize(updates));
        }

        public FormPositionUpdate GetLatestFor(string formKey)
        {
            // A blank or null key can never be in the index, so it returns null without a lookup;
            // TryGetValue would otherwise throw on a null key.
            if (string.IsNullOrWhiteSpace(formKey)) return null;

            return _latestByFormKey.TryGetValue(formKey, out var update) ? update : null;
        }

        public int? GetLatestVersionFor(string formKey)
        {
            // Null when no update is recorded for the key.
            return GetLatestFor(formKey)?.UpdateVersion;
        }

        private static IReadOnlyList<FormPositionUpdate> Sanitize(IEnumerable<FormPositionUpdate> updates)
        {
            // A null sequence gives an empty catalog rather than an exception.
            return (updates ?? new FormPositionUpdate[0])
                .Where(update => !string.IsNullOrWhiteSpace(update?.FormKey))
                .ToList();
        }

        private static Dictionary<string, FormPositionUpdate> BuildIndex(IReadOnlyList<FormPositionUpdate> updates)
        {
            // Example: versions 1 and 3 for "LabelMenu" and version 2 for "labelmenu" fall into
            // one group, and version 3 is kept. With equal versions, the stable OrderByDescending
            // keeps the first one listed. The dictionary key takes the casing of the group's first
            // entry.
            return updates
                .GroupBy(update => update.FormKey, System.StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.Key,
                    group => group.OrderByDescending(update => update.UpdateVersion).First(),
                    System.StringComparer.OrdinalIgnoreCase);
        }

        private static readonly IReadOnlyList<FormPositionUpdate> COMPILED_UPDATES = new List<FormPositionUpdate>
        {
            new FormPositionUpdate
            {
                FormKey = "NewElevationView",
                UpdateVersion = 1,
                Mode = FormPositionUpdateMode.ResetSize,
                Reason = "The PO elevation entrance build flow rework widened the declared default from 520 to 630",
            },
            new FormPositionUpdate
            {
                FormKey = "LabelMenu",
                UpdateVersion = 1,
                Mode = FormPositionUpdateMode.ResetSize,
                Reason = "The label menu rework widened the declared default from 700 to 1200",
            },
        };
    }
}
