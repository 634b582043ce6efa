using System;

namespace FendeVio.Models;

/// <summary>
/// A–F display bands over the 0–10 composite. Single source of truth for the
/// vendor list, the card viewer, and the assessment grid — the calculator and
/// the summary badge the same result, so they can never show different bands.
/// </summary>
public static class VendorConfidenceGrades
{
    /// <summary>Floor score for each band, highest first.</summary>
    public static readonly (double Floor, char Letter, string Name)[] Bands =
    {
        (9, LetterExcellent, "Excellent"),
        (8, LetterGood, "Good"),
        (7, LetterMediocre, "Mediocre"),
        (6, LetterNeedsWork, "Needs work"),
        (0, LetterVeryPoor, "Very Poor")
    };

    /// <summary>Band A floor — 9.0 and above.</summary>
    public const char LetterExcellent = 'A';
    /// <summary>Band B floor — 8.0 and above.</summary>
    public const char LetterGood = 'B';
    /// <summary>Band C floor — 7.0 and above.</summary>
    public const char LetterMediocre = 'C';
    /// <summary>Band D floor — 6.0 and above.</summary>
    public const char LetterNeedsWork = 'D';
    /// <summary>Band F — below 6.0.</summary>
    public const char LetterVeryPoor = 'F';

    /// <summary>
    /// Scans highest floor first; bands must stay ordered descending or a lower band would win
    /// early.
    /// </summary>
    public static (char Letter, string Name) GradeFor(double score)
    {
        foreach (var (floor, letter, name) in Bands)
        {
            // Floors are inclusive: 9.0 is A, 8.99 is B.
            if (score >= floor)
            {
                return (letter, name);
            }
        }
        // Reached only for scores below 0 or NaN, since the last floor is 0.
        return (LetterVeryPoor, "Very Poor");
    }

    /// <summary>Display text for a composite — "A — Excellent", or a neutral placeholder when unscored.</summary>
    public static string LabelFor(double? composite)
    {
        // Null composite means nothing scored, shown as a placeholder rather than an F.
        if (composite is not { } score)
        {
            return "Not assessed";
        }
        var (letter, name) = GradeFor(score);
        return $"{letter} — {name}";
    }
}
