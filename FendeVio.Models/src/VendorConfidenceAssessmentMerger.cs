using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models;

/// <summary>
/// Merge for the assessment save: a criterion whose submitted value and note
/// match the stored score keeps its original attribution (so re-saving
/// unchanged scores doesn't fake activity); a changed or new score is
/// attributed to the saving admin and timestamped. Only the submitted
/// criteria are returned. Saving a blank note clears a stored one.
/// </summary>
public static class VendorConfidenceAssessmentMerger
{
    /// <summary>
    /// Single source of truth for the note cap.
    /// </summary>
    public const int MaxNoteLength = 500;

    /// <summary>
    /// Output contains only submitted criteria; stored scores not submitted are dropped, so the
    /// save replaces the whole set.
    /// </summary>
    public static Dictionary<string, CriterionScore> MergeScores(
        IReadOnlyDictionary<string, CriterionScore> existing,
        IReadOnlyDictionary<string, SaveCriterionEntry> submitted,
        string user, DateTime nowUtc)
    {
        // Ordinal keys: after canonicalization ids differ only if their text differs exactly.
        var merged = new Dictionary<string, CriterionScore>(StringComparer.Ordinal);
        foreach (var (id, entry) in submitted)
        {
            // match failures fall through to the id as submitted.
            var canonicalId = VendorConfidenceRubric.CanonicalCriterionId(id) ?? id;
            var note = NormalizeNote(entry.Note);
            // Unchanged value and note keep the original AssessedBy and AssessedOn; e.g. re-saving
            // 7 with note " ok " over stored 7 "ok" keeps the old stamp.
            if (TryGetExistingScore(existing, canonicalId, out var current)
                && current.Value == entry.Value
                && NotesEqual(current.Note, note))
            {
                merged[canonicalId] = current;
                continue;
            }
            // Any change restamps with the saving user and nowUtc, which also resets staleness.
            merged[canonicalId] = new CriterionScore
            {
                Value = entry.Value,
                Note = note,
                AssessedBy = user,
                AssessedOn = nowUtc
            };
        }
        return merged;
    }

    /// <summary>
    /// Case-tolerant lookup for the canonical id — records loaded from Mongo
    /// keep case-sensitive dictionary keys.
    /// </summary>
    private static bool TryGetExistingScore(
        IReadOnlyDictionary<string, CriterionScore> existing,
        string canonicalId,
        out CriterionScore score)
    {
        // Exact match first; the case-insensitive scan only runs on a miss.
        if (existing.TryGetValue(canonicalId, out score!)) 
        {
            return true;
        }
        // Linear scan; if stored keys differ only by case, whichever is enumerated first wins.
        foreach (var (id, stored) in existing)
        {
            if (string.Equals(id, canonicalId, StringComparison.OrdinalIgnoreCase))
            {
                score = stored;
                return true;
            }
        }
        score = null!;
        return false;
    }

    public static bool ScoresEqual(
        IReadOnlyDictionary<string, CriterionScore> left,
        IReadOnlyDictionary<string, CriterionScore> right)
    {
        // Differing counts are unequal; otherwise every left key must be present exactly in right,
        // with no case folding here.
        if (left.Count != right.Count)
        {
            return false;
        }
        foreach (var (id, leftScore) in left)
        {
            if (!right.TryGetValue(id, out var rightScore))
            {
                return false;
            }
            // Values compare with exact double equality, matching dropdown values stored verbatim.
            if (leftScore.Value != rightScore.Value
                || !NotesEqual(leftScore.Note, rightScore.Note))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Trimmed with blank collapsing to null — "" and null are the same "no
    /// note" state everywhere (comparison, stored shape).
    /// </summary>
    public static string? NormalizeNote(string? note)
    {
        var trimmed = note?.Trim();
        // Whitespace-only notes become null, so "  " equals null and clears a stored note.
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    public static bool NotesEqual(string? left, string? right) =>
        string.Equals(NormalizeNote(left), NormalizeNote(right), StringComparison.Ordinal);

    /// <summary>
    /// Same exact-then-case-insensitive lookup as the merge uses, for callers outside the merge.
    /// </summary>
    public static bool TryGetScore(
        IReadOnlyDictionary<string, CriterionScore> scores,
        string criterionId,
        out CriterionScore score)
    {
        if (scores.TryGetValue(criterionId, out score!))
        {
            return true;
        }
        foreach (var (id, stored) in scores)
        {
            if (string.Equals(id, criterionId, StringComparison.OrdinalIgnoreCase))
            {
                score = stored;
                return true;
            }
        }
        score = null!;
        return false;
    }
}
