using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// Predicate, distinct-values, and filter-expression logic for the SERIES column filter of the
    /// parts picker. A row may carry several series tags, so a row matches a selected tag when ANY
    /// of its tags equals it (case-insensitively); an empty selection matches rows without tags.
    /// </summary>
    public static class SeriesTagFilter
    {
        /// <summary>Match-ANY predicate for a raw filter value. A null or empty value matches rows
        /// that have no series at all. A non-empty value must equal one of the row's series names,
        /// compared case-insensitively.</summary>
        public static bool Matches(IReadOnlyList<string> series, object selected)
        {
            // Only a non-empty string counts as a tag. Null, an empty string or any non-string
            // value falls through and matches untagged rows instead.
            if (selected is string tag && !string.IsNullOrEmpty(tag))
            {
                // A row with no tag list can never match a real tag.
                if (series == null)
                {
                    return false;
                }

                foreach (string existing in series)
                {
                    // Must stay OrdinalIgnoreCase to agree with the HashSet and sort in
                    // CollectDistinct, or a choice offered in the filter could fail to match the
                    // rows it came from.
                    if (string.Equals(existing, tag, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

            return series == null || series.Count == 0;
        }

        /// <summary>Match-ANY predicate for a filter expression: true when the row's tag list
        /// contains the filter value, or the value is empty/null and the row has no tag at all.</summary>
        public static bool MatchesRow(PartsPickerDataRow row, object selected)
        {
            // A null row passes a null list, so it matches only the empty selection.
            return Matches(row?.Model.Series, selected);
        }

        /// <summary>The distinct, case-insensitively ordered list of tag names currently in use
        /// across the given rows.</summary>
        public static IReadOnlyList<string> NamesInUse(IEnumerable<PartsPickerDataRow> rows)
        {
            List<string> names = new List<string>();
            CollectDistinct(rows, names, out _);
            return names;
        }

        /// <summary>The filter's choices: a leading null member when any row has no tag, followed
        /// by the distinct tag names in use.</summary>
        public static IReadOnlyList<object> FilterChoices(IEnumerable<PartsPickerDataRow> rows)
        {
            List<string> names = new List<string>();
            CollectDistinct(rows, names, out bool anyEmpty);
            List<object> choices = new List<object>(names.Count + 1);
            if (anyEmpty)
            {
                // The null choice stands for "no series" and pairs with Matches treating a null
                // selection as the untagged case.
                choices.Add(null);
            }

            foreach (string name in names)
            {
                choices.Add(name);
            }

            return choices;
        }

        /// <summary>Match-ANY filter expression: rows whose tag list contains ANY of the given
        /// values. Returns null for a null selection and a <c>false</c>-constant for an empty one,
        /// so a cleared selection never silently matches every row.</summary>
        public static Expression? CreateDistinctExpression(Expression instance, IEnumerable selected)
        {
            if (selected == null)
            {
                return null;
            }

            // MatchesRow must stay public and static: GetMethod with no binding flags finds only
            // public members, and the call is built without an instance.
            MethodInfo MatchesRowMethod = typeof(SeriesTagFilter).GetMethod(nameof(MatchesRow))!;
            Expression? filter = null;
            bool any = false;
            foreach (object? value in selected)
            {
                any = true;
                MethodCallExpression call = Expression.Call(
                    MatchesRowMethod,
                    Expression.Convert(instance, typeof(PartsPickerDataRow)),
                    Expression.Constant(value, typeof(object)));
                // The calls are chained with OrElse in selection order, so { "A", "B" } becomes
                // MatchesRow(row, "A") || MatchesRow(row, "B").
                filter = filter == null ? call : Expression.OrElse(filter, call);
            }

            // An empty selection yields a constant false, so no row passes.
            return any ? filter! : Expression.Constant(false);
        }

        private static void CollectDistinct(
            IEnumerable<PartsPickerDataRow>? rows,
            List<string> names,
            out bool anyEmpty)
        {
            anyEmpty = false;
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (rows == null)
            {
                return;
            }

            foreach (PartsPickerDataRow row in rows)
            {
                // A null row or an empty tag list is recorded through anyEmpty and adds no names.
                if (row == null || row.Model.Series == null || row.Model.Series.Count == 0)
                {
                    anyEmpty = true;
                    continue;
                }

                foreach (string name in row.Model.Series)
                {
                    // Blank names are dropped, and the case-insensitive set keeps the first
                    // spelling seen, so "Alpha" and "ALPHA" give one entry.
                    if (!string.IsNullOrWhiteSpace(name) && seen.Add(name))
                    {
                        names.Add(name);
                    }
                }
            }

            // Case-insensitive alphabetical ordering.
            names.Sort(StringComparer.OrdinalIgnoreCase);
        }
    }
}
