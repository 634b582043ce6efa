using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models;

public class PartBlockAssemblyResource
{
    public string Wrn { get; set; } = "";
    public string Name { get; set; } = "";

    /// <summary>
    /// Every part number contained in the assembly definition file. A match must have at
    /// least two of these selected, even when the assembly has exactly two parts.
    /// </summary>
    public List<string> PartNumbers { get; set; } = [];

    /// <summary>
    /// Resource name of the included assembly diagram thumbnail.
    /// </summary>
    public string Thumbnail { get; set; } = "";
}

/// <summary>
/// An assembly matches when at least MinimumTagCount of its distinct declared part numbers are
/// among the selected ones, compared ignoring case.
/// </summary>
public static class PartBlockAssemblyTagMatcher
{
    public const int MinimumTagCount = 2;

    public static IReadOnlyList<string> DistinctPartNumbers(IEnumerable<string> partNumbers)
    {
        List<string> distinct = [];
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (string partNumber in partNumbers)
        {
            // Entries that are blank or contain any whitespace are skipped, not trimmed, so "AB
            // 12" is ignored.
            if (string.IsNullOrWhiteSpace(partNumber) || partNumber.Any(char.IsWhiteSpace))
            {
                continue;
            }

            if (seen.Add(partNumber))
            {
                distinct.Add(partNumber);
            }
        }

        return distinct;
    }

    public static bool Matches(IEnumerable<string> assemblyPartNumbers, IEnumerable<string> selectedPartNumbers)
    {
        IReadOnlyList<string> declared = DistinctPartNumbers(assemblyPartNumbers);
        HashSet<string> selected = new(DistinctPartNumbers(selectedPartNumbers), StringComparer.OrdinalIgnoreCase);

        int matches = 0;
        foreach (string partNumber in declared)
        {
            if (!selected.Contains(partNumber))
            {
                continue;
            }

            matches++;
            // Stops at the second hit. A declared list with fewer than two usable numbers can
            // never match.
            if (matches >= MinimumTagCount)
            {
                return true;
            }
        }

        return false;
    }
}
