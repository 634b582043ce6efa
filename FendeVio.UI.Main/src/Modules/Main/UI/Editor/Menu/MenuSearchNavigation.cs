using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.UI.Editor.MenuSearch;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Menu
{
    /// <summary>
    /// The editor's menu search: indexes the declared menu items, ranks entries against a query
    /// (<see cref="MenuMatchTier"/>), and opens, resolves and highlights the items in the menu.
    /// </summary>
    public static class MenuSearchNavigation
    {
        public static readonly DependencyProperty IsSearchTargetProperty = DependencyProperty.RegisterAttached(
            "IsSearchTarget", typeof(bool), typeof(MenuSearchNavigation), new PropertyMetadata(false));

        public static bool GetIsSearchTarget(DependencyObject element) => (bool)element.GetValue(IsSearchTargetProperty);

        public static void SetIsSearchTarget(DependencyObject element, bool value) => element.SetValue(IsSearchTargetProperty, value);

        /// <summary>
        /// One entry per declared item that has a menu path and runs a command or has no declared
        /// children; its path is the headers of the items above it.
        /// </summary>
        public static List<MenuSearchEntry> BuildIndex(ItemsControl menu)
        {
            var entries = new List<MenuSearchEntry>();
            Walk(menu, new List<string>(), new List<RadMenuItem>(), entries);
            return entries;
        }

        private static void Walk(ItemsControl parent, List<string> path, List<RadMenuItem> ancestors, List<MenuSearchEntry> entries)
        {
            foreach (var item in parent.Items.OfType<RadMenuItem>())
            {
                var header = HeaderText(item);
                var children = item.Items.OfType<RadMenuItem>().Any();
                if (!string.IsNullOrEmpty(MenuSearch.MenuSearch.GetMenuPath(item)) && header.Length > 0 && (item.Command != null || !children))
                {
                    entries.Add(new MenuSearchEntry(header, path.ToArray(), Keywords(item), 0, item.Command,
                        item.CommandParameter, item, ancestors.ToArray(), new object[0], !item.IsEnabled));
                }

                if (children)
                {
                    path.Add(header);
                    ancestors.Add(item);
                    Walk(item, path, ancestors, entries);
                    path.RemoveAt(path.Count - 1);
                    ancestors.RemoveAt(ancestors.Count - 1);
                }
            }
        }

        private static string HeaderText(RadMenuItem item) => (item.Header as string ?? item.Header?.ToString() ?? string.Empty).Trim();

        private static IReadOnlyList<string> Keywords(FrameworkElement item)
        {
            var keywords = item.Resources.Contains(MenuSearch.MenuSearch.KeywordsResourceKey)
                ? (item.Resources[MenuSearch.MenuSearch.KeywordsResourceKey] as MenuSearchKeywords)?.Value
                : null;
            return (keywords ?? string.Empty).ToLowerInvariant()
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The path and ancestors of a declared item, or null when the menu does not hold it.</summary>
        public static MenuSearchLocation FindLocation(ItemsControl menu, RadMenuItem item)
        {
            var path = new List<string>();
            var ancestors = new List<RadMenuItem>();
            return Find(menu, item, path, ancestors) ? new MenuSearchLocation(path.ToArray(), ancestors.ToArray()) : null;
        }

        private static bool Find(ItemsControl parent, RadMenuItem item, List<string> path, List<RadMenuItem> ancestors)
        {
            foreach (var child in parent.Items.OfType<RadMenuItem>())
            {
                path.Add(HeaderText(child));
                ancestors.Add(child);
                if (ReferenceEquals(child, item) || Find(child, item, path, ancestors))
                    return true;
                path.RemoveAt(path.Count - 1);
                ancestors.RemoveAt(ancestors.Count - 1);
            }
            return false;
        }

        /// <summary>
        /// Ranks an entry against a query. A multi-token query matches only when every token hits
        /// the header, a tag or the path; a hit on the path alone counts for one-token queries only.
        /// </summary>
        public static MenuSearchMatch Match(string query, MenuSearchEntry entry)
        {
            var q = (query ?? string.Empty).Trim().ToLowerInvariant();
            var tokens = q.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
                return new MenuSearchMatch(MenuMatchTier.None, 0);

            var header = entry.Header.ToLowerInvariant();
            var headerWords = Words(header);
            var pathWords = entry.PathSegments.SelectMany(s => Words(s.ToLowerInvariant())).ToArray();
            var tags = entry.Tags.Select(t => t.ToLowerInvariant()).ToArray();

            int headerHits = tokens.Count(t => header.Contains(t) || headerWords.Any(w => IsFuzzy(t, w)));
            int tagExactHits = tokens.Count(t => tags.Contains(t));
            int tagHits = tokens.Count(t => tags.Any(tag => tag.Contains(t) || IsFuzzy(t, tag)));
            int pathHits = tokens.Count(t => pathWords.Any(w => w.Contains(t)));
            bool everyTokenHits = tokens.All(t => header.Contains(t) || headerWords.Any(w => IsFuzzy(t, w))
                || tags.Any(tag => tag.Contains(t) || IsFuzzy(t, tag)) || pathWords.Any(w => w.Contains(t)));
            if (!everyTokenHits)
                return new MenuSearchMatch(MenuMatchTier.None, 0);

            double score = headerHits * 3 + tagHits * 2 + pathHits;
            if (header == q)
                return new MenuSearchMatch(MenuMatchTier.HeaderExact, score);
            if (header.StartsWith(q, StringComparison.Ordinal))
                return new MenuSearchMatch(MenuMatchTier.HeaderPrefix, score);
            if (tagExactHits > 0)
                return new MenuSearchMatch(MenuMatchTier.TagExact, score);
            if (headerHits > 0)
                return new MenuSearchMatch(MenuMatchTier.HeaderFuzzy, score);
            if (tagHits > 0)
                return new MenuSearchMatch(MenuMatchTier.TagFuzzy, score);
            return tokens.Length == 1
                ? new MenuSearchMatch(MenuMatchTier.PathOnly, score)
                : new MenuSearchMatch(MenuMatchTier.None, 0);
        }

        private static string[] Words(string text) =>
            text.Split(new[] { ' ', '-', '_', '/', '.', ',', '&', '…' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>A token of four or more letters one edit away from a word.</summary>
        private static bool IsFuzzy(string token, string word)
        {
            if (token.Length < 4 || Math.Abs(token.Length - word.Length) > 1)
                return false;
            int i = 0, j = 0, edits = 0;
            while (i < token.Length && j < word.Length)
            {
                if (token[i] == word[j]) { i++; j++; continue; }
                if (++edits > 1) return false;
                if (token.Length > word.Length) i++;
                else if (token.Length < word.Length) j++;
                else { i++; j++; }
            }
            return edits + (token.Length - i) + (word.Length - j) <= 1;
        }

        /// <summary>Opens the given items' submenus from the top down; returns those it opened.</summary>
        public static List<RadMenuItem> OpenAncestors(IReadOnlyList<RadMenuItem> ancestors)
        {
            var opened = new List<RadMenuItem>();
            foreach (var item in ancestors)
            {
                if (!item.IsSubmenuOpen)
                {
                    item.IsSubmenuOpen = true;
                    opened.Add(item);
                }
            }
            return opened;
        }

        /// <summary>Closes the submenus, deepest first.</summary>
        public static void CloseAncestors(IReadOnlyList<RadMenuItem> opened)
        {
            for (int i = opened.Count - 1; i >= 0; i--)
                opened[i].IsSubmenuOpen = false;
        }

        /// <summary>The generated menu item of a data item, or null while it is not generated.</summary>
        public static RadMenuItem ResolveContainer(ItemsControl parent, object dataItem) =>
            parent.ItemContainerGenerator.ContainerFromItem(dataItem) as RadMenuItem;
    }
}
