using System.Text.RegularExpressions;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

/// <summary>
/// Renders audit field changes for the change log:
/// <list type="bullet">
///   <item><c>/lastModified</c> paths are bookkeeping stamps and are dropped.</item>
///   <item>When job paths are rewritten, paths of the form <c>elevations/i/rest…/fieldName</c> are grouped
///   under the elevation's mark, read from <see cref="Elevation.Code"/>, and the remaining path becomes a
///   friendly label ("Panel 1 · Glass", ...); any other path goes under "Job". Otherwise paths pass as-is.</item>
///   <item>Changes to the same place within a group collapse into one entry with the earlier
///   "before" and the later "after" — so "3 → 4" followed by "… → 6" reads "3 → 6".</item>
/// </list>
/// Groups keep the order in which they first appear.
/// </summary>
public static class ChangeLogChangePresenter
{
    /// <summary>
    /// Returns an empty list when changes is null; null entries, entries with a null path and
    /// lastModified stamps are skipped. Elevations may be null, in which case marks fall back to
    /// "Elevation n".
    /// </summary>
    public static IReadOnlyList<ChangeLogChangeGroup> Present(
        IEnumerable<AuditFieldChange>? changes,
        IReadOnlyList<Elevation>? elevations,
        bool rewriteJobPaths)
    {
        List<ChangeLogChangeGroup> groups = new();
        // Header-less rows use the empty string as their key, so every un-rewritten path lands in
        // one group with a null header.
        Dictionary<string, List<ChangeLogChangeLine>> bucketByHeader = new(StringComparer.Ordinal);
        // Rewritten labels drop command indexes, so the source path tells apart lines that share a label.
        Dictionary<ChangeLogChangeLine, string> pathByLine = new(ReferenceEqualityComparer.Instance);
        if (changes == null) return groups;

        foreach (AuditFieldChange change in changes)
        {
            if (change?.Path == null || IsLastModified(change.Path)) continue;

            string? header;
            string description;
            if (!rewriteJobPaths)
            {
                description = change.Path;
                header = null;
            }
            else
                (header, description) = RewriteJobPath(change.Path, elevations);
            string bucketKey = header ?? string.Empty;
            if (!bucketByHeader.TryGetValue(bucketKey, out List<ChangeLogChangeLine>? bucket))
            {
                bucket = new List<ChangeLogChangeLine>();
                bucketByHeader[bucketKey] = bucket;
                // The group shares the bucket list, so lines added later to the bucket appear in
                // the group without re-adding it.
                groups.Add(new ChangeLogChangeGroup(header, bucket));
            }

            // Edits to the same place are one change: keep the original "before", take the latest value.
            ChangeLogChangeLine? last = rewriteJobPaths
                ? bucket.LastOrDefault(l => l.Description == description
                    && string.Equals(pathByLine[l], change.Path, StringComparison.OrdinalIgnoreCase))
                : FindCoalesceTarget(bucket, description);
            // A new line is added when no earlier line has this description or when the earlier
            // line refuses to merge with this operation.
            if (last == null || !last.TryCoalesce(change.Operation, change.Before, change.After))
            {
                ChangeLogChangeLine added = new(description, change.Operation, change.Before, change.After, change.Path);
                bucket.Add(added);
                pathByLine[added] = change.Path;
            }
        }

        // Images are resolved only after merging so each surviving line does it once, against the
        // final before and after values.
        foreach (ChangeLogChangeGroup group in groups)
            foreach (ChangeLogChangeLine line in group.Lines)
                line.ResolveImages(elevations);

        return groups;
    }

    /// <summary>
    /// Keeps at most <paramref name="maxLines"/> lines (header-less rows count too), truncating
    /// the group that crosses the limit.
    /// </summary>
    public static IReadOnlyList<ChangeLogChangeGroup> TakeLines(IReadOnlyList<ChangeLogChangeGroup> groups, int maxLines)
    {
        List<ChangeLogChangeGroup> result = new();
        int used = 0;
        foreach (ChangeLogChangeGroup group in groups)
        {
            // A zero or negative limit returns an empty list.
            if (used >= maxLines) break;
            int remaining = maxLines - used;
            if (group.Lines.Count <= remaining)
            {
                result.Add(group);
                used += group.Lines.Count;
                continue;
            }

            // Only the group that crosses the limit is copied; groups that fit are passed through
            // unchanged. With a limit of 5 and groups of 3 and 4 lines, the result keeps 3 and the
            // first 2.
            List<ChangeLogChangeLine> take = new(remaining);
            for (int i = 0; i < remaining; i++) take.Add(group.Lines[i]);
            result.Add(new ChangeLogChangeGroup(group.Header, take));
            used = maxLines;
        }
        return result;
    }

    public static int CountLines(IReadOnlyList<ChangeLogChangeGroup> groups)
    {
        int count = 0;
        foreach (ChangeLogChangeGroup group in groups) count += group.Lines.Count;
        return count;
    }

    /// <summary>Nearest earlier line in the bucket that describes the same place.</summary>
    private static ChangeLogChangeLine? FindCoalesceTarget(List<ChangeLogChangeLine> lines, string description)
    {
        // Searches from the end so the most recent matching line is the one that absorbs the
        // change.
        for (int i = lines.Count - 1; i >= 0; i--)
            if (lines[i].Description == description) return lines[i];
        return null;
    }

    /// <summary>
    /// Matches both the root stamp and any nested one such as "elevations/0/lastModified", ignoring
    /// case.
    /// </summary>
    private static bool IsLastModified(string path)
        => path.Equals("/lastModified", StringComparison.OrdinalIgnoreCase)
           || path.EndsWith("/lastModified", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// <c>elevations/2/commands/0/interior/color</c> → ("Mark : BW-30", "Interior · Color").
    /// Anything that is not an elevations path is humanized under "Job".
    /// </summary>
    private static (string? Header, string Description) RewriteJobPath(string path, IReadOnlyList<Elevation>? elevations)
    {
        string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Needs "elevations" followed by a numeric index; "elevations" alone or "elevations/x" is
        // treated as a job path.
        if (segments.Length < 2
            || !string.Equals(segments[0], "elevations", StringComparison.OrdinalIgnoreCase)
            || !int.TryParse(segments[1], out int index))
            return ("Job", HumanizePath(segments.Length == 0 ? path : string.Join("/", segments)));

        string mark = ResolveElevationMark(elevations, index);

        List<string> parts = new();
        for (int i = 2; i < segments.Length; i++)
        {
            var seg = segments[i];
            int panelIndex;
            int configIndex;
            // Command indexes are dropped from the label, so "commands/0/interior/color" becomes
            // "Interior · Color".
            if (string.Equals(seg, "commands", StringComparison.OrdinalIgnoreCase)
                && i + 1 < segments.Length && int.TryParse(segments[i + 1], out configIndex))
            {
                i++; // skip the command index segment
                continue;
            }
            if (string.Equals(seg, "panels", StringComparison.OrdinalIgnoreCase)
                && i + 1 < segments.Length && int.TryParse(segments[i + 1], out panelIndex))
            {
                // Panel indexes are zero-based in the path and shown one-based: "panels/0" becomes
                // "Panel 1".
                parts.Add($"Panel {panelIndex + 1}");
                i++; // consume the panel index segment
                continue;
            }
            parts.Add(Humanize(seg));
        }

        // A path that ends at the elevation itself, such as "elevations/2", is labelled with the
        // mark.
        string description = parts.Count == 0 ? mark : string.Join(" · ", parts);
        return ($"Mark : {mark}", description);
    }

    private static string ResolveElevationMark(IReadOnlyList<Elevation>? elevations, int index)
    {
        // An index outside the list, or a blank code, falls back to the one-based label, so index
        // 2 reads "Elevation 3".
        if (elevations != null && index >= 0 && index < elevations.Count)
        {
            string code = elevations[index].Code;
            if (!string.IsNullOrWhiteSpace(code)) return code;
        }
        return $"Elevation {index + 1}";
    }

    /// <summary>Generic path → humanized segments joined with " · ", for paths with no mark prefix.</summary>
    private static string HumanizePath(string path)
    {
        string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0) return path;
        string[] mapped = new string[segments.Length];
        for (int i = 0; i < segments.Length; i++) mapped[i] = Humanize(segments[i]);
        return string.Join(" · ", mapped);
    }

    /// <summary>"numberOfPanels" → "Number of panels", "installationHeight" → "Installation height".</summary>
    private static string Humanize(string token)
    {
        if (string.Equals(token, "numberOfPanels", StringComparison.OrdinalIgnoreCase)) return "Number of panels";
        // Splits only at a lowercase-to-uppercase boundary, then lowercases everything after the
        // first letter: "installationHeight" gives "Installation height".
        string spaced = Regex.Replace(token, "([a-z])([A-Z])", "$1 $2");
        if (spaced.Length == 0) return token;
        return char.ToUpperInvariant(spaced[0]) + spaced[1..].ToLowerInvariant();
    }
}
