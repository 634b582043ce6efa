using System.Collections.Generic;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Menu
{
    /// <summary>
    /// One searchable menu command: its header, the menu path to it, its keywords, the command it
    /// runs, and how to reach its menu item (the declared item itself, or the open ancestors plus
    /// the data items below them for generated items).
    /// </summary>
    public class MenuSearchEntry
    {
        public MenuSearchEntry(string header, IReadOnlyList<string> pathSegments, IReadOnlyList<string> tags, int rank,
            ICommand command, object commandParameter, RadMenuItem target, IReadOnlyList<RadMenuItem> ancestors,
            IReadOnlyList<object> dataPath, bool isDisabled)
        {
            Header = header ?? string.Empty;
            PathSegments = pathSegments ?? new string[0];
            Tags = tags ?? new string[0];
            Rank = rank;
            Command = command;
            CommandParameter = commandParameter;
            Target = target;
            Ancestors = ancestors ?? new RadMenuItem[0];
            DataPath = dataPath ?? new object[0];
            IsEnabled = !isDisabled;
        }

        public string Header { get; }

        public IReadOnlyList<string> PathSegments { get; }

        /// <summary>The menu path shown with the header, e.g. "Item › Add".</summary>
        public string Path => string.Join(" › ", PathSegments);

        public IReadOnlyList<string> Tags { get; }

        public int Rank { get; }

        public ICommand Command { get; }

        public object CommandParameter { get; }

        /// <summary>The menu item; for generated items it is found when the entry is first pinned.</summary>
        public RadMenuItem Target { get; set; }

        public IReadOnlyList<RadMenuItem> Ancestors { get; }

        public IReadOnlyList<object> DataPath { get; }

        public bool IsEnabled { get; }
    }

    /// <summary>Where a declared menu item sits: its path segments and the items above it.</summary>
    public class MenuSearchLocation
    {
        public MenuSearchLocation(IReadOnlyList<string> pathSegments, IReadOnlyList<RadMenuItem> ancestors)
        {
            PathSegments = pathSegments;
            Ancestors = ancestors;
        }

        /// <summary>The headers from the top of the menu down to and including the item.</summary>
        public IReadOnlyList<string> PathSegments { get; }

        /// <summary>The items from the top of the menu down to and including the item.</summary>
        public IReadOnlyList<RadMenuItem> Ancestors { get; }
    }

    /// <summary>How well a query matches an entry: the tier first, then the score within it.</summary>
    public readonly struct MenuSearchMatch
    {
        public MenuSearchMatch(MenuSearch.MenuMatchTier tier, double score)
        {
            Tier = tier;
            Score = score;
        }

        public MenuSearch.MenuMatchTier Tier { get; }

        public double Score { get; }
    }
}
