using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models
{
    /// <summary>
    /// A three-way merge of two saves of the same framing system document.
    ///
    /// - baseline - the system as it was when this editor opened it.
    /// - mine - the system after this editor's own work on top of that baseline.
    /// - latest - what is in the database now, possibly saved by somebody else meanwhile.
    ///
    /// Objects are merged property by property. Arrays whose items all carry a distinct
    /// identity are merged item by item, matched by that identity; any other conflicting
    /// value falls back to mine.
    ///
    /// Where the other editor removed an item that this editor edited, or the other way
    /// round, the edit wins.
    /// </summary>
    public static class FramingSystemSaveMerge
    {
        /// <summary>
        /// Array items are matched by a string property with this name; an item whose Id is
        /// missing, not a string, or empty makes its whole array fall back to mine.
        /// </summary>
        private const string IdProperty = "Id";

        /// <summary>
        /// A deep copy of the document - the baseline a subsequent merge compares against.
        /// Deep, because the editor goes on to mutate what it loaded in place.
        /// </summary>
        public static string Snapshot(FramingSystem system)
        {
            if (system == null)
                throw new ArgumentNullException(nameof(system));

            // Uses the same settings as Merge uses for mine and latest, so formatting differences
            // between the three texts never look like edits.
            return JsonConvert.SerializeObject(system, FramingSystem.CreateJsonSerializerSettings());
        }

        /// <summary>
        /// The document to save, weaving the two diverging saves into one - or <c>mine</c>
        /// unchanged when the latest save did not intervene.
        ///
        /// When the merge returns <c>mine</c> rather than a copy of it, that is what tells the
        /// caller nothing has moved under it.
        /// </summary>
        public static FramingSystem Merge(string baselineSnapshot, FramingSystem mine, FramingSystem latest)
        {
            if (baselineSnapshot == null)
                throw new ArgumentNullException(nameof(baselineSnapshot));
            if (mine == null)
                throw new ArgumentNullException(nameof(mine));

            // A first save has no latest document, so there is nothing to weave.
            if (latest == null || ReferenceEquals(latest, mine))
                return mine;

            // These must match the settings Snapshot used, or every property would seem changed on
            // one side.
            var settings = FramingSystem.CreateJsonSerializerSettings();
            var baseline = Parse(baselineSnapshot);
            var mineToken = Parse(JsonConvert.SerializeObject(mine, settings));
            var latestToken = Parse(JsonConvert.SerializeObject(latest, settings));

            // The result is null only when both saves lack a document at the root; that case keeps
            // mine.
            var merged = MergeToken(baseline, mineToken, latestToken);

            FramingSystem result;

            // When the merge comes out the same as mine, mine itself is kept.
            if (merged != null && !JToken.DeepEquals(merged, mineToken))
            {
                // Goes through text so the result is a fresh object that shares nothing with mine
                // or latest.
                result = JsonConvert.DeserializeObject<FramingSystem>(merged.ToString(Formatting.None), settings)
                    ?? throw new InvalidOperationException("Merging the framing system produced no document.");
            }
            else
            {
                // Returned by reference on purpose: the caller compares it with mine to learn that
                // nothing moved underneath.
                result = mine;
            }

            // Identities the latest save gave to parts that this copy still lacks are carried
            // across.
            CopyMissingAssemblyPartLinkIds(result, latest);

            return result;
        }

        /// <summary>
        /// Copies identities from <paramref name="source"/> onto the parts of
        /// <paramref name="target"/> that have none.
        /// </summary>
        /// <remarks>
        /// Assemblies are matched by their identity. Within an assembly a part is matched to
        /// the part at the same position with the same number, or else to the only identified
        /// part that shares its number.
        /// </remarks>
        public static void CopyMissingAssemblyPartLinkIds(FramingSystem target, FramingSystem source)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (ReferenceEquals(target, source))
                return;

            // Only assemblies with an identity can be matched; the others are passed over.
            foreach (var sourceAssembly in source.Assemblies)
            {
                if (string.IsNullOrEmpty(sourceAssembly.Id))
                    continue;

                var targetAssembly = target.Assemblies.FirstOrDefault(assembly => assembly.Id == sourceAssembly.Id);
                if (targetAssembly == null)
                    continue;

                CopyMissingPartIds(targetAssembly.AssemblyParts, sourceAssembly.AssemblyParts);
            }
        }

        private static void CopyMissingPartIds(
            IReadOnlyList<AssemblyPart> target,
            IReadOnlyList<AssemblyPart> source)
        {
            // Parts at the same position with the same number are taken to be the same part.
            for (var i = 0; i < target.Count && i < source.Count; i++)
            {
                // Identities are only filled in, never overwritten; a part that already has one
                // keeps it.
                if (string.IsNullOrEmpty(target[i].Id)
                    && !string.IsNullOrEmpty(source[i].Id)
                    && string.Equals(target[i].PartNumber, source[i].PartNumber, StringComparison.Ordinal))
                {
                    target[i].Id = source[i].Id;
                }
            }

            foreach (var part in target)
            {
                // A part without a number cannot be matched by number, so it keeps no identity.
                if (!string.IsNullOrEmpty(part.Id) || string.IsNullOrEmpty(part.PartNumber))
                    continue;

                var identified = source
                    .Where(candidate => string.Equals(candidate.PartNumber, part.PartNumber, StringComparison.Ordinal)
                        && !string.IsNullOrEmpty(candidate.Id))
                    .ToList();

                // A number shared by several parts cannot say which one this part is, and
                // guessing would copy the wrong identity onto it.
                if (identified.Count == 1
                    && !target.Any(other => string.Equals(other.Id, identified[0].Id, StringComparison.Ordinal)))
                    part.Id = identified[0].Id;
            }
        }

        /// <summary>
        /// <paramref name="mine"/>'s value with the other editor's changes woven in - a
        /// <a href="https://en.wikipedia.org/wiki/Three-way_merge">three-way merge</a>.
        /// </summary>
        /// <remarks>
        /// A <c>null</c> result means the property should be absent from the merged document.
        /// </remarks>
        internal static JToken MergeToken(JToken baseline, JToken mine, JToken latest)
        {
            // Unchanged in the meantime, so the other editor's value stands.
            if (JToken.DeepEquals(mine, baseline))
                return latest?.DeepClone();

            // Mine changed something, and the other editor left its version alone, so whatever
            // nests inside of it is quite safe to take exactly as it is.
            if (JToken.DeepEquals(latest, baseline) || JToken.DeepEquals(latest, mine))
                return mine?.DeepClone();

            // Both changed something, somewhere.
            if (mine is JObject mineObject && latest is JObject latestObject)
                return MergeObject(baseline as JObject, mineObject, latestObject);

            // Arrays that fail the identity check fall through to mine as a whole.
            if (mine is JArray mineArray && latest is JArray latestArray
                && TryMergeById(baseline as JArray, mineArray, latestArray, out var merged))
            {
                return merged;
            }

            // Something this merge cannot weave - numbers, text, null, or an array without
            // usable identities - falls back to mine.
            return mine?.DeepClone();
        }

        private static JObject MergeObject(JObject baseline, JObject mine, JObject latest)
        {
            var merged = new JObject();
            // This is the union of names from mine and latest. A name found only in baseline was
            // removed by both editors, so it is dropped.
            var propertyNames = mine.Properties().Select(p => p.Name)
                .Concat(latest.Properties().Select(p => p.Name))
                .Distinct(StringComparer.Ordinal);

            foreach (var name in propertyNames)
            {
                // When baseline is not an object, every property counts as new on both sides. A
                // property that latest removed and mine left unchanged comes back null here and is
                // omitted.
                var value = MergeToken(baseline?[name], mine[name], latest[name]);

                if (value != null)
                    merged[name] = value;
            }

            return merged;
        }

        /// <summary>
        /// Weaves two copies of one array, matching items to one another by identity rather than
        /// by position, so that removals, additions and reshuffles can all be put right.
        ///
        /// Anything that cannot be matched - an item without a usable identity, or two items with
        /// the same identity - defers to the caller, which keeps one version whole rather than
        /// weaving a half version with a whole one.
        /// </summary>
        private static bool TryMergeById(JArray baseline, JArray mine, JArray latest, out JArray merged)
        {
            // This is assigned even on failure; the caller ignores it when false is returned.
            merged = new JArray();

            // A missing baseline indexes as empty, so every item counts as added by whichever side
            // holds it.
            if (!TryIndexById(baseline ?? new JArray(), out var baselineById)
                || !TryIndexById(mine, out var mineById)
                || !TryIndexById(latest, out var latestById))
            {
                return false;
            }

            // This editor's copy gives the order.
            foreach (var item in mine)
            {
                var id = IdOf(item);

                if (latestById.TryGetValue(id, out var latestItem))
                    merged.Add(MergeToken(baselineById.GetValueOrDefault(id), item, latestItem));
                else if (baselineById.TryGetValue(id, out var baselineItem))
                {
                    // Removed by the other editor: kept only if it was edited here.
                    if (!JToken.DeepEquals(item, baselineItem))
                        merged.Add(item.DeepClone());
                }
                else
                    merged.Add(item.DeepClone());
            }

            // Items of the other editor's that this copy does not hold.
            foreach (var item in latest)
            {
                var id = IdOf(item);

                // Items mine holds were already woven in above, in mine's order.
                if (mineById.ContainsKey(id))
                    continue;

                // Added by the other editor.
                if (!baselineById.TryGetValue(id, out var baselineItem))
                    merged.Add(item.DeepClone());
                // Removed here and edited there: the edit stands.
                else if (!JToken.DeepEquals(item, baselineItem))
                    merged.Add(item.DeepClone());
            }

            return true;
        }

        /// <summary>
        /// Fails on the first item with a missing or repeated identity. An empty array indexes
        /// successfully.
        /// </summary>
        private static bool TryIndexById(JArray array, out Dictionary<string, JToken> byId)
        {
            byId = new Dictionary<string, JToken>(StringComparer.Ordinal);

            foreach (var item in array)
            {
                var id = IdOf(item);

                if (string.IsNullOrEmpty(id) || !byId.TryAdd(id, item))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A numeric or null Id yields null, which TryIndexById rejects.
        /// </summary>
        private static string IdOf(JToken item)
            => item is JObject obj && obj[IdProperty] is JValue v && v.Type == JTokenType.String
                ? (string)v
                : null;

        /// <summary>
        /// Parses without turning date strings into dates, so that the merge does not
        /// reformat values of its own accord.
        /// </summary>
        private static JToken Parse(string json)
        {
            // Without this, ISO-like strings would be loaded as dates and written back in another
            // format, showing up as spurious edits.
            using var reader = new JsonTextReader(new StringReader(json))
            {
                DateParseHandling = DateParseHandling.None,
            };

            return JToken.Load(reader);
        }
    }
}
